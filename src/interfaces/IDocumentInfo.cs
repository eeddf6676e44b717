using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ElraNo.net.obteren.arrow.data_objects;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.udt;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.tools;
using net.obteren.chart;

namespace ElraNo.net.obteren.arrow.interfaces
{
	public interface IDocumentInfo
	{
		IFramework Framework { get; }

		/// <summary>
		/// True if this is a true report template, False if it is a pod or is a report template for normal Arrow.
		/// </summary>
		bool IsDocument { get; }

		/// <summary>
		/// The type of document this is: javelin or max, Word/OpenOffice/OOXML/Excel/...
		/// </summary>
		EFramework.PARENT_APP_TYPE DocType { get; }

		/// <summary>
		/// What document do we have a handle to - currently Word, OpenOffice or Excel.
		/// </summary>
		OfficeDocument Document { get; }

		/// <summary>
		/// Gets the data associated with this document.
		/// </summary>
		DocGlobal DocData { get; }
		/// <summary>
		/// Save the data profile info in the document, if it should be saved.
		/// </summary>
		/// <param name="fullPath">if true, make sure the full path is saved in the document; otherwise only if its in OneDrive.</param>
		void SaveProfileToDoc( bool fullPath );

		EFramework.CARET_ON_TYPE CaretInTag { get; }

		/// <summary>
		/// Returns the full path of the document.
		/// </summary>
		string TemplateFileName { get; }

		/// <summary>
		/// Returns drag/drop data wrapper (DataObject) for the root represented node.
		/// </summary>
		IDragDropWrapper GetDragDropData( BaseNode root, string name );
		/// <summary>
		/// Returns office clipboard data wrapper for the root represented node.
		/// </summary>
		IDragDropWrapper GetDragDropData( UdtFile rdlFile, UdtItem rdlItem, bool usePodStyles );
		/// <summary>
		/// Returns office clipboard data wrapper for the root represented node.
		/// </summary>
		IDragDropWrapper GetOfficeClipboardData( UdtFile rdlFile, UdtItem rdlItem, bool usePodStyles );

		/// <summary>
		/// True if it's OK to drop stuff here.
		/// </summary>
		bool OkToDrop { get; }

		/// <summary>
		/// True if the caret is in the main text (as opposed to a footnote or header or, for Excel, not a sheet).
		/// </summary>
		bool IsInMainStory { get; }

		void UpdateDataBin();

		/// <summary>
		/// Reset any xmlsource tags to the current values.
		/// </summary>
		void UpdateXmlUrls();

		void UpdateMenu( bool recalculate );

		void UpdateProfileToDoc( DocGlobal data );

		bool DisplayUrlInPane( string url );

		TagPosition TagOn { get; }

		TagPosition NextTag( TagPosition tagOn, bool noChange );

		TagPosition PrevTag( TagPosition tagOn, bool noChange );

		string GetTagProperty( string key );

		void SetTagProperty( string key, string value );

		List<FindResultEx> FindAllTags();

        bool GoToTag(TagLocation tag);
    }

	///<summary>Interface for Drag-drop between the documents</summary>
	public interface IDragDropWrapper : IDisposable
	{
		object DataObject { get; }
		void PostCopy();
		void Close();
    }

    public interface IFindTokenEx
	{
		int PercentComplete { get; }
    }
}
