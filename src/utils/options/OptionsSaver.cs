/*
 * Persists settings objects as XML files in a per-user folder under local application data.
 * Default(Type) picks DataContractSerializer for types marked [DataContract] and XmlSerializer
 * otherwise. Both savers build the same path from a name and create the folder on demand. Both log
 * failures instead of throwing them, and after a failed load they return a new instance of the
 * requested type.
 */
using log4net;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace ElraNo.net.obteren.arrow.utils.options
{
    public abstract class OptionsSaver
    {
        protected static ILog log = LogManager.GetLogger(typeof(OptionsSaver));
        /// <summary>
        /// The trailing slash lets a file name be concatenated directly onto this folder path.
        /// </summary>
        protected static readonly string DEFAULT_APP_DIR = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Obteren/AutoTag/";

        public abstract void Save(Object settings, string name);
        public abstract Object Load(Type type, string name);

        /// <summary>
        /// The type is not considered here, so this overload gives the XmlSerializer-based saver
        /// even for data contract types; Default(Type) makes that choice.
        /// </summary>
        public static OptionsSaver Default()
        {
            return new XmlOptionsSaver();
        }

        public static OptionsSaver Default(Type type)
        {
            if (IsTypeDataContract(type))
                return new DataContractSaver();
            else
                return new XmlOptionsSaver();
        }


        private static bool IsTypeDataContract(Type type)
        {
            return Attribute.IsDefined(type, typeof(System.Runtime.Serialization.DataContractAttribute));
        }
    }

    class XmlOptionsSaver : OptionsSaver
    {

        public override void Save(Object settings, string name)
        {
            string fileName = GetFilePathForName(name);
            try
            {
                if (!Directory.Exists(DEFAULT_APP_DIR))
                    Directory.CreateDirectory(DEFAULT_APP_DIR);
                // The serializer is built for the runtime type, so the file's root comes from the
                // concrete class, such as UIOptions' XmlRoot.
                XmlSerializer serializer = new XmlSerializer(settings.GetType());
                
                using (StreamWriter writer = new StreamWriter(fileName))
                {
                    serializer.Serialize(writer, settings);
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to save AutoTag settings to: " + GetFilePathForName(name) + " Message: " + e.Message);
            }
        }

        public override object Load(Type type, string name)
        {
            try
            {
                string optionsRead = ReadSettingsFile(GetFilePathForName(name));
                XmlSerializer deserializer = new XmlSerializer(type);
                // A missing file, unreadable content or a type mismatch all end in the catch
                // below.
                return deserializer.Deserialize(new StringReader(optionsRead));
            }
            catch (Exception e)
            {
                log.Debug("Error loading AutoTag UI settings: "+e.Message);
                // Passing true allows a non-public parameterless constructor, and the new object's
                // values come from that constructor.
                return Activator.CreateInstance(type, true);
            }
        }

        protected static string GetFilePathForName(string name)
        {
            string fileName = DEFAULT_APP_DIR + name;
            // Every ".xml" is removed before one is appended, so "ui-options.xml" and "ui-options"
            // both map to DEFAULT_APP_DIR + "ui-options.xml", while "a.xml.bak" becomes
            // "a.bak.xml".
            fileName = fileName.Replace(".xml", "") + ".xml";
            return fileName;
        }

        protected static string ReadSettingsFile(string filePath)
        {
            using (StreamReader reader = new StreamReader(filePath))
            {
                String content = reader.ReadToEnd();
                return content;
            }
        }
    }

    class DataContractSaver : XmlOptionsSaver
    {

        public override void Save(object settings, string name)
        {
            string fileName = XmlOptionsSaver.GetFilePathForName(name);
            try
            {
                if (!Directory.Exists(DEFAULT_APP_DIR))
                    Directory.CreateDirectory(DEFAULT_APP_DIR);
                DataContractSerializer serializer = new DataContractSerializer(settings.GetType());

                // FileMode.Create truncates an existing file before the new content is written.
                using (FileStream stream = File.Open(fileName, FileMode.Create))
                {
                    serializer.WriteObject(stream, settings);
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to save AutoTag settings to: " + fileName + " Message: " + e.Message);
            }
        }

        public override object Load(Type type, string name)
        {
            try
            {
                var content = XmlOptionsSaver.ReadSettingsFile(XmlOptionsSaver.GetFilePathForName(name));

                var deserializer = new DataContractSerializer(type);
                using (var ms = new MemoryStream())
                {
                    // The text is encoded back to UTF-8 bytes and the stream rewound to position 0
                    // so ReadObject starts at the first byte.
                    var data = Encoding.UTF8.GetBytes(content);
                    ms.Write(data, 0, data.Length);
                    ms.Position = 0;

                    return deserializer.ReadObject(ms);
                }
            }
            catch (Exception e)
            {
                log.Debug("Error loading AutoTag UI settings: " + e.Message);
                return Activator.CreateInstance(type, true);
            }
        }
    }
}
