using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Kailua.net.obteren.utils;
using log4net;
using ElraNo.Properties;
using ElraNo.net.obteren.arrow.interfaces;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource {
    /// <summary>
    /// The data from the report's datasource.
    /// </summary>
    public class EvaluateResultsData{
        /// <summary>
        /// If non-null, the evaluation found an error.
        /// </summary>
        public Exception Error = null;
        /// <summary>
        /// The evaluation (as a typed object).
        /// </summary>
        public object Result = null;
        /// <summary>
        /// The number of rows in the dataset (or 1 if this was not a dataset).
        /// </summary>
        public int RowCount = 0;
    }

    /// <summary>
    /// Exception that, when thrown, designates that an exception occurred with profiles.
    /// </summary>
    public class ProfileException : Exception {
        /// <summary>
        /// The profile attached to the exception. This (or more accurately, its Error property) will be
        /// set by the datasource when an exception occurs.
        /// </summary>
        /// <param name="profile"></param>
        public ProfileException(DataSourceProfile profile) {
            Profile = profile;
        }

        /// <summary>
        /// The profile attached to the exception. This (or more accurately, its Error property) will be
        /// set by the datasource when an exception occurs.
        /// </summary>
        public DataSourceProfile Profile { get; private set; }

        /// <summary>
        /// Get a message describing the exception.
        /// </summary>
        public override string Message {
            get { return Profile.DataSourceInfo == null || Profile.DataSourceInfo.Error == null ? "{unknown}" : Profile.DataSourceInfo.Error.Message; }
        }
    }

    /// <summary>
    /// A collection of source profiles.
    /// </summary>
    public class DataSourceProfileCollection : Collection<DataSourceProfile> {
        private bool isDirty;

        /// <summary>
        /// Call if any changes have been made (or clear) after a save.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return this.Any(delegate(DataSourceProfile prof)
                {
                    return prof.IsDirty;
                }) || isDirty;
            }
            set
            {
                isDirty = value;
            }
        }
        /// <summary>
        /// Override to insert by name so no duplicates.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void InsertItem(int index, DataSourceProfile item) {
            isDirty = true;
            string name = item.Name ?? "";
            for (int i = 0; i < Count; i++ ) {
                DataSourceProfile prof = base[i];
                if (prof.Name == name || (prof.Name == null && name.Length == 0)) {
                    RemoveAt(i);
                    if (i < index)
                        index--;
                    i--;
                }
            }
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Remove an item by name.
        /// </summary>
        /// <param name="name"></param>
        public void RemoveByName(string name) {
            isDirty = true;
            foreach (DataSourceProfile prof in this) {
                if (prof.Name == name) {
                    Remove(prof);
                    return;
                }
            }
        }

        /// <summary>
        /// Replace the item with this name by the given profile.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="profile"></param>
        public void Update(string name, DataSourceProfile profile) {
            isDirty = true;
            for (var i = 0; i < Count; i++) {
                var dp = Items[i];
                if (dp.Name == name) {
                    Items[i] = profile;
                    return;
                }
            }
        }

        /// <summary>
        /// Remove all "schema" datasources (datasources used only for creating a schema).
        /// </summary>
        public void RemoveAllSchema() {
            isDirty = true;
            var i = 0;
            while (i < Count) {
                if (this[i].SchemaDatasource)
                    RemoveAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Find a datasource based upon its name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DataSourceProfile FindByName(string name)
        {
            if (name == null)
                name = "";
            foreach (DataSourceProfile prof in this)
            {
                if (prof.Name == name || (prof.Name == null && name.Length == 0))
                    return prof;
            }
            return null;
        }

        /// <summary>
        /// Save to xml.
        /// </summary>
        /// <param name="xmlWriter"></param>
        /// <param name="rootdirectory"></param>
        public void ToXml(XmlWriter xmlWriter, string rootdirectory) {
            xmlWriter.WriteStartElement("profiles");
            foreach (DataSourceProfile profile in this)
                profile.ToXml(xmlWriter, rootdirectory, true);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Gets a flattened list of datasources in this document, and a list of distinct names
        /// (and startIndex of the main list matching the input name.
        /// </summary>
        /// <param name="tagDatasourceName"></param>
        /// <param name="allDatasourceNames"></param>
        /// <returns></returns>
        public string ToFlattenedList(string tagDatasourceName, out List<string> allDatasourceNames) {
            string defaultName = GetDisplayName(tagDatasourceName);
            allDatasourceNames = new List<string>();
            if (Count > 1 || (Count == 1 && defaultName != null && defaultName != this[0].Name)) {
                bool matchedName = false;
                foreach (DataSourceProfile dsp in this) {
                    allDatasourceNames.Add(dsp.DisplayName);
                    if (dsp.Name == defaultName) {
                        defaultName = dsp.DisplayName;
                        matchedName = true;
                    }
                }
                if (defaultName.Length == 0)
                    defaultName = DataSourceProfile.defaultDatasourceName;
                if (!matchedName)
                    allDatasourceNames.Add(defaultName);
                allDatasourceNames.Sort();
            }
            return defaultName;
        }

        /// <summary>
        /// Get the Profile name corresponding to the given display name. If no such profile, returns
        /// the given name.
        /// </summary>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public string GetDisplayName(string displayName) {
            if (String.IsNullOrEmpty(displayName))
                return "";
            foreach (DataSourceProfile dsp in this)
                if (dsp.DisplayName == displayName)
                    return dsp.Name;
            if (displayName == DataSourceProfile.defaultDatasourceName)
                return "";
            return displayName;
        }

        /// <summary>
        /// Build a list of profiles from xml.
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="rootdirectory"></param>
        /// <param name="ver">the version of the document the query comes from</param>
        /// <param name="updateProfile">set to true if the profile must be stored again</param>
        /// <param name="HandleBadDatasource">If non-null, this will be called if the datarouce is defined in
        /// this document, but loading fails.</param>
        /// <param name="status"></param>
        /// <param name="docInfo"></param>
        /// <returns></returns>
        public static DataSourceProfileCollection FromXml(XmlElement elem, string rootdirectory, int ver, ref bool updateProfile,
        DataSourceProfile.BadDatasourceHandler HandleBadDatasource, IOpenDatasourceStatus status, IDocumentInfo docInfo) {
            XmlNodeList childNodes = elem.SelectNodes("./profiles/profile");
            DataSourceProfileCollection profiles = new DataSourceProfileCollection();
            if (childNodes != null) {
                foreach (XmlNode node in childNodes) {
                    try {
                        DataSourceProfile profile = DataSourceProfile.Factory((XmlElement)node, rootdirectory, ver, ref updateProfile, 
                            true, HandleBadDatasource, status, docInfo);
                        if (profile != null)
                            profiles.Add(profile);
                        if (status != null && status.IsCancelled) {
                            // the user cancelled the profiling so the datasources are gone, leaving only the XmlDocument.
                            break;
                        }
                    } catch (Exception e) {
                        string name = (node.Attributes["name"] ?? node.Attributes["global-name"]).Value;
                        if (HandleBadDatasource != null)
                            HandleBadDatasource(name, null, e, docInfo);
                        Trap.trap();
                    }
                }
            }
            return profiles;
        }
    }
    /// <summary>
    /// Passed to wizardStatus events so the wizard will begin at a specific page (or perform some other action).
    /// </summary>
    public class WizardStatusEventArgs : EventArgs {
        /// <summary>
        /// Passed to wizardStatus events so the wizard will begin at a specific page (or perform some other action).
        /// </summary>
        /// <param name="select"></param>
        public WizardStatusEventArgs(string select) {
            this.select = select;
        }

        private string select;

        /// <summary>
        /// On wizardStatus events, if non-null, the wizard will begin at the tag with this ID.
        /// </summary>
        public string Select
        {
            get {
                return select;
            }
            set
            {
                select = value;
            }
        }

    }

}
