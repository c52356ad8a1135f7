/*
 * The licence window. It shows the state of the stored key (active, trial with days left, expired,
 * disabled or missing) and the edition the product needs, and lets the user enter a key, which
 * the LicenseKey stores and checks again; the window then shows the new state. "Get a trial key"
 * opens the trial request window, which on success hides that button and shows the e-mail
 * message here. The links open the purchase, trial-extension and account pages. Disable marks the
 * key disabled and exit leaves it as it is; both close the window, and the caller reads the key's
 * state afterwards.
 */
namespace Ixvatro.Windows.Controls.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Navigation;
    using Ixvatro.Utility.LicenseKeys;
    using Ixvatro.Utility.LicenseKeys.Ixvatro;

    /// <summary>
    /// Interaction logic for LicenseKeyDialog.xaml
    /// </summary>
    public partial class LicenseKeyDialog : Window
    {
        private readonly LicenseKey _licenseKey;
        private readonly IxvatroFeatureSet _requiredFeatures;

        public LicenseKeyDialog(LicenseKey licenseKey, IxvatroFeatureSet requiredFeatures)
        {
            _licenseKey = licenseKey;
            _requiredFeatures = requiredFeatures;
            InitializeComponent();
            // The caller sets the texts and links after construction, so the bindings start when
            // the window loads.
            Loaded += (sender, e) =>
            {
                DataContext = this;
                LicenseKeyTextBox.Text = _licenseKey.LicenseKeyText;
                ShowStatus();
            };
        }

        public string AccountUri { get; set; }

        public string PurchaseUri { get; set; }

        public string ExtendTrialUri { get; set; }

        public Uri ImageUri { get; set; }

        public string DisableText { get; set; }

        public string ExitButtonText { get; set; }

        public string ProductName { get; set; }

        private void ShowStatus()
        {
            string state;
            if (_licenseKey.IsDisabled)
                state = "Your license has been disabled.";
            else if (_licenseKey.IsLicenseActive && _licenseKey.IsTrialLicense)
                state = string.Format(CultureInfo.CurrentCulture, "Your trial license expires in {0} day(s).", _licenseKey.RemainingUsageDays);
            else if (_licenseKey.IsLicenseActive)
                state = "Your license is active.";
            else if (string.IsNullOrEmpty(_licenseKey.LicenseKeyText))
                state = "No license key is installed.";
            else
                state = "Your license key is not valid or has expired.";

            if (_requiredFeatures != null && _requiredFeatures.Editions != null && _requiredFeatures.Editions.Count > 0)
                state += " " + ProductName + " requires a license for the " + string.Join(", ", _requiredFeatures.Editions.Select(edition => edition.ToString())) + " edition.";

            LicenseStatusMessage.Text = state;
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            _licenseKey.LicenseKeyText = LicenseKeyTextBox.Text;
            ShowStatus();
        }

        private void GetTrialKeyButton_Click(object sender, RoutedEventArgs e)
        {
            new LicenseKeyRequestDialog(this, ProductName) { Owner = this, ImageUri = ImageUri }.ShowDialog();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri == null)
                return;
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Win32Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void DisableButton_Click(object sender, RoutedEventArgs e)
        {
            _licenseKey.Disable();
            DialogResult = false;
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
