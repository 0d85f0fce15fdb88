	/// <summary>
	/// Contract for a step that takes a TieIn.DataSource and returns one.
	/// </summary>
	public interface IDispatchInterceptor
	{
		TieIn.DataSource process(TieIn.DataSource d);
	}
