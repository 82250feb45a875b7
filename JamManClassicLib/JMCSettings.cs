/*
 * Keeps the user's settings (the library folder, the last device location and three flags) and
 * stores them as one <JMCSettings> element in a file under the roaming application-data folder.
 * Load reads that file back into the fields when it exists, and Save writes every field out,
 * creating the folder first. The library file and both HTML report paths are derived from
 * LibraryPath on each read, so they follow it whenever it changes.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace JamManClassicLib
{
    // The program's settings, kept as XML in the user's config folder.
    public class JMCSettings
    {
        private string mLibraryPath = "";
        private string mRecentJamManDeviceLocation = "";
        /// <summary>
        /// These defaults hold until Load finds a settings file: importing modified slots and
        /// confirming copies are on, and the about box counts as not yet shown.
        /// </summary>
        private bool mDetectAndImportModifiedSlots = true;
        private bool mConfirmSlotCopy = true;
        private bool mAboutBoxDisplayed = false;

        public string LibraryPath { get => mLibraryPath; set => mLibraryPath = value; }
        public string RecentJamManDeviceLocation { get => mRecentJamManDeviceLocation; set => mRecentJamManDeviceLocation = value; }
        public bool DetectAndImportModifiedSlots { get => mDetectAndImportModifiedSlots; set => mDetectAndImportModifiedSlots = value; }
        public bool ConfirmSlotCopy { get => mConfirmSlotCopy; set => mConfirmSlotCopy = value; }
        public bool AboutBoxDisplayed { get => mAboutBoxDisplayed; set => mAboutBoxDisplayed = value; }

        public string JMCLibraryShortFileName => "JMCLibrary.xml";
        /// <summary>
        /// With an empty LibraryPath, Path.Combine gives just the file name, which then resolves
        /// against the current directory.
        /// </summary>
        public string LibraryFile => Path.Combine(mLibraryPath, JMCLibraryShortFileName);
        public string JMCLibraryHtmlFullFileName => Path.Combine(mLibraryPath, "JMCLibraryReport.html");
        public string JamManSetHtmlFullFileName => Path.Combine(mLibraryPath, "JamManSlotReport.html");

        private static string SettingsFile => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JamManClassicLooperManager", "JMCSettings.xml");

        /// <summary>
        /// A folder counts as an existing library only when it holds JMCLibrary.xml directly;
        /// subfolders are not searched.
        /// </summary>
        public bool IsExistingLibraryDetectedFromPath(string libraryDirectory)
        {
            return File.Exists(Path.Combine(libraryDirectory, JMCLibraryShortFileName));
        }

        // No settings file yet: the defaults stay.
        public void Load()
        {
            if (!File.Exists(SettingsFile))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(SettingsFile);
            // "//JMCSettings" matches the element at any depth, so it finds the root element that
            // Save writes.
            XmlNode node = doc.SelectSingleNode("//JMCSettings");
            mLibraryPath = JMCLibrary.GetSafeAttributeString(node.Attributes["libraryPath"]);
            mRecentJamManDeviceLocation = JMCLibrary.GetSafeAttributeString(node.Attributes["recentJamManDeviceLocation"]);
            // Values pass through JMCLibrary's attribute helpers. A file written by Save holds
            // "True" or "False" for these three flags.
            mDetectAndImportModifiedSlots = JMCLibrary.GetSafeAttributeBool(node.Attributes["detectAndImportModifiedSlots"]);
            mConfirmSlotCopy = JMCLibrary.GetSafeAttributeBool(node.Attributes["confirmSlotCopy"]);
            mAboutBoxDisplayed = JMCLibrary.GetSafeAttributeBool(node.Attributes["aboutBoxDisplayed"]);
        }

        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"<JMCSettings libraryPath=""{0}"" recentJamManDeviceLocation=""{1}"" detectAndImportModifiedSlots=""{2}"" confirmSlotCopy=""{3}"" aboutBoxDisplayed=""{4}"" />",
                HttpUtility.HtmlEncode(mLibraryPath),
                HttpUtility.HtmlEncode(mRecentJamManDeviceLocation),
                mDetectAndImportModifiedSlots,
                mConfirmSlotCopy,
                mAboutBoxDisplayed);

            XmlDocument doc = new XmlDocument();
            // Parsing the built string checks that it is well-formed XML before anything is
            // written. HtmlEncode on the two paths keeps quotes and ampersands in them from
            // breaking their attributes.
            doc.LoadXml(sb.ToString());
            // The application's subfolder may not exist on first run, and XmlDocument.Save does
            // not create folders.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            doc.Save(SettingsFile);
        }
    }
}
