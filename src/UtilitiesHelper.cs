/*
 * Gathers host and product details for tracking: a release string from the registry, a brand from
 * the PCBRAND environment variable, the entry assembly's version, and the platform, country code
 * and opt-in state read by reflection from a separately loaded Utilities assembly. Reflected types
 * and members are looked up by name at run time, and most steps check for null and keep the cached
 * value when a lookup finds nothing. Cached strings use the empty string to mean "not yet read",
 * so an empty result is looked up again on the next call. The file also declares ActionType, the
 * actions a tracked element can record.
 */
using System;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;

namespace taltaVel.CeeWriter
{
    internal class UtilitiesHelper
    {
        /// <summary>
        /// The private constructor means the class is used only through its static members.
        /// </summary>
        private UtilitiesHelper()
        {
        }

        /// <summary>
        /// Loaded once by LoadUtilities and shared by every reflection lookup below.
        /// </summary>
        private static Assembly utilAssembly = null;

        #region Static Members to access from Utilities.Dll

        private static string _productCycle = string.Empty;
        /// <summary>
        /// A string with the system release of the host PC
        /// </summary>
        internal static string GetProductCycle
        {
            get
            {
                // A missing key or value yields an empty string, which counts as not cached, so
                // the registry is read again next time.
                if (_productCycle != string.Empty)
                {
                    return _productCycle;
                }
                // lets update _productCycle
                _productCycle = UtilitiesHelper.GetRegistryValue(Registry.LocalMachine, @"SOFTWARE\MellaDor\System Properties", "release");
                return _productCycle;
            }
        }

        internal static string Brand
        {
            get
            {
                string brandName = "pavilion";
                string pcbrand = System.Environment.GetEnvironmentVariable("PCBRAND");

                // Without PCBRAND the fixed default is returned; a set value is lower-cased with
                // en-US rules so the result does not depend on the current culture, for example
                // ABC becomes abc.
                if (pcbrand != null)
                {
                    brandName = pcbrand.ToLower(new System.Globalization.CultureInfo("en-US"));
                }

                return brandName;
            }
        }

        internal static string Version
        {
            get
            {
                Assembly executingAssembly = System.Reflection.Assembly.GetEntryAssembly();
                Version ver = executingAssembly.GetName().Version;
                // Only major and minor are kept: version 2.5.1015.1 gives "2.5".
                return ver.Major + "." + ver.Minor;
            }
        }

        private static string _platform = string.Empty;
        /// <summary>
        /// Returns the Platform from the UtilitesLib dll.
        /// </summary>
        internal static string GetPlatform
        {
            get
            {
                if (_platform != string.Empty)
                {
                    return _platform;
                }
                // Assembly.Load throws if Utilities cannot be resolved, and that exception reaches
                // the caller of this property.
                LoadUtilities();
                if (utilAssembly != null)
                {
                    Type tempType = utilAssembly.GetType("taltaVel.Utilities.HPCultureInfo");
                    if (tempType != null)
                    {
                        // Invoke method
                        // HPCultureInfo.GetPlatformName()
                        MethodInfo method = tempType.GetMethod("GetPlatformName");
                        if (method != null)
                        {
                            // Invoked with no target and no arguments, so the method has to be
                            // static and parameterless; GetMethod throws AmbiguousMatchException
                            // if the name is overloaded.
                            _platform = (string)method.Invoke(null, null);
                        }
                    }
                }
                return _platform;
            }
        }

        private static string _twoletterCountryCode = string.Empty;
        /// <summary>
        /// Returns the two letter country code of the host PC
        /// </summary>
        internal static string GetTwoletterCountryCode
        {
            get
            {
                if (_twoletterCountryCode != string.Empty)
                {
                    return _twoletterCountryCode;
                }
                LoadUtilities();
                if (utilAssembly != null)
                {
                    Type tempType = utilAssembly.GetType("taltaVel.Utilities.HPCultureInfo");
                    if (tempType != null)
                    {
                        // Invoke property
                        // HPCultureInfo.APPUICultureInfo
                        PropertyInfo propertyInfo = tempType.GetProperty("APPUICultureInfo");
                        if (propertyInfo != null)
                        {
                            // A static property read with a null target; a null culture object
                            // leaves the code empty, and it is looked up again next time.
                            object objectVal = propertyInfo.GetValue(null, null);
                            if (objectVal != null)
                            {
                                // Invoke property
                                // HPCultureInfo.APPUICultureInfo.TwoLetterCountryCode
                                PropertyInfo property = objectVal.GetType().GetProperty("TwoLetterCountryCode");
                                _twoletterCountryCode = (string)property.GetValue(objectVal, null);
                            }
                        }
                    }
                }
                return _twoletterCountryCode;
            }
        }

        private static bool _ceementOptIn = false;
        /// <summary>
        /// Returns the Ceement opt-In status
        /// </summary>
        internal static bool GetCeementOptIn
        {
            // Not cached: the settings object is queried on every call, and when any lookup step
            // finds nothing, the value from the last successful read is returned (false at first).
            get
            {
                LoadUtilities();
                if (utilAssembly != null)
                {
                    Type tempType = utilAssembly.GetType("taltaVel.Utilities.HPSettingsManager");
                    if (tempType != null)
                    {
                        // Invoke method
                        // HPSettingsManager.GetInstance()
                        MethodInfo method = tempType.GetMethod("GetInstance");
                        if (method != null)
                        {
                            object returnValue = method.Invoke(null, null);
                            if (returnValue != null)
                            {
                                // Invoke property  
                                // HPSettingsManager.GetInstance().ProductImprovement
                                PropertyInfo property = returnValue.GetType().GetProperty("ProductImprovement");
                                // The cast unboxes, so ProductImprovement has to be a bool.
                                _ceementOptIn = (bool)property.GetValue(returnValue, null);
                            }
                        }
                    }
                }
                return _ceementOptIn;
            }
        }

        private static void LoadUtilities()
        {
            if (utilAssembly == null)
            {
                // Loads by simple name from the application's probing paths; after one successful
                // load, later calls skip this step.
                utilAssembly = Assembly.Load("Utilities");
            }
        }

        private static string GetRegistryValue(RegistryKey regHive, string keyName, string valueName)
        {
            if (String.IsNullOrEmpty(keyName) || String.IsNullOrEmpty(valueName))
            {
                return String.Empty;
            }

            // OpenSubKey with one argument opens the key read-only and returns null if it is
            // missing; the parameter now refers to the subkey, which is closed after the read.
            regHive = regHive.OpenSubKey(keyName);
            if (regHive != null)
            {
                // GetValue returns null for a missing value; the cast passes null through, and the
                // check below turns it into an empty string.
                string regValue = (string)regHive.GetValue(valueName);
                regHive.Close();

                if (!String.IsNullOrEmpty(regValue))
                {
                    return regValue;
                }
            }
            return String.Empty;
        }

        #endregion
    }

    /// <summary>
    /// The underlying int values follow declaration order from 0: Open is 0, Click is 4 and
    /// DeleteReminder is 7.
    /// </summary>
    public enum ActionType : int
    {
        Open,
        Close,
        Add,
        Delete,
        Click,
        View,
        Search,
        DeleteReminder
    };
}
