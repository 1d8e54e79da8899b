/*
 * Typed access to the add-in's settings through one shared, synchronized instance. maxSize and
 * routeProbeAddress are application-scoped and read-only here, while licenseActivated is
 * user-scoped, writable, and persists only when Save is called.
 */
namespace ExcelAutocomplete.Properties
{
    using System.Configuration;

    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so its reads and writes are thread-safe, and every
        /// caller gets this same object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("10000")]
        public int maxSize
        {
            get { return ((int)(this["maxSize"])); }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool licenseActivated
        {
            get { return ((bool)(this["licenseActivated"])); }
            set { this["licenseActivated"] = value; }
        }

        // The address get_local_ip_address connects to, to learn which local address reaches it.
        [ApplicationScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string routeProbeAddress
        {
            get { return ((string)(this["routeProbeAddress"])); }
        }
    }
}
