namespace CylaLio.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して ResGen を
    // 実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスによって使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CylaLio.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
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
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Button_Apply {
            get {
                object obj = ResourceManager.GetObject("Button_Apply", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Button_AutoIP {
            get {
                object obj = ResourceManager.GetObject("Button_AutoIP", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Apply のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_Apply {
            get {
                return ResourceManager.GetString("String_Apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Back のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_Back {
            get {
                return ResourceManager.GetString("String_Back", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Failed to change the IPAddress. のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_Failed_EditIP {
            get {
                return ResourceManager.GetString("String_Failed_EditIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Focus type のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_FocusType {
            get {
                return ResourceManager.GetString("String_FocusType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Firmware Version のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_FWVersion {
            get {
                return ResourceManager.GetString("String_FWVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hostname のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_Hostname {
            get {
                return ResourceManager.GetString("String_Hostname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invalid hostname name のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_Invalid_Hostname {
            get {
                return ResourceManager.GetString("String_Invalid_Hostname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invalid password のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_Invalid_Password {
            get {
                return ResourceManager.GetString("String_Invalid_Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invalid username のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_Invalid_Username {
            get {
                return ResourceManager.GetString("String_Invalid_Username", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IP Address のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_IPAddress {
            get {
                return ResourceManager.GetString("String_IPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Local IP address のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_LocalIP {
            get {
                return ResourceManager.GetString("String_LocalIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Model Name のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_Modelname {
            get {
                return ResourceManager.GetString("String_Modelname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Next のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_Next {
            get {
                return ResourceManager.GetString("String_Next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   To next step のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_NextPhase {
            get {
                return ResourceManager.GetString("String_NextPhase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ObjUri のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_ObjUri {
            get {
                return ResourceManager.GetString("String_ObjUri", resourceCulture);
            }
        }
        
        /// <summary>
        ///   It seems that detection is being blocked by Windows Security or ESET Endpoint Security.
        ///Please select &quot;Transmit Mode&quot; -&gt; &quot;Quick Search (Windows Firewall Mode)&quot; with the device C API attached to it.
        ///If the problem is not resolved, configure your security software to allow communication from OCR.exe / OptoDevice.exe, OC-C01a_api.exe / OC-C01a_forAuto.exe.
        ///If the problem persists, please contact Mivanix technical support for assistance, and to expedite assistance please attach the troubleshooting data captured with the &quot;Get Data&quot; button above. のような [残りの文字列は切り詰められました]; のローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_SecurityAlert {
            get {
                return ResourceManager.GetString("String_SecurityAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   S/N のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_SerialNo {
            get {
                return ResourceManager.GetString("String_SerialNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   To network connection のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_ToConnection {
            get {
                return ResourceManager.GetString("String_ToConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   To IP settings のようなローカライズされた文字列を検索します。
        /// </summary>
        internal static string String_ToIPSettings {
            get {
                return ResourceManager.GetString("String_ToIPSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap visible {
            get {
                object obj = ResourceManager.GetObject("visible", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
