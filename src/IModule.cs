/// <summary>
/// Contract with start and dispose methods taking no arguments and returning nothing.
/// </summary>
public interface IModule
{
	void start();
	void dispose();
}
