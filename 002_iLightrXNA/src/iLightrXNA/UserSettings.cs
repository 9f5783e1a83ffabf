/*
 * Persists the app's options as XML in isolated storage, in a single file named AppSettings.xml.
 * PersistentSettings is loaded before it is first read. Each property setter stores the new value
 * and calls Save, which rewrites the whole file. m_Loading starts true, so setters run by
 * XmlSerializer during deserialisation do not write; LoadSettings clears it on the instance it
 * returns.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;

namespace iLightrXNA
{
    public class UserSettings
    {
        static UserSettings LoadSettings()
        {
            UserSettings settings = null;

            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userStore.FileExists("AppSettings.xml"))
                {
                    // Open failures and parse failures are both swallowed and leave settings null.
                    try
                    {
                        using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("AppSettings.xml", FileMode.Open, FileAccess.Read, userStore))
                        {
                            try
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
                                settings = (UserSettings)serializer.Deserialize(fileStream);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // A missing, unreadable or invalid file yields a fresh instance with the field
            // defaults.
            if (settings == null) settings = new UserSettings();
            settings.m_Loading = false;
            return settings;
        }

        protected void Save()
        { 
            // Also true for any instance not returned by LoadSettings, so only that instance ever
            // writes the file.
            if (m_Loading) return;

            using(IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("AppSettings.xml", FileMode.Create, FileAccess.Write, userStore))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
                serializer.Serialize(fileStream, this);
            }
        }

        // Keep the options changed between uses, as opposed to what XNA handles by default, which is to start the game from scratch
        private bool m_Loading = true;
        private string m_SelectedCase = "sharkTooth";
        private string m_SparkingOdds = "EveryTime";
        public string m_DelayDimming = "Time5Minutes";
        private bool m_SoundEffects = true;
        private bool m_CaseInstructions = true;

        public static UserSettings PersistentSettings = LoadSettings();

        public UserSettings() { }
        public string SelectedCase { get { return m_SelectedCase; } set { m_SelectedCase = value; Save(); } }
        public string SparkingOdds { get { return m_SparkingOdds; } set { m_SparkingOdds = value; Save(); } }
        public string DelayDimming { get { return m_DelayDimming; } set { m_DelayDimming = value; Save(); } }
        public bool SoundEffects { get { return m_SoundEffects; } set { m_SoundEffects = value; Save(); } }
        public bool CaseInstructions { get { return m_CaseInstructions; } set { m_CaseInstructions = value; Save(); } }
    }
}
