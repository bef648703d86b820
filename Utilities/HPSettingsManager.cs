using Microsoft.Win32;

namespace taltaVel.Utilities
{
    /// <summary>
    /// The user's settings that the host's settings screen writes to the registry.
    /// </summary>
    public class HPSettingsManager
    {
        private static HPSettingsManager m_instance = new HPSettingsManager();

        private HPSettingsManager()
        {
        }

        /// <summary>
        /// Gets the shared settings manager.
        /// </summary>
        /// <returns></returns>
        public static HPSettingsManager GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// Gets whether the user chose to send anonymous data. It is read from the registry on
        /// every get, and a missing key or value means not opted in.
        /// </summary>
        public bool ProductImprovement
        {
            get
            {
                bool optIn = false;
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\SDPApp");
                if (rkey != null)
                {
                    object value = rkey.GetValue("ProductImprovement");
                    optIn = (value is int) && ((int)value == 1);
                    rkey.Close();
                }
                return optIn;
            }
        }
    }
}
