/*
 * Implements a .NET SettingsProvider that keeps user-scoped settings in a user.config XML file
 * under a per-version folder and reads application-scoped settings from the app domain's
 * configuration file. Both documents are loaded lazily through the UserconfigXML and AppconfigXML
 * properties and then cached; when loading fails, a bare document with only a "configuration" root
 * is cached instead. GetPropertyValues resolves each property through GetValue, which falls back
 * to the property's default, while SetPropertyValues merges user values into the cached document
 * through SetValue and then saves it. Upgrade and GetPreviousVersion scan sibling folders named by
 * version numbers, keep those older than the current file version whose user.config contains the
 * section, and copy values from the newest one, with older plain-format files in versioned
 * UserSettings and CoreUserSettings folders as further sources. Access to the cached user document
 * goes through one lock object shared by every instance.
 */
namespace CA.Core.ApplicationSettings
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Security.Permissions;
    using System.Xml;
    using System.Xml.XPath;

    using Telvonex.Core.Logging;

    using CA.Core.Environments;
    using CA.Core.IO;

    #endregion

    /// <summary>
    /// Implementing IApplicationSettingsProvider lets the settings infrastructure route Reset,
    /// Upgrade and GetPreviousVersion calls to this provider in addition to the plain get and set
    /// calls.
    /// </summary>
    public class UpgradableSettingsProvider : SettingsProvider, IApplicationSettingsProvider
    {
        /// <summary>
        /// Static, so that every provider instance locks the same object that guards the static
        /// user document.
        /// </summary>
        private static readonly object SharedSyncRoot = new object();

        /// <summary>
        /// Each instance points at the shared lock instead of creating its own; a per-instance
        /// object here would let two providers change userconfigXML at the same time.
        /// </summary>
        private readonly object syncRoot = SharedSyncRoot;

        private static readonly string SettingsRoot = "configuration";

        private static readonly string UserSettings = "userSettings";

        private static readonly string ApplicationSettings = "applicationSettings";

        /// <summary>
        /// The same file name is looked up in the current versioned folder and in every previous
        /// version folder.
        /// </summary>
        private static readonly string SettingsFileName = "user.config";

        /// <summary>
        /// The user document is static, so all provider instances share one cached copy, and all
        /// of them lock the one shared syncRoot.
        /// </summary>
        private static XmlDocument userconfigXML = null;

        /// <summary>
        /// Per instance, unlike the user document, and loaded only when an application-scoped
        /// setting is first read.
        /// </summary>
        private XmlDocument appconfigXML = null;



        /// <summary>
        /// Initialize passes this fixed value to the base class, so the name given in configuration
        /// is never used.
        /// </summary>
        public override string Name => "LocalFileSettingsProvider";

        public override string ApplicationName
        {
            get => TelvonexEnvironment.ProductName;

            // Assignments are ignored, so the application name always comes from the environment's
            // product name.
            set {}
        }

        /// <summary>Gets the user configuration XML document.</summary>
        /// <value>The user configuration XML document.</value>
        private XmlDocument UserconfigXML
        {
            get {
                lock (this.syncRoot) {
                    // A null or empty cached document triggers a load; because the fallback below
                    // always has a root element, a failed load is not retried on later reads.
                    if (userconfigXML == null || string.IsNullOrEmpty(userconfigXML.InnerXml)) {
                        userconfigXML = LoadDocument(GetCurrentWinUserLocalSettingsFilePathCurrentVersion(SettingsFileName));
                        // A loaded file without a configuration root is also replaced by a
                        // skeleton of declaration plus root, so later XPath lookups and
                        // EnsureElementExists have a parent to work from; the next saving
                        // SetPropertyValues call writes this skeleton, plus any new values, over
                        // the file.
                        if (userconfigXML == null || string.IsNullOrEmpty(userconfigXML.InnerXml)
                                                   || userconfigXML.SelectSingleNode(SettingsRoot) == null) {
                            XmlDocument doc = new XmlDocument();
                            XmlDeclaration xmldecl;
                            xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                            doc.AppendChild(xmldecl);
                            XmlNode rootNode = null;
                            rootNode = doc.CreateNode(XmlNodeType.Element, SettingsRoot, string.Empty);
                            doc.AppendChild(rootNode);
                            Log.Info("Default values will be used as it was impossible to read settings file.");
                            userconfigXML = doc;
                        }
                    }

                    return userconfigXML;
                }
            }
        }

        /// <summary>Gets the application configuration XML document.</summary>
        /// <value>The application configuration XML document.</value>
        private XmlDocument AppconfigXML
        {
            get {
                lock (this.syncRoot) {
                    // Unlike the user document, this check does not require a configuration root,
                    // so a loaded file with a different root element is kept as it is.
                    if (appconfigXML == null || string.IsNullOrEmpty(appconfigXML.InnerXml)) {
                        // The path is the configuration file named in the app domain setup,
                        // normally the executable's .config file.
                        appconfigXML = LoadDocument(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                        if (appconfigXML == null || string.IsNullOrEmpty(appconfigXML.InnerXml)) {
                            XmlDocument doc = new XmlDocument();
                            XmlDeclaration xmldecl;
                            xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                            doc.AppendChild(xmldecl);
                            XmlNode rootNode = null;
                            rootNode = doc.CreateNode(XmlNodeType.Element, SettingsRoot, string.Empty);
                            doc.AppendChild(rootNode);
                            Log.Info("Default values will be used as it was impossible to read settings file.");
                            appconfigXML = doc;
                        }
                    }

                    return appconfigXML;
                }
            }
        }


        // Holds reference to the old style settings folder path
        private static string CurrentWinUserLocalSettingsFolderPathOldStyle
        {
            // Folder used by older installs; its subfolders each hold further folders named by
            // version number, which is why GetPreviousSettingsDirectories searches it one level
            // deeper.
            get => Path.Combine(PathUtilities.GetCurrentUserApplicationDataLocalSettings(), "Example_Vendor");
        }
        
        // Holds reference to the settings folder path used under the old product name
        private static string CurrentWinUserLocalSettingsFolderPathOldName
        {
            get {
                // Folder used under the former product name; its version folders sit directly
                // beneath it, and DeleteOldVersions removes it as a whole.
                return Path.Combine(
                    PathUtilities.GetCurrentUserApplicationDataLocalSettings(),
                    "Example Vendor",
                    "Example Camera Management Client");
            }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // The fixed Name is passed instead of the name argument, so the provider always
            // registers under that name.
            base.Initialize(this.Name, config);
        }

        /// <summary>
        /// Entry point used by the settings infrastructure to persist values; it forwards with
        /// saveToFile true, whereas Upgrade uses the private overload with false so that nothing is
        /// written.
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            // Write to configuration file
            SetPropertyValues(context, collection, true);
        }

        public static void DeleteOldVersions(SettingsContext context)
        {
            // Delete settings older than current settings for this application
            string sectionName = GetSectionName(context);

            // Only folders that FilterPaths accepted are returned: each is older than the current
            // version and has a user.config containing this section.
            Dictionary<Version, string> directories = GetPreviousSettingsDirectories(sectionName);

            // A failure on one folder is logged and the loop continues with the remaining folders.
            foreach (KeyValuePair<Version, string> pair in directories) {
                try {
                    Directory.Delete(pair.Value, true);
                }
                catch (IOException ex) {
                    Log.Error("Unable to delete old settings {0}", ex.Message);
                }
                catch (UnauthorizedAccessException ex) {
                    Log.Error("Unable to delete old settings {0}", ex.Message);
                }
            }

            // The old-name folder is removed whole, without any version filtering, so it also
            // takes any subfolders whose names are not version numbers.
            try {
                DirectoryInfo currentFolderOldName = new DirectoryInfo(CurrentWinUserLocalSettingsFolderPathOldName);
                if (currentFolderOldName.Exists) {
                    Directory.Delete(currentFolderOldName.FullName, true);
                }
            }
            catch (IOException ex) {
                Log.Error("Unable to delete old settings {0}", ex.Message);
            }
            catch (UnauthorizedAccessException ex) {
                Log.Error("Unable to delete old settings {0}", ex.Message);
            }
        }
        
        public override SettingsPropertyValueCollection GetPropertyValues(
            SettingsContext context,
            SettingsPropertyCollection collection)
        {
            string sectionName = GetSectionName(context);
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty setting in collection) {
                SettingsPropertyValue value = new SettingsPropertyValue(setting);
                // Values come from the store here, so each is marked unchanged.
                value.IsDirty = false;
                // GetValue already substitutes the default or an empty string, so every property
                // gets a non-null serialized value; turning it into a typed value is left to
                // SettingsPropertyValue.
                value.SerializedValue = GetValue(setting, sectionName);
                values.Add(value);
            }

            return values;
        }

        public static string GetCoreUserAppSettingsFolderPathCustomVersion(Version version)
        {
            return Path.Combine(
                TelvonexEnvironment.CustomVersionedProductDataPath(
                    $"{version.Major.ToString(CultureInfo.InvariantCulture)}.{version.Minor.ToString(CultureInfo.InvariantCulture)}.{version.Build.ToString(CultureInfo.InvariantCulture)}"),
                @"CoreUserSettings");
        }

        public static string GetUserAppSettingsFolderPathCustomVersion(Version version)
        {
            // Same folder naming as the CoreUserSettings variant; this UserSettings folder is the
            // one Upgrade also consults.
            return Path.Combine(
                TelvonexEnvironment.CustomVersionedProductDataPath(
                    $"{version.Major.ToString(CultureInfo.InvariantCulture)}.{version.Minor.ToString(CultureInfo.InvariantCulture)}.{version.Build.ToString(CultureInfo.InvariantCulture)}"),
                @"UserSettings");
        }

        /// <summary>
        /// Looks for one property in three places in order (the previous user.config, then the
        /// newest entry in that version's UserSettings folder, then the one in CoreUserSettings)
        /// and stops at the first that yields a value.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property)
        {
            SettingsPropertyValue propertyValue = null;
            // When no older folder qualifies, this is a default pair with both version and path
            // null.
            KeyValuePair<Version, string> pair = GetPreviousSettingsFilePath(GetSectionName(context));
            string path = pair.Value;
            Version version = pair.Key;
            SettingsPropertyCollection properties = new SettingsPropertyCollection();
            properties.Add(property);
            SettingsPropertyValueCollection spc = new SettingsPropertyValueCollection();
            if (path != null) {
                spc = GetUserSettingValuesFromFile(path, GetSectionName(context), properties, spc);
                // The indexer gives null when the file lacked the setting, lacked a value child or
                // lacked a serializeAs attribute, which lets the next source be tried.
                propertyValue = spc[property.Name];
            }

            // When no previous file exists, version is null and there is no older folder to look in;
            // this runs even when the first lookup already found the value.
            string latestfolder = version == null ? null : GetLatestUsedFileInFolderPath(GetUserAppSettingsFolderPathCustomVersion(version));
            if (propertyValue == null && latestfolder != null) {
                spc = GetUserSettingValuesFromOldSettingsFile(latestfolder, properties, spc);
                propertyValue = spc[property.Name];
            }

            string latestCoreFolder = version == null ? null : GetLatestUsedFileInFolderPath(GetCoreUserAppSettingsFolderPathCustomVersion(version));
            if (propertyValue == null && latestCoreFolder != null) {
                spc = GetUserSettingValuesFromOldSettingsFile(latestCoreFolder, properties, spc);
                propertyValue = spc[property.Name];
            }

            if (propertyValue == null) {
                // With nothing found, the result carries a null PropertyValue rather than the
                // property's default.
                propertyValue = new SettingsPropertyValue(property);
                propertyValue.PropertyValue = null;
            }

            return propertyValue;
        }

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public void Reset(SettingsContext context)
        {
            // Reset removes the whole section element for this context from the cached user
            // document and does not save it; the removal reaches disk only with a later saving
            // SetPropertyValues call, and reads in between fall back to defaults through GetValue.
            lock (this.syncRoot) {
                string userSettingsSection = UserSettings;
                try {
                    XmlNode appSetting = UserconfigXML.SelectSingleNode(
                        SettingsRoot + "/" + userSettingsSection + "/" + GetSectionName(context));
                    if (appSetting != null) {
                        XmlNode appSettings = UserconfigXML.SelectSingleNode(SettingsRoot + "/" + userSettingsSection);
                        // The section is removed only when it is a direct child of userSettings;
                        // any other shape is logged and left untouched.
                        if (appSettings != null && appSetting.ParentNode == appSettings) {
                            appSettings.RemoveChild(appSetting);
                        }
                        else {
                            Log.Error("Settings will not be reseted becauese of malformed application settings file.");
                        }
                    }
                }
                catch (XPathException ex) {
                    Log.Error("Failed to reset application settings file. {0}", ex.Message);
                }
            }
        }

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
        {
            // An empty property collection, or the lack of a qualifying older folder, leaves
            // Upgrade with nothing to do.
            if (properties.Count > 0) {
                SettingsPropertyCollection userSettings = new SettingsPropertyCollection();
                foreach (SettingsProperty property in properties) {
                    // Only user-scoped properties without NoSettingsVersionUpgradeAttribute are
                    // carried over; application-scoped values are never copied.
                    if (IsUserSetting(property)
                        && !(property.Attributes[typeof(NoSettingsVersionUpgradeAttribute)]
                             is NoSettingsVersionUpgradeAttribute)) {
                        userSettings.Add(property);
                    }
                }

                KeyValuePair<Version, string> pair = GetPreviousSettingsFilePath(GetSectionName(context));
                string previousSettingsPath = pair.Value;
                Version version = pair.Key;
                if (previousSettingsPath != null && version != null) {
                    SettingsPropertyValueCollection spc = new SettingsPropertyValueCollection();
                    spc = GetUserSettingValuesFromFile(
                        previousSettingsPath,
                        GetSectionName(context),
                        userSettings,
                        spc);
                    // The first merge writes values from the previous user.config into the cached
                    // document without saving it.
                    SetPropertyValues(context, spc, false);

                    string folderPath = GetLatestUsedFileInFolderPath(GetUserAppSettingsFolderPathCustomVersion(version));
                    if (folderPath != null) {
                        // The same collection is passed on, and the old-format reader adds only
                        // names not yet present, so values from user.config take precedence over
                        // the older file; the second merge writes the combined set, and Upgrade
                        // itself never saves.
                        spc = GetUserSettingValuesFromOldSettingsFile(folderPath, userSettings, spc);
                    }

                    SetPropertyValues(context, spc, false);
                }
            }
        }

        // Retrieve the value of specified setting from xml document
        private static SettingsPropertyValueCollection GetUserSettingValuesFromFile(
            string filePath,
            string sectionName,
            SettingsPropertyCollection properties,
            SettingsPropertyValueCollection spc)
        {
            // A value is added only when the setting element's first child is named value and the
            // element has a serializeAs attribute; the Xml form keeps the child's inner markup and
            // the String form keeps its text.
            XmlDocument doc = LoadDocument(filePath);
            if (doc != null) {
                foreach (SettingsProperty setting in properties) {
                    try {
                        XmlNode settingNode = doc.SelectSingleNode(
                            SettingsRoot + "/" + UserSettings + "/" + sectionName + "/setting[@name='"
                            + XmlConvert.EncodeLocalName(setting.Name) + "']");
                        if (settingNode != null) {
                            XmlNode firstChild = settingNode.FirstChild;

                            // XmlDocument.Load drops insignificant whitespace by default, so in a
                            // formatted file the first child of a setting element is its value
                            // element.
                            if (firstChild != null && string.Compare("value", firstChild.LocalName, StringComparison.Ordinal) == 0) {
                                SettingsPropertyValue value = new SettingsPropertyValue(setting);

                                XmlNode serializeAsNode = settingNode.Attributes.GetNamedItem("serializeAs");
                                if (serializeAsNode != null) {
                                    // StringToSerializeAs returns only Xml or String, so one of
                                    // these two branches always runs.
                                    if (StringToSerializeAs(serializeAsNode.Value) == SettingsSerializeAs.Xml) {
                                        value.SerializedValue = firstChild.InnerXml;
                                        value.Property.SerializeAs = SettingsSerializeAs.Xml;
                                    }
                                    else if (StringToSerializeAs(serializeAsNode.Value) == SettingsSerializeAs.String) {
                                        value.SerializedValue = firstChild.InnerText;
                                        value.Property.SerializeAs = SettingsSerializeAs.String;
                                    }

                                    // Marked dirty so the value counts as changed once it is
                                    // merged and saved.
                                    value.IsDirty = true;
                                    // The first value added for a name wins; a name already in the
                                    // collection is not replaced.
                                    if (spc[value.Name] == null) {
                                        spc.Add(value);
                                    }
                                }
                                else {
                                    Log.Error(
                                        "Old application settings file is misformed. failed to update setting. {0}",
                                        setting.Name);
                                }
                            }
                        }
                    }
                    catch (XPathException ex) {
                        Log.Error("Application settings file is misformed. Unable to read file. {0}", ex.Message);
                        // An XPath error stops the scan, and values found so far are still
                        // returned.
                        return spc;
                    }
                }
            }

            return spc;
        }

        // Retrieve the value of specified setting from old style xml document
        private static SettingsPropertyValueCollection GetUserSettingValuesFromOldSettingsFile(
            string filePath,
            SettingsPropertyCollection properties,
            SettingsPropertyValueCollection spc)
        {
            // The old format has a UserSettings root with one element per setting, named after it
            // and with no serializeAs attribute, so the format is inferred: an element child means
            // Xml, anything else means String.
            XmlDocument doc = LoadDocument(filePath);
            if (doc != null) {
                foreach (SettingsProperty setting in properties) {
                    SettingsPropertyValue value = new SettingsPropertyValue(setting);
                    XmlNode settingNode;
                    try {
                        // Get old style settings
                        settingNode = doc.SelectSingleNode(
                            "UserSettings/" + XmlConvert.EncodeLocalName(setting.Name));
                        // A setting named SnapshotPath that is missing falls back to an element
                        // named SnapshotFolder.
                        if (settingNode == null
                            && string.Compare(setting.Name, @"SnapshotPath", StringComparison.Ordinal)
                            == 0) {
                            // old style also had setting named "SnapshotFolder"...
                            settingNode = doc.SelectSingleNode(
                                "UserSettings/" + XmlConvert.EncodeLocalName("SnapshotFolder"));
                        }
                    }
                    catch (XPathException ex) {
                        Log.Error("Application settings file is misformed. Unable to read file. {0}", ex.Message);
                        // An XPath error abandons the remaining properties and returns what was
                        // collected so far.
                        return spc;
                    }

                    if (settingNode != null) {
                        if (settingNode.FirstChild is XmlElement) {
                            value.Property.SerializeAs = SettingsSerializeAs.Xml;
                            value.SerializedValue = settingNode.InnerXml;
                        }
                        else {
                            value.Property.SerializeAs = SettingsSerializeAs.String;

                            // Old style stored the playback buffer in seconds
                            if (string.Compare(value.Name, "PlaybackBuffer", StringComparison.Ordinal) == 0) {
                                int playbackbufferInSec;
                                if (int.TryParse(
                                    settingNode.InnerText,
                                    NumberStyles.Integer,
                                    CultureInfo.InvariantCulture,
                                    out playbackbufferInSec)) {
                                    // E.g. text "5" becomes TimeSpan 00:00:05, serialized as
                                    // "00:00:05"; text that is not an integer is passed through
                                    // unchanged.
                                    TimeSpan theTime = TimeSpan.FromSeconds(playbackbufferInSec);
                                    value.SerializedValue = theTime.ToString();
                                }
                                else {
                                    value.SerializedValue = settingNode.InnerText;
                                }
                            }
                            else {
                                value.SerializedValue = settingNode.InnerText;
                            }
                        }

                        value.IsDirty = true;
                        // As in the other reader, a name already present in the collection keeps
                        // its earlier value.
                        if (spc[value.Name] == null) {
                            spc.Add(value);
                        }
                    }
                }
            }

            return spc;
        }

        // Get path to most recent previous version of the settings file
        private static KeyValuePair<Version, string> GetPreviousSettingsFilePath(string sectionName)
        {
            Dictionary<Version, string> paths = GetPreviousSettingsDirectories(sectionName);
            if (paths.Any()) {
                // Version compares numerically, so with keys 1.2 and 1.10 the folder for 1.10 is
                // chosen.
                KeyValuePair<Version, string> settingsPath =
                    paths.OrderByDescending(entry => entry.Key).First();

                // The chosen folder's user.config path is returned together with its version,
                // which callers use to find the matching UserSettings and CoreUserSettings
                // folders.
                return new KeyValuePair<Version, string>(settingsPath.Key ,Path.Combine(settingsPath.Value, SettingsFileName));
            }

            return new KeyValuePair<Version, string>();
        }

        // Get all previous settings paths
        private static Dictionary<Version, string> GetPreviousSettingsDirectories(string sectionName)
        {
            // Candidates come from three roots: the current settings folder, the older vendor
            // folder and the former product-name folder.
            string currentFolder = TelvonexEnvironment.CurrentWinUserLocalSettingsFolderPath;
            string currentFolderOldStyle = CurrentWinUserLocalSettingsFolderPathOldStyle;
            string currentFolderOldName = CurrentWinUserLocalSettingsFolderPathOldName;
            DirectoryInfo parentDirectoryInfo = null;
            DirectoryInfo parentOldStyleDirectoryInfo = null;
            DirectoryInfo parentDirectoryInfoOldName = null;
            // An invalid current path skips all three roots, and an exception from a DirectoryInfo
            // constructor leaves that root and the ones after it null, so the result can be empty.
            if (currentFolder == null || currentFolder.IndexOfAny(Path.GetInvalidPathChars()) >= 0) {
                Log.Error("Malformed settings path: {0}.", currentFolder);
            }
            else {
                try {
                    parentDirectoryInfo = new DirectoryInfo(currentFolder);

                    // Get path for old style CA
                    parentOldStyleDirectoryInfo = new DirectoryInfo(currentFolderOldStyle);

                    // Get path for CA 1.3
                    parentDirectoryInfoOldName = new DirectoryInfo(currentFolderOldName);
                }
                catch (SecurityException ex) {
                    Log.Error("No permission to the settings path. {0}", ex.Message);
                }
                catch (PathTooLongException ex) {
                    Log.Error("Path too long to settings path. {0}", ex.Message);
                }
            }

            Dictionary<Version, string> settingsPaths = new Dictionary<Version, string>();
            if (parentDirectoryInfo != null && parentDirectoryInfo.Exists) {
                // Order matters: AddPreviousSettingsPathsFromDirectory skips versions already
                // present, so for a duplicate version number the current folder wins over the
                // older vendor folder, which wins over the former-name folder.
                AddPreviousSettingsPathsFromDirectory(parentDirectoryInfo, settingsPaths);
            }

            if (parentOldStyleDirectoryInfo != null && parentOldStyleDirectoryInfo.Exists) {
                // The older vendor folder has one extra level, so each of its subfolders is
                // searched for version folders.
                foreach (DirectoryInfo subPath in parentOldStyleDirectoryInfo.GetDirectories()) {
                    AddPreviousSettingsPathsFromDirectory(subPath, settingsPaths);
                }
            }

            if (parentDirectoryInfoOldName != null && parentDirectoryInfoOldName.Exists) {
                AddPreviousSettingsPathsFromDirectory(parentDirectoryInfoOldName, settingsPaths);
            }

            return FilterPaths(settingsPaths, sectionName);
        }

        // Remove paths that are not valid and have older version than current one
        private static Dictionary<Version, string> FilterPaths(Dictionary<Version, string> dictionary,
                                                               string sectionName)
        {
            // An unparsable file version string throws here.
            Version currentVersion = new Version(TelvonexEnvironment.FileVersion);
            // Only strictly older versions are kept, so the current version's own folder and any
            // newer one are excluded; each remaining candidate's user.config is loaded to check
            // for the section.
            return dictionary.Where(entry => IsValidSettingsFile(entry.Value, sectionName))
                             .Where(entry => entry.Key < currentVersion)
                             .ToDictionary(entry => entry.Key, entry => entry.Value);
        }

        // Checks for folder if it is valid settings folder
        private static bool IsValidSettingsFile(string path, string sectionName)
        {
            XmlDocument doc = LoadDocument(Path.Combine(path, SettingsFileName));
            // A missing or unreadable file loads as an empty document, so the lookup finds nothing
            // and the folder is rejected.
            return doc.SelectSingleNode(SettingsRoot + "/" + UserSettings + "/" + sectionName) != null;
        }

        // Adds valid paths to dictionary
        private static void AddPreviousSettingsPathsFromDirectory(DirectoryInfo dirInfo,
                                                                 Dictionary<Version, string> settingsPaths)
        {
            foreach (DirectoryInfo subDirectory in dirInfo.GetDirectories()) {
                Version key;
                // Folder names must parse as versions, e.g. "2.5" and "2.5.1" are accepted while
                // "2" or "latest" are skipped.
                if (Version.TryParse(subDirectory.Name, out key) && !settingsPaths.ContainsKey(key)) {
                    settingsPaths.Add(key, subDirectory.FullName);
                }
            }
        }


        // Get latest used file in folder
        private static string GetLatestUsedFileInFolderPath(string folderPath)
        {
            // Returns the full path of the most recently written entry in the folder, file or
            // subfolder, or null when the path is invalid, the folder is empty or missing, or
            // access fails.
            if (folderPath == null || folderPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0) {
                Log.Error("Invalid folder path: {0}", folderPath);
                return null;
            }
            try {
                DirectoryInfo theFolder = new DirectoryInfo(folderPath);
                List<FileSystemInfo> fileSystemInfos = theFolder.GetFileSystemInfos().ToList();
                if (fileSystemInfos.Any()) {
                    SortByLastWriteTime(fileSystemInfos);

                    return fileSystemInfos.First().FullName;
                }
            }
            catch (SecurityException ex) {
                Log.Error("Could not find file path, {0}", ex);
            }
            catch (PathTooLongException ex) {
                Log.Error("Could not find file path, {0}", ex);
            }
            catch (DirectoryNotFoundException ex) {
                // A missing folder is an expected case, so it is logged only at trace level.
                Log.Trace("Could not find file path, {0}", ex);
            }

            return null;
        }

        private static void SortByLastWriteTime(List<FileSystemInfo> fileSystemInfos)
        {
            try {
                // Arguments are compared in reverse order, so the sort is descending and the
                // newest entry comes first.
                Comparison<FileSystemInfo> comparison = (f1, f2) => f2.LastWriteTime.CompareTo(f1.LastWriteTime);

                fileSystemInfos.Sort(comparison);
            }
            catch (PlatformNotSupportedException ex) {
                Log.Warn("Could not sort by last write time, {0}", ex);
            }
            catch (IOException ex) {
                Log.Warn("Could not sort by last write time, {0}", ex);
            }
        }

        private static string GetSectionName(SettingsContext context)
        {
            string sectionName = null;
            // The section name is GroupName with ".SettingsKey" appended when the key is
            // non-empty, e.g. group "App.Settings" and key "Main" give "App.Settings.Main".
            string groupName = (string)context["GroupName"];
            string settingsKey = (string)context["SettingsKey"];
            if (groupName != null) {
                sectionName = groupName;
                if (!string.IsNullOrEmpty(settingsKey)) {
                    sectionName = string.Format(
                        CultureInfo.InvariantCulture,
                        @"{0}.{1}",
                        sectionName,
                        settingsKey);
                }
            }

            if (sectionName == null) {
                // A context without a group name cannot be mapped to a section, so every public
                // operation that needs one fails here.
                throw new InvalidOperationException("No section name could be evaluated.");
            }

            // Encoding turns characters that are invalid in element names into _xHHHH_ escapes, so
            // the name can be used as an element and in XPath.
            return XmlConvert.EncodeLocalName(sectionName);
        }

        private void SetPropertyValues(
            SettingsContext context,
            SettingsPropertyValueCollection collection,
            bool saveToFile)
        {
            string sectionName = GetSectionName(context);
            // Each value is merged into the cached document first; the file is written only
            // afterwards, and only when asked.
            foreach (SettingsPropertyValue value in collection) {
                SetValue(value, sectionName);
            }

            // Write to configuration file
            if (saveToFile) {
                lock (this.syncRoot) {
                    try {
                        // The whole cached document is written to the current version's file;
                        // failures the extension method judges non-fatal are logged, and the
                        // values stay in memory.
                        UserconfigXML.Save(GetCurrentWinUserLocalSettingsFilePathCurrentVersion(SettingsFileName));
                    }
                    catch (Exception ex) when (ex.IsNotFatal()) {
                        Log.Error("Unable to save settings. {0}", ex.Message);
                    }
                }
            }
        }

        private static XmlDocument LoadDocument(string path)
        {
            // Callers always get a non-null document, empty when the path is rejected or loading
            // fails.
            XmlDocument doc = new XmlDocument();
            // An invalid path yields an empty document rather than null, so callers' null checks
            // never trigger for load failures.
            // On this platform a rooted path such as /home/x/user.config is valid too; the check
            // accepts only drive and UNC paths.
            if (!FileUtilities.IsValidFilePath(path) && !(Path.DirectorySeparatorChar == '/' && path != null && Path.IsPathRooted(path))) {
                Log.Info("Unable to load settings because the path {0} is invalid", path);
                return doc;
            }
            try {
                doc.Load(path);
            }
            catch (Exception ex) when (ex.IsNotFatal()) {
                Log.Info("Unable to load settings {0}", ex.Message);
            }

            return doc;
        }

        private static string GetCurrentWinUserLocalSettingsFilePathCurrentVersion(string fileName)
        {
            // The file lives in the folder the environment gives for the current version number,
            // so each version writes its own copy.
            return Path.Combine(TelvonexEnvironment.CurrentWinUserLocalSettingsFolderPathWithVersionNumber, fileName);
        }

        // Reteive the value of the specified setting from the XML document
        private string GetValue(SettingsProperty setting, string sectionName)
        {
            string value = null;
            XmlNode settingNode = null;
            XmlDocument config;
            string settingsType;
            // User-scoped settings are read from userSettings in the user document; every other
            // property is read from applicationSettings in the application configuration file.
            if (IsUserSetting(setting)) {
                config = UserconfigXML;
                settingsType = UserSettings;
            }
            else {
                config = AppconfigXML;
                settingsType = ApplicationSettings;
            }

            try {
                settingNode = config.SelectSingleNode(
                    SettingsRoot + "/" + settingsType + "/" + sectionName + "/setting[@name='"
                    + XmlConvert.EncodeLocalName(setting.Name) + "']");
            }
            catch (XPathException ex) {
                // An XPath error leaves the node null, so the default is used.
                Log.Error("Application settings file seems missformed. Unable to get value {0}", ex.Message);
            }

            if (settingNode != null) {
                XmlNode settingNodeFirstChild = settingNode.FirstChild;
                if (settingNodeFirstChild != null) {
                    XmlNode serializeAs = settingNode.Attributes.GetNamedItem(@"serializeAs");
                    if (serializeAs != null) {
                        // A node with no first child or no serializeAs leaves value null, so the
                        // default is applied below.
                        if (StringToSerializeAs(serializeAs.Value) == SettingsSerializeAs.Xml) {
                            value = settingNodeFirstChild.InnerXml;
                        }
                        else if (StringToSerializeAs(serializeAs.Value) == SettingsSerializeAs.String) {
                            value = settingNodeFirstChild.InnerText;
                        }
                    }
                }
            }

            // If setting not set, use default
            if (settingNode == null || value == null) {
                // The default is turned into a string, e.g. a DefaultValue of "30" yields "30";
                // without a default the result is an empty string, so this method never returns
                // null.
                if (setting.DefaultValue != null) {
                    value = setting.DefaultValue.ToString();
                }
                else {
                    value = string.Empty;
                }
            }

            return value;
        }

        // This method ensures that the given setting exists
        // in the user config file.
        // If it doesn't, it will add it to the config file.
        // propVal is the setting to check for in the user config file.
        private void SetValue(SettingsPropertyValue propVal, string sectionName)
        {
            XmlNode settingNode;
            XmlElement userSettings = null;
            XmlElement sectionNode = null;

            // Settings that are not user-scoped are never written, because they live in the
            // application configuration file.
            if (!IsUserSetting(propVal.Property)) {
                return;
            }

            // Mono serializes a dirty value again from its deserialized form, so that form is
            // loaded first; otherwise a value read from a file is written back empty.
            _ = propVal.PropertyValue;
            string settingsType = UserSettings;
            XmlDocument config = UserconfigXML;

            XmlNode valueNode;
            try {
                // Both the setting element and its value child are looked up, because a setting
                // element can exist without a value child.
                settingNode = config.SelectSingleNode(SettingsRoot + "/" + settingsType + "/" + sectionName
                                                      + "/setting[@name='" + XmlConvert.EncodeLocalName(propVal.Name)
                                                      + "']");
                valueNode = config.SelectSingleNode(
                    SettingsRoot + "/" + settingsType + "/" + sectionName + "/setting[@name='"
                    + XmlConvert.EncodeLocalName(propVal.Name) + "']/value");
            }
            catch (XPathException ex) {
                Log.Error("Application settings file seems missformed. Unable to set value {0}", ex.Message);
                return;
            }

            // If the user scoped setting exists...
            if (valueNode != null) {
                // If the setting to be serialized is of type XML...
                if (propVal.Property.SerializeAs == SettingsSerializeAs.Xml) {
                    // Update its value.
                    valueNode.InnerXml = RemoveXmlHeader(Convert.ToString(propVal.SerializedValue));
                }
                else {
                    // The String form is stored as text, so markup characters are escaped when the
                    // document is saved.
                    valueNode.InnerText = Convert.ToString(propVal.SerializedValue);
                }
            }
            else {
                // The result is discarded, but this call creates configuration/userSettings when
                // it is missing, and the section call on the next line needs it as its parent.
                EnsureElementExists(userSettings, settingsType, SettingsRoot);
                sectionNode = EnsureElementExists(sectionNode, sectionName, SettingsRoot + "/" + settingsType);
                // A setting element that exists without a value child is reused and keeps its
                // existing serializeAs attribute.
                if (settingNode == null) {
                    settingNode = config.CreateElement(@"setting");

                    XmlNode nameAttribute = config.CreateNode(XmlNodeType.Attribute, "name", null);
                    nameAttribute.Value = XmlConvert.EncodeLocalName(propVal.Name);
                    settingNode.Attributes.SetNamedItem(nameAttribute);

                    XmlNode serializeAs = config.CreateNode(XmlNodeType.Attribute, "serializeAs", null);
                    // Binary and ProviderSpecific map to "String" here, so such values are stored
                    // and read back as text.
                    serializeAs.Value = SerializeAsToString(propVal.Property.SerializeAs);
                    settingNode.Attributes.SetNamedItem(serializeAs);
                }

                valueNode = config.CreateElement(@"value");
                if (propVal.Property.SerializeAs == SettingsSerializeAs.Xml) {
                    valueNode.InnerXml = RemoveXmlHeader(Convert.ToString(propVal.SerializedValue));
                }
                else {
                    valueNode.InnerText = Convert.ToString(propVal.SerializedValue);
                }

                settingNode.AppendChild(valueNode);
                // Appending a node that is already in the tree moves it, so a reused setting
                // element ends up last in its section.
                sectionNode.AppendChild(settingNode);
            }
        }

        private static string RemoveXmlHeader(string documentString)
        {
            // Serialized XML values can begin with an XML declaration, which cannot sit inside
            // another document, so it is stripped, e.g. "<?xml version=\"1.0\"?><A/>" becomes
            // "<A/>".
            try {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(documentString);
                foreach (XmlNode n in doc.ChildNodes) {
                    if (n.NodeType == XmlNodeType.XmlDeclaration) {
                        doc.RemoveChild(n);
                    }
                }

                // at this point you have the xml without the declaration
                return doc.InnerXml;
            }
            catch (XmlException) {
                // Error, maybe the string just is not XML.
                return documentString;
            }
        }

        // Converts settingsSerializeAs to string
        private static string SerializeAsToString(SettingsSerializeAs settingsSerializeAs)
        {
            // String is the fallback, so only Xml is written as anything else.
            string str = @"String";
            switch (settingsSerializeAs) {
            case SettingsSerializeAs.Xml:
                str = @"Xml";
                break;

            case SettingsSerializeAs.ProviderSpecific:
            case SettingsSerializeAs.Binary:
            case SettingsSerializeAs.String:
                str = @"String";
                break;
            }

            return str;
        }

        // Converts string to SettingsSerializeAs
        private static SettingsSerializeAs StringToSerializeAs(string str)
        {
            // The match ignores case, so "xml" and "XML" both give Xml; null and every other
            // string give String.
            if (string.Compare(str, @"Xml", StringComparison.OrdinalIgnoreCase) == 0) {
                return SettingsSerializeAs.Xml;
            }

            // Default serialization for user - scoped application data is string.
            return SettingsSerializeAs.String;
        }

        // This function determines whether an xml element node already exists on disk
        // If it doesn't, it allocates one
        private XmlElement EnsureElementExists(XmlElement element, string elementName, string parentXPath)
        {
            // Finds parentXPath/elementName in the user document and creates and appends it when
            // missing; the parent must already exist, and the element argument is overwritten,
            // never read.
            lock (this.syncRoot) {
                try {
                    element = (XmlElement)UserconfigXML.SelectSingleNode(parentXPath + "/" + elementName);
                    if (element == null) {
                        element = UserconfigXML.CreateElement(elementName);
                        UserconfigXML.SelectSingleNode(parentXPath).AppendChild(element);
                    }
                }
                catch (XPathException ex) {
                    Log.Error("Application settings file seems missformed. {0}", ex.Message);
                    // On an XPath error, null is returned instead of an element.
                    return null;
                }
            }

            return element;
        }

        // Determines whether the given setting is a user scoped setting or not.
        // If it is a user scoped setting, returns true.
        private static bool IsUserSetting(SettingsProperty setting)
        {
            // Only the presence of UserScopedSettingAttribute counts, so a null property, an
            // application-scoped one or one with neither attribute is treated as an application
            // setting.
            return setting != null && setting.Attributes[typeof(UserScopedSettingAttribute)]
                   is UserScopedSettingAttribute;
        }
    }
}
