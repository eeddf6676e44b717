/*
 * Replays a report template's tags against its data sources so each loop, query, set, switch and
 * output can be checked and sampled. The constructor applies template variables and datasets to
 * the main data source, filters the tags down to the ones that change scope, and then walks them,
 * keeping a stack of data-source nodes that follows loop nesting. It records per-tag metadata or
 * errors in the scope lists. Later calls (Evaluate, EvaluateCount, EvaluateSelectAll,
 * GetChartData) run selects against that stack, cap large results at row limits, and restore the
 * stack afterwards. The static Validate and EvaluateSelectAllowed helpers build a temporary
 * handler around one data source to test variable values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.XPath;
using ElraNo.Resources;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.rdl;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.saxon;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.tools;
using ElraNo.net.obteren.arrow.utils;
using ObterenReportsDrivers.net.obteren.datasource.ado;
using MetaData = ObterenInterfaces.net.obteren.datasource.MetaDataElement;
using IMetaData = ObterenInterfaces.net.obteren.datasource.IDataSourceMetaData;
using IDataSourceProviderMetaData = ObterenInterfaces.net.obteren.datasource.IDataSourceProviderMetaData;
using net.obteren.api.csharp;
using net.obteren.chart;
using net.obteren.tags;
using net.obteren.datasource;
using net.obteren.env;
using net.obteren.morph;
using net.obteren.util;
using net.obteren.utils.ado;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenReportsDrivers.net.obteren.datasource.xml;
using Path = System.IO.Path;

namespace ElraNo.net.obteren.arrow.datasource
{
    /// <summary>
    /// This class handles parsing the tags for a report against the datasources, and also setting the values.
    /// 
    /// You typically call this class and available methods from a single thread.
    /// </summary>
    public class DataSourceHandlerBase : IDisposable
    {
        /// <summary>
        /// we need the locale so the results are as the user expects.
        /// </summary>
        private java.util.Locale locale;
        // set if we encountered an exception while setting up the datasource for the report.
        protected Exception processTagsException;

        /// <summary>
        /// Profile of the main data source; it is null when the handler was built without one, and
        /// Close only releases resources when it is set.
        /// </summary>
        protected DataSourceProfile profile;
        /// <summary>
        /// Every profile for the template, including the main one; FindMatchingDataSource searches
        /// it by name, so it must be set before any tag lookup.
        /// </summary>
        private DataSourceProfileCollection allProfiles;
        /// <summary>
        /// Engine data source of the main profile; GetChartData returns null while it is unset.
        /// </summary>
        private IReportDataSource datasource;
        /// <summary>
        /// Metadata view of the main data source; most evaluations start from its root node.
        /// </summary>
        private IDataSourceProviderMetaData datasourceProvider;
        /// <summary>
        /// Stack of data-source nodes: slot 0 is the main root, followed by the roots of the other
        /// profiles, then one node per loop or chart select pushed on top. It is null after Close.
        /// </summary>
        private List<DataSourceNode> nodeStack;
        /// <summary>
        /// Counts forEach tags in AddTagForEvaluate whose iterator returned no node, so the
        /// matching end tags don't pop a node that was never pushed.
        /// </summary>
        private int numForEachSkipped = 0;

        /// <summary>
        /// Chart data cached by GetChartData and released by FlushChartCache; both access it under
        /// the same lock.
        /// </summary>
        private ChartDataSet cacheChartData;
        protected IChartResults chartSelectResults;

        /// <summary>
        /// Leading byte patterns of image formats, compared against the start of a bitmap stream to
        /// find where the image really begins when it is wrapped in extra bytes.
        /// </summary>
        private static readonly string[] bitmapHeaders = { "ÿØÿ", "\u0089PNG\r\n\u001A\n", "‰PNG\r\n\u001A\n", "GIF8", "II*\0", "BM" };

        /// <summary>
        /// Row cap for displayed results: a loop or select whose count reaches 1000 is re-run with
        /// a vendor-converted "top 1000" select.
        /// </summary>
        public const int MAX_EVALUATE_DISPLAY_ROWS = 1000;
        /// <summary>
        /// Tighter cap used for chart series when a rows select is also shown, and for the rows
        /// select itself, so series times rows stays small.
        /// </summary>
        public const int MAX_ROWS_CHART_LEVEL = 100;
        /// <summary>
        /// Matches a select whose first result is an aggregate, e.g. "SELECT COUNT(*) FROM t"
        /// matches at index 0; such selects are treated as returning one row rather than being
        /// counted or limited.
        /// </summary>
        static readonly Regex regexCount = new Regex(@"select\s+(avg|count|max|min|sum)(\s|\()+", RegexOptions.IgnoreCase);

        public DataSourceProfile Profile => profile;

        /// <summary>
        /// Bit flags chosen by the caller; Evaluate(select, tag, graph, ...) checks SHOW_SERIES_VAR
        /// and SHOW_DATA to decide which chart selects to push before running the select.
        /// </summary>
        [Flags]
        public enum ChartVarsEnabledFlag
        {
            SHOW_NONE = 0,
            SHOW_SERIES_VAR = 0x01,
            SHOW_DATA = 0x02,
            SHOW_ALL = SHOW_SERIES_VAR | SHOW_DATA,

            CAN_DRAG_DROP_ROOT = 0x04,
            CAN_DRAG_DROP_SERIES_VAR = 0x08,
            CAN_DRAG_DROP_DATA_VAR = 0x10,
            CAN_DRAG_DROP_ALL = CAN_DRAG_DROP_ROOT | CAN_DRAG_DROP_SERIES_VAR | CAN_DRAG_DROP_DATA_VAR
        } // list of enums

        /// <summary>
        /// Template tags kept by GetRelevantTags, in template order; PrepareDataForTree replays
        /// exactly this list.
        /// </summary>
        private readonly List<BaseTag> tagStack = new List<BaseTag>();
        protected readonly List<TagData> switchesInScope = new List<TagData>();
        protected readonly List<TagData> forEachTagsInScope = new List<TagData>();
        /// <summary>
        /// Variable names of loops and queries that produced no rows; Evaluate answers "no rows"
        /// for any select that refers to one of them instead of running it.
        /// </summary>
        private readonly List<string> emptyForEachVariables = new List<string>();
        protected readonly List<TagData> queriesInScope = new List<TagData>();
        protected readonly List<TagData> setsInScope = new List<TagData>();
        protected readonly List<TemplateVar> templateVariables = new List<TemplateVar>();
        /// <summary>
        /// Set to true whenever cached chart data is dropped.
        /// </summary>
        protected bool hasChartDataChanged = true;
        /// <summary>
        /// Read from the current user's registry in the constructor; when true, Evaluate strips
        /// leading bytes in front of an embedded image header.
        /// </summary>
        private bool checkForOleImages = true;

        #region RST Data Structures

        /// <summary>
        /// Result of replaying one tag: either the profile and the metadata the select produced, or
        /// the exception it threw.
        /// </summary>
        public class TagData
        {
            readonly DataSourceProfile profile;
            readonly BaseTag tag;
            readonly List<MetaData> meta;
            readonly Exception ex;

            /// <summary>
            /// Builds a successful result with an empty metadata list.
            /// </summary>
            public TagData(DataSourceProfile profile, BaseTag tag)
            {
                this.profile = profile;
                this.tag = tag;
                this.meta = new List<MetaData>();
                this.ex = null;
            }
            /// <summary>
            /// Copies the metadata so later changes to the caller's list do not reach it; a null
            /// list stays null, which callers treat as "no metadata".
            /// </summary>
            public TagData(DataSourceProfile profile, BaseTag tag, IList<MetaData> meta)
            {
                this.profile = profile;
                this.tag = tag;
                this.meta = meta != null ? new List<MetaData>(meta) : null;
                this.ex = null;
            }
            /// <summary>
            /// Builds an error result; Profile and Meta stay null, so readers should check Ex
            /// first.
            /// </summary>
            public TagData(BaseTag tag, Exception ex)
            {
                this.tag = tag;
                this.ex = ex;
            }

            public DataSourceProfile Profile { get { return profile; } }
            public BaseTag Tag { get { return tag; } }
            public IList<MetaData> Meta { get { return meta; } }
            public Exception Ex { get { return ex; } }
        } // TagData

        #endregion

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="fullTagStack">the tags as they appear in the template.</param>
        /// <param name="profile">the profile for the main datasource for the template</param>
        /// <param name="templateParams">the template parameters defined in the template.</param>
        public DataSourceHandlerBase(IEnumerable<BaseTag> fullTagStack, DataSourceProfile profile,
                IEnumerable<TemplateVar> templateParams)
        {
            // Uses an empty profile collection, so only the main root is on the node stack and
            // every datasource lookup falls back to the main data source.
            _DataSourceHandlerBase(fullTagStack, profile, templateParams, new DataSourceProfileCollection());
        } // DataSourceHandlerBase

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="fullTagStack">the tags as they appear in the template.</param>
        /// <param name="mainProfile">the profile for the main datasource for the template</param>
        /// <param name="templateParams">the template parameters defined in the template.</param>
        /// <param name="allProfiles">the profiles for all the main datasource and all datasources for the subreports that has been defined for a template.</param>
        public DataSourceHandlerBase(IEnumerable<BaseTag> fullTagStack, DataSourceProfile mainProfile,
            IEnumerable<TemplateVar> templateParams, DataSourceProfileCollection allProfiles)
        {
            _DataSourceHandlerBase(fullTagStack, mainProfile, templateParams, allProfiles);
        } // DataSourceHandlerBase

        /// <summary>
        /// Shared construction. The registry read comes first and never stops construction. With no
        /// main profile, the handler gets an empty node stack and does no further setup. Otherwise
        /// the steps run in a fixed order: node roots, variables, datasets, then tag filtering and
        /// replay, because the replay queries the data source and needs the variables and datasets
        /// already in place.
        /// </summary>
        private void _DataSourceHandlerBase(IEnumerable<BaseTag> fullTagStack, DataSourceProfile mainProfile,
            IEnumerable<TemplateVar> templateParams, DataSourceProfileCollection allProfiles)
        {
            try
            {
                using (var rkSW = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Windward Studios\Auto Tag"))
                {
                    if (rkSW != null)
                    {
                        // A missing value defaults to "true"; only the text "false", in any case,
                        // turns the image check off.
                        var val = rkSW.GetValue("check.for.ole.images", "true") as string;
                        if (val != null)
                            checkForOleImages = val.ToLower() != "false";
                    }
                }
            }
            catch (Exception)
            {
                // A registry failure is ignored and checkForOleImages keeps its default of true.
                Trap.trap();
            }

            profile = mainProfile;

            if (templateParams != null)
                templateVariables.AddRange(templateParams);

            locale = MiscUtils.LocaleAsLocale;

            if (mainProfile == null)
            {
                // Empty stack; methods that read the top node will fail on it, so such a handler
                // only serves callers that don't evaluate.
                nodeStack = new List<DataSourceNode>(new DataSourceNode[] { });
            }
            else
            {
                this.allProfiles = allProfiles;
                // Reserves slot 0 for the main root, which is filled in after the loop, so the
                // secondary roots land at index 1 and up.
                nodeStack = new List<DataSourceNode>(new DataSourceNode[1]);
                foreach (DataSourceProfile profile in allProfiles)
                {
                    // Skips the main profile by name so its root isn't added twice.
                    if (profile.Name.Equals(mainProfile.Name))
                        continue;
                    IReportDataSource reportDataSource = profile.DataSourceInfo.EngineDataSource;
                    IDataSourceProviderMetaData dataSourceProvider = (IDataSourceProviderMetaData)reportDataSource.Datasource;
                    IMetaData dataSource = GetMetaDataRootNode(dataSourceProvider);
                    nodeStack.Add((DataSourceNode)dataSource);
                }
                // Uses the main profile's field here: the loop variable named profile shadows it
                // only inside the foreach.
                datasource = profile.DataSourceInfo.EngineDataSource;
                datasourceProvider = (IDataSourceProviderMetaData)datasource.Datasource;
                nodeStack[0] = (DataSourceNode)GetMetaDataRootNode(datasourceProvider);

                ApplyVarsToDatasource();
                SetDatasetsToDatasource();

                GetRelevantTags(fullTagStack);

                PrepareDataForTree();
            }
        }

        /// <summary>
        /// Prefers the provider's getRootNode result and falls back to the RootNode property when
        /// that result does not implement the metadata interface.
        /// </summary>
        private static IMetaData GetMetaDataRootNode(IDataSourceProviderMetaData datasourceProviderOn)
        {
            IMetaData rootNode = (((DataSourceProvider)datasourceProviderOn).getRootNode() as IMetaData);
            if (rootNode == null)
                rootNode = datasourceProviderOn.RootNode;
            return rootNode;
        }

        /// <summary>
        /// Copies every template variable into the data source's parameter map, replacing any
        /// earlier entry with the same name. A variable without an active value gets its first
        /// default, or an empty string when it has none. The map is then assigned back through the
        /// Map setter.
        /// </summary>
        private void ApplyVarsToDatasource()
        {
            IDictionary<string, Object> map = datasource.Map;

            foreach (TemplateVar tvar in templateVariables)
            {
                // check to see if the map currently contains the key tvar.Name
                if (map.ContainsKey(tvar.Name))
                {
                    // remove the key.
                    map.Remove(tvar.Name);
                }

                // add the variable and value.
                if (tvar.ActiveValue != null)
                {
                    // The active value goes through CreateReport.ConvertFromBI before it is
                    // stored.
                    map.Add(tvar.Name, CreateReport.ConvertFromBI(tvar));
                }
                else
                {
                    map.Add(tvar.Name, tvar.DefaultValues.Count > 0 ? tvar.DefaultValues[0].Value : "");
                }
            } // for

            datasource.Map = map;
        }

        /// <summary>
        /// set the list of filtered datasets in the Datasource.  This is used otherwise the query will
        /// look in every avaiable dataset.
        /// </summary>
        private void SetDatasetsToDatasource()
        {
            // With no datasets selected, the data source is left as it is and searches all of
            // them.
            if (profile.DataSourceInfo.Datasets == null || profile.DataSourceInfo.Datasets.Length == 0)
                return;

            var adoDataSourceImpl = datasource as AdoDataSourceImpl;
            if (adoDataSourceImpl != null)
            {
                RdlDataSourceInfo adsInfo = profile.DataSourceInfo as RdlDataSourceInfo;
                Trap.trap(adsInfo != null);
                // For an RDL-based ADO source the datasets are read from the RDL file; for any
                // other ADO source the list starts empty.
                var adoDatasets = adsInfo == null ? new AdoDataset[0]
                        : AdoDataset.ReadRdl(adsInfo.Name, new FileStream(adsInfo.RdlFilename, FileMode.Open, FileAccess.Read, FileShare.Read));
                // The early return above means the profile always has datasets here, so its list
                // replaces the datasets read from the file.
                if (profile.DataSourceInfo.Datasets.Length != 0)
                {
                    Trap.trap(adoDatasets.Length != 0);
                    var array = profile.DataSourceInfo.Datasets.Cast<AdoDataset>().ToArray();
                    adoDatasets = array;
                }
                if (adoDatasets.Length != 0)
                    adoDataSourceImpl.Datasets = adoDatasets;
                return;
            }

            var xmlDataSource = datasource as XmlDataSourceImpl;
            if (xmlDataSource != null)
                xmlDataSource.Datasets = profile.DataSourceInfo.Datasets.Cast<XPathDataset>().ToArray();
        }

        /// <summary>
        /// Given a datasource and a tag stack, figure out which of the tags are relevant, i.e. modify the scope and querying
        /// or pulling data.
        /// </summary>
        private void GetRelevantTags(IEnumerable<BaseTag> fullTagStack)
        {
            string ds = profile.Name ?? "";
            var forEachStack = new StringCollection();
            var switchStack = new StringCollection();
            foreach (BaseTag tag in fullTagStack)
            {
                string name = tag.getDatasource() ?? "";
                if (tag is ForEachTag)
                    forEachStack.Add(name);
                else if (tag is SwitchTag)
                    switchStack.Add(name);

                if (tag is EndForEachTag)
                {
                    name = forEachStack.Count > 0 ? forEachStack[forEachStack.Count - 1] : "";
                    if (forEachStack.Count > 0)
                        forEachStack.RemoveAt(forEachStack.Count - 1);
                }
                else if (tag is EndSwitchTag)
                {
                    name = switchStack.Count > 0 ? switchStack[switchStack.Count - 1] : "";
                    if (switchStack.Count > 0)
                        switchStack.RemoveAt(switchStack.Count - 1);
                }

                // A query with an empty select toggles: if the previous kept tag is a query with
                // the same var, both cancel out; otherwise it is kept. Sets with an empty select
                // below follow the same rule.
                if (tag is QueryTag && tag.getNode().Length == 0)
                {
                    if (tagStack.Count > 0 && (tagStack[tagStack.Count - 1] is QueryTag)
                        && tagStack[tagStack.Count - 1].getAttribute("var") == tag.getAttribute("var"))
                        tagStack.RemoveAt(tagStack.Count - 1);
                    else
                        tagStack.Add(tag);
                    continue;  // kludge for DRIVERS-1905
                }
                if (tag is SetTag && tag.getNode().Length == 0)
                {
                    if (tagStack.Count > 0 && (tagStack[tagStack.Count - 1] is SetTag)
                        && tagStack[tagStack.Count - 1].getAttribute("var") == tag.getAttribute("var"))
                        tagStack.RemoveAt(tagStack.Count - 1);
                    else
                        tagStack.Add(tag);
                    continue;  // kludge for DRIVERS-1905
                }

                if ((tag is ForEachTag) || (tag is QueryTag) || (tag is SetTag) || (tag is OutTag)
                    || (tag is SwitchTag))
                {
                    tagStack.Add(tag);
                    continue;
                }
                if (tag is EndForEachTag)
                {
                    // Pops only when the opening forEach is on top. If other tags sit in between,
                    // the end tag is kept so the replay can pop the loop's node later.
                    var forEachTag = (tagStack.Count > 0 ? tagStack[tagStack.Count - 1] : null) as ForEachTag;
                    if (forEachTag != null)
                        tagStack.RemoveAt(tagStack.Count - 1);
                    else
                        tagStack.Add(tag);
                }

                if (!(tag is EndSwitchTag))
                    continue;

                // Switch/endSwitch pairing works like forEach: an empty pair cancels, otherwise
                // the end tag is kept.
                var switchTag = (tagStack.Count > 0 ? tagStack[tagStack.Count - 1] : null) as SwitchTag;
                if (switchTag != null)
                    tagStack.RemoveAt(tagStack.Count - 1);
                else
                    tagStack.Add(tag);
            } // for
        } // GetRelevantTags


        #region Build Queries

        /// <summary>
        /// Replays the filtered tags in order, keeping the node stack and the scope lists in step
        /// with the template's nesting. stackForEach has one entry per open loop, telling whether
        /// that loop pushed a node, so the end tag pops only what was pushed. The first exception
        /// stops the replay and is stored in processTagsException.
        /// </summary>
        private void PrepareDataForTree()
        {
            try
            {
                var stackForEach = new bool[] { };        /// true if pushed stack
                foreach (BaseTag tag in tagStack)
                {
                    if (tag is EndForEachTag)
                    {
                        // End tags of loops fall through to the end of the loop body; every other
                        // branch continues explicitly.
                        stackForEach = ProcessEndForEachTag(stackForEach);
                    }
                    else if (tag is SetTag)
                    {
                        ProcessSetTag(tag);
                        continue;  // kludge for DRIVERS-1905
                    }
                    else if (tag is OutTag && tag.containsAttribute("var"))
                    {
                        ProcessOutTag(tag);
                        continue;
                    }
                    else if (tag is QueryTag)
                    {
                        ProcessQueryTag(tag);
                        continue;  // kludge for DRIVERS-1905
                    }
                    else if (tag is SwitchTag)
                    {
                        ProcessSwitchTag(tag);
                        continue;
                    }
                    else if (tag is EndSwitchTag)
                    {
                        ProcessEndSwitchTag(tag);
                        continue;
                    }
                    else if (tag is ForEachTag)
                    {
                        stackForEach = ProcessForEachTag(stackForEach, tag);
                        continue;
                    }
                } // for
            }
            catch (Exception ex)
            {
                processTagsException = ex;
            }
        }

        /// <summary>
        /// Drops the innermost loop's TagData and pops the node stack only if that loop pushed a
        /// node. Extra end tags with no open loop leave everything unchanged.
        /// </summary>
        private bool[] ProcessEndForEachTag(bool[] stackForEach)
        {
            if (forEachTagsInScope.Count > 0)
                forEachTagsInScope.RemoveAt(forEachTagsInScope.Count - 1);
            if (stackForEach.Length != 0)
            {
                if (stackForEach[stackForEach.Length - 1])
                    nodeStack = PopStack(nodeStack);
                Array.Resize(ref stackForEach, stackForEach.Length - 1);
            }
            return stackForEach;
        }

        /// <summary>
        /// Opens a loop: adds a false entry to stackForEach, fetches the loop's metadata, then
        /// positions on the first row. With no metadata or no rows, the loop is recorded with an
        /// error and its var is added to emptyForEachVariables, and the entry stays false so the
        /// end tag pops nothing. On success the first row is pushed and the entry becomes true.
        /// </summary>
        private bool[] ProcessForEachTag(bool[] stackForEach, BaseTag tagOn)
        {
            try
            {
                Array.Resize(ref stackForEach, stackForEach.Length + 1);
                stackForEach[stackForEach.Length - 1] = false;
                var forEachTag = (ForEachTag)tagOn;
                IList<MetaData> data = GetTopMatchingNode(tagOn).GetMetaData(tagOn, 0, nodeStack);
                if (data == null)
                {
                    forEachTagsInScope.Add(new TagData(tagOn,
                            new DataSourceException("Select is empty", 1)));
                    emptyForEachVariables.Add(tagOn.getAttribute("var"));
                    return stackForEach;
                }
                DataSourceNode node = NextNodeAtLevle(forEachTag);
                if (node == null)
                {
                    forEachTagsInScope.Add(new TagData(tagOn,
                            new DataSourceException("Select returns 0 rows", 1)));
                    emptyForEachVariables.Add(tagOn.getAttribute("var"));
                    return stackForEach;
                }
                nodeStack = PushStack(nodeStack, node);
                stackForEach[stackForEach.Length - 1] = true;
                forEachTagsInScope.Add(new TagData(profile, tagOn, data));
            }
            catch (Exception ex)
            {
                forEachTagsInScope.Add(new TagData(tagOn, ex));
                emptyForEachVariables.Add(tagOn.getAttribute("var"));
            }
            return stackForEach;
        }

        /// <summary>
        /// Finds the first row of the loop under the current top node. If that node has none and
        /// the stack is deeper than one, it advances the parent level's iterator, replacing the top
        /// node with each following sibling until one has a row. This moves the stack's top node to
        /// that sibling. Returns null when no sibling has rows.
        /// </summary>
        private DataSourceNode NextNodeAtLevle(ForEachTag tagOn)
        {
            DataSourceIterator iterator = ((DataSourceNode)GetTopMatchingNode(tagOn)).iterator(tagOn, nodeStack.ToArray());
            if (iterator.hasNext())
                return (DataSourceNode)iterator.next();
            // backtrack up the stack and get the next node at a higher level.
            if (nodeStack.Count > 1)
            {
                DataSourceIterator iterator2 = nodeStack[nodeStack.Count - 2].getIterator();
                while (iterator2 != null && iterator2.hasNext())
                {
                    nodeStack[nodeStack.Count - 1] = (DataSourceNode)iterator2.next();
                    DataSourceIterator iterator3 = nodeStack[nodeStack.Count - 1].iterator(tagOn, nodeStack.ToArray());
                    if (iterator3.hasNext())
                        return (DataSourceNode)iterator3.next();
                }
            }
            return null;
        }

        /// <summary>
        /// Closes the innermost switch. The endSwitch is passed to the data source only when that
        /// switch was opened without an error; with no open switch it does nothing.
        /// </summary>
        private void ProcessEndSwitchTag(BaseTag tagOn)
        {
            Trap.trap(switchesInScope.Count == 0);
            TagData tagData = null;
            if (switchesInScope.Count > 0)
            {
                tagData = switchesInScope[switchesInScope.Count - 1];
                switchesInScope.RemoveAt(switchesInScope.Count - 1);
            }
            Trap.trap(tagData != null && tagData.Ex != null);
            if (tagData != null && tagData.Ex == null)
            {
                ((DataSourceNode)GetTopMatchingNode(tagOn)).endSwitch((EndSwitchTag)tagOn, nodeStack.ToArray());
            }
        }

        /// <summary>
        /// Records a query's metadata. Null metadata removes the first earlier query with the same
        /// var, so a redefinition that fails doesn't leave stale metadata. The query is then
        /// registered on the matching node either way, and a false result marks its var as empty so
        /// Evaluate reports no rows for selects that use it.
        /// </summary>
        private void ProcessQueryTag(BaseTag tagOn)
        {
            try
            {
                IList<MetaData> data = datasourceProvider.RootNode.GetMetaData(tagOn, 0, nodeStack);
                if (data == null)
                {
                    foreach (TagData queryTagData in queriesInScope)
                    {
                        if ((queryTagData.Tag is QueryTag) && queryTagData.Tag.getAttribute("var") == tagOn.getAttribute("var"))
                        {
                            queriesInScope.Remove(queryTagData);
                            break;
                        }
                    }
                }
                else
                    queriesInScope.Add(new TagData(profile, tagOn, data));
                var queryTag = (QueryTag)tagOn;
                bool queryResult = ((DataSourceNode)GetTopMatchingNode(tagOn)).addQuery(queryTag, nodeStack.ToArray());
                if (!queryResult)
                    emptyForEachVariables.Add(tagOn.getAttribute("var"));
            }
            catch (Exception ex)
            {
                queriesInScope.Add(new TagData(tagOn, ex));
            }
        }


        /// <summary>
        /// Builds a tree of the profile's whole root with every child shown. Walking it reads each
        /// node, so any failure reaching the data source is thrown to the caller.
        /// </summary>
        public void TestConnection()
        {
            try
            {
                BaseNode root = profile.Root;
                TreeNode treeNode = new TreeNode(root.Text, root.ImageIndex, root.ImageIndex);
                treeNode.Tag = root;
                if (!string.IsNullOrEmpty(root.Description))
                    treeNode.ToolTipText = root.Description;
                PopulateTree(root.Children, treeNode.Nodes, true);
            }
            catch (Exception ex)
            {
                var treeNode = new TreeNode(string.Format(GlobalStrings.genError, ex.Message), 12, 12);
                throw;
            }
        }

        /// <summary>
        /// Recursively mirrors data-source nodes into tree nodes, skipping nodes not marked for
        /// display unless showAll is set. A column's tooltip is its DbType, then " : " and the
        /// description when both exist. A complex-type node is not expanded; it gets one
        /// placeholder child whose Tag holds the complex type. Children are filled before the
        /// parent is added to nodes.
        /// </summary>
        public static void PopulateTree(IEnumerable<BaseNode> children, TreeNodeCollection nodes, bool showAll)
        {
            foreach (BaseNode child in children.Where(child => showAll || child.Display))
            {
                TreeNode treeNode = new TreeNode(child.Text, child.ImageIndex, child.ImageIndex);
                treeNode.Tag = child;
                string str = "";
                var node = child as ColumnNode;
                if (node != null && (node.ColumnElement != (WrColumn)null))
                    str = string.Format("{0}", node.ColumnElement.DbType);

                if (str.Length > 0 || !string.IsNullOrEmpty(child.Description))
                {
                    if (!string.IsNullOrEmpty(child.Description))
                    {
                        if (str.Length > 0)
                            str += " : ";
                        str += child.Description;
                    }
                    treeNode.ToolTipText = str;
                }
                if (!child.IsComplexType)
                    PopulateTree(child.Children, treeNode.Nodes, showAll);
                else
                {
                    var newNode = new TreeNode("can't display complex object properties...", child.ImageIndex, child.ImageIndex);
                    newNode.Tag = child.ComplexType;
                    treeNode.Nodes.Add(newNode);
                }
                nodes.Add(treeNode);
            }
        }

        /// <summary>
        /// An out tag with a var works like a set: its value is computed now and stored as a SetTag
        /// whose select is the literal result, replacing any earlier set with that var. If
        /// evaluation throws, a SetTag with the original select is recorded together with the
        /// exception, so the error still shows against the variable.
        /// </summary>
        private void ProcessOutTag(BaseTag tagOn)
        {
            // handle <out var="${x}" select="..."/> - essentially a select=...
            setsInScope.RemoveAll(td => (td.Tag is SetTag) && (td.Tag.getAttribute("var") == tagOn.getAttribute("var")));
            try
            {
                Object obj = ((DataSourceProvider)datasourceProvider).getRootNode()
                        .getOut((OutTag)tagOn, nodeStack.ToArray(), locale, null);
                if (obj != null)
                {
                    java.util.Map m = new java.util.HashMap();
                    m.put("var", tagOn.getAttribute("var"));
                    m.put("select", "'" + obj.ToString()); // single leading quote to force a literal
                    setsInScope.Add(new TagData(profile, new SetTag(m, true, true)));
                }
            }
            catch (Exception ex)
            {
                var m = new java.util.HashMap();
                m.put("var", tagOn.getAttribute("var"));
                m.put("select", tagOn.getNode());
                setsInScope.Add(new TagData(new SetTag(m, true, true), ex));
            }
        }

        /// <summary>
        /// Replaces any earlier set with the same var and registers the set on the node that owns
        /// its data source. Only sets with a non-empty select are listed in setsInScope, on success
        /// or failure.
        /// </summary>
        private void ProcessSetTag(BaseTag tagOn)
        {
            try
            {
                var key = tagOn.getAttribute("var");
                setsInScope.RemoveAll(td => (td.Tag is SetTag) && (td.Tag.getAttribute("var") == key));
                var node = tagOn.getNode();
                var setTag = (SetTag)tagOn;
                ((DataSourceNode)GetTopMatchingNode(tagOn)).addSet(setTag, nodeStack.ToArray(), null);
                if (!string.IsNullOrEmpty(node))
                    setsInScope.Add(new TagData(profile, tagOn));
            }
            catch (Exception ex)
            {
                var node = tagOn.getNode();
                if (!string.IsNullOrEmpty(node))
                    setsInScope.Add(new TagData(tagOn, ex));
            }
        }

        /// <summary>
        /// Records a switch's metadata. When the data source gives none but the switch select is
        /// not empty, the first in-scope loop, query or set whose ${var} appears in the select
        /// lends its metadata, renamed to the switch's var. An empty borrowed list becomes null.
        /// The switch is then opened on its matching node.
        /// </summary>
        private void ProcessSwitchTag(BaseTag tagOn)
        {
            try
            {
                IList<MetaData> data = datasourceProvider.RootNode.GetMetaData(tagOn, 0, nodeStack);

                // In and Evaluate has to handle ${..} in Switch.
                if (data == null && !string.IsNullOrEmpty(tagOn.getNode()))
                {
                    // search current tag definitions for the ${..} and copy/swap the meta data
                    var allTags = forEachTagsInScope.Concat(queriesInScope).Concat(setsInScope).ToList();
                    foreach (var tagDataOn in allTags)
                    {
                        if (string.IsNullOrEmpty(tagDataOn.Tag.getAttribute("var")))
                            continue;
                        string varList = "${" + tagDataOn.Tag.getAttribute("var") + "}";
                        string node = tagOn.getNode();
                        if (node.Contains(varList))
                        {
                            data = SwapMetaDataTag(tagDataOn.Meta, tagDataOn.Tag, tagOn);
                            if (data != null && data.Count == 0)
                                data = null;
                            break;
                        }
                    } // foreach
                } // if
                switchesInScope.Add(new TagData(profile, tagOn, data));
                ((DataSourceNode)GetTopMatchingNode(tagOn)).addSwitch((SwitchTag)tagOn, nodeStack.ToArray());
            }
            catch (Exception ex)
            {
                switchesInScope.Add(new TagData(tagOn, ex));
            }
        }

        /// <summary>
        /// Deep-copies metadata, renaming references from fromTag's var to swapTag's var in every
        /// select at every depth. For example, with vars "emp" and "s", "${emp.Name}" becomes
        /// "${s.Name}" and "${emp}" becomes "${s}". Null or empty input gives an empty list, and an
        /// exception returns whatever was copied so far.
        /// </summary>
        public static IList<MetaData> SwapMetaDataTag(IList<MetaData> metaData, BaseTag fromTag, BaseTag swapTag)
        {
            var metaList = new List<MetaData>();
            if (metaData == null || metaData.Count == 0)
                return metaList;
            try
            {
                string fromVar = "${" + fromTag.getAttribute("var");
                string swapVar = "${" + swapTag.getAttribute("var");

                foreach (MetaData metaOn in metaData)
                {
                    string sel = metaOn.Select.Replace(fromVar + "}", swapVar + "}");
                    sel = sel.Replace(fromVar + ".", swapVar + ".");
                    MetaData entryNew = metaOn.Clone(sel);
                    IList<MetaData> childrenList = SwapMetaDataTag(metaOn.Children, fromTag, swapTag);
                    entryNew.Children = new List<MetaData>(childrenList);
                    metaList.Add(entryNew);
                }
                return metaList;
            }
            catch (Exception)
            {
                return metaList;
            }
        }

        private IMetaData GetTopNode()
        {
            return (IMetaData)nodeStack[nodeStack.Count - 1];
        }

        /// <summary>
        /// Returns the highest node on the stack that belongs to the tag's data source, comparing
        /// provider objects by reference. If no node matches, it falls back to the top node.
        /// </summary>
        private IMetaData GetTopMatchingNode(BaseTag tag)
        {
            IDataSourceProviderMetaData dataSourceProviderMetaData = this.FindMatchingDataSource(tag.getAttribute("datasource"));
            for (int index = nodeStack.Count - 1; index >= 0; --index)
            {
                DataSourceNode dataSourceNode = nodeStack[index];
                IDataSourceProviderMetaData datasource = (IDataSourceProviderMetaData)((DataSourceNode)dataSourceNode).getDataSourceProvider();
                if ((object)datasource == (object)dataSourceProviderMetaData)
                    return (IMetaData)(DataSourceNode)nodeStack[index];
            }

            Trap.trap();

            return (IMetaData)(DataSourceNode)nodeStack[nodeStack.Count - 1];
        }

        /// <summary>
        /// A profile matches when both names are empty or when the names are equal; if none
        /// matches, the main data source is used.
        /// </summary>
        private IDataSourceProviderMetaData FindMatchingDataSource(string dsName)
        {
            foreach (DataSourceProfile allProfile in allProfiles)
            {
                if ((string.IsNullOrEmpty(allProfile.Name) && string.IsNullOrEmpty(dsName)) || string.Equals(dsName, allProfile.Name))
                    return (IDataSourceProviderMetaData)allProfile.DataSourceInfo.EngineDataSource.Datasource;
            }
            return (IDataSourceProviderMetaData)datasource.Datasource;
        }

        /// <summary>
        /// Add a tag to get evaluated. This is called after all the queries and sets are 
        /// loaded to get the proper context.
        /// </summary>
        /// <param name="tagOn"></param>
        public void AddTagForEvaluate(BaseTag tagOn)
        {
            if (tagOn is SetTag)
            {
                nodeStack[nodeStack.Count - 1].addSet((SetTag)tagOn, nodeStack.ToArray(), null);
                return;
            }
            if (tagOn is OutTag && tagOn.containsAttribute("var"))
            {
                nodeStack[nodeStack.Count - 1].getOut((OutTag)tagOn, nodeStack.ToArray(), locale, null);
                return;
            }
            if (tagOn is QueryTag)
            {
                nodeStack[nodeStack.Count - 1].addQuery((QueryTag)tagOn, nodeStack.ToArray());
                return;
            }
            if (tagOn is SwitchTag)
            {
                nodeStack[nodeStack.Count - 1].addSwitch((SwitchTag)tagOn, nodeStack.ToArray());
                return;
            }
            if (tagOn is EndSwitchTag)
            {
                nodeStack[nodeStack.Count - 1].endSwitch((EndSwitchTag)tagOn, nodeStack.ToArray());
                return;
            }
            if (tagOn is ForEachTag)
            {
                DataSourceIterator iterator = nodeStack[nodeStack.Count - 1].iterator((ForEachTag)tagOn, nodeStack.ToArray());
                // An empty iterator is expected to return null here; that is what the skip counter
                // depends on.
                DataSourceNode node = (DataSourceNode)iterator.next();
                if (node == null)
                    numForEachSkipped++;
                else
                    nodeStack = PushStack(nodeStack, node);
                return;
            }
            if (nodeStack.Count > 1 && tagOn is EndForEachTag)
            {
                if (numForEachSkipped > 0)
                {
                    numForEachSkipped--;
                }
                else
                {
                    nodeStack[nodeStack.Count - 1].close();
                    nodeStack = PopStack(nodeStack);
                }
            }
        }
        #endregion

        #region Properties - TagStack, TemplateVars, Sets, Queries, ForEaches, Switches

        /// <summary>
        /// Returns the tag stack that was passed into the parsing algorithm.
        /// </summary>
        public BaseTag[] TagStack => tagStack.ToArray();

        /// <summary>
        /// An array of the template variable definitions for this project.
        /// </summary>
        public TemplateVar[] TemplateVars
        {
            get { return templateVariables.ToArray(); }
            // Replaces all variables and pushes them into the data source map right away; the tag
            // replay isn't run again.
            set
            {
                templateVariables.Clear();
                templateVariables.AddRange(value);
                ApplyVarsToDatasource();
            }
        }
        public TagData[] Sets { get { return setsInScope.ToArray(); } }

        public TagData[] Queries { get { return queriesInScope.ToArray(); } }

        public TagData[] ForEaches { get { return forEachTagsInScope.ToArray(); } }

        public TagData[] Switches { get { return switchesInScope.ToArray(); } }

        #endregion

        /// <summary>
        /// given a meta data type, returns the image index to display for it.
        /// </summary>
        /// <param name="typ">the meta data type.</param>
        /// <param name="elemOn">the entry, required for type PRIMARY to determine the icon.</param>
        /// <returns>the image type to display as an int (for TreeNodes).</returns>
        public static int MetaTypeToIcon(MetaData.NODE_TYPE typ, MetaData elemOn)
        {
            switch (typ)
            {
                case MetaData.NODE_TYPE.ROW:
                    return 2;
                case MetaData.NODE_TYPE.FUNCTION:
                    return 3;
                case MetaData.NODE_TYPE.PRIMARY:
                    if (elemOn != null)
                        return StockImages.MetaDataElementToImageIndex(elemOn);
                    else
                        return 8;  // just return a field.
                case MetaData.NODE_TYPE.CASE:
                    return 10;
                case MetaData.NODE_TYPE.ERROR:
                    return 11;
                case MetaData.NODE_TYPE.BITMAP:
                case MetaData.NODE_TYPE.BIG_BITMAP:
                    return 24;
                default:
                    Trap.trap();
                    return 16;
            }
        }

        /// <summary>
        /// This is called when clicking on a tag to ask for info on it. It will return
        ///  the meta data or null. It will eat all errors and just return null if, say,
        ///  the select is bad.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="graph"></param>
        /// <returns></returns>
        public List<MetaData> GetTagMetaData(BaseTag tag, int graph)
        {
            IList<MetaData> meta = null;
            try
            {
                meta = datasourceProvider.RootNode.GetMetaData(tag, graph, nodeStack);
            }
            catch (Exception)
            {
            }
            return meta != null ? meta.ToList() : null;
        }

        /// <summary>
        /// Discards the cached chart data so it is read again on the next request.
        /// </summary>
        public void FlushChartCache()
        {
            // Uses the same lock as GetChartData so a flush can't release data while it is being
            // cached.
            lock (this)
            {
                if (cacheChartData != null)
                {
                    cacheChartData.close();
                    cacheChartData = null;
                }
                hasChartDataChanged = true;
            }
        }

        /// <summary>
        /// Runs one tag against the current stack and wraps the outcome. RowCount is 0 when the
        /// select uses an empty loop variable, 1 by default, -1 when unknown, or a real count for
        /// ADO loops. The tag's XML type chooses the evaluation. Types that only break out, and
        /// unknown types, return null.
        /// </summary>
        public EvaluateResultsData Evaluate(BaseTag tag)
        {
            var readOnlyEvaluateResultsData = new EvaluateResultsData();

            if (emptyForEachVariables.Count > 0 && tag.getNode().Contains("${"))
            {
                // don't loop, completely.  check if variable containing no rows is in our select statement.
                string node = tag.getNode();
                // Scans every "${" and takes the name up to the next '}', '.' or '['. For
                // "${rows.Name}" the name is "rows", and if rows is empty the message quotes
                // "${rows.Name}" up to its closing brace. The scan stops at the first "${" with no
                // terminator.
                for (int i = node.IndexOf("${"); i != -1; i = node.IndexOf("${", i + 1))
                {
                    int index = node.IndexOfAny(new[] { '}', '.', '[' }, i);
                    if (index == -1) break;
                    string varName = node.Substring(i + 2, index - 2 - i);
                    if (emptyForEachVariables.Contains(varName)) {
                        int closeCurlyBrace = node.IndexOf('}', i);
                        if (closeCurlyBrace != -1) index = closeCurlyBrace;
                        readOnlyEvaluateResultsData.RowCount = 0;
                        readOnlyEvaluateResultsData.Result = string.Format(GlobalStrings.DataSourceHandlerBase_EvalReturnsNothing, varName, node.Substring(i, index - i + 1));
                        return readOnlyEvaluateResultsData;
                    }
                }
            }
            readOnlyEvaluateResultsData.RowCount = 1;

            switch (tag.getXmlType())
            {
                case 15: // chart
                    // if there's an error with the chart query, we want to eatup the exception and retry with _chartSelect
                    var adoDataSourceInfo = profile.DataSourceInfo as AdoDataSourceInfo;
                    if (adoDataSourceInfo != null)
                    {
                        try
                        {
                            ChartTag chartTag = AddTopNtoSelects(adoDataSourceInfo, tag as ChartTag);
                            ChartDataSet dataSet = ((DataSourceProvider)datasourceProvider).getRootNode().getData(chartTag, nodeStack.ToArray(), MiscUtils.LocaleAsLocale);
                            readOnlyEvaluateResultsData.Result = dataSet;
                            return readOnlyEvaluateResultsData;
                        }
                        catch (Exception)
                        {
                            // do nothing - will get chart data at below with no tweaking
                            readOnlyEvaluateResultsData.RowCount = -1;
                        }
                    }
                    ChartDataSet data = ((DataSourceProvider)datasourceProvider).getRootNode().getData((ChartTag)tag, nodeStack.ToArray(), MiscUtils.LocaleAsLocale);
                    readOnlyEvaluateResultsData.Result = data;
                    return readOnlyEvaluateResultsData;

                case 1:
                case 2:
                case 3:
                case 4:
                case 22:
                case 25:
                    break;
                case 6: // forEach
                    readOnlyEvaluateResultsData.RowCount = -1;
                    // For ADO, the rows are counted first. A count of 1000 or more re-runs a copy
                    // of the tag limited to the first 1000 rows, while RowCount keeps the full
                    // count, e.g. 5000. A failed limited run sets RowCount to -1 and falls back to
                    // the full select.
                    var info = profile.DataSourceInfo as AdoDataSourceInfo;
                    if (info != null)
                    {
                        string selectString = tag.getNode();
                        readOnlyEvaluateResultsData.RowCount = GetNumberOfRows(selectString);
                        if (readOnlyEvaluateResultsData.RowCount >= MAX_EVALUATE_DISPLAY_ROWS)
                        {
                            try
                            {
                                selectString = info.Vendor.ConvertSelect(selectString + " top " + MAX_EVALUATE_DISPLAY_ROWS);
                                var tag2 = new ForEachTag((ForEachTag)tag);
                                tag2.setNode(selectString);
                                object forEach2 = this.datasourceProvider.RootNode.GetForEach(tag2, this.nodeStack);
                                ((DataTable)forEach2).TableName = tag2.toText();
                                readOnlyEvaluateResultsData.Result = forEach2;
                                return readOnlyEvaluateResultsData;
                            }
                            catch (Exception)
                            {
                                readOnlyEvaluateResultsData.RowCount = -1;
                            }
                        }
                    }
                    // The full select runs on the root of the tag's own data source. A DataTable
                    // result is named after the tag text for display.
                    object forEach = this.FindMatchingDataSource(tag.getAttribute("datasource")).RootNode.GetForEach((ForEachTag)tag, this.nodeStack);
                    if (forEach is DataTable)
                        ((DataTable)forEach).TableName = tag.toText();
                    readOnlyEvaluateResultsData.Result = forEach;
                    return readOnlyEvaluateResultsData;
                case 23: // case
                    readOnlyEvaluateResultsData.Result = ((DataSourceProvider)datasourceProvider).getRootNode().isCase((CaseTag)tag, nodeStack.ToArray(), null);
                    return readOnlyEvaluateResultsData;
                case 8: // if
                    readOnlyEvaluateResultsData.Result = nodeStack[nodeStack.Count - 1].isIf((IfTag)tag, nodeStack.ToArray(), null);
                    return readOnlyEvaluateResultsData;
                case 9: // import
                    readOnlyEvaluateResultsData.Result = ((DataSourceProvider)datasourceProvider).getRootNode().getImport((ImportTag)tag, nodeStack.ToArray(), MiscUtils.LocaleAsLocale, null);
                    return readOnlyEvaluateResultsData;
                case 10:
                case 24: // link
                    readOnlyEvaluateResultsData.Result = ((DataSourceProvider)datasourceProvider).getRootNode().getLink(tag, nodeStack.ToArray());
                    return readOnlyEvaluateResultsData;
                case 12: // out
                    // Bitmap output: no stream returns null. A stream that isn't byte-array based,
                    // or has fewer than 80 bytes available, is returned wrapped without
                    // inspection.
                    if (tag.getAttribute("type") == "BITMAP")
                    {
                        java.io.InputStream input = ((DataSourceProvider)datasourceProvider).getRootNode().getBitmap((OutTag)tag, nodeStack.ToArray(), null);
                        if (input == null)
                            return null;
                        if (!(input is java.io.ByteArrayInputStream) || input.available() < 80)
                        {
                            readOnlyEvaluateResultsData.Result = new DotNetInputStream(input);
                            return readOnlyEvaluateResultsData;
                        }
                        var baiput = (java.io.ByteArrayInputStream)input;
                        if (checkForOleImages)
                        {
                            // if this has an image in the form of an OLE document stream it won't work.
                            // strip the bytes in front of the image header.
                            var oleSearchByte = new byte[180];
                            // Peeks at the first 180 bytes and rewinds, so the full stream is
                            // still available for the copy or the wrapper below.
                            baiput.read(oleSearchByte, 0, 180);
                            baiput.reset();
                            string oleSearchValue = System.Text.Encoding.ASCII.GetString(oleSearchByte);
                            // Stripping only happens when the data neither contains "Exif" nor
                            // already starts with a known header. The first header found at an
                            // offset above zero wins.
                            if (!oleSearchValue.Contains("Exif") && !bitmapHeaders.Any(oleSearchValue.StartsWith))
                            {
                                foreach (var headerOn in bitmapHeaders)
                                {
                                    int start = oleSearchValue.IndexOf(headerOn);
                                    if (start <= 0)
                                        continue;

                                    if (headerOn == "BM" && start + 5 < oleSearchByte.Length)
                                    {
                                        // Reads the 4-byte little-endian size that follows the two
                                        // marker bytes. A match counts only if offset plus size is
                                        // within 128 of the bytes available. For example, at
                                        // offset 78 with size 10000 and 10078 bytes available, the
                                        // difference is 0 and the match is accepted.
                                        int bmSize = (oleSearchByte[start + 2] & 0xff) +
                                                    ((oleSearchByte[start + 3] & 0xff) << 8) +
                                                    ((oleSearchByte[start + 4] & 0xff) << 16) +
                                                    ((oleSearchByte[start + 5] & 0xff) << 24);

                                        // skip false positives where the bitmap size doesn't match the remaining data.
                                        if (Math.Abs(bmSize + start - baiput.available()) > 128)
                                            continue;
                                    }

                                    // Copies the whole stream and keeps only the bytes from the
                                    // header onwards.
                                    var imageBytes = new byte[input.available()];
                                    input.read(imageBytes);
                                    var imageTrunc = new byte[imageBytes.Length - start];
                                    System.Buffer.BlockCopy(imageBytes, start, imageTrunc, 0, imageTrunc.Length);
                                    readOnlyEvaluateResultsData.Result = new MemoryStream(imageTrunc);
                                    return readOnlyEvaluateResultsData;
                                }
                            }
                        }

                        readOnlyEvaluateResultsData.Result = new DotNetInputStream(input);
                        return readOnlyEvaluateResultsData;
                    }

                    // When the out refers to the innermost loop's var while that loop's level is
                    // iterating and the top node isn't, it lists the value for each row instead of
                    // one value. Formatted values are collected by stepping the stack with
                    // StackNext, then the stack is rewound with ResetStack. One value comes back
                    // as a string, more as an array. Any failure falls through to a single
                    // evaluation.
                    if (forEachTagsInScope.Count > 0)
                    {
                        try
                        {
                            // handle var=value
                            TagData tagForEach = forEachTagsInScope[forEachTagsInScope.Count - 1];
                            string attrForEach = tagForEach.Tag.getAttribute("var");
                            if (!string.IsNullOrEmpty(attrForEach) && nodeStack.Count >= 2)
                            {
                                string varSyntax = "${" + attrForEach + "}";
                                string varSyntax2 = "${" + attrForEach + ".";
                                if ((tag.getNode().IndexOf(varSyntax) != -1 || tag.getNode().IndexOf(varSyntax2) != -1)
                                        && nodeStack[nodeStack.Count - 1].getIterator() == null && nodeStack[nodeStack.Count - 2].getIterator() != null
                                        && ((BaseTag)nodeStack[nodeStack.Count - 2].getIterator().getTag()).getAttribute("var") == attrForEach)
                                {
                                    nodeStack[nodeStack.Count - 1].close();
                                    DataSourceIterator iterator = nodeStack[nodeStack.Count - 2].iterator((ForEachTag)tagForEach.Tag, nodeStack.ToArray());
                                    int numSkip = 0;
                                    var vals = new List<string>();
                                    DataSourceNode node = StackNext(nodeStack);
                                    while (node != null)
                                    {
                                        // Stops after 21 values and appends the "more" marker, so
                                        // a long loop isn't fully read.
                                        if (numSkip++ > 20)
                                        {
                                            vals.Add(GlobalStrings.DataSourceHandlerBase_More);
                                            readOnlyEvaluateResultsData.Result = vals.ToArray();
                                            return readOnlyEvaluateResultsData;
                                        }

                                        Object bob = node.getOut((OutTag)tag, nodeStack.ToArray(), locale, null);
                                        DataFormatter.Display disp = ((OutTag)tag).formatText(bob, null, locale, false, false);
                                        if (disp != null)
                                            bob = disp.getText();
                                        vals.Add(bob.ToString());
                                        node = StackNext(nodeStack);
                                    }
                                    ResetStack(nodeStack);
                                    if (vals.Count == 1)
                                        readOnlyEvaluateResultsData.Result = vals[0];
                                    else
                                        readOnlyEvaluateResultsData.Result = vals.ToArray();
                                    return readOnlyEvaluateResultsData;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Default out: evaluated on the main root and formatted with the user's
                    // locale; no display text gives an empty string.
                    Object obj = ((DataSourceProvider)datasourceProvider).getRootNode().getOut((OutTag)tag, nodeStack.ToArray(), locale, null);
                    DataFormatter.Display disp2 = ((OutTag)tag).formatText(obj, null, locale, false, false);
                    readOnlyEvaluateResultsData.Result = disp2 == null ? "" : disp2.getText();
                    return readOnlyEvaluateResultsData;
                case 11:
                case 21: // query
                    Object query = datasourceProvider.RootNode.GetQuery(tag, nodeStack);
                    if (query is DataTable)
                        ((DataTable)query).TableName = tag.toText();
                    readOnlyEvaluateResultsData.Result = query;
                    return readOnlyEvaluateResultsData;
                case 14: // set
                    readOnlyEvaluateResultsData.Result = datasourceProvider.RootNode.GetSet((SetTag)tag, nodeStack);
                    return readOnlyEvaluateResultsData;
            }
            return null;
        }

        /// <summary>
        /// Rewinds every iterating level to its first row. It first saves each level's iterator,
        /// then for each level with a child slot creates a fresh iterator on the same tag and puts
        /// its first node into the slot below.
        /// </summary>
        private void ResetStack(IList<DataSourceNode> stack)
        {
            // take apart all our iterators - save our state
            var iters = new List<DataSourceIterator>();
            foreach (DataSourceNode node in stack)
                iters.Add(node.getIterator());

            // reset each iterator
            for (int i = 0; i < stack.Count; i++)
            {
                DataSourceNode node = stack[i];
                DataSourceIterator iter = iters[i];
                if (iter != null && stack.Count > i + 1)
                {
                    DataSourceIterator iterNew = node.iterator(iter.getTag(), stack.ToArray());
                    stack[i + 1] = (DataSourceNode)iterNew.next();
                }
                else if (iter != null)
                    Trap.trap();
            }
        }

        /// <summary>
        /// Advances the stack to its next row, odometer style. It searches from the deepest
        /// iterating level upward for one with more rows and places that row in the slot below. If
        /// that isn't the deepest slot, it rebuilds the child level's iterator on the new node, and
        /// iTag += 2 with the loop's decrement resumes at that child to fetch its first row.
        /// Returns the new deepest node, or null when every level is exhausted.
        /// </summary>
        private DataSourceNode StackNext(List<DataSourceNode> stack)
        {
            var iters = new DataSourceIterator[stack.Count];
            for (int iSt = 0; iSt < stack.Count; iSt++)
                iters[iSt] = stack[iSt].getIterator();

            bool anyNext = false;
            for (int iTag = iters.Length - 1; iTag >= 0; iTag--)
            {
                DataSourceIterator iterOn = iters[iTag];
                if (iterOn == null || !iterOn.hasNext())
                    continue;

                anyNext = true;
                // The level below doesn't exist yet, so the stack grows by one.
                if (iTag + 1 == stack.Count)
                    stack.Add((DataSourceNode)iterOn.next());
                else
                {
                    stack[iTag + 1] = (DataSourceNode)iterOn.next();
                    DataSourceIterator iterNew = iters[iTag + 1];
                    if (iterNew != null)
                    {
                        DataSourceIterator i = stack[iTag + 1].iterator(iterNew.getTag(), stack.ToArray());
                        iters[iTag + 1] = i;
                    }
                }

                if (iTag == stack.Count - 2)
                    return stack[iTag + 1];
                iTag += 2;
            } // for

            // Something advanced but a refreshed child had no rows; the current top node is
            // returned.
            if (anyNext)
                return stack[stack.Count - 1];
            return null;
        } // StackNext

        /// <summary>
        /// given a select, get back the count of rows in the select
        /// </summary>
        /// <param name="select"></param>
        /// <returns></returns>
        public int EvaluateCount(string select)
        {
            try
            {
                var outTag = MakeOutTag(select, null, null);
                Object bob1 = ((DataSourceNode)datasourceProvider.RootNode).getOut(outTag, nodeStack.ToArray(), null, null);
                if (bob1.GetType().IsPrimitive)
                    return Convert.ToInt32(bob1);
            }
            catch (Exception)
            {
            }
            try
            {
                ForEachTag forEach = MakeForEachTag(select, null, null);
                Object bob = datasourceProvider.RootNode.GetForEach(forEach, nodeStack);
                var dataTable = bob as DataTable;
                if (dataTable != null) // ADO
                    return Convert.ToInt32(dataTable.Rows[0][0]);
                var navigatorArray = bob as XPathNavigator[]; // XML
                if (navigatorArray != null)
                    return navigatorArray.Length;
                Trap.trap();
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// returns an array of values for the select stored in [row][column] format
        /// </summary>
        /// <param name="select"></param>
        /// <param name="var">optional. if present filters on the variable's dataset fields</param>
        /// <returns></returns>
        public Object[][] EvaluateSelectAll(string select, TemplateVar var)
        {
            var forEachTag = MakeForEachTag(select, null, null);
            object bob = datasourceProvider.RootNode.GetForEach(forEachTag, nodeStack);
            var data = bob as DataTable;
            if (data != null) // ADO
            {
                var table = new object[data.Rows.Count][];
                int columns = data.Columns.Count;
                var supported = new bool[columns];

                // Determine type information for all the columns
                for (int iCol = 0; iCol < columns; iCol++)
                {
                    Type typeCol = data.Columns[iCol].DataType;
                    if (typeCol.IsPrimitive || (typeCol == typeof(string) || typeCol == typeof(DateTime) || typeCol == typeof(decimal)))
                        supported[iCol] = true;
                    else
                        Trap.trap();
                }

                for (int iRow = 0; iRow < table.Length; iRow++)
                {
                    table[iRow] = new object[columns];
                    for (int iCol = 0; iCol < columns; iCol++)
                    {
                        table[iRow][iCol] = supported[iCol] ? data.Rows[iRow][iCol]
                                : GlobalStrings.DataSourceHandlerBase_EvalNotSupported;
                    } // for
                } // for
                return table;
            }

            var xpathData = bob as XPathNavigator[]; // XML
            if (xpathData != null)
            {
                if (var == null)
                {
                    // Each row (result node) has one column.
                    var obValues = xpathData.Where(navOn => navOn.NodeType == XPathNodeType.Attribute
                            || navOn.NodeType == XPathNodeType.Element).Select(navOn => (object)XPathDataSource.GetNativeValue(navOn));
                    object[] values = obValues.ToArray();
                    var vals = new object[values.Length][];
                    for (int i = 0; i < values.Length; i++)
                    {
                        vals[i] = new object[1];
                        vals[i][0] = values[i];
                    }
                    return vals;
                }

                var tableVals = new List<object[]>();

                // Takes each dataset field from the variable.
                foreach (XPathNavigator xpathOn in xpathData)
                {
                    var row = new object[var.Dataset.Fields.Count];
                    for (int iCol = 0; iCol < var.Dataset.Fields.Count; iCol++)
                    {
                        var fieldOn = (XPathDatasetField)var.Dataset.Fields[iCol];
                        XPathNavigator nav = xpathOn.SelectSingleNode(fieldOn.Metadata.SubSelect);
                        if (nav != null)
                            row[iCol] = nav.TypedValue;
                    } // for
                    tableVals.Add(row);
                } // foreach

                return tableVals.ToArray();                      
            }

            // returns from a select that contains a union
            if (bob is List<LwTreeNode<object>>)
            {
                // A union result is one tree whose children are the rows; each row has one column
                // holding the child's value.
                var children = ((List<LwTreeNode<object>>)bob)[0].Children;
                var tableVals = new List<object[]>();
                foreach (LwTreeNode<object> child in children)
                {
                    tableVals.Add(new[] { child.Value });
                }
                return tableVals.ToArray();
            }

            Trap.trap();
            return null;
        }


        /// <summary>
        /// Evaluates the count select against an Xml data source and, if it returns more than 0, the allowed select.
        /// </summary>
        /// <param name="dsName">The Xml data source name.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="selectCount">The select to count as a valid row.</param>
        /// <param name="selectAllowed">The select to return results.</param>
        /// <returns>2D object array with the results of the 'allow' given the 'count' select rules.</returns>
        public static Object[][] EvaluateSelectAllowedXml(string dsName, string connectionString, string selectCount, string selectAllowed)
        {
            XmlDataSourceInfo dsInfo = new SaxonDataSourceInfo(connectionString, XmlDataSourceInfo.SCHEMA.none, null);
            return EvaluateSelectAllowed(dsInfo, dsName, selectCount, selectAllowed);
        }

        /// <summary>
        /// Evaluates allow rules given count select, if greater than 0, the allow select.  Returns the results.
        /// </summary>
        /// <param name="dsName"></param>
        /// <param name="description"></param>
        /// <param name="connStr"></param>
        /// <param name="vendorName"></param>
        /// <param name="factoryClass"></param>
        /// <param name="selectCount"></param>
        /// <param name="selectAllowed"></param>
        /// <returns></returns>
        public static Object[][] EvaluateSelectAllowedAdo(string dsName, string description, string connStr, string vendorName, string factoryClass, string selectCount, string selectAllowed)
        {
            var vendor = WrProviderFactories.CreateProvider(vendorName, description, factoryClass);
            var dsInfo = new AdoDataSourceInfo(vendor, connStr);
            return EvaluateSelectAllowed(dsInfo, dsName, selectCount, selectAllowed);
        }

        /// <summary>
        /// Builds a throwaway handler with no tags over the given source. The allowed select runs
        /// only when the count select gives more than zero. Returns null otherwise, including when
        /// the count failed with -1.
        /// </summary>
        private static Object[][] EvaluateSelectAllowed(IDataSourceInfo dsInfo, string dsName, string selectCount, string selectAllowed)
        {
            var profile = new DataSourceProfile(dsInfo, dsName, null);
            var handler = new DataSourceHandlerBase(new BaseTag[] { }, profile, null);

            int count = handler.EvaluateCount(selectCount);
            if (count > 0)
                return handler.EvaluateSelectAll(selectAllowed, null);
            return null;
        }

        /// <summary>
        /// True when the select returns any row. For a union result it is also true when the first
        /// node's value isn't the text "[Empty]", even with no children.
        /// </summary>
        public bool EvaluateRowExists(string select)
        {
            var forEachTag = MakeForEachTag(select, null, null);
            object bob = datasourceProvider.RootNode.GetForEach(forEachTag, nodeStack);
            var dataTable = bob as DataTable;
            if (dataTable != null) // ADO
            {
                return dataTable.Rows.Count > 0;
            }
            var xpathData = bob as XPathNavigator[]; // XML
            if (xpathData != null)
            {
                return xpathData.Length > 0;
            }

            // returns from a select that contains a union
            var children = bob as List<LwTreeNode<object>>;
            if (children != null)
            {
                return (children[0].Children.Count > 0)
                        || !children[0].Value.ToString().Equals("[Empty]");
            }

            Trap.trap();
            return false;
        }

        /// <summary>
        /// Determines if the given variable and value satisfy the 'allow' rules of the variable's dataset.
        /// </summary>
        /// <param name="dsName">The Xml data source name.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="selectItem">The select item, suitable for offering as the evaluate test.</param>
        /// <param name="varName">The variable name.</param>
        /// <param name="varValue">The variable value.</param>
        /// <returns>True if allowed, false if not.</returns>
        public static bool ValidateVariableXml(string dsName, string connectionString, string selectItem, string varName, string varValue)
        {
            XmlDataSourceInfo dsInfo = new SaxonDataSourceInfo(connectionString, XmlDataSourceInfo.SCHEMA.none, null);
            return ValidateVariable(dsInfo, dsName, selectItem, varName, varValue);
        }

        public static bool ValidateVariableAdo(string dsName, string description, string connStr, string vendorName, string factoryClass, string selectItem, string varName, string varValue)
        {
            var vendor = WrProviderFactories.CreateProvider(vendorName, description, factoryClass);
            var dsInfo = new net.obteren.arrow.datasource.ado.AdoDataSourceInfo(vendor, connStr);
            return ValidateVariable(dsInfo, dsName, selectItem, varName, varValue);
        }

        /// <summary>
        /// A tag of type 14 carrying the variable and its value is passed as the only template tag.
        /// The datasource attribute is added only when the profile has a name. Returns false
        /// without querying when selectItem is empty.
        /// </summary>
        private static bool ValidateVariable(IDataSourceInfo dsInfo, string dsName, string selectItem, string varName, string varValue)
        {
            var profile = new DataSourceProfile(dsInfo, dsName, null);

            java.util.Map m = new java.util.HashMap();
            m.put("var", varName);
            m.put("value", varValue);
            if (profile.Name.Length > 0)
                m.put("datasource", profile.Name);
            var tag = BaseTag.factory(14, m, 0, true);
            var tags = new BaseTag[] { tag };

            // The using block closes the handler and the profile's data source after the check.
            using (var handler = new DataSourceHandlerBase(tags, profile, null))
            {
                if (!string.IsNullOrEmpty(selectItem))
                    return handler.EvaluateRowExists(selectItem);
            }
            return false;
        }

        /// <summary>
        /// a call to the data source to return an object. Handles chart exceptions gracefully if the driver
        /// can use a chart without a query.
        /// </summary>
        /// <param name="select">the string for the select.</param>
        /// <param name="tag">the tag for the chart.</param>
        /// <param name="graph">the graph number.</param>
        /// <param name="chartSels">what selects we're displaying</param>
        /// <param name="numRows">number of rows this will return - only need to call this if value is -1 (unknown)</param>
        /// <returns>the object from the data source.</returns>
        public Object Evaluate(string select, ChartTag tag, int graph, ChartVarsEnabledFlag chartSels, out int numRows)
        {
            numRows = -1;

            var cloneStack = nodeStack.ToArray();
            try
            {
                var adoDataSourceInfo = profile.DataSourceInfo as AdoDataSourceInfo;
                if ((chartSels & ChartVarsEnabledFlag.SHOW_SERIES_VAR) != 0)
                {
                    string chartSelectSeries = tag.getAttribute(BaseTag.indexProperty("graph{0}-select", graph));
                    if (adoDataSourceInfo != null)
                        chartSelectSeries = adoDataSourceInfo.Vendor.ConvertSelect(chartSelectSeries + " top "
                                + (((chartSels & ChartVarsEnabledFlag.SHOW_DATA) != 0) ? MAX_ROWS_CHART_LEVEL : MAX_EVALUATE_DISPLAY_ROWS));
                    nodeStack = AddChartSelect("series", chartSelectSeries, tag.getDatasource(), nodeStack);
                }

                if ((chartSels & ChartVarsEnabledFlag.SHOW_DATA) != 0)
                {
                    string chartRowsSelectData = tag.getAttribute(BaseTag.indexProperty("graph{0}-rows-select", graph));
                    if (!string.IsNullOrEmpty(chartRowsSelectData))
                    {
                        Trap.trap(adoDataSourceInfo != null);
                        if (adoDataSourceInfo != null)
                            chartRowsSelectData = adoDataSourceInfo.Vendor.ConvertSelect(chartRowsSelectData + " top " + MAX_ROWS_CHART_LEVEL);
                        nodeStack = AddChartSelect("data", chartRowsSelectData, tag.getDatasource(), nodeStack);
                    }
                }

                //
                // handle ADO
                //
                var dsInfo2 = profile.DataSourceInfo as AdoDataSourceInfo;
                java.util.Map m = new java.util.HashMap();
                if (dsInfo2 != null)
                {
                    // limit queries that return at least MAX_EVALUATE_DISPLAY_ROWS rows
                    Match m1 = regexCount.Match(select);
                    // An aggregate at the start is assumed to yield one row, so it is neither
                    // counted nor limited.
                    if (m1.Success) // select count
                        numRows = 1;
                    else
                    {
                        numRows = GetNumberOfRows(select);
                        // At or above 1000 rows, a vendor-converted "top 1000" select is run
                        // instead; if that throws, the full select below runs and numRows becomes
                        // -1.
                        if (numRows >= MAX_EVALUATE_DISPLAY_ROWS)
                        {
                            try
                            {
                                select = dsInfo2.Vendor.ConvertSelect(select + " top " + MAX_EVALUATE_DISPLAY_ROWS);
                                m.put("select", select);
                                var for2 = new ForEachTag(m, false, 0, true);
                                return datasourceProvider.RootNode.GetForEach(for2, nodeStack);
                            }
                            catch (Exception)
                            {
                                numRows = -1;
                            }
                        }
                    }
                }

                // revert back to the original select for XML or if ADO errors
                m.put("select", select);
                var forEachTag = new ForEachTag(m, false, 0, true);
                return datasourceProvider.RootNode.GetForEach(forEachTag, nodeStack);
            }
            finally
            {
                // Closes only the nodes above the saved depth, i.e. those pushed by
                // AddChartSelect, before restoring the saved list.
                for (int i = nodeStack.Count - 1; i >= cloneStack.Length; i--)
                    nodeStack[i].close();
                nodeStack = cloneStack == null ? null : new List<DataSourceNode>(cloneStack);
            }
        }

        /// <summary>
        /// Counts the rows a select would return after the data source adjusts it. Returns -1 for
        /// anything that doesn't start with "select ", for a non-numeric result, or on any error.
        /// For ADO, a select that doesn't open with an aggregate is turned into a count query by
        /// the vendor, while "select count(...) ..." is run as it is.
        /// </summary>
        private int GetNumberOfRows(string select)
        {
            try
            {
                select = datasourceProvider.RootNode.AdjustSelect(select, nodeStack).Trim();
                string selectLower = select.ToLower();
                // get the query  "select " + count(*) + " from (" + query + ") my_temp_table"
                if (!selectLower.StartsWith("select "))
                    return -1;
                var info = profile.DataSourceInfo as AdoDataSourceInfo;
                if (info != null)
                {
                    // *HACK* see DRIVERS-1477 Regression in chart top N SQL server
                    // In summary - if an aggregate function appears in the first "words", then we assume it applies
                    // to the entire $series query, otherwise we wrap it.
                    Match matchCount = regexCount.Match(selectLower);
                    if (!matchCount.Success || matchCount.Index != 0)
                        select = info.Vendor.ConvertSelect(select + " count");
                }
                var tag = MakeOutTag(select, null, profile.Name);
                Object obj = ((DataSourceProvider)datasourceProvider).getRootNode().getOut(tag, nodeStack.ToArray(), this.locale, null);
                if (obj is java.lang.Number)
                    return ((java.lang.Number)obj).intValue();
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Pushes the first row of a chart select as a loop named varName. An empty select leaves
        /// the stack unchanged, and an empty result closes the iterator and pushes nothing.
        /// </summary>
        private static List<DataSourceNode> AddChartSelect(string varName, string select, string datasource, List<DataSourceNode> stack)
        {
            if (select.Length == 0) {
                return stack;
            }
            var forEachTag = MakeForEachTag(select, varName, datasource);
            DataSourceIterator iterator = stack[stack.Count - 1].iterator(forEachTag, stack.ToArray());
            if (iterator.hasNext())
                stack = PushStack(stack, (DataSourceNode)iterator.next());
            else
                iterator.close();
            return stack;
        }

        #region Mostly protected method(s)

        /// <summary>
        /// Get the data source node stack.  Used for chart additions
        /// </summary>
        /// <returns></returns>
        public DataSourceNode[] getDataSourceNodeStack()
        {
            return nodeStack.ToArray();
        }

        /// <summary>
        /// Returns the cached chart data, or reads it once from the top node under the lock. The
        /// data stays cached for every later tag until FlushChartCache, so a different chart tag
        /// gets the same data until then. Returns null when there is no main data source.
        /// </summary>
        public ChartDataSet GetChartData(ChartTag tag)
        {
            lock (this)
            {
                if (cacheChartData != null)
                    return cacheChartData;
                if (datasource == null)
                    return null;

                cacheChartData = nodeStack[nodeStack.Count - 1].getData(tag, nodeStack.ToArray(), MiscUtils.LocaleAsLocale);
            } // lock
            return cacheChartData;
        }

        /// <summary>
        /// Returns a copy of the chart with row limits added to graphs 0 to 19. It stops at the
        /// first graph whose select is missing or doesn't start with "select ". The series gets top
        /// 100 when a rows select exists, otherwise top 1000, and the rows select gets top 100.
        /// </summary>
        private static ChartTag AddTopNtoSelects(AdoDataSourceInfo adsiChart, ChartTag chartTag)
        {
            chartTag = new ChartTag(chartTag);
            for (int iGraph = 0; iGraph < 20; iGraph++)
            {
                string attributeSelect = chartTag.getAttribute(BaseTag.indexProperty("graph{0}-select", iGraph));
                if (string.IsNullOrEmpty(attributeSelect) || !attributeSelect.ToLower().Trim().StartsWith("select "))
                    break;

                // limit the chart series to MAX_ROWS_CHART_LEVEL if there is a rows select, otherwise to MAX_EVALUATE_DISPLAY_ROWS
                string selectRows = chartTag.getAttribute(BaseTag.indexProperty("graph{0}-rows-select", iGraph));
                bool hasSelectRows = !string.IsNullOrEmpty(selectRows);

                attributeSelect = adsiChart.Vendor.ConvertSelect(attributeSelect + " top " + (hasSelectRows ? MAX_ROWS_CHART_LEVEL : MAX_EVALUATE_DISPLAY_ROWS));
                chartTag.getAttributes().put(BaseTag.indexProperty("graph{0}-select", iGraph), attributeSelect);

                // limit the count of chart rows to MAX_ROWS_CHART_LEVEL
                if (hasSelectRows)
                {
                    selectRows = adsiChart.Vendor.ConvertSelect(selectRows + " top " + MAX_ROWS_CHART_LEVEL);
                    chartTag.getAttributes().put(BaseTag.indexProperty("graph{0}-rows-select", iGraph), selectRows);
                }
            }
            return chartTag;
        }

        /// <summary>
        /// Both helpers change the list in place and return the same list; PopStack also closes the
        /// node it removes.
        /// </summary>
        private static List<DataSourceNode> PushStack(List<DataSourceNode> stack, DataSourceNode node)
        {
            stack.Add(node);
            return stack;
        }

        private static List<DataSourceNode> PopStack(List<DataSourceNode> stack)
        {
            stack[stack.Count - 1].close();
            stack.RemoveAt(stack.Count - 1);
            return stack;
        }

        /// <summary>
        /// Builds a loop tag from a select; var and datasource are set only when not empty, so
        /// empty values leave the tag on its defaults.
        /// </summary>
        private static ForEachTag MakeForEachTag(string select, string var, string datasource)
        {
            var dataForEach = new java.util.HashMap();
            dataForEach.put("select", select);
            if (!string.IsNullOrEmpty(var))
                dataForEach.put("var", var);
            if (!string.IsNullOrEmpty(datasource))
                dataForEach.put("datasource", datasource);

            return new ForEachTag(dataForEach, false, 0, true);
        }

        private static OutTag MakeOutTag(string select, string var, string datasource)
        {
            var dataOut = new java.util.HashMap();
            dataOut.put("select", select);
            if (!string.IsNullOrEmpty(var))
                dataOut.put("var", var);
            if (!string.IsNullOrEmpty(datasource))
                dataOut.put("datasource", datasource);
            return new OutTag(dataOut, true, true);
        }

        #endregion

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Clears every scope list, closes chart results and all stack nodes from the top down,
        /// then closes the profile's data source. After this nodeStack is null, so the handler can
        /// no longer evaluate.
        /// </summary>
        public void Close()
        {
            switchesInScope.Clear();
            forEachTagsInScope.Clear();
            emptyForEachVariables.Clear();
            queriesInScope.Clear();
            setsInScope.Clear();

            if (chartSelectResults != null)
                chartSelectResults.close();

            if (profile != null)
            {
                if (nodeStack != null) {
                    for (int i = nodeStack.Count - 1; i >= 0; i--)
                        nodeStack[i].close();
                }
                nodeStack = null;
                profile.DataSourceInfo.Close();
            }
        }

        /// <summary>
        /// returns the list of queries, foreach, sets, and switches.
        /// </summary>
        public virtual TagData[] AllTags()
        {
            var queries = new List<TagData>();
            queries.AddRange(forEachTagsInScope);
            queries.AddRange(queriesInScope);
            queries.AddRange(setsInScope);
            queries.AddRange(switchesInScope);

            return queries.ToArray();
        }

    } // DataSourceHandlerBase
}
