namespace SDBackup.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SDBackup.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AVI_FILE {
            get {
                return ResourceManager.GetString("AVI_FILE", resourceCulture);
            }
        }

        internal static string MESSAGEBOX_SAVEFAIL {
            get {
                return ResourceManager.GetString("MESSAGEBOX_SAVEFAIL", resourceCulture);
            }
        }
        
        internal static string MESSAGEBOX_SAVEOK {
            get {
                return ResourceManager.GetString("MESSAGEBOX_SAVEOK", resourceCulture);
            }
        }
        
        internal static string MESSAGEBOX_SENDREQUESTERROR {
            get {
                return ResourceManager.GetString("MESSAGEBOX_SENDREQUESTERROR", resourceCulture);
            }
        }

        internal static string STX_FILE {
            get {
                return ResourceManager.GetString("STX_FILE", resourceCulture);
            }
        }
    }
}
