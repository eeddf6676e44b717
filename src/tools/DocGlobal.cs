/*
 * Holds the state shared by a document's templates: the data-source profiles, the RDL connection
 * entries, the template variables and a counter for handing out unique variable numbers.
 * Constructors either start empty, adopt collections handed in, or copy another instance, and the
 * static GetTemplateMetadata builds one from the auto-tag data stored in a template file. Report
 * generation reads AllDataSources and TemplateVars from this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Kailua.net.obteren.utils;
using net.obteren.api.csharp;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.schedule;

namespace ElraNo.net.obteren.arrow.tools
{
    /// <summary>
    /// information that is shared by all the documents.
    /// </summary>
    public class DocGlobal
    {
        private readonly DataSourceProfileCollection datasources;
        private List<FileUtils.ConnectInfo> rdlFiles;
        private TemplateVar[] templateVars;

        /// <summary>
        /// how many seconds between refreshes of the preview (0 if no refresh)
        /// </summary>
        private int _refreshSeconds;

        /// <summary>
        /// VarNumber starts at 1, so the first GetUniqueVarNumber call returns 1, and the
        /// collections start empty rather than null so callers can enumerate them without checks.
        /// </summary>
        public DocGlobal()
        {
            VarNumber = 1;
            RefreshSeconds = -1;
            datasources = new DataSourceProfileCollection();
            rdlFiles = new List<FileUtils.ConnectInfo>();
            templateVars = new TemplateVar[0];
        }

        /// <summary>
        /// The passed collection and list are adopted, not copied, so whoever supplied them sees
        /// later changes. Loading the collection counts as a clean state, so its dirty flag is
        /// cleared.
        /// </summary>
        public DocGlobal(int varNumber, int refreshSeconds, DataSourceProfileCollection datasources, List<FileUtils.ConnectInfo> rdlFiles, TemplateVar[] vars)
        {
            VarNumber = varNumber;
            RefreshSeconds = refreshSeconds;
            this.datasources = datasources;
            this.datasources.IsDirty = false;
            this.rdlFiles = rdlFiles;
            templateVars = vars;
        }

        /// <summary>
        /// The profiles go into a new collection but remain the same objects, while each
        /// TemplateVar is copied. Adding or removing entries on the copy leaves src untouched, but
        /// editing a shared profile affects both.
        /// </summary>
        public DocGlobal(DocGlobal src)
        {
            VarNumber = src.VarNumber;
            RefreshSeconds = src.RefreshSeconds;
            datasources = new DataSourceProfileCollection();
            datasources.IsDirty = false;
            foreach (DataSourceProfile profileSrcOn in src.datasources)
                datasources.Add(profileSrcOn);
            rdlFiles = new List<FileUtils.ConnectInfo>();
            rdlFiles.AddRange(src.rdlFiles);
            templateVars = src.templateVars.Select(varOn => new TemplateVar(varOn)).ToArray();
        }

        public int GetUniqueVarNumber()
        {
            // Post-increment returns the current value and then advances it, e.g. with VarNumber 5
            // this returns 5 and the next call returns 6.
            return VarNumber++;
        }

        public int VarNumber { get; private set; }

        public int RefreshSeconds
        {
            get { return -1; }
            set { _refreshSeconds = value; }
        }

        public DateTime NextRefresh { get; set; }

        public void AddDatasource(DataSourceProfile data)
        {
            datasources.Add(data);
        }

        public void RemoveDatasource(string name)
        {
            datasources.RemoveByName(name);
        }

        public void RefreshDatasourceMetadata()
        {
            foreach (DataSourceProfile dp in datasources)
            {
                dp.ReloadMetadata();
            }
        }

        public void UpdateDatasource(string name, DataSourceProfile data)
        {
            datasources.Update(name, data);
        }

        public void MoveDatasource(int index, int shift)
        {
            // A target outside 0..Count-1 is ignored silently. With Count 3, index 2 and shift 1
            // the target is 3, so nothing moves; index 1 and shift -1 moves that profile to the
            // front.
            if (index + shift >= datasources.Count || index + shift < 0)
                return;
            DataSourceProfile profile = datasources[index];
            datasources.RemoveAt(index);
            datasources.Insert(index + shift, profile);
        }

        public DataSourceProfileCollection AllDataSources
        {
            get { return datasources; }
        }

        public void AddRdlFile(FileUtils.ConnectInfo info)
        {
            rdlFiles.Add(info);
        }

        public void RemoveRdlFile(string filename)
        {
            Trap.trap();
            rdlFiles.RemoveAll(ci => ci.Url == filename);
        }

        public List<FileUtils.ConnectInfo> RdlFiles
        {
            get { return rdlFiles; }
            set
            {
                // The snapshot is taken before Clear, so assigning the list returned by the getter
                // back to this property keeps its entries instead of emptying it.
                FileUtils.ConnectInfo[] items = value.ToArray();
                rdlFiles.Clear();
                rdlFiles.AddRange(items);
            }
        }

        public TemplateVar[] TemplateVars
        {
            get { return templateVars; }
            set { templateVars = value; }
        }

        public void AddTemplateVar(TemplateVar var)
        {
            // A new array is built on each add, so an array previously returned by TemplateVars is
            // not changed. Duplicate names are not rejected.
            List<TemplateVar> vars = new List<TemplateVar>();
            vars.AddRange(templateVars);
            vars.Add(var);
            templateVars = vars.ToArray();
        }

        public void RemoveTemplateVar(string varName)
        {
            // Only the first variable with a matching name is removed, and an unknown name leaves
            // the array as it is.
            TemplateVar var = templateVars.FirstOrDefault(templateVarOn => templateVarOn.Name == varName);
            if (var == null)
                return;
            List<TemplateVar> vars = new List<TemplateVar>();
            vars.AddRange(templateVars);
            vars.Remove(var);
            templateVars = vars.ToArray();
        }

        /// <summary>
        /// opens the file and gets the metadata AND the profiles.  'unnamedDataSourceRename' is not used.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="docGlobal"></param>
        /// <returns></returns>
        /// <param name="handleBadDatasource">how to handle bad datasources. May be null.</param>
        public static TemplateMetrics GetTemplateMetadata(string filename, out DocGlobal docGlobal, DataSourceProfile.BadDatasourceHandler handleBadDatasource)
        {
            TemplateMetrics tm;
            using (var strm = FileUtils.GetStream(filename))
                tm = Report.GetMetrics(strm);

            bool unnameDsRenameNotUsed = false;
            // A template without auto-tag data yields a fresh default DocGlobal. The rename flag
            // filled in by LoadProfiles is discarded.
            docGlobal = (tm.AutoTagData != null) ? DocumentDataBuffer.LoadProfiles(tm.AutoTagData, filename, ref unnameDsRenameNotUsed, handleBadDatasource, null, null) : new DocGlobal();

            return tm;
        }
    }
}
