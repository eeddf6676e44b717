using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.tools;
using ObterenInterfaces.net.obteren.api.csharp;

namespace ElraNo.net.obteren.arrow.schedule
{
	/// <summary>
	/// Methods to invoke various actions on the server.
	/// </summary>
	public static class CallServer
	{
		/// <summary>
		/// The current mode of the server; don't forget to update SERVER_MODE_STR if you change.
		/// </summary>
		public enum SERVER_MODE
		{
			/// <summary>
			/// The server is starting up.
			/// </summary>
			STARTING,
			/// <summary>
			/// The server is running.
			/// </summary>
			RUNNING,
			/// <summary>
			/// The server is paused.
			/// </summary>
			PAUSED,
			/// <summary>
			/// The server is stopping.
			/// </summary>
			STOPPING,
			/// <summary>
			/// The server is stopped.
			/// </summary>
			STOPPED,
			/// <summary>
			/// The scheduler got an error starting up.
			/// </summary>
			ERROR,
			/// <summary>
			/// A report is starting to run.
			/// </summary>
			REPORT_START,
			/// <summary>
			/// A report has successfully run.
			/// </summary>
			REPORT_SUCCESSFUL,
			/// <summary>
			/// A report finished running with an error.
			/// </summary>
			REPORT_ERROR,
			/// <summary>
			/// The java server has exited in a controlled fashion.
			/// </summary>
			APP_EXITED,
			/// <summary>
			/// The server is going to resume running.
			/// </summary>
			RESUME,
		} 
	}

	/// <summary>
	/// Common interface for the different kinds of schedulers.
	/// </summary>
	public interface ICallServer
	{
		CallServer.SERVER_MODE ServerMode { get; set; }
		string ServerStatus { get; }

		bool BounceServer();
		bool UpdateDatabase();
		bool RunNow(long id);
	}
}
