namespace Ixvatro.Vivid.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ServiceUseNTLM {
            get {
                return ((bool)(this["ServiceUseNTLM"]));
            }
            set {
                this["ServiceUseNTLM"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ServiceUsername {
            get {
                return ((string)(this["ServiceUsername"]));
            }
            set {
                this["ServiceUsername"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ServicePassword {
            get {
                return ((string)(this["ServicePassword"]));
            }
            set {
                this["ServicePassword"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ServiceHostname {
            get {
                return ((string)(this["ServiceHostname"]));
            }
            set {
                this["ServiceHostname"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SearchExactMatch {
            get {
                return ((bool)(this["SearchExactMatch"]));
            }
            set {
                this["SearchExactMatch"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SearchMemberProperties {
            get {
                return ((bool)(this["SearchMemberProperties"]));
            }
            set {
                this["SearchMemberProperties"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public uint MdxQueryIndentWidth {
            get {
                return ((uint)(this["MdxQueryIndentWidth"]));
            }
            set {
                this["MdxQueryIndentWidth"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MdxQueryCommaBeforeNewLine {
            get {
                return ((bool)(this["MdxQueryCommaBeforeNewLine"]));
            }
            set {
                this["MdxQueryCommaBeforeNewLine"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MdxQueryColorFunctionNames {
            get {
                return ((bool)(this["MdxQueryColorFunctionNames"]));
            }
            set {
                this["MdxQueryColorFunctionNames"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MdxQueryIncludeVividCalculations {
            get {
                return ((bool)(this["MdxQueryIncludeVividCalculations"]));
            }
            set {
                this["MdxQueryIncludeVividCalculations"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4000")]
        public uint MdxQueryMaxLineWidth {
            get {
                return ((uint)(this["MdxQueryMaxLineWidth"]));
            }
            set {
                this["MdxQueryMaxLineWidth"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int ServicePort {
            get {
                return ((int)(this["ServicePort"]));
            }
            set {
                this["ServicePort"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseTransparency {
            get {
                return ((bool)(this["UseTransparency"]));
            }
            set {
                this["UseTransparency"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.7")]
        public double Opacity {
            get {
                return ((double)(this["Opacity"]));
            }
            set {
                this["Opacity"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("pack://siteoforigin:,,,/Map/GeographicDataVisualizer.html")]
        public string GeoControlUri {
            get {
                return ((string)(this["GeoControlUri"]));
            }
            set {
                this["GeoControlUri"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int DrillthroughMaxRows {
            get {
                return ((int)(this["DrillthroughMaxRows"]));
            }
            set {
                this["DrillthroughMaxRows"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableVividPte {
            get {
                return ((bool)(this["DisableVividPte"]));
            }
            set {
                this["DisableVividPte"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DefaultTransformIsInPlace {
            get {
                return ((bool)(this["DefaultTransformIsInPlace"]));
            }
            set {
                this["DefaultTransformIsInPlace"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int MaximumConcurrency {
            get {
                return ((int)(this["MaximumConcurrency"]));
            }
            set {
                this["MaximumConcurrency"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int MembersRetrievedPerQuery {
            get {
                return ((int)(this["MembersRetrievedPerQuery"]));
            }
            set {
                this["MembersRetrievedPerQuery"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LoadOnDemandAlways {
            get {
                return ((bool)(this["LoadOnDemandAlways"]));
            }
            set {
                this["LoadOnDemandAlways"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int LargeHierarchy {
            get {
                return ((int)(this["LargeHierarchy"]));
            }
            set {
                this["LargeHierarchy"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsUsingVividServer {
            get {
                return ((bool)(this["IsUsingVividServer"]));
            }
            set {
                this["IsUsingVividServer"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsSmartFilterDefault {
            get {
                return ((bool)(this["IsSmartFilterDefault"]));
            }
            set {
                this["IsSmartFilterDefault"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ExplicitPteVisibility {
            get {
                return ((bool)(this["ExplicitPteVisibility"]));
            }
            set {
                this["ExplicitPteVisibility"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HasSubmittedFeedback {
            get {
                return ((bool)(this["HasSubmittedFeedback"]));
            }
            set {
                this["HasSubmittedFeedback"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01/03/2011 14:08:00")]
        public global::System.DateTime LicenseKeyDialogLastShown {
            get {
                return ((global::System.DateTime)(this["LicenseKeyDialogLastShown"]));
            }
            set {
                this["LicenseKeyDialogLastShown"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowVideoOnStartup {
            get {
                return ((bool)(this["ShowVideoOnStartup"]));
            }
            set {
                this["ShowVideoOnStartup"] = value;
            }
        }
    }
}
