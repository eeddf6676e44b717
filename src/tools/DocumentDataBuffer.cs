namespace ElraNo.net.obteren.arrow.tools
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using ICSharpCode.SharpZipLib.Zip.Compression;
    using Kailua.net.obteren.utils;
    using ElraNo.net.obteren.arrow.datasource;
    using ElraNo.net.obteren.arrow.interfaces;
    using ElraNo.net.obteren.arrow.schedule;
    using ElraNo.net.obteren.arrow.utils;
    using global::net.obteren.api.csharp;
    
    
    /// <summary>
    /// Methods for load and save document data to/from a buffer or file.
    /// </summary>
    public class DocumentDataBuffer
    {
        private static readonly System.Text.Encoding utf8NoBOM = new System.Text.UTF8Encoding(false);

        private DocumentDataBuffer()
        {
        }

        public static TemplateVar[] LoadVariables(string buffer)
        {
            System.Xml.XmlDocument newXml = UuencodeToXml(buffer);
            if (newXml == null)
            {
                return null;
            }

            System.Xml.XmlElement bear = (System.Xml.XmlElement)newXml.SelectSingleNode("/bear");
            return TemplateVar.FromXml(bear).ToArray();
        }

        /// <summary>
        /// Load the profiles we savedin the doc.
        ///
        /// NOTE: only 100% valid for DatasourceType.DTT_Basic and DTT_BizObjects!
        /// </summary>
        /// <param name="buffer">Data previously written with SaveProfileToDoc.</param>
        /// <param name="docFileName">Name of template file for datasources that are files and use relative paths; need this to resolve them. null if template is a buffer.</param>
        /// <param name="updateProfile">set to true if loading data is the older format. </param>
        /// <param name="HandleBadDatasource">Called if a datasource cannot be reestablished. null if cannot interact with user while processing.</param>
        /// <param name="status">Called while file system items are verified.</param>
        /// <param name="docInfo">interface to document in host application.</param>
        /// <returns>False if the buffer data was in an old format; caller must reload the datasource data from XML before writing document.</returns>
        public static DocGlobal LoadProfiles(String buffer, String docFileName, ref bool updateProfile, DataSourceProfile.BadDatasourceHandler HandleBadDatasource, IOpenDatasourceStatus status, IDocumentInfo docInfo)
        {
            System.Xml.XmlDocument newXml = UuencodeToXml(buffer);
            if (newXml == null)
            {
                return null;
            }

            DocGlobal docData = LoadFromXml(newXml, docFileName, ref updateProfile, HandleBadDatasource, status, docInfo);
            return docData;
        }

        public static System.Xml.XmlDocument UuencodeToXml(String buffer)
        {
            if (String.IsNullOrEmpty(buffer))
            {
                return null;
            }

            byte[] data;
            int categ = buffer.IndexOf('>');
            int clen = buffer.IndexOf(':');
            if (buffer[0] != '<' || categ == -1 || clen > 25 || categ > clen + 22 || clen == -1 || clen > categ)
            {
                throw new ApplicationException("Reading Obteren metadata from template - unknown data format");
            }

            long len = Convert.ToInt64(buffer.Substring(clen + 1, categ - clen - 1));
            try
            {
                // sometimes extra stuff gets appended (like " Report1")- terminate data at trailing equal list (if any)
                string bufdata = buffer.Substring(categ + 1);
                int last = bufdata.LastIndexOf('=');
                if (last != -1)
                {
                    bufdata = bufdata.Substring(0, last + 1);
                }
                else if ((last = bufdata.IndexOf("Report")) != -1)
                {
                    Trap.trap();
                    bufdata = bufdata.Substring(0, last).Trim();
                }
                else if ((last = bufdata.IndexOf("Created")) != -1)
                {
                    bufdata = bufdata.Substring(0, last).Trim();
                }

                data = Convert.FromBase64String(bufdata);
            }
            catch (FormatException fe)
            {
                Trap.trap();
                throw new ApplicationException("Reading Obteren metadata from template - data is truncated (length = " + buffer.Length + ")", fe);
            }

            int unpackedLen = 0;
            MemoryStream unpacked = new MemoryStream();
            try
            {
                Inflater inf = new Inflater();
                inf.SetInput(data);
                byte[] chunk = new Byte[Math.Min(len, 8192L)];
                while (unpackedLen < len)
                {
                    int len2 = inf.Inflate(chunk, 0, (int)Math.Min(chunk.Length, len - unpackedLen));
                    if (len2 == 0)
                    {
                        break;
                    }

                    unpacked.Write(chunk, 0, len2);
                    unpackedLen += len2;
                }
            }
            catch (Exception e)
            {
                Trap.trap();
                throw new ApplicationException("Reading Obteren metadata from template - decompression failed (offset = " + unpackedLen + ")", e);
            }

            String xml = utf8NoBOM.GetString(unpacked.GetBuffer(), 0, unpackedLen);
            System.Xml.XmlDocument newXml = new System.Xml.XmlDocument();
            newXml.XmlResolver = null;
            newXml.LoadXml(xml);
            return newXml;
        }

        /// <summary>
        /// Load the profiles we savedin the file (xml sidecar).
        ///
        /// NOTE: only 100% valid for DatasourceType.DTT_Basic and DTT_BizObjects!
        /// </summary>
        /// <param name="file">Stream to read data in from.</param>
        /// <param name="docFileName">Name of template file for datasources that are files and use relative paths; need this to resolve them. null if template is a buffer.</param>
        /// <param name="updateProfile">set to true if loading data is the older format. </param>
        /// <param name="HandleBadDatasource">Called if a datasource cannot be reestablished. null if cannot interact with user while processing.</param>
        /// <returns>False if the buffer data was in an old format; caller must reload the datasource data from XML before writing document.</returns>
        public static DocGlobal LoadProfileFromDisk(Stream file, String docFileName, ref bool updateProfile, DataSourceProfile.BadDatasourceHandler HandleBadDatasource)
        {
            System.Xml.XmlDocument newXml = new System.Xml.XmlDocument();
            newXml.XmlResolver = null;
            newXml.Load(file);
            return LoadFromXml(newXml, docFileName, ref updateProfile, HandleBadDatasource, null, null);
        }

        /// <summary>
        /// Load in an XML buffer (as built by DocToXml).
        /// </summary>
        /// <param name="xml">XML data previously built by DocToXml.</param>
        /// <param name="docFileName">Name of template file for datasources that are files and use relative paths; need this to resolve them. null if template is a buffer.</param>
        /// <param name="updateProfile">set to true if loading data is the older format. </param>
        /// <param name="HandleBadDatasource">Called if a datasource cannot be reestablished. null if cannot interact with user while processing.</param>
        /// <param name="status">Called while file system items are verified.</param>
        /// <param name="docInfo">interface to document in host application.</param>
        /// <returns>False if the buffer data was in an old format; caller must reload the datasource data from XML before writing document.</returns>
        private static DocGlobal LoadFromXml(System.Xml.XmlNode xml, String docFileName, ref bool updateProfile, DataSourceProfile.BadDatasourceHandler HandleBadDatasource, IOpenDatasourceStatus status, IDocumentInfo docInfo)
        {
            System.Xml.XmlElement bear = (System.Xml.XmlElement)xml.SelectSingleNode("/bear");
            if (bear == null)
            {
                throw new ApplicationException("Saved metadata doesn't match XML schema");
            }

            string version = bear.GetAttribute("version");
            int majorRev = Convert.ToInt32(version.Substring(0, version.IndexOf('.')));
            string val = bear.GetAttribute("var-number");
            int intVal = 1;
            if (!String.IsNullOrEmpty(val))
            {
                Int32.TryParse(val, out intVal);
            }

            val = bear.GetAttribute("refresh-seconds");
            int refreshSeconds = -1;
            if (!String.IsNullOrEmpty(val))
            {
                Int32.TryParse(val, out refreshSeconds);
            }

            String dir = (docFileName == null) ? null : FileUtils.GetDirectoryName(docFileName);
            DataSourceProfileCollection profiles = DataSourceProfileCollection.FromXml(bear, dir, majorRev, ref updateProfile, HandleBadDatasource, status, docInfo);
            List<FileUtils.ConnectInfo> rdlFiles = new List<FileUtils.ConnectInfo>();
            System.Xml.XmlNodeList nl = bear.SelectNodes("./rdlfiles/file");
            if (nl != null)
            {
                foreach (System.Xml.XmlElement el in nl)
                {
                    String url = FileUtils.CombineFullPath(dir, el.InnerText);
                    if (!el.HasAttribute("connect-mode"))
                    {
                        rdlFiles.Add(new FileUtils.ConnectInfo(url));
                    }
                    else
                    {
                        FileUtils.CONNECT_MODE mode = (FileUtils.CONNECT_MODE)Enum.Parse(typeof(FileUtils.CONNECT_MODE), el.GetAttribute("connect-mode"));
                        String username = el.HasAttribute("username") ? el.GetAttribute("username") : null;
                        String password = el.HasAttribute("password") ? el.GetAttribute("password") : null;
                        if (el.HasAttribute("password-encrypted"))
                        {
                            password = MiscUtils.DecryptCredentials(el.GetAttribute("password-encrypted"))?.Password;
                        }
                        rdlFiles.Add(new FileUtils.ConnectInfo(url, mode, username, password));
                    }
                }
            }

            TemplateVar[] docVars = TemplateVar.FromXml(bear).ToArray();
            return new DocGlobal(intVal, refreshSeconds, profiles, rdlFiles, docVars);
        }

        /// <summary>
        /// Save the profiles we use to a doc using the metadata sidecar file.
        /// </summary>
        /// <param name="docData">Document data to save.</param>
        /// <param name="docFileName">Name of template file for datasources that are files and use relative paths; need this to resolve them. null if template is a buffer.</param>
        /// <returns>null if nothing worth saving; else text to be saved.</returns>
        public static String SaveProfileToDoc(DocGlobal docData, String docFileName)
        {
            byte[] data;
            long origLen;
            using (MemoryStream xdoc = DocToXml(docData, docFileName))
            {
                if (xdoc == null)
                {
                    return null;
                }

                data = xdoc.GetBuffer();
                origLen = xdoc.Length;
            }

            Deflater deflater = new Deflater();
            deflater.SetInput(data);
            deflater.Finish();

            // Compress the data
            data = new Byte[data.Length];
            int count = 0;
            while (true)
            {
                int len = deflater.Deflate(data, count, data.Length - count);
                Trap.trap(count != 0 && len != 0);
                if (len == 0)
                {
                    break;
                }

                count += len;
            }

            // and turn it into a string we can store in the archive
            return "<" + OptionsServer.AssmVersion + ":" + origLen + ">" + Convert.ToBase64String(data, 0, count);
        }

        /// <summary>
        /// Save the profiles we use to a file (xml sidecar).
        /// </summary>
        /// <param name="docData">Document data to save.</param>
        /// <param name="docFileName">Name of template file for datasources that are files and use relative paths; need this to resolve them. null if template is a buffer.</param>
        /// <param name="file">Stream to save to.</param>
        public static void SaveProfileToDisk(DocGlobal docData, String docFileName, Stream file)
        {
            using (MemoryStream xdoc = DocToXml(docData, docFileName))
            {
                if (xdoc == null)
                {
                    return;
                }

                Trap.trap();
                file.Write(xdoc.GetBuffer(), 0, (int)xdoc.Length);
            }
        }

        /// <summary>
        /// Generate an XML document from the data passed in.
        /// </summary>
        /// <param name="docData">Document data to save.</param>
        /// <param name="docFileName">Name of template file for datasources that are files and use relative paths; need this to resolve them. null if template is a buffer.</param>
        /// <returns>Stream for data or null if nothing to save.</returns>
        private static MemoryStream DocToXml(DocGlobal docData, String docFileName)
        {
            if (docData.AllDataSources.Count == 0 && docData.RdlFiles.Count == 0 && docData.TemplateVars.Length == 0)
            {
                return null;
            }

            MemoryStream ms = new MemoryStream();
            System.Xml.XmlWriter xw = new System.Xml.XmlTextWriter(ms, utf8NoBOM);
            xw.WriteStartDocument();
            xw.WriteStartElement("bear");
            xw.WriteAttributeString("version", OptionsServer.AssmVersion);
            xw.WriteAttributeString("var-number", Convert.ToString(docData.VarNumber));
            xw.WriteAttributeString("refresh-seconds", Convert.ToString(docData.RefreshSeconds));
            if (String.IsNullOrEmpty(docFileName))
            {
                docFileName = null;
            }
            else
            {
                // no point storing paths for embedded BLOBs, since there is nothing saved on disk and cannot have Excel or WDReport resolve paths
                if (FileUtils.GetFilesystemType(docFileName) == FileUtils.FilenameType.FILE || FileUtils.GetFilesystemType(docFileName) == FileUtils.FilenameType.URL)
                {
                    // a URL is kept as it is: it has no full path and File.Exists cannot find it
                    docFileName = FileUtils.FullPath(docFileName);
                    docFileName = FileUtils.IsURL(docFileName) || File.Exists(docFileName) ? FileUtils.GetDirectoryName(docFileName) : null;
                }
                else
                {
                    docFileName = null;
                }
            }

            docData.AllDataSources.ToXml(xw, docFileName);
            if (docData.RdlFiles.Count > 0)
            {
                xw.WriteStartElement("rdlfiles");
                foreach (FileUtils.ConnectInfo ci in docData.RdlFiles)
                {
                    xw.WriteStartElement("file");
                    if (ci.Mode != FileUtils.CONNECT_MODE.NONE)
                    {
                        xw.WriteAttributeString("connect-mode", ci.Mode.ToString());
                        if (!String.IsNullOrEmpty(ci.Username))
                        {
                            xw.WriteAttributeString("username", ci.Username);
                        }

                        // the password is kept as the data sources' credentials are: encrypted for the user, not at all, or as it is
                        if (!String.IsNullOrEmpty(ci.Password))
                        {
                            if (OptionsServer.DatasourceCredentials == OptionsServer.DATASOURCE_CREDENTIALS.ENCRYPTED)
                            {
                                xw.WriteAttributeString("password-encrypted", MiscUtils.EncryptCredentials(ci.Username, ci.Password));
                            }
                            else if (OptionsServer.DatasourceCredentials != OptionsServer.DATASOURCE_CREDENTIALS.DO_NOT_STORE)
                            {
                                xw.WriteAttributeString("password", ci.Password);
                            }
                        }
                    }

                    String newRdlPath = FileUtils.RelativePath(docFileName, ci.Url);
                    xw.WriteString(newRdlPath);
                    xw.WriteEndElement();
                }

                xw.WriteEndElement();
            }

            // add TemplateVars at doc scope
            if (docData.TemplateVars.Length != 0)
            {
                global::net.obteren.api.csharp.TemplateVariable.ToXml(xw, docData.TemplateVars);
            }

            xw.WriteEndElement();
            xw.WriteEndDocument();
            xw.Flush();
            ms.Flush();
            ms.Position = 0;
            return ms;
        }    
    }
}
