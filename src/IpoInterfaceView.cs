/// <summary>
/// The portfolio screen's interface: the same buttons and handlers as MainInterface.
/// </summary>
public class IpoInterfaceView : MainInterface
{
}
