/*
 * Answers the IDocumentInfo queries for tests without a live document. It wraps a DocGlobal passed
 * to the constructor and reports a Word document whose caret is in the main story, outside any
 * table and on plain text. Only DocData and TemplateFileName carry per-instance state. The other
 * property reads return constants, null or a new object, except TagOn, which throws. The
 * clipboard, drag-drop, update, profile, URL and tag members all throw NotImplementedException, so
 * a test can only use paths that stay on the constant members.
 */
using System;
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.interfaces;
using p = ElraNo.net.obteren.arrow.datasource.udt;
using ElraNo.net.obteren.arrow.data_objects;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.tools;

namespace ElraNo.net.obteren.arrow.test
{
    public class MockDocumentInfo : IDocumentInfo
    {
        /// <summary>
        /// Set by the caller and returned unchanged through DocData; the constructor does not check
        /// it, so a null passed in comes back as null.
        /// </summary>
        private readonly DocGlobal data;
        /// <summary>
        /// Default template path, returned by TemplateFileName until a test assigns another value;
        /// nothing in this class opens or checks the file.
        /// </summary>
        private string templateName = "C:\\src\\Jenova\\14.0\\Merge\\setup_files\\templates\\Contoso Freight 2 - Template.docx";

        public MockDocumentInfo(DocGlobal data)
        {
            this.data = data;
        }

        public EFramework.PARENT_APP_TYPE DocType
        {
            get
            {
                return EFramework.PARENT_APP_TYPE.WORD;
            }
        }

        public bool IsDocument
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Each read creates a new MockFramework, so state set on one result, such as its
        /// IsInDragDrop flag, is not seen through the next read.
        /// </summary>
        public IFramework Framework
        {
            get
            {
                return new MockFramework();
            }
        }

        /// <summary>
        /// There is no underlying Office document, so callers get null and must not dereference it.
        /// </summary>
        public OfficeDocument Document
        {
            get
            {
                return null;
            }
        }

        public DocGlobal DocData
        {
            get
            {
                return data;
            }
        }

        public void SaveProfileToDoc(bool fullPath)
        {
            throw new NotImplementedException();
        }

        public bool CaretInTable
        {
            get
            {
                return false;
            }
        }

        public EFramework.CARET_ON_TYPE CaretInTag
        {
            get
            {
                return EFramework.CARET_ON_TYPE.TEXT_ONLY;
            }
        }

        /// <summary>
        /// The only writable member. The setter stores any value, including null, without checking
        /// it.
        /// </summary>
        public string TemplateFileName
        {
            get
            {
                return templateName;
            }
            set
            {
                templateName = value;
            }
        }

        public IDragDropWrapper GetOfficeClipboardData(p.UdtFile rdlFile, p.UdtItem rdlItem, bool usePodStyles)
        {
            throw new NotImplementedException();
        }

        public IDragDropWrapper GetDragDropData(BaseNode root, string name)
        {
            throw new NotImplementedException();
        }

        public IDragDropWrapper GetDragDropData(p.UdtFile rdlFile, p.UdtItem rdlItem, bool usePodStyles)
        {
            throw new NotImplementedException();
        }

        public bool OkToDrop
        {
            get
            {
                return false;
            }
        }

        public bool IsInMainStory
        {
            get
            {
                return true;
            }
        }

        public void UpdateDataBin()
        {
            throw new NotImplementedException();
        }

        public void UpdateXmlUrls() 
        {
            throw new NotImplementedException();
        }
        public void UpdateMenu(bool recalculate) 
        {
            throw new NotImplementedException();
        }

        public void UpdateProfileToDoc(DocGlobal _data)
        {
            throw new NotImplementedException();
        }

        public bool DisplayUrlInPane(string url)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unlike the other properties, this one throws on every read, so code that asks for the
        /// current tag cannot run against this mock.
        /// </summary>
        public TagPosition TagOn
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public TagPosition NextTag(TagPosition tagOn, Boolean noChange)
        {
            throw new NotImplementedException();
        }

        public TagPosition PrevTag(TagPosition tagOn, Boolean noChange)
        {
            throw new NotImplementedException();
        }

        public string GetTagProperty(string key)
        {
            throw new NotImplementedException();
        }

        public void SetTagProperty(string key, string value)
        {
            throw new NotImplementedException();
        }

        public List<FindResultEx> FindAllTags()
        {
            throw new NotImplementedException();
        }

        public bool GoToTag(TagLocation tag)
        {
            throw new NotImplementedException();
        }
    }
}
