/*
 * Gives typed access to stored settings through ApplicationSettingsBase. Each property reads or
 * writes the base indexer under its own name and casts the stored object to the property's type.
 * When nothing has been saved, the DefaultSettingValue text is converted to that type, so
 * NextElementSeq reads -1 and MaxElementInBuffer reads 20. User-scoped settings have setters and
 * are kept per user once Save is called on the instance, while application-scoped settings have
 * only getters. All callers share the single instance returned by Default.
 */
namespace taltaVel.CeeWriter.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class CeeConfig : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access to it from several threads is
        /// synchronized.
        /// </summary>
        private static CeeConfig defaultInstance = ((CeeConfig)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new CeeConfig())));
        
        public static CeeConfig Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Reads -1 until a value has been stored; a stored object of another type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int NextElementSeq {
            get {
                return ((int)(this["NextElementSeq"]));
            }
            set {
                this["NextElementSeq"] = value;
            }
        }
        
        /// <summary>
        /// The default text is converted to a DateTime at midnight of that day.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2010-10-26")]
        public global::System.DateTime NextTransferTime {
            get {
                return ((global::System.DateTime)(this["NextTransferTime"]));
            }
            set {
                this["NextTransferTime"] = value;
            }
        }
        
        /// <summary>
        /// The default of 168 hours equals seven days.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("168")]
        public int CeeIntervalInHour {
            get {
                return ((int)(this["CeeIntervalInHour"]));
            }
            set {
                this["CeeIntervalInHour"] = value;
            }
        }
        
        /// <summary>
        /// Application scope: there is no setter, so the value can only change in the configuration
        /// file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SetupManager")]
        public string CeeAppID {
            get {
                return ((string)(this["CeeAppID"]));
            }
        }
        
        /// <summary>
        /// Defaults to 20 and can be changed per user.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int MaxElementInBuffer {
            get {
                return ((int)(this["MaxElementInBuffer"]));
            }
            set {
                this["MaxElementInBuffer"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int WriteIntervalInMin  {
            get {
                return ((int)(this["WriteIntervalInMin"]));
            }
            set {
               this["WriteIntervalInMin"] = value;
            }
        }

        
        /// <summary>
        /// The %USERPROFILE% token is stored as plain text, and ApplicationSettingsBase does not
        /// expand it, so the path needs Environment.ExpandEnvironmentVariables or similar before it
        /// is used on disk.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%USERPROFILE%\\AppData\\Roaming\\mellador\\SetupManager\\cee")]
        public string CeeLogPath {
            get {
                return ((string)(this["CeeLogPath"]));
            }
            set {
                this["CeeLogPath"] = value;
            }
        }
        
        /// <summary>
        /// The default of 50 KB is 51,200 bytes when a kilobyte is counted as 1024 bytes.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int MaxFileSizeInKB  {
            get {
                return ((int)(this["MaxFileSizeInKB"]));
            }
            set {
                this["MaxFileSizeInKB"] = value;
            }
        }
        
        /// <summary>
        /// The text True converts to the bool true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DoSchemaValidation {
            get {
                return ((bool)(this["DoSchemaValidation"]));
            }
            set {
                this["DoSchemaValidation"] = value;
            }
        }
        
        /// <summary>
        /// Like CeeLogPath, this path keeps its %programfiles% token unexpanded.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%programfiles%\\mellador\\sdp\\ceement\\HPCee.exe")]
        public string CeeAppPath {
            get {
                return ((string)(this["CeeAppPath"]));
            }
        }
        
        /// <summary>
        /// A registry key path without a hive; the value does not say which hive to open it under.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SOFTWARE\\MellaDor\\SDPApp")]
        public string CeeOptInPath {
            get {
                return ((string)(this["CeeOptInPath"]));
            }
        }
        
        /// <summary>
        /// A user-facing notice stored as one read-only string; the + signs join the pieces into a
        /// single constant.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("To help IXVEVO improve the customer experience, you can send anonymous data to IXVEVO the ne" +
            "xt time you connect to the Internet. The data is not personally identifiable an" +
            "d will not be shared. To read IXVEVO\'s privacy statement, visit http://www.vendor-privacy.example")]
        public string Comment {
            get {
                return ((string)(this["Comment"]));
            }
        }
        
        /// <summary>
        /// Reads true for each new user profile until something sets it to false and saves.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool firstBoot {
            get {
                return ((bool)(this["firstBoot"]));
            }
            set {
                this["firstBoot"] = value;
            }
        }
    }
}
