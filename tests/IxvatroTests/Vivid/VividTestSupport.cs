/*
 * What the add-in's tests share: the add-in's settings (an internal class, reached through its
 * settings base) and the test data files.
 */
using System;
using System.Configuration;
using System.IO;
using Ixvatro.Vivid;

namespace IxvatroTests.Vivid
{
    internal static class VividTestSupport
    {
        /// <summary>
        /// The add-in's settings (Properties.Settings.Default).
        /// </summary>
        public static ApplicationSettingsBase Settings
        {
            get
            {
                return (ApplicationSettingsBase)typeof(ServiceConnector).Assembly
                    .GetType("Ixvatro.Vivid.Properties.Settings").GetProperty("Default").GetValue(null);
            }
        }

        /// <summary>
        /// Path of a file under the tests' Data folder, e.g. the test cube.
        /// </summary>
        public static string DataFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }
    }
}
