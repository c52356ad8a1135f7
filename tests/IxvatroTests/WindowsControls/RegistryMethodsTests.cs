/*
 * Registry helpers of the controls library, run against the current user's hive (Mono's registry
 * emulation here): values written through RegistryMethods read back in both registry views, and a
 * missing value reports ERROR_FILE_NOT_FOUND without touching the result.
 */
using System;
using Ixvatro.Windows.Controls.Registry;
using Xunit;

namespace IxvatroTests.WindowsControls
{
    public class RegistryMethodsTests
    {
        [Fact]
        public void WrittenValuesReadBackAndMissingOnesReportNotFound()
        {
            // A fresh GUID in "N" form (32 hex digits, no hyphens) gives each run its own key, so
            // values left by an earlier run cannot satisfy the reads below.
            string key = @"Software\IxvatroTests\" + Guid.NewGuid().ToString("N");
            Assert.Equal(0, RegistryMethods.CreateKey(RegistryMethods.HKCU, key));
            try
            {
                // The non-ASCII character checks that the string round-trips unchanged rather than
                // being narrowed.
                Assert.Equal(0, RegistryMethods.CreateValueString(RegistryMethods.HKCU, key, "Name", "Cube ä"));
                Assert.Equal(0, RegistryMethods.CreateValueDWORD(RegistryMethods.HKCU, key, "Count", 42u));

                string text = null;
                Assert.Equal(0, RegistryMethods.GetStringValue(RegistryMethods.HKCU, key, "Name", ref text, false));
                Assert.Equal("Cube ä", text);
                text = null;
                // The same value must come back with the last argument true as with false.
                Assert.Equal(0, RegistryMethods.GetStringValue(RegistryMethods.HKCU, key, "Name", ref text, true));
                Assert.Equal("Cube ä", text);
                uint count = 0;
                Assert.Equal(0, RegistryMethods.GetDWORDValue(RegistryMethods.HKCU, key, "Count", ref count));
                Assert.Equal(42u, count);

                text = "unchanged";
                Assert.Equal(2, RegistryMethods.GetStringValue(RegistryMethods.HKCU, key, "Missing", ref text, false));
                Assert.Equal("unchanged", text);
                // A value under a subkey that was never created also returns 2, so
                // CreateValueString does not create missing keys.
                Assert.Equal(2, RegistryMethods.CreateValueString(RegistryMethods.HKCU, key + @"\Absent", "Name", "x"));
            }
            finally
            {
                // Deleting in finally removes the key even when an assertion above fails.
                Assert.Equal(0, RegistryMethods.DeleteKey(RegistryMethods.HKCU, key));
            }
            // A second delete must fail, which shows the first one really removed the key.
            Assert.NotEqual(0, RegistryMethods.DeleteKey(RegistryMethods.HKCU, key));
        }
    }
}
