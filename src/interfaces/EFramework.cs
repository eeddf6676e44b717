using System;

namespace ElraNo.net.obteren.arrow.interfaces
{
	/// <summary>
	/// The add-in's framework enums and delegates, as the interfaces name them.
	/// </summary>
	public static class EFramework
	{
		/// <summary>The Office application (or none) that hosts the document.</summary>
		public enum PARENT_APP_TYPE { NONE, WORD, EXCEL, POWERPOINT }

		/// <summary>What the caret is on.</summary>
		public enum CARET_ON_TYPE { TEXT_ONLY, TAG, CONTROL }

		public enum FIND_REPLACE_DIRECTION { FORWARD, BACKWARD, ALL }

		public enum FIND_REPLACE_OPERATION { FIND, REPLACE, REPLACE_ALL }

		/// <summary>The status of this copy has changed.</summary>
		public delegate void DaemonStatus();

		/// <summary>Progress of a search and replace; return false to stop.</summary>
		public delegate bool FindReplaceStatus(int percentComplete);
	}

	/// <summary>The add-in's wrapper of an Office document.</summary>
	public class OfficeDocument
	{
		/// <summary>The full path of the document.</summary>
		public string FullName { get; set; }
	}

	/// <summary>The add-in's wrapper of the Office application.</summary>
	public class OfficeApplication
	{
	}

	/// <summary>A tag found in a document.</summary>
	public class FindResultEx
	{
	}

	/// <summary>The result of a search and replace in tags.</summary>
	public class FindReplaceResult
	{
	}
}
