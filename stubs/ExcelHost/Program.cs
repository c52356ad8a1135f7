/*
 * Stand-in for Excel as the add-in's host: a short program that plays Excel loading the add-in.
 * It creates the in-memory Excel with a new workbook and the add-in listed among its COM add-ins,
 * and the add-in runtime; it loads the add-in's assembly (the path given, Vivid.dll by default) and
 * its entry class ThisAddIn, starts it and shuts it down. Without a licence key the add-in stops
 * behind its licence check; under Mono the start stops at the first WPF type it meets.
 */
using System;
using System.ComponentModel.Design;
using System.Reflection;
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
            string addInPath = args.Length > 0 ? args[0] : "Vivid.dll";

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
