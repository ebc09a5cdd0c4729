#pragma warning disable 1591

namespace jClip.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("jClip.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string jClipMsg {
            get {
                return ResourceManager.GetString("jClipMsg");
            }
        }
        
        internal static string itunesStart {
            get {
                return ResourceManager.GetString("itunesStart");
            }
        }
        
        internal static string iTunesVersionError {
            get {
                return ResourceManager.GetString("iTunesVersionError");
            }
        }
        
        internal static string itunesOpenWindow {
            get {
                return ResourceManager.GetString("itunesOpenWindow");
            }
        }
        
        internal static string Previous {
            get {
                return ResourceManager.GetString("Previous");
            }
        }
        
        internal static string Next {
            get {
                return ResourceManager.GetString("Next");
            }
        }
        
        internal static string Track {
            get {
                return ResourceManager.GetString("Track");
            }
        }
        
        internal static string Radiostation {
            get {
                return ResourceManager.GetString("Radiostation");
            }
        }
        
        internal static string Border {
            get {
                return ResourceManager.GetString("Border");
            }
        }
        
        internal static string Shadow {
            get {
                return ResourceManager.GetString("Shadow");
            }
        }
        
        internal static string Trial {
            get {
                return ResourceManager.GetString("Trial");
            }
        }
        
        internal static string CurrentVersion {
            get {
                return ResourceManager.GetString("CurrentVersion");
            }
        }
        
        internal static string CheckVersion {
            get {
                return ResourceManager.GetString("CheckVersion");
            }
        }
        
        internal static string CheckVersionClick {
            get {
                return ResourceManager.GetString("CheckVersionClick");
            }
        }
        
        internal static string CheckVersionNow {
            get {
                return ResourceManager.GetString("CheckVersionNow");
            }
        }
        
        internal static string CheckVersionNowClick {
            get {
                return ResourceManager.GetString("CheckVersionNowClick");
            }
        }
        
        internal static string jclipWebsite {
            get {
                return ResourceManager.GetString("jclipWebsite");
            }
        }
        
        internal static string NewerVersion {
            get {
                return ResourceManager.GetString("NewerVersion");
            }
        }
        
        internal static string InstallNow {
            get {
                return ResourceManager.GetString("InstallNow");
            }
        }
        
        internal static string UpToDate {
            get {
                return ResourceManager.GetString("UpToDate");
            }
        }
    }
}

#pragma warning restore 1591
