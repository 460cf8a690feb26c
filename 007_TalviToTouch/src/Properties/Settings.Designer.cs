namespace TalviTo.Touch.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Lexend, 15.75pt, style=Bold")]
        public global::System.Drawing.Font FontMenuButtonBold {
            get { return ((global::System.Drawing.Font)(this["FontMenuButtonBold"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Lexend, 14.25pt, style=Bold")]
        public global::System.Drawing.Font FontNavigateButtonBold {
            get { return ((global::System.Drawing.Font)(this["FontNavigateButtonBold"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Lexend, 12pt, style=Bold")]
        public global::System.Drawing.Font FontLabelMediumBold {
            get { return ((global::System.Drawing.Font)(this["FontLabelMediumBold"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Lexend, 12pt")]
        public global::System.Drawing.Font FontLabelMediumRegular {
            get { return ((global::System.Drawing.Font)(this["FontLabelMediumRegular"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color ColorWhite {
            get { return ((global::System.Drawing.Color)(this["ColorWhite"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 92, 186")]
        public global::System.Drawing.Color BackgroundColor {
            get { return ((global::System.Drawing.Color)(this["BackgroundColor"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 62, 126")]
        public global::System.Drawing.Color BackgroundPressColor {
            get { return ((global::System.Drawing.Color)(this["BackgroundPressColor"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("204, 204, 204")]
        public global::System.Drawing.Color BackgroundDisabledColor {
            get { return ((global::System.Drawing.Color)(this["BackgroundDisabledColor"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("128, 128, 128")]
        public global::System.Drawing.Color FontLabelInactiveColor {
            get { return ((global::System.Drawing.Color)(this["FontLabelInactiveColor"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("102, 102, 102")]
        public global::System.Drawing.Color ForeColorLabelTitle {
            get { return ((global::System.Drawing.Color)(this["ForeColorLabelTitle"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4, 4, 4, 4")]
        public global::System.Windows.Forms.Padding MenuButtonPadding {
            get { return ((global::System.Windows.Forms.Padding)(this["MenuButtonPadding"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2, 0, 0, 0")]
        public global::System.Windows.Forms.Padding NavigateButtonPadding {
            get { return ((global::System.Windows.Forms.Padding)(this["NavigateButtonPadding"])); }
        }
    }
}
