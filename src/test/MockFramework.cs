/*
 * Answers the IFramework contract for tests without a running Office host. Version, demo and menu
 * checks return fixed values, the window handle and event source come back null, and the parent
 * app reports NONE. The lurker, profile and step-by-step calls do nothing. Opening and creating
 * documents, search and replace, tag lookup and tag property writes throw NotImplementedException.
 * The only mutable state is the per-instance IsInDragDrop flag, and License builds a new
 * MockLicenseHandler on each read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.udt;
using ElraNo.net.obteren.arrow.data_objects;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.@internal;
using ElraNo.net.obteren.arrow.tools;
using System.Windows.Forms;

namespace ElraNo.net.obteren.arrow.test
{
    public class MockFramework : IFramework
    {
        /// <summary>
        /// A new MockLicenseHandler is built on each read with the ALL template and the AUTOTAG
        /// product. That constructor throws NotImplementedException, so reading License raises that
        /// exception and never returns a value.
        /// </summary>
        public IProductInfo License
        {
            get
            {
                return new MockLicenseHandler(APP_TEMPLATE.ALL, APP_PRODUCT.AUTOTAG);
            }
        }

        public int VersionOffice
        {
            get
            {
                return 12;
            }
        }

        public int VersionBuild
        {
            get
            {
                return 12;
            }
        }

        public IWin32Window ParentHWnd
        {
            get { return null; }
        }

        public void WriteLurkerEvent(string name, string value)
        {
        }

        /// <summary>
        /// Auto-property with no side effects. It starts false and keeps whatever a test assigns,
        /// but only on this instance.
        /// </summary>
        public bool IsInDragDrop
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true unconditionally; nothing in this class tracks menu state.
        /// </summary>
        public bool MenuChanged()
        {
            return true;
        }

        public void UpdateProfileToDoc(OfficeDocument doc, DocGlobal data)
        {
        }

        public IArrowEvent AppArrowEvent
        {
            get { return null; }
        }

        /// <summary>
        /// Reports NONE even though MockDocumentInfo.DocType reports WORD, so code that compares
        /// the two sees different app types.
        /// </summary>
        public EFramework.PARENT_APP_TYPE ParentAppType
        {
            get { return EFramework.PARENT_APP_TYPE.NONE; }
        }

        public OfficeApplication ThisApplication
        {
            get { throw new NotImplementedException(); }
        }

        public void StartStepByStep()
        {
        }

        /// <summary>
        /// Returns an empty string rather than null, so callers can use the name without a null
        /// check.
        /// </summary>
        public String DrillDownPipeName
        {
            get { return ""; }
        }

        public OfficeDocument OpenDocument(String filename, bool addToMru, OfficeDocument docPair)
        {
            throw new NotImplementedException();
        }

        public void CreateNewDocument(bool startWizard)
        {
            throw new NotImplementedException();
        }

        public void RefreshBiDocument(OfficeDocument doc)
        {
            throw new NotImplementedException();
        }

        public event EFramework.DaemonStatus ModeStatus;

        /// <summary>
        /// Returns true without consulting License, so this check works even though reading License
        /// throws.
        /// </summary>
        public bool DemoIsOff()
        {
            return true;
        }

        public IFindTokenEx CreateFindTagTokenEx(OfficeDocument document, EFramework.FIND_REPLACE_DIRECTION dir, bool returnStories)
        {
            throw new NotImplementedException();
        }

        public FindResultEx FindNextTagEx(IFindTokenEx token)
        {
            throw new NotImplementedException();
        }

        public List<FindResultEx> FindAllTagsEx(bool returnStories)
        {
            throw new NotImplementedException();
        }

        public FindReplaceResult PerformSearchReplace(OfficeDocument doc, Regex regex, String replace, EFramework.FIND_REPLACE_DIRECTION dir, EFramework.FIND_REPLACE_OPERATION oper, String[] tags, String[] properties, 
            EFramework.FindReplaceStatus status)
        {
            throw new NotImplementedException();
        }

        public FindReplaceResult PerformSearchReplace(IFindTokenEx token, Regex regex, String replace, EFramework.FIND_REPLACE_OPERATION oper, String[] tags, String[] properties, 
            EFramework.FindReplaceStatus status)
        {
            throw new NotImplementedException();
        }

        public bool ShouldHeaderFooterDragDrop(IDocumentInfo docInfo)
        {
            throw new NotImplementedException();
        }

        public IDocumentInfo MakeIDocumentInfo(OfficeDocument doc)
        {
            throw new NotImplementedException();
        }

        public void TemplateCopy(string templateFilename, string cleansedFilename, String finalFilename, bool renameFile)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores the location, picture and data set and returns null instead of an updated
        /// location.
        /// </summary>
        public TagLocation UpdateTag(TagLocation tagLoc, Image picture, global::net.obteren.chart.ChartDataSet dataSet)
        {
            return null;
        }

        public void SetTagProperty(OfficeDocument doc, String key, String value)
        {
            throw new NotImplementedException();
        }

        public void SetTagProperty(OfficeDocument doc, String key, String value, TagLocation tag)
        {
            throw new NotImplementedException();
        }
    }
}
