namespace WebViewer.Resources
{
    /// <summary>
    ///   一個強類型的資源類別,用於查詢當做字串...等等的當地語系化的資源。
    /// </summary>
    // 這個類別是自動利用 StronglyTypedResourceBuilder
    // 類別透過類似 ResGen 或 Visual Studio 的工具自動產生。
    // 若要加入或移除成員,請編輯您的 .ResX 檔,然後重新執行 ResGen
    // (利用 /str 選項),或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WebViewer.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   針對所有資源查閱覆寫目前執行緒的 CurrentUICulture 屬性。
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
        
        internal static string AREAZOOM {
            get {
                return ResourceManager.GetString("AREAZOOM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 取消 的當地語系化字串。
        /// </summary>
        internal static string BTNTXT_CANCEL {
            get {
                return ResourceManager.GetString("BTNTXT_CANCEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 刪除 的當地語系化字串。
        /// </summary>
        internal static string BTNTXT_DELETE {
            get {
                return ResourceManager.GetString("BTNTXT_DELETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 確定 的當地語系化字串。
        /// </summary>
        internal static string BTNTXT_OK {
            get {
                return ResourceManager.GetString("BTNTXT_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似警示目標出現 的當地語系化字串。
        /// </summary>
        internal static string DEFAREAWIN_APPEARING {
            get {
                return ResourceManager.GetString("DEFAREAWIN_APPEARING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似警示目標進入 的當地語系化字串。
        /// </summary>
        internal static string DEFAREAWIN_ENTERING {
            get {
                return ResourceManager.GetString("DEFAREAWIN_ENTERING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 警示目標離開 的當地語系化字串。
        /// </summary>
        internal static string DEFAREAWIN_EXITING {
            get {
                return ResourceManager.GetString("DEFAREAWIN_EXITING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 設定自訂規則 的當地語系化字串。
        /// </summary>
        internal static string DEFAREAWIN_TITLE {
            get {
                return ResourceManager.GetString("DEFAREAWIN_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 出現 的當地語系化字串。
        /// </summary>
        internal static string ENTAREAWIN_APPEARING {
            get {
                return ResourceManager.GetString("ENTAREAWIN_APPEARING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 消失 的當地語系化字串。
        /// </summary>
        internal static string ENTAREAWIN_DISAPPEARING {
            get {
                return ResourceManager.GetString("ENTAREAWIN_DISAPPEARING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似畫面變動分析 的當地語系化字串。
        /// </summary>
        internal static string ENTAREAWIN_SCENECHANGE {
            get {
                return ResourceManager.GetString("ENTAREAWIN_SCENECHANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似進入/出現 的當地語系化字串。
        /// </summary>
        internal static string ENTAREAWIN_TITLE {
            get {
                return ResourceManager.GetString("ENTAREAWIN_TITLE", resourceCulture);
            }
        }
        
        internal static string EXIT_AREAZOOM {
            get {
                return ResourceManager.GetString("EXIT_AREAZOOM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 控制命令失敗 的當地語系化字串。
        /// </summary>
        internal static string FAILURE {
            get {
                return ResourceManager.GetString("FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 錄影回放失敗 的當地語系化字串。
        /// </summary>
        internal static string FAILURE_PLAYBACK {
            get {
                return ResourceManager.GetString("FAILURE_PLAYBACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 1 倍速回放 的當地語系化字串。
        /// </summary>
        internal static string GOTO_1X {
            get {
                return ResourceManager.GetString("GOTO_1X", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 直接執行至 的當地語系化字串。
        /// </summary>
        internal static string GOTO_PRESET {
            get {
                return ResourceManager.GetString("GOTO_PRESET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 未安裝多媒體解碼器 的當地語系化字串。
        /// </summary>
        internal static string INVALID_CODEC {
            get {
                return ResourceManager.GetString("INVALID_CODEC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 請輸入遮蔽區域名稱 的當地語系化字串。
        /// </summary>
        internal static string MASKNAME_ERROR {
            get {
                return ResourceManager.GetString("MASKNAME_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 遮蔽區域名稱 的當地語系化字串。
        /// </summary>
        internal static string MASKWIN_NAME {
            get {
                return ResourceManager.GetString("MASKWIN_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 自訂視訊遮蔽隱私設定 的當地語系化字串。
        /// </summary>
        internal static string MASKWIN_TITLE_ADD {
            get {
                return ResourceManager.GetString("MASKWIN_TITLE_ADD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 下一項 的當地語系化字串。
        /// </summary>
        internal static string NEXT {
            get {
                return ResourceManager.GetString("NEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 鏡頭 的當地語系化字串。
        /// </summary>
        internal static string PRESET {
            get {
                return ResourceManager.GetString("PRESET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 上一項 的當地語系化字串。
        /// </summary>
        internal static string PREV {
            get {
                return ResourceManager.GetString("PREV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 此路徑無串流設定檔,無法開啟影音串流 的當地語系化字串。
        /// </summary>
        internal static string PROFILE_NOT_AVAILABLE {
            get {
                return ResourceManager.GetString("PROFILE_NOT_AVAILABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 攝影機過冷，停止供電 的當地語系化字串。
        /// </summary>
        internal static string TEMPERATURE_TOO_LOW {
            get {
                return ResourceManager.GetString("TEMPERATURE_TOO_LOW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 攝影機供電中，請稍後 的當地語系化字串。
        /// </summary>
        internal static string TEMPERATURE_WAIT {
            get {
                return ResourceManager.GetString("TEMPERATURE_WAIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 將嘗試重新連線，請稍後 的當地語系化字串。
        /// </summary>
        internal static string TRYING_RECONNECT {
            get {
                return ResourceManager.GetString("TRYING_RECONNECT", resourceCulture);
            }
        }

        /// <summary>
        ///   查詢類似 需要納入錄影的音源設備，請至設置主機麥克風音效設備。 的當地語系化字串。
        /// </summary>
        internal static string TXT_AUDIOCAPTUREDEVERR {
            get {
                return ResourceManager.GetString("TXT_AUDIOCAPTUREDEVERR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 管理者觀看線路已達目前限制 的當地語系化字串。
        /// </summary>
        internal static string USER_FULL {
            get {
                return ResourceManager.GetString("USER_FULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 一般警戒線 的當地語系化字串。
        /// </summary>
        internal static string VLINE_BOTH {
            get {
                return ResourceManager.GetString("VLINE_BOTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 進入警戒線 的當地語系化字串。
        /// </summary>
        internal static string VLINE_LEFT {
            get {
                return ResourceManager.GetString("VLINE_LEFT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 離開警戒線 的當地語系化字串。
        /// </summary>
        internal static string VLINE_RIGHT {
            get {
                return ResourceManager.GetString("VLINE_RIGHT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 設定警戒線 的當地語系化字串。
        /// </summary>
        internal static string VLINEWIN_TITLE {
            get {
                return ResourceManager.GetString("VLINEWIN_TITLE", resourceCulture);
            }
        }
    }
}
