/*
 * The add-in's start as far as it runs without WPF: the ribbon's designer part wiring each control
 * to its handler, the COM API's drillthrough event, the licence check refusing when no key is
 * stored, and the key the licence dialog's Disable marks.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Vivid;
using Ixvatro.Vivid.ComObjectModel;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;
using Xunit;

namespace IxvatroTests.Vivid.Start
{
    public class StartTests
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// VividRibbon's constructor reports failures through WPF's MessageBox, and its Load handler
        /// reaches VividAddIn (whose pane fields are WPF types), so neither runs here: the ribbon is
        /// made as its constructor makes it, without that catch, and registered as the runtime
        /// registers a loaded ribbon.
        /// </summary>
        [Fact]
        public void RibbonDesignerWiresEveryControlAndAClickReachesItsCommand()
        {
            VividRibbon ribbon = (VividRibbon)FormatterServices.GetUninitializedObject(typeof(VividRibbon));
            typeof(RibbonBase).GetConstructors()[0].Invoke(ribbon, new object[] { new ApplicationFactory().GetRibbonFactory() });
            typeof(VividRibbon).GetMethod("InitializeComponent", Members).Invoke(ribbon, null);

            foreach (FieldInfo field in typeof(VividRibbon).GetFields(Members).Where(f => typeof(RibbonControl).IsAssignableFrom(f.FieldType)))
            {
                object control = field.GetValue(ribbon);
                Assert.True(control != null, field.Name);
                bool wired = control.GetType().GetFields(Members).Concat(control.GetType().BaseType.GetFields(Members))
                    .Any(f => typeof(Delegate).IsAssignableFrom(f.FieldType) && f.GetValue(control) != null);
                bool unwired = field.Name == "CalculationsToggle" || field.Name == "SearchResults" || (control is RibbonGroup && field.Name != "ReportBrowserGroup");
                Assert.True(wired != unwired, field.Name);
            }

            Assert.NotNull(typeof(RibbonBase).GetField("Load", Members).GetValue(ribbon));

            IList loaded = (IList)typeof(RibbonCollectionBase).GetField("LoadedRibbons", Members).GetValue(null);
            loaded.Add(ribbon);
            try
            {
                string changed = null;
                ribbon.PropertyChanged += (sender, e) => changed = e.PropertyName;
                ((RibbonToggleButton)typeof(VividRibbon).GetField("PublishToggle", Members).GetValue(ribbon)).PerformClick();
                Assert.True(ribbon.PublishVisibility);
                Assert.Equal("PublishVisibility", changed);
            }
            finally
            {
                loaded.Remove(ribbon);
            }
        }

        [Fact]
        public void ComApiFiresDrillthroughComplete()
        {
            ThisAddIn addIn = new ThisAddIn(new ApplicationFactory(), new ServiceContainer());
            AddInUtilities utilities = (AddInUtilities)typeof(ThisAddIn).GetMethod("RequestComAddInAutomationService", Members).Invoke(addIn, null);
            Assert.Same(utilities, addIn.AddInUtilitiesCom);
            string fired = null;
            utilities.DrillthroughCompleteEvent += (workbook, worksheet) => fired = workbook + "!" + worksheet;
            utilities.FireEvent("Book1", "Drillthrough");
            Assert.Equal("Book1!Drillthrough", fired);
        }

        /// <summary>
        /// The key as the add-in reads it (its assembly's public key resource, the registry
        /// location): with none stored the licence is not active.
        /// </summary>
        [Fact]
        public void LicenceCheckRefusesWithoutAKey()
        {
            LicenseKey key = new LicenseKey(typeof(AddInUtilities).Assembly.GetManifestResourceStream("Ixvatro.Vivid.CryptoProjectKey.txt"),
                LicenseKeyStorageMode.Registry, @"HKCU\Software\Ixvatro\Vivid\@License");
            Assert.False(key.IsLicenseActive);
        }

        /// <summary>
        /// The licence dialog's Disable marks the key it shows, and the start disconnects the add-in
        /// for a disabled key.
        /// </summary>
        [Fact]
        public void DisableMarksTheKeyDisabled()
        {
            LicenseKey key = new LicenseKey(typeof(AddInUtilities).Assembly.GetManifestResourceStream("Ixvatro.Vivid.CryptoProjectKey.txt"),
                LicenseKeyStorageMode.Registry, @"HKCU\Software\Ixvatro\Vivid\@License");
            Assert.False(key.IsDisabled);
            key.Disable();
            Assert.True(key.IsDisabled);
        }
    }
}
