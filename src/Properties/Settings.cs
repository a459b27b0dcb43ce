namespace QuaraTor.Properties
{
    /// <summary>
    /// User settings, written by hand in the form the settings designer generates. Values are
    /// kept per user by the framework's LocalFileSettingsProvider.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowTransparentMessage
        {
            get { return ((bool)(this["ShowTransparentMessage"])); }
            set { this["ShowTransparentMessage"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSuccessfulIpAddress
        {
            get { return ((string)(this["LastSuccessfulIpAddress"])); }
            set { this["LastSuccessfulIpAddress"] = value; }
        }
    }
}
