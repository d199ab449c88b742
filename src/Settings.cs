/*
 * Holds the chosen language as a per-user setting, empty until set, behind one synchronized shared
 * instance.
 */
using System.Configuration;

namespace DorriRa
{
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Lang
        {
            get { return (string)this["Lang"]; }
            set { this["Lang"] = value; }
        }
    }
}
