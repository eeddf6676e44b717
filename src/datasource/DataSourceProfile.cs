/*
 * Holds one named data connection for a report template: an IDataSourceInfo plus a display name,
 * root path, global flag and schema flag. ToXml writes a profile element in one of two forms: a
 * global-name reference, or an inline vendor element whose full-type selects a
 * DataProviderFactory. Factory reads that element back through ReadProfileFromXml, which looks up
 * global names under a per-user registry key or builds the datasource from the vendor element,
 * converting layouts older than version 5. Factory then loops loading the base node and can test
 * the connection. Any failure can go to a BadDatasourceHandler, whose returned profile replaces
 * the failing one. CanConnect and ConnectionError record the outcome.
 */
using Kailua.net.obteren.utils;
using log4net;
using log4net.Core;
using Microsoft.Win32;
using System;
using System.Data;
using System.Data.Common;
using System.Security.Authentication;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.udt;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule.run;
using ElraNo.Resources;

namespace ElraNo.net.obteren.arrow.datasource
{
    /// <summary>
    /// Pairs an arbitrary data object with the text shown for it; ToString returns only the text,
    /// so lists display the label while keeping the object.
    /// </summary>
    public class VariableValuePair
    {

        public VariableValuePair(Object dataElement, String text)
        {
            DataElement = dataElement;
            Text = text;
        }
        public Object DataElement { get; private set; }
        public String Text { get; private set; }
        public override string ToString()
        {
            return Text;
        }

    }

    /// <summary>
    /// A datasource as it will be stored on an XML document.
    /// </summary>
    public class DataSourceProfile
    {
        /// <summary>
        /// string that identifies a datasource that is not named.
        /// </summary>
        public static String defaultDatasourceName = GlobalStrings.genEmptyStringDatasourceName;

        /// <summary>
        /// The actual datasource.
        /// </summary>
        IDataSourceInfo datasource;

        /// <summary>
        /// The name of the profile.
        /// </summary>
        protected String name;

        /// <summary>
        /// If datasource definition is part of document or separate (registry).
        /// </summary>
        bool isGlobal;

        /// <summary>
        /// The root path to use when traversing the datasource. May be a path within the datasource. "/"
        /// will be the root of the datasource.  Can be null or "" if there is no root path (profile is for
        /// current template only).
        /// </summary>
        protected String rootPath;

        /// <summary>
        /// Tells if a schema datasource or data (sample or live). Schema should be read schema only and data read/resultset, but not enforced. Would only be
        /// used for server.
        /// </summary>
        private bool schemaDatasource;


        /// <summary>
        /// Called with the failing profile's name, the profile, the exception and the document
        /// info. It returns a replacement profile, or null when the page should not be loaded.
        /// </summary>
        public delegate DataSourceProfile BadDatasourceHandler(String filename, DataSourceProfile prof, Exception ex, IDocumentInfo docInfo);

        /// <summary>
        /// A null name becomes "" so DisplayName and ToXml never see null. ReloadMetadata is
        /// forwarded to the datasource immediately.
        /// </summary>
        public DataSourceProfile(IDataSourceInfo datasource, String name, String rootPath)
        {
            this.datasource = datasource;
            this.name = name ?? "";
            this.rootPath = rootPath;
            schemaDatasource = false;
            ReloadMetadata();
        }

        /// <summary>
        /// Blank profile that ReadProfileFromXml fills in. The datasource is null here, so
        /// ReadProfileFromXml must assign one before using it.
        /// </summary>
        protected DataSourceProfile()
        {
            datasource = null;
            name = "";
            rootPath = "";
            schemaDatasource = false;
            ReloadMetadata();
        }

        /// <summary>
        /// Copies name and root path and duplicates the datasource, so src must have a non-null
        /// datasource. The copy is neither global nor a schema profile, and its metadata is not
        /// reloaded.
        /// </summary>
        public DataSourceProfile(DataSourceProfile src)
        {
            datasource = src.datasource.Duplicate();
            name = src.name;
            rootPath = src.rootPath;
            schemaDatasource = false;
        }

