using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Rentenia.Properties
{
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.9.0.0")]
    public sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        [UserScopedSetting]
        public bool UpgradeRequired
        {
            get { return (bool)this["UpgradeRequired"]; }
            set { base["UpgradeRequired"] = value; }
        }

        [DebuggerNonUserCode]
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ApplicationQuitNormally
        {
            get { return (bool)this["ApplicationQuitNormally"]; }
            set { base["ApplicationQuitNormally"] = value; }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        public string DefaultUserName
        {
            get { return (string)this["DefaultUserName"]; }
            set { base["DefaultUserName"] = value; }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        [UserScopedSetting]
        public bool DeveloperMode
        {
            get { return (bool)this["DeveloperMode"]; }
            set { base["DeveloperMode"] = value; }
        }

        [DefaultSettingValue("analysis-server.example")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public string ServerAddress
        {
            get { return (string)this["ServerAddress"]; }
            set { base["ServerAddress"] = value; }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("443")]
        [UserScopedSetting]
        public int ServerPort
        {
            get { return (int)this["ServerPort"]; }
            set { base["ServerPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        [DebuggerNonUserCode]
        public bool OpenReportOnFinish
        {
            get { return (bool)this["OpenReportOnFinish"]; }
            set { base["OpenReportOnFinish"] = value; }
        }

        [DefaultSettingValue("True")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public bool ShowArchiveDownloadButton
        {
            get { return (bool)this["ShowArchiveDownloadButton"]; }
            set { base["ShowArchiveDownloadButton"] = value; }
        }

        [DefaultSettingValue("False")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public bool AutoRefreshServerJobList
        {
            get { return (bool)this["AutoRefreshServerJobList"]; }
            set { base["AutoRefreshServerJobList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("-1")]
        public int LastReadNoticeId
        {
            get { return (int)this["LastReadNoticeId"]; }
            set { base["LastReadNoticeId"] = value; }
        }

        [DefaultSettingValue("True")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public bool ShowSelectReportModuleDialog
        {
            get { return (bool)this["ShowSelectReportModuleDialog"]; }
            set { base["ShowSelectReportModuleDialog"] = value; }
        }

        [DefaultSettingValue("False")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public bool ShowPushToPacsButton
        {
            get { return (bool)this["ShowPushToPacsButton"]; }
            set { base["ShowPushToPacsButton"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ShowDicomNodeTab
        {
            get { return (bool)this["ShowDicomNodeTab"]; }
            set { base["ShowDicomNodeTab"] = value; }
        }

        [DebuggerNonUserCode]
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowReportModuleAalCheckbox
        {
            get { return (bool)this["ShowReportModuleAalCheckbox"]; }
            set { base["ShowReportModuleAalCheckbox"] = value; }
        }

        [DefaultSettingValue("10")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public float LogoutAfter
        {
            get { return (float)this["LogoutAfter"]; }
            set { base["LogoutAfter"] = value; }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("zh-CN")]
        [UserScopedSetting]
        public string Language
        {
            get { return (string)this["Language"]; }
            set { base["Language"] = value; }
        }

        [DebuggerNonUserCode]
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CultureInfo
        {
            get { return (string)this["CultureInfo"]; }
            set { base["CultureInfo"] = value; }
        }

        [DefaultSettingValue("")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public string AuthenticationKey
        {
            get { return (string)this["AuthenticationKey"]; }
            set { base["AuthenticationKey"] = value; }
        }

        [DefaultSettingValue("stable")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public string UpdateChannel
        {
            get { return (string)this["UpdateChannel"]; }
            set { base["UpdateChannel"] = value; }
        }
    }
}
