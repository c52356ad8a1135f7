/*
 * Stand-in for Excel as the add-in's host: a short program that plays Excel loading the add-in. As
 * an install does, it registers the add-in under the current user's Excel Addins key, its Manifest
 * value the file URI of Vivid.vsto in the add-in's folder (where the add-in finds its folder). As
 * the add-in runtime does, it makes the add-in an application domain of its own, named after its
 * deployment manifest (Vivid.vsto), based in the add-in's folder and configured with the add-in's
 * Vivid.dll.config. There it creates the in-memory Excel with a new workbook and the add-in listed
 * among its COM add-ins, and the add-in runtime; it loads the add-in's assembly (the path given,
 * Vivid.dll by default) and its entry class ThisAddIn, starts it and shuts it down. Without a
 * licence key the add-in stops behind its licence check; under Mono the start stops at the first
 * WPF type it meets.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Excel;
using OfficeStandIn;

namespace ExcelHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string addInPath = Path.GetFullPath(args.Length > 0 ? args[0] : "Vivid.dll");
            string manifest = new Uri(Path.ChangeExtension(addInPath, "vsto")).AbsoluteUri;
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\Excel\Addins\Vivid", "Manifest", manifest);
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(addInPath), ConfigurationFile = addInPath + ".config" };
            AppDomain domain = AppDomain.CreateDomain(Path.ChangeExtension(Path.GetFileName(addInPath), "vsto"), null, setup);
            AddInDomain addInDomain = (AddInDomain)domain.CreateInstanceFromAndUnwrap(typeof(AddInDomain).Assembly.Location, typeof(AddInDomain).FullName);
            return addInDomain.Run(addInPath);
        }
    }

    /// <summary>
    /// The host's part inside the add-in's domain; only the path and the exit code cross.
    /// </summary>
    internal sealed class AddInDomain : MarshalByRefObject
    {
        public int Run(string addInPath)
        {
            ExcelApplication excel = new ExcelApplication();
            ((ExcelWorkbooks)excel.Workbooks).Add();
            ((OfficeComAddIns)excel.COMAddIns).Add("Vivid", true);
            ServiceContainer hostItems = new ServiceContainer();
            hostItems.AddService(typeof(Microsoft.Office.Interop.Excel.Application), excel);

            try
            {
                Type entryType = Assembly.LoadFrom(addInPath).GetType("Ixvatro.Vivid.ThisAddIn", true);
                AddInBase addIn = (AddInBase)Activator.CreateInstance(entryType, new ApplicationFactory(), hostItems);
                addIn.Start();
                Console.WriteLine("Add-in started.");
                addIn.Stop();
                Console.WriteLine("Add-in shut down.");
                return 0;
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Console.Error.WriteLine("The add-in stopped: " + cause);
                return 1;
            }
        }
    }
}
