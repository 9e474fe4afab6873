namespace Torlatro.Acplay.Client.Properties {
    using System;
    
    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Torlatro.Acplay.Client.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string SupportedVideoExtensions {
            get {
                return ResourceManager.GetString("SupportedVideoExtensions", resourceCulture);
            }
        }

        internal static string SupportedSubExtentions {
            get {
                return ResourceManager.GetString("SupportedSubExtentions", resourceCulture);
            }
        }

        internal static string MediaFileExtension {
            get {
                return ResourceManager.GetString("MediaFileExtension", resourceCulture);
            }
        }

        internal static string Global_AllVaildExtension {
            get {
                return ResourceManager.GetString("Global_AllVaildExtension", resourceCulture);
            }
        }

        internal static string MainWindow_SelectFile_AllSupported {
            get {
                return ResourceManager.GetString("MainWindow_SelectFile_AllSupported", resourceCulture);
            }
        }

        internal static string ConfigImagePrefix {
            get {
                return ResourceManager.GetString("ConfigImagePrefix", resourceCulture);
            }
        }

        internal static string LoadFromCommandLine {
            get {
                return ResourceManager.GetString("LoadFromCommandLine", resourceCulture);
            }
        }

        internal static string PlayListManager_AnyFormat {
            get {
                return ResourceManager.GetString("PlayListManager_AnyFormat", resourceCulture);
            }
        }

        internal static string PlayListManager_NumberFileFormat {
            get {
                return ResourceManager.GetString("PlayListManager_NumberFileFormat", resourceCulture);
            }
        }

        internal static string PlaylistViewModel_BatchCacheMessage {
            get {
                return ResourceManager.GetString("PlaylistViewModel_BatchCacheMessage", resourceCulture);
            }
        }

        internal static string PlaylistViewModel_BatchCacheMessage_Title {
            get {
                return ResourceManager.GetString("PlaylistViewModel_BatchCacheMessage_Title", resourceCulture);
            }
        }

        internal static string Save_Screenshot {
            get {
                return ResourceManager.GetString("Save_Screenshot", resourceCulture);
            }
        }

        internal static string SystemTipList {
            get {
                return ResourceManager.GetString("SystemTipList", resourceCulture);
            }
        }
    }
}
