namespace Ralvenor.EnterpriseLibrary.Web.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ralvenor.EnterpriseLibrary.Web.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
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
        
        /// <summary>
        ///   Looks up a localized string similar to Go one page left.
        /// </summary>
        internal static string Str_Controls_GooglePager_GoOnePageLeft {
            get {
                return ResourceManager.GetString("Str_Controls_GooglePager_GoOnePageLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go one page right.
        /// </summary>
        internal static string Str_Controls_GooglePager_GoOnePageRight {
            get {
                return ResourceManager.GetString("Str_Controls_GooglePager_GoOnePageRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show the first page.
        /// </summary>
        internal static string Str_Controls_GooglePager_ShowFirstPage {
            get {
                return ResourceManager.GetString("Str_Controls_GooglePager_ShowFirstPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show the last page.
        /// </summary>
        internal static string Str_Controls_GooglePager_ShowLastPage {
            get {
                return ResourceManager.GetString("Str_Controls_GooglePager_ShowLastPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show page PageNumber.
        /// </summary>
        internal static string Str_Controls_GooglePager_ShowPageNumber {
            get {
                return ResourceManager.GetString("Str_Controls_GooglePager_ShowPageNumber", resourceCulture);
            }
        }
    }
}
