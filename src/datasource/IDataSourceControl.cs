using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.generatecode;
using ObterenReportsDrivers.net.obteren.AccessProviders;
using ElraNo.net.obteren.arrow.schedule;
using ObterenInterfaces.net.obteren.datasource;
using ObterenInterfaces.net.obteren.api.csharp;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.udt;
using Obteren.Core.Data.parser;

namespace ElraNo.net.obteren.arrow.datasource
{
	/// <summary>
	/// this is the interface for each vendor to build their controls for editing the datasource.
	/// </summary>
	public interface IDataSourceControl
	{
		/// <summary>
		/// profile used when setProfile was called
		/// </summary>
		DataSourceProfile Profile { get; }

		IDataSourceParent ParentConnectionControl { get; set; }
		
		/// <summary>
		/// The profile that's now selected.
		/// </summary>
		/// <param name="profile"></param>
		/// <param name="connectionOnly">set this to true if just updating the connection info; leave fields and user the same.</param>
		void SetProfile(DataSourceProfile profile, bool connectionOnly);
		/// <summary>
		/// Radio button ("connect this way") has been selected; set status up appropriately.
		/// </summary>
		void PopulateProfile();
        /// <summary>
        /// The user is going to see the OK box. put in the connection info.
        /// </summary>
        IDataSourceInfo PopulateDsInfo(IDataSourceInfo dsinfo);
		/// <summary>
		/// A new tab has just been displayed. At this point, PopulateProfile has been called for the
		/// datasource profile associated with this tab.
		/// </summary>
		void PopulateControls();
		/// <summary>
		/// Determine if the ok button is enabled. Called as we are switching controls (for initial startup,
		/// switching to another data source, switching to another tab inside data source).
		/// 
		/// This function is where all the checks for correctness of data source are made.
		/// </summary>
		/// <returns>whether the 'ok' button is enabled</returns>
		bool DetermineEnables();
		/// <summary>
		/// About to leave this tab; copy to the datasource the values being changed.
		/// </summary>
		void Leaving();
		/// <summary>
		/// How about dropping that bomb?  pa-do-pow-bam! user just wants to go with this datasource and is doing an ok.
		/// This will be called *after* Leaving() is called, so you have data placed right.
		/// </summary>
		void OnOk();
	}
}
