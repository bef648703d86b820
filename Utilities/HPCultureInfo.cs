using System.Globalization;
using Microsoft.Win32;

namespace taltaVel.Utilities
{
    /// <summary>
    /// The PC's platform and the application's UI culture.
    /// </summary>
    public class HPCultureInfo
    {
        private CultureInfo m_culture;

        private HPCultureInfo(CultureInfo culture)
        {
            this.m_culture = culture;
        }

        /// <summary>
        /// Gets the application's UI culture.
        /// </summary>
        public static HPCultureInfo APPUICultureInfo
        {
            get
            {
                return new HPCultureInfo(CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Gets the two-letter region code of the culture.
        /// </summary>
        public string TwoLetterCountryCode
        {
            get
            {
                // A neutral culture such as "en" gets its specific one. The invariant culture has
                // no region, as on a machine with no locale set, so the current region is used.
                CultureInfo specific = CultureInfo.CreateSpecificCulture(this.m_culture.Name);
                RegionInfo region = (specific.Name.Length == 0) ? RegionInfo.CurrentRegion : new RegionInfo(specific.Name);
                return region.TwoLetterISORegionName;
            }
        }

        /// <summary>
        /// Gets the PC's platform from the system properties, or an empty string when absent.
        /// </summary>
        /// <returns></returns>
        public static string GetPlatformName()
        {
            string platform = string.Empty;
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\System Properties");
            if (rkey != null)
            {
                platform = rkey.GetValue("platform", string.Empty) as string;
                rkey.Close();
            }
            return platform ?? string.Empty;
        }
    }
}
