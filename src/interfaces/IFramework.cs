using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ElraNo.net.obteren.arrow.@internal;
using ElraNo.net.obteren.arrow.data_objects;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.tools;
using net.obteren.tags;
using net.obteren.chart;

namespace ElraNo.net.obteren.arrow.interfaces
{
	public interface IFramework
	{
		IProductInfo License { get; }

		int VersionOffice { get; }

		int VersionBuild { get; }
		IWin32Window ParentHWnd { get; }

		void WriteLurkerEvent( string name, string value );

		bool IsInDragDrop { get; set; }

		bool MenuChanged();

		void UpdateProfileToDoc( OfficeDocument doc, DocGlobal data);

		IArrowEvent AppArrowEvent { get; }
		EFramework.PARENT_APP_TYPE ParentAppType { get; }

		OfficeApplication ThisApplication { get; }

		///<summary>
		///Do this when the wizard is started.
		///</summary>
		void StartStepByStep();

		string DrillDownPipeName { get; }

		OfficeDocument OpenDocument( string filename, bool addToMru, OfficeDocument docPair );

		void CreateNewDocument(bool startWizard);

		void RefreshBiDocument( OfficeDocument doc );

        /// <summary>
        /// Something about the status of this copy has changed (license expired, it's not a full version, etc).
        /// </summary>
		event EFramework.DaemonStatus ModeStatus;

		bool DemoIsOff();

		///<summary>Prepare the find token for look-up.</summary>
		IFindTokenEx CreateFindTagTokenEx(OfficeDocument document, EFramework.FIND_REPLACE_DIRECTION dir, bool returnStories);

		///<summary>Post condition: if found FindResultEx newly created otherwise null.</summary>
		FindResultEx FindNextTagEx( IFindTokenEx token);

		///<summary>Get all the tags - can be used in conjunction with CreateFindTagTokenEx where percent complete is returned.</summary>
		List<FindResultEx> FindAllTagsEx(bool returnStories);

        /// <summary>A convenient method to do search and replace in tags.</summary>
		FindReplaceResult PerformSearchReplace(OfficeDocument doc, Regex regex, string replace, EFramework.FIND_REPLACE_DIRECTION dir, EFramework.FIND_REPLACE_OPERATION oper, string[] tags, string[] properties, EFramework.FindReplaceStatus status);

        /// <summary>A convenient method to do search and replace in tags.</summary>
		FindReplaceResult PerformSearchReplace(IFindTokenEx token, Regex regex, string replace, EFramework.FIND_REPLACE_OPERATION oper, string[] tags, string[] properties, EFramework.FindReplaceStatus status);

		bool ShouldHeaderFooterDragDrop(IDocumentInfo docInfo);

		IDocumentInfo MakeIDocumentInfo(OfficeDocument doc);

		///<summary>Copy Template to the original template file</summary>
		void TemplateCopy(string templateFilename, string cleansedFilename, string finalFilename, bool renameFile);

		/// <summary>
		/// Set the data in a tag.
		/// </summary>
		/// <param name="tagLoc">The tag to update.</param>
		/// <param name="picture">The new image to set the tag to.</param>
		/// <param name="dataSet">The new chart data, if the tag is a chart tag.</param>
		/// <returns>the updated tag</returns>
		TagLocation UpdateTag(TagLocation tagLoc, Image picture, ChartDataSet dataSet);

        void SetTagProperty(OfficeDocument doc, string key, string value);
        void SetTagProperty(OfficeDocument doc, string key, string value, TagLocation tag);
    }
}