        /// <summary>
        /// Conversion from undefined datasource type to a standard one.
        /// </summary>
        /// <param name="dSource"></param>
        public DataSourceProfile(UdtDataSource dSource)
        {
            // Takes the name and a duplicated datasource from the UdtDataSource. Root path is
            // empty, so CalculateRootPath derives one.
            datasource = dSource.Datasource.Duplicate();
            name = dSource.Name;
            rootPath = string.Empty;
            schemaDatasource = false;
            ReloadMetadata();
        }


        /// <summary>
        /// The datasource info associated with this profile.
        /// </summary>
        public IDataSourceInfo DataSourceInfo { get { return datasource; } }

        /// <summary>
        /// The name to display for the profile in the UI.
        /// </summary>
        public String Name { get { return name; } set { name = value ?? ""; } }
        /// <summary>
        /// True if the datasource definition is defined outside of the document (registry) so all documents share it.
        /// </summary>
        public bool IsGlobal { get { return isGlobal; } set { isGlobal = value; } }


        /// <summary>
        /// The name to display in the UI.
        /// </summary>
        public String DisplayName { get { return name.Length > 0 ? name : defaultDatasourceName; } }
        /// <summary>
        /// The root path to use when traversing the datasource. May be a path within the datasource. "/"
        /// will be the root of the datasource.  Can be null or "" if there is no root path (profile is
        /// for current template only).
        /// </summary>
        public String RootPath { get { return rootPath; } set { rootPath = value; } }

        /// <summary>
        /// Checks if this profile requires saving.
        /// </summary>
        public bool IsDirty { get; set; }


        /// <summary>
        /// True if can make a valid connection to this datasource
        /// </summary>
        private bool _canConnect;
        /// <summary>
        /// Setting CanConnect always clears ConnectionError, so an error message must be assigned
        /// after CanConnect, as Factory does.
        /// </summary>
        public bool CanConnect { get { return _canConnect; } set { _canConnect = value; ConnectionError = null; } }
        public string ConnectionError { get; set; }

        /// <summary>
        /// Calculate the root path to this datasource.
        /// </summary>
        /// <returns></returns>
        public String CalculateRootPath(String templateDirectory)
        {
            // An explicit root path wins. Otherwise the path comes from an XML datasource's Url or
            // from an ADO server name that contains a dot.
            if (!String.IsNullOrEmpty(rootPath))
                return rootPath;
            String path = null;

            try
            {
                if (datasource is XmlDataSourceInfo)
                    path = ((XmlDataSourceInfo)datasource).Url;
                else if (datasource is AdoDataSourceInfo)
                {
                    AdoDataSourceInfo ads = (AdoDataSourceInfo)datasource;
                    // if there is no dot, its a local connection (our access file) - no need to try to figure out path
                    if (ads.Server.Name.IndexOf('.') != -1)
                        path = ads.Server.Name;
                }

                // No path could be derived, so the template directory is used.
                if (string.IsNullOrEmpty(path))
                    return templateDirectory;

                // Example: Url "data\orders.xml" with templateDirectory "C:\t" combines to
                // "C:\t\data\orders.xml", and GetDirectoryName gives "C:\t\data". That is returned
                // if it exists, otherwise "C:\t".
                if (!FileUtils.IsPathRooted(path))
                    path = FileUtils.CombineFullPath(templateDirectory, path);
                path = FileUtils.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(path) && !FileUtils.DirectoryExists(path))
                    return templateDirectory;
                return path;
            }
            catch (Exception )
            {
            }

            // Reached only when a step above throws, so callers get null rather than the template
            // directory.
            return null;
        }

        /// <summary>
        /// The whole datasource in a javascript friendly form.
        /// </summary>
        public BaseNode Root
        {
            get
            {
                // Builds the node tree anew on every get, so callers that reuse it should keep the
                // result.
                return datasource.BuildNodes(null);
            }
        }




