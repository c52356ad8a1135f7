/*
 * A window that shows a product's logo, name and version. The version is the deployment's when the
 * product was installed by network deployment, and the assembly's otherwise.
 */
namespace Ixvatro.Windows.Controls.Dialogs
{
    using System;
    using System.Deployment.Application;
    using System.Globalization;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// Interaction logic for AboutDialogBox.xaml
    /// </summary>
    public partial class AboutDialogBox : Window
    {
        /// <summary>
        /// Initializes the window for the assembly, its deployment (or null) and a logo image.
        /// </summary>
        public AboutDialogBox(AssemblyName assemblyName, ApplicationDeployment deployment, Uri imageUri)
        {
            ProductName = assemblyName.Name;
            Version version = deployment != null ? deployment.CurrentVersion : assemblyName.Version;
            VersionText = string.Format(CultureInfo.CurrentCulture, "Version {0}", version);
            ImageUri = imageUri;
            DataContext = this;
            InitializeComponent();
            Title = "About " + ProductName;
        }

        public string ProductName { get; private set; }

        public string VersionText { get; private set; }

        public Uri ImageUri { get; private set; }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
