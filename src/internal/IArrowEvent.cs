namespace ElraNo.net.obteren.arrow.@internal
{
	/// <summary>
	///     Interface to handle application events. It takes an introspection of the main Report and does some
	///     validation of the paramters, then runs .
	/// </summary>
	public interface IArrowEvent
	{
		/// prepare to run .
		void AppStarting();

		/// Shutdown arrow.
		void AppEnding();

		/// <summary>
		///     Where we come to test if there's new test software.
		/// </summary>
		string TestLocation { get; }

		/// <summary>
		///     Where we come to updates.
		/// </summary>
		string UpdateLocation { get; }
	}
}
