/*
 * Checks UtilitiesHelper's registry-backed values. The opt-in in the SDPApp key is read anew on
 * each access, platform and release come from the System Properties key, and the country code
 * comes from the UI culture.
 */
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

namespace taltaVel.CeeWriter.Tests
{
    public class UtilitiesHelperTests
    {
        private const string OptInKey = @"SOFTWARE\MellaDor\SDPApp";
        private const string SystemKey = @"SOFTWARE\MellaDor\System Properties";

        /// <summary>
        /// The opt-in gates every write and send, and a change must take effect on the next read.
        /// </summary>
        [Fact]
        public void OptInFollowsTheRegistryValueOnEveryRead()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(OptInKey))
            {
                try
                {
                    // Switching 1, 0 and then 1 again shows that each read sees the current value,
                    // not one kept from the first read.
                    key.SetValue("ProductImprovement", 1, RegistryValueKind.DWord);
                    Assert.True(UtilitiesHelper.GetCeementOptIn);
                    key.SetValue("ProductImprovement", 0, RegistryValueKind.DWord);
                    Assert.False(UtilitiesHelper.GetCeementOptIn);
                    key.SetValue("ProductImprovement", 1, RegistryValueKind.DWord);
                    Assert.True(UtilitiesHelper.GetCeementOptIn);
                }
                finally
                {
                    key.DeleteValue("ProductImprovement", false);
                }
                // Once the value is deleted the opt-in reads as false, the same as when the key
                // itself is missing.
                Assert.False(UtilitiesHelper.GetCeementOptIn);
            }
        }

        [Fact]
        public void SessionAttributesComeFromTheRegistryAndTheUICulture()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SystemKey))
            {
                try
                {
                    key.SetValue("platform", "notebook");
                    key.SetValue("release", "2011 Spring");
                    // Both values are read back as the strings that were written.
                    Assert.Equal("notebook", UtilitiesHelper.GetPlatform);
                    Assert.Equal("2011 Spring", UtilitiesHelper.GetProductCycle);
                }
                finally
                {
                    // Removes only the two values, even when an assertion fails; the key itself
                    // stays.
                    key.DeleteValue("platform", false);
                    key.DeleteValue("release", false);
                }
            }
            // The country depends on the machine's UI culture, so only its two-capital-letter form
            // is checked.
            Assert.Matches(new Regex("^[A-Z]{2}$"), UtilitiesHelper.GetTwoletterCountryCode);
        }
    }
}
