namespace GetSlimPlayer.Resources {
    /// <summary>
    ///   指定された型が厳密に型指定されたリソース クラスで、ローカライズされた文字列などを取得する、などのタスクのための
    ///   リソース ルックアップを実行します。
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GetSlimPlayer.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての資産の現在のカルチャ
        ///   スレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Failed to save the file と類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string MESSAGEBOX_SAVEFAIL {
            get {
                return ResourceManager.GetString("MESSAGEBOX_SAVEFAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   File save was successfully done! と類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string MESSAGEBOX_SAVEOK {
            get {
                return ResourceManager.GetString("MESSAGEBOX_SAVEOK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   SlimPlayer was not able to get Creative Commons License Code from a server! と類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string MESSAGEBOX_SENDREQUESTERROR {
            get {
                return ResourceManager.GetString("MESSAGEBOX_SENDREQUESTERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   SlimPlayer zip File と類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ZIP_FILE {
            get {
                return ResourceManager.GetString("ZIP_FILE", resourceCulture);
            }
        }
    }
}
