/*
 * Locates the markup, schema and workflow files the FlowFramework tests run on; they are copied
 * beside the test assembly.
 */
using System;
using System.IO;

namespace IxvatroTests.FlowFramework
{
    /// <summary>
    /// Paths of the test data files.
    /// </summary>
    internal static class FlowTestData
    {
        public const string Namespace = "http://schemas.ixvatro.com/FlowModel.xsd";

        public static string PathOf(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlowFramework", "Data", fileName);
        }
    }
}