        /// <summary>
        /// Tells if a schema datasource or data (sample or live). Schema should be read schema only and data read/resultset, but not enforced. Would only be
        /// used for server.
        /// </summary>
        public bool SchemaDatasource
        {
            get
            {
                return schemaDatasource;
            }
        }

        /// <summary>
        /// Reset the datasource connection.
        /// </summary>
        public void ResetConnection()
        {
            if (datasource != null)
                datasource.ResetConnection();
        }


        /// <summary>
        /// Reload the metadata of the datasource.
        /// </summary>
        public void ReloadMetadata()
        {
            if (datasource != null)
                datasource.ReloadMetadata();
        }
        /// <summary>
        /// The name to use in the UI.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return DisplayName;
        }


        /// <summary>
        /// Save the profile as xml. Save a node or root.
        /// </summary>
        /// <param name="xmlWriter">The xml stream to write to.</param>
        /// <param name="rootdirectory">The root of the directory if this tag needs to save a directory.</param>
        /// <param name="includeSchema">If true, include the schema.</param>
        virtual public void ToXml(XmlWriter xmlWriter, String rootdirectory, bool includeSchema)
        {
            // Global profiles write only global-name, because their definition lives in the
            // registry. Inline profiles write the vendor element whose full-type Factory later
            // uses to find the connector.
            xmlWriter.WriteStartElement("profile");

            if (isGlobal)
                xmlWriter.WriteAttributeString("global-name", name);
            else
            {
                xmlWriter.WriteAttributeString("name", name); // not required
                xmlWriter.WriteAttributeString("root-path", rootPath);
                if (schemaDatasource)
                    xmlWriter.WriteAttributeString("schema", "true");
                xmlWriter.WriteStartElement("vendor");
                xmlWriter.WriteAttributeString("full-type", datasource.Factory.UniqueName);
                datasource.ToXml(xmlWriter, rootdirectory, true);
                xmlWriter.WriteEndElement();
            }
            // Both branches close the profile element. With includeSchema, the node tree from Root
            // is written first, so it ends up as a child of profile.
            if (!includeSchema)
                xmlWriter.WriteEndElement();
            else
            {
                Root.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
        }


        /// <summary>
        /// Load a datasource from the node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="rootdirectory"></param>
        /// <param name="ver"></param>
        /// <param name="updateProfile">false if this datasource info was saved in old style.</param>
        /// <returns></returns>
        public static DataSourceProfile Factory(XmlElement node, String rootdirectory, int ver, ref bool updateProfile,
            bool testConnection, BadDatasourceHandler HandleBadDatasource, IOpenDatasourceStatus status, IDocumentInfo docInfo)
        {

            // Null means a bad-datasource handler chose not to load the page.
            DataSourceProfile profile = ReadProfileFromXml(node, rootdirectory, ver, ref updateProfile, testConnection, HandleBadDatasource, docInfo);
            if (profile == null) // page not to be loaded
                return null;
            // Read again because its full-type picks the factory that builds the base node from
            // the profile XML.
            XmlElement ve = VendorNodeFromProfileNode(node, ver);
            // If profile is not connected (i.e. Allowed to get ProfileException to handle), get root now
            int getBaseNodeCount = 0;
            // Loops until the datasource reports a base node. Each pass builds the base node from
            // the profile element, loads it, reports status, and tests the connection if asked.
            while (!profile.datasource.HasBaseNode)
            {
                try
                {
                    var factory = DataProviderFactory.GetFactory(ve.GetAttribute("full-type"));
                    if (factory == null)
                        throw new System.ApplicationException("Unknown datasource type " + ve.GetAttribute("full-type"));
                    BaseNode info = factory.CreateBaseNodeFromXml(node, profile.datasource); // datasources must have none zero ver when not connected
                    profile.datasource.LoadBaseNode(info);
                    if (status != null)
                    {
                        status.SetProfileName(profile.DisplayName);
                        status.SetDatasourceConnectionString(profile.DataSourceInfo.ConnectionInfo);
                    }
                    // A failed test is wrapped in ProfileException so the catch below can hand
                    // this profile to the handler.
                    if (testConnection)
                        if (!profile.datasource.CanConnect(status)) // schema profiles shouldn't connect anyway.
                            throw new ProfileException(profile);

                    // Also set when no test was requested, so true here means loading succeeded,
                    // not that a connection was tried.
                    profile.CanConnect = true;
                    if (info == null) // null base node may indicate test/synchronous processing
                        return profile;
                    // The post-increment compares the old count. Passes one to six see 0 to 5 and
                    // continue, and the seventh pass returns null.
                    if (getBaseNodeCount++ > 5)
                        return null;
                    if (status != null && status.IsCancelled)
                        return null;
                }
                catch (Exception ex)
                {
                    // updateProfile tells the caller the stored profile should be rewritten.
                    // Without a handler, the original exception propagates.
                    updateProfile = true;
                    profile.CanConnect = false;
                    if (HandleBadDatasource == null)
                        throw;
                    if (ex is ProfileException)
                        profile = ((ProfileException)ex).Profile;
                    // A non-null replacement is returned as connectable. On null, the original
                    // profile is kept with CanConnect false.
                    DataSourceProfile newProf = HandleBadDatasource(profile.Name, profile, ex, docInfo);
                    if (newProf != null)
                    {
                        newProf.CanConnect = true;
                        return newProf;
                    }
                    else
                    {
                        profile.CanConnect = false;
                        // Must follow the CanConnect assignment, whose setter clears
                        // ConnectionError.
                        profile.ConnectionError = ex.Message;
                        return profile;
                    }
                }
            }

            return profile;
        }
        /// <summary>
        ///  Load new profile from xml
        /// </summary>
        /// <param name="node"></param>
        /// <param name="rootdirectory"></param>
        /// <param name="ver">version profile was saved</param>
        /// <param name="updateProfile"></param>
        /// <returns> new profile, either new DataSourceProfile or one of inheritors</returns>
        public static DataSourceProfile ReadProfileFromXml(XmlElement node, String rootdirectory, int ver, ref bool updateProfile, bool testConnection, BadDatasourceHandler HandleBadDatasource, IDocumentInfo docInfo)
        {
            // Starts from the blank profile. The vendor element is resolved before the global
            // check, and for versions before 5 that resolution can throw on an unknown vendor
            // attribute.
            DataSourceProfile profile = new DataSourceProfile();
            XmlElement ve = VendorNodeFromProfileNode(node, ver);
            // A non-empty global-name means the definition is stored under a current-user registry
            // key. OpenSubKey yields null when the key is missing, and ReadRegistryProfile handles
            // that case.
            String globalName = node.GetAttribute("global-name").Trim();
            if (!string.IsNullOrEmpty(globalName))
            {
                //1. read node from registry
                using (var registryKey = Registry.CurrentUser.OpenSubKey("Software\\Obteren Studios\\Auto Tag\\GlobalData"))
                {
                    try
                    {
                        // Any failure, including a missing key or entry, goes to the handler under
                        // the global name. A null reply aborts the load, and without a handler the
                        // exception propagates.
                        profile = ReadRegistryProfile(rootdirectory, ref updateProfile, testConnection, HandleBadDatasource, registryKey, profile, globalName, docInfo);
                    }
                    catch (Exception ex)
                    {
                        if (HandleBadDatasource == null)
                            throw;
                        if (ex is ProfileException)
                            profile = ((ProfileException)ex).Profile;
                        profile = HandleBadDatasource(globalName, profile, ex, docInfo);
                        if (profile == null) // page not to be loaded
                            return null;

                    }
                }
            }
            else
            {
                // Inline profiles need a vendor element. A null here means a version-5 profile
                // without one, or an old XML profile without an xml child.
                if (ve == null)
                    throw new System.ApplicationException("Unknown datasource type");
                profile.isGlobal = false;
                try
                {
                    // A missing connector raises DataProviderException. The catch logs it and
                    // rethrows it, because no datasource can be built.
                    var fctry = DataProviderFactory.GetFactory(ve.GetAttribute("full-type"));
                    if (fctry == null)
                        throw new DataProviderException(ve.GetAttribute("full-type"), DataProviderException.PROBLEM.NO_CONNECTOR);
                    profile.datasource = fctry.CreateDatasourceFromXml(ve, rootdirectory);
                }
                catch (Exception ex)
                {

                    Auditor.LogWarn(EventWrapper.EVENT_SOURCE.AUTO_TAG, Auditor.MODULE.DATASOURCE, Auditor.OPERATION.INIT, String.Format("Trying to get factory {0}", ve.GetAttribute("full-type")), ex);
                    if (ex is DataProviderException)// connector not found
                        throw;
                    // Other construction failures fall back to CreateDatasource on the vendor
                    // element, so the handler receives a profile it can show by name.
                    updateProfile = true;
                    var factory = DataProviderFactory.GetFactory(ve.GetAttribute("full-type"));
                    if (factory == null) // connector not found -> older version; critical error
                        throw new DataProviderException(ve.GetAttribute("full-type"), DataProviderException.PROBLEM.NO_CONNECTOR);
                    profile.datasource = factory.CreateDatasource(ve);
                    if (HandleBadDatasource == null)
                        throw;
                    if (ex is ProfileException)
                        profile = ((ProfileException)ex).Profile;
                    //set name to display into error handler
                    if (node.HasAttribute("name"))
                        profile.name = node.GetAttribute("name");
                    profile = HandleBadDatasource(profile.Name, profile, ex, docInfo);
                    if (profile == null) // page not to be loaded
                        return null;
                }
                // Whatever profile survives, including a handler's replacement, takes its name
                // from this node. It takes the root path when non-empty, and the schema flag, from
                // here too.
                profile.name = node.GetAttribute("name");
                String rootpath = node.GetAttribute("root-path");
                if (!String.IsNullOrEmpty(rootpath))
                    profile.rootPath = rootpath;
                rootpath = node.GetAttribute("schema");
                // GetAttribute returns "" for a missing attribute, so only an exact "true" marks a
                // schema profile.
                if (rootpath != null && rootpath == "true")
                    profile.schemaDatasource = true;
                else
                    profile.schemaDatasource = false;
            }
            //bad profile handler doesnt return null, otherwise would crash before this point
            if (HandleBadDatasource != null)
            {
                //for bad profile with no data
                if (!profile.DataSourceInfo.HasConnectionInfo)
                    if ((profile = HandleBadDatasource(profile.Name, profile, profile.DataSourceInfo.Error, docInfo)) == null) // page not to be loaded
                        return null;
                //for bad profile with no credentials
                if (profile.DataSourceInfo.Credentials.IncompleteCredentials)
                    if ((profile = HandleBadDatasource(profile.Name, profile, profile.DataSourceInfo.Error, docInfo)) == null) // page not to be loaded
                        return null;
            }

            // Before this point, a handler, when given, is offered a profile that lacks connection
            // info and then one with incomplete credentials, each time on the profile last
            // returned. FromXml then lets subclasses read their extra data into the final profile.
            profile.FromXml(node);

            return profile;
        }

        /// <summary>
        /// A found key yields a profile built by Factory from the stored XML. A missing key always
        /// throws, so the caller's catch decides what happens.
        /// </summary>
        private static DataSourceProfile ReadRegistryProfile(String rootdirectory, ref bool updateProfile, bool testConnection, BadDatasourceHandler HandleBadDatasource, RegistryKey key, DataSourceProfile profile, String globalName, IDocumentInfo docInfo)
        {
            if (key != null)
            {
                profile.Name = globalName;
                // Drops the first two characters and the last, then trims. A 10-character name
                // gives characters 2 to 8. Names shorter than 3 characters make Substring throw.
                String gname = globalName.Substring(2, globalName.Length - 3).Trim();
                String info = (String)key.GetValue(gname);
                if (info == null)
                    throw new System.ApplicationException(String.Format("The global datasource {0} info is not in the registry.", globalName));
                XmlDocument doc = new XmlDocument();
                // The stored value is a whole profile document. Factory is called as version 6
                // with no handler, status or document info, so every failure reaches the catch in
                // ReadProfileFromXml.
                doc.LoadXml(info);
                if (doc.DocumentElement != null)
                {
                    var prNode = (XmlElement)doc.DocumentElement.SelectSingleNode("/profile");
                    profile = Factory(prNode, rootdirectory, 6, ref updateProfile, testConnection, null, null, null); //ex will be caught outside
                }
                // Set after Factory, because the inline read path resets isGlobal to false.
                profile.isGlobal = true;
            }
            else
            {
                profile.Name = globalName;
                // Without a handler, a ProfileException carrying the named profile is thrown, and
                // the caller rethrows it. With a handler, the ApplicationException sends the
                // handler this blank profile under the global name.
                if (HandleBadDatasource == null)
                    throw new ProfileException(profile);
                throw new System.ApplicationException(String.Format("The global datasource {0} info is not in the registry.", globalName));
            }

            return profile;
        }

        private static XmlElement VendorNodeFromProfileNode(XmlElement node, int ver)
        {
            // Version 5 and later store a vendor child element. Older versions are converted to
            // that shape.
            if (ver >= 5)
                return (XmlElement)node["vendor"];
            else
                return ReadLegacyVendorXml(node);

        }

        /// <summary>
        /// Builds a version-5-style vendor element from the older vendor attribute. XML maps to
        /// XmlDataSourceInfo using the xml child's url. SQLSERVER maps to AdoDataSourceInfo on
        /// System.Data.SqlClient using the jdbc child's server and database. Values are
        /// HTML-encoded so quotes or ampersands cannot break the attribute text.
        /// </summary>
        private static XmlElement ReadLegacyVendorXml(XmlElement node)
        {
            XmlElement valRet = null;
            //4.2 and earlier
            String vendor = node.GetAttribute("vendor");
            if (vendor == "XML")
            {
                XmlElement n = (XmlElement)node.SelectSingleNode("./xml");
                // Without an xml child the result stays null, and ReadProfileFromXml reports an
                // unknown datasource type.
                if (n != null)
                {
                    String url = n.GetAttribute("url");
                    XmlDocument vendorDoc = new XmlDocument();
                    vendorDoc.LoadXml(String.Format("<vendor full-type='XmlDataSourceInfo' windows-identity='true' url='{0}'/>", System.Web.HttpUtility.HtmlEncode(url)));
                    valRet = (XmlElement)vendorDoc.SelectSingleNode("/vendor");
                }
            }
            else if (vendor == "SQLSERVER")
            {
                XmlElement n = (XmlElement)node.SelectSingleNode("./jdbc");
                String server = (n != null) && n.HasAttribute("server") ? n.GetAttribute("server") : "";
                String database = (n != null) && n.HasAttribute("database") ? n.GetAttribute("database") : "";
                XmlDocument vendorDoc = new XmlDocument();
                // Empty values leave their attribute out entirely. For example, server "db1" with
                // no database gives provider-class plus server='db1' only. The {1} placeholder
                // still formats when {0} is absent.
                vendorDoc.LoadXml(String.Format("<vendor full-type='AdoDataSourceInfo' windows-identity='true' provider-class='System.Data.SqlClient'" + (server.Length == 0 ? "" : " server='{0}' ") + (database.Length == 0 ? "" : " database='{1}'") + "/>", System.Web.HttpUtility.HtmlEncode(server), System.Web.HttpUtility.HtmlEncode(database)));
                valRet = (XmlElement)vendorDoc.SelectSingleNode("/vendor");
            }
            else
                throw new System.ApplicationException("Unknown ver 4.x datasource type " + vendor);

            return valRet;

        }


        /// <summary>
        /// Load this node from XML that was generated with ToXml.
        /// </summary>
        /// <param name="node">The top node of the profile generated by ToXml.</param>
        virtual protected void FromXml(XmlElement node)
        {
        }
    }
}
