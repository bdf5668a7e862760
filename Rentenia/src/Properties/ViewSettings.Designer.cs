using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Rentenia.Properties {
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.9.0.0")]
    public sealed class ViewSettings : ApplicationSettingsBase {
        private static ViewSettings defaultInstance = ((ViewSettings)(Synchronized(new ViewSettings())));
        
        public static ViewSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("1024")]
        public double MainWindowWidth {
            get {
                return ((double)(this["MainWindowWidth"]));
            }
            set {
                this["MainWindowWidth"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("768")]
        public double MainWindowHeight {
            get {
                return ((double)(this["MainWindowHeight"]));
            }
            set {
                this["MainWindowHeight"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public double MainWindowTop {
            get {
                return ((double)(this["MainWindowTop"]));
            }
            set {
                this["MainWindowTop"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public double MainWindowLeft {
            get {
                return ((double)(this["MainWindowLeft"]));
            }
            set {
                this["MainWindowLeft"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool MainWindowIsMaximized {
            get {
                return ((bool)(this["MainWindowIsMaximized"]));
            }
            set {
                this["MainWindowIsMaximized"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("1024")]
        public double MainWindowRestoreWidth {
            get {
                return ((double)(this["MainWindowRestoreWidth"]));
            }
            set {
                this["MainWindowRestoreWidth"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("768")]
        public double MainWindowRestoreHeight {
            get {
                return ((double)(this["MainWindowRestoreHeight"]));
            }
            set {
                this["MainWindowRestoreHeight"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public double MainWindowRestoreTop {
            get {
                return ((double)(this["MainWindowRestoreTop"]));
            }
            set {
                this["MainWindowRestoreTop"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public double MainWindowRestoreLeft {
            get {
                return ((double)(this["MainWindowRestoreLeft"]));
            }
            set {
                this["MainWindowRestoreLeft"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("Source Han Sans SC VF")]
        public string FontFamily {
            get {
                return ((string)(this["FontFamily"]));
            }
            set {
                this["FontFamily"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("400")]
        public int FontWeight {
            get {
                return ((int)(this["FontWeight"]));
            }
            set {
                this["FontWeight"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public double MainWindowWidthDelta {
            get {
                return ((double)(this["MainWindowWidthDelta"]));
            }
            set {
                this["MainWindowWidthDelta"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public double MainWindowHeightDelta {
            get {
                return ((double)(this["MainWindowHeightDelta"]));
            }
            set {
                this["MainWindowHeightDelta"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public double MainWindowLeftDelta {
            get {
                return ((double)(this["MainWindowLeftDelta"]));
            }
            set {
                this["MainWindowLeftDelta"] = value;
            }
        }
        
        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public double MainWindowTopDelta {
            get {
                return ((double)(this["MainWindowTopDelta"]));
            }
            set {
                this["MainWindowTopDelta"] = value;
            }
        }
    }
}
