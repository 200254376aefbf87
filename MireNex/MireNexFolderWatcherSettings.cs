/*
 * Holds the folder watcher's options (an enabled flag, a list of folder paths and three startup
 * flags) and saves them as XML to a fixed file under the user's Documents folder. The constructor
 * sets the defaults and creates the two folders that file lives in. Serialize records the file
 * path in the machine registry when it is missing, then overwrites the file with this object's
 * XML. The Deserialize overloads read the file back through a reader that prohibits DTDs and has
 * no resolver; the parameterless one returns null on any failure, while the path one lets
 * exceptions reach the caller.
 */
namespace MireNex
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using Microsoft.Win32;
    
    [Serializable]
    public class MireNexFolderWatcherSettings
    {
        #region Fields

        private bool enabled;
        private List<string> folderLocations;
        private bool startWatcherOnUserStartUp;
        private bool startWatcherOnWindowsStartUp;
        private bool minimizeToSystemTrayOnStartUp;

        #endregion

        #region Properties
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public List<string> FolderLocations
        {
            get { return folderLocations; }
            set { folderLocations = value; }
        }

        public bool StartWatcherOnUserStartUp
        {
            get { return startWatcherOnUserStartUp; }
            set { startWatcherOnUserStartUp = value; }
        }

        public bool StartWatcherOnWindowsStartUp
        {
            get { return startWatcherOnWindowsStartUp; }
            set { startWatcherOnWindowsStartUp = value; }
        }

        public bool MinimizeToSystemTrayOnStartUp
        {
            get { return minimizeToSystemTrayOnStartUp; }
            set { minimizeToSystemTrayOnStartUp = value; }
        }
        #endregion

        #region Methods
        public MireNexFolderWatcherSettings()
        {
            // The chained assignment sets three flags to false; minimizeToSystemTrayOnStartUp is
            // not listed but, as a bool field, already starts false.
            startWatcherOnWindowsStartUp = startWatcherOnUserStartUp = enabled = false;
            folderLocations = new List<string>();

            // check for directories that should already exist
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\MireNex"))
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\MireNex");

            // The parent folder is checked first, so both levels exist before Serialize opens a
            // file inside them.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\MireNex\Watcher Settings"))
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\MireNex\Watcher Settings");
        }

        /// <summary>
        /// The path is rebuilt on every call, giving "&lt;Documents&gt;\MireNex\Watcher
        /// Settings\folderpaths.ssf". Because the property is static, XmlSerializer does not write
        /// it into the file.
        /// </summary>
        public static string SerializationFilePath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\MireNex\Watcher Settings\folderpaths.ssf"; }
        }

        /// <summary>
        /// The registry value is written only when it is absent, so a path already stored there is
        /// never replaced. A user who may not write the machine key still gets the settings file.
        /// </summary>
        public void Serialize()
        {
            // check the registry for the file path used to serialize the folder listing
            // if its not in their create them one!
            try
            {
                // GetValue is given null as its default, so it returns null both when the key is
                // missing and when the value name is missing.
                if (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\MireNex", "folder locations fp", null) == null)
                    Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\MireNex", "folder locations fp", SerializationFilePath);
            }
            catch (UnauthorizedAccessException)
            {
                // Deserialize reads the file below, not the registry.
            }
            catch (System.Security.SecurityException)
            {
            }

            // FileMode.Create truncates an existing file, so each save replaces the whole previous
            // listing.
            Stream stream = File.Open(SerializationFilePath, FileMode.Create);
            XmlSerializer serializer = new XmlSerializer(typeof(MireNexFolderWatcherSettings));
            serializer.Serialize(stream, this);
            stream.Close();
        }

        /// <summary>
        /// Every exception, including a missing file or malformed XML, ends in null, so callers
        /// must check for null before using the result.
        /// </summary>
        public static MireNexFolderWatcherSettings Deserialize()
        {
            try
            {
                using (Stream stream = File.Open(SerializationFilePath, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(MireNexFolderWatcherSettings));

                    return (MireNexFolderWatcherSettings)serializer.Deserialize(CreateSafeReader(stream));
                }
            }
            catch
            {
                return null;
            }
        }

        public static MireNexFolderWatcherSettings Deserialize(string filePath)
        {
            // Unlike the overload above, a missing file or bad XML throws here.
            using (Stream stream = File.Open(filePath, FileMode.Open))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MireNexFolderWatcherSettings));

                return (MireNexFolderWatcherSettings)serializer.Deserialize(CreateSafeReader(stream));
            }
        }

        /// <summary>
        /// With DTD processing prohibited, a document that contains a DOCTYPE raises an
        /// XmlException. With a null resolver, no external resources are fetched.
        /// </summary>
        private static XmlReader CreateSafeReader(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return XmlReader.Create(stream, settings);
        }
        #endregion
    }
}
