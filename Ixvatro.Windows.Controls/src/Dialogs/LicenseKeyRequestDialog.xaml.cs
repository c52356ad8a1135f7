/*
 * A window that collects an e-mail address and sends it in an HTTP GET query to a licensing
 * service to request a trial key. It binds to itself, so the XAML's title, button text, image,
 * link and e-mail bindings read this class's properties. After a completed request it hides a
 * button and shows a status message on the owning LicenseKeyDialog passed to the constructor, then
 * closes. Any failure only closes the window.
 */
namespace Ixvatro.Windows.Controls.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Windows;
    using System.Windows.Navigation;

    /// <summary>
    /// Interaction logic for LicenseKeyRequestDialog.xaml
    /// </summary>
    public partial class LicenseKeyRequestDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// A dependency property, so a setter or binding can replace the default registration link
        /// shown in the hyperlink.
        /// </summary>
        public static readonly DependencyProperty RegistrationUriProperty =
            DependencyProperty.Register("RegistrationUri", typeof(string), typeof(LicenseKeyRequestDialog), new PropertyMetadata("http://www.licensing.example/get-trial-key"));

        private string _emailAddress;
        private Uri _imageUri;
        private readonly LicenseKeyDialog LicenseKeyDialog;

        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }

            set
            {
                // PropertyChanged is raised only on a real change. The text box binding updates
                // this on every keystroke.
                if (value != _emailAddress)
                {
                    _emailAddress = value;
                    OnPropertyChanged("EmailAddress");
                }
            }
        }

        public Uri ImageUri
        {
            get
            {
                return _imageUri;
            }

            set
            {
                if (value != _imageUri)
                {
                    _imageUri = value;
                    OnPropertyChanged("ImageUri");
                }
            }
        }

        /// <summary>
        /// These have no change notification. They are set in the constructor before
        /// InitializeComponent so the bindings read their final values.
        /// </summary>
        public string FullTitleName { get; set; }

        public string SubmitButtonText { get; set; }

        public string RegistrationUri
        {
            get
            {
                return (string)GetValue(RegistrationUriProperty);
            }

            set
            {
                SetValue(RegistrationUriProperty, value);
            }
        }

        public LicenseKeyRequestDialog(LicenseKeyDialog licenseKeyDialog, string productName)
        {
            FullTitleName = productName + " License Key Request";

            SubmitButtonText = "Submit";

            // Assigned before InitializeComponent so the bindings created while loading the XAML
            // resolve against this instance.
            DataContext = this;

            LicenseKeyDialog = licenseKeyDialog;

            InitializeComponent();
        }

        void GetTrialKeyButton_Click(object sender, RoutedEventArgs e)
        {
            RequestTrialLicenseKey(EmailAddress);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Opens the link with the shell's default handler. A Win32Exception with the one
                // error code checked below shows its message. Other Win32Exceptions end silently,
                // and other exception types propagate.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Win32Exception ex)
            {
                if (ex.ErrorCode == -2147467259)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private bool RequestTrialLicenseKey(string email)
        {
            try
            {
                string url = string.Format(CultureInfo.InvariantCulture, "http://licensing.example/index.php?option=com_accountmanager&task=new_product_trial_license&email={0}", Uri.EscapeDataString(email ?? string.Empty));
                var uri = new Uri(url);
                WebRequest webRequest = WebRequest.Create(uri);
                // Thirty seconds. GetResponse runs on the calling UI thread, so the dialog is
                // unresponsive for up to that long.
                webRequest.Timeout = 30000;
                WebResponse response = webRequest.GetResponse();
                var responseReader = new StreamReader(response.GetResponseStream());
                string responseText = responseReader.ReadToEnd();

                // The owner's status changes whenever a response is read, whatever its text. The
                // result is true only for a body of exactly "SUCCESS", and the click handler
                // ignores it.
                LicenseKeyDialog.GetTrialKeyFromIxvatroButton.Visibility = Visibility.Hidden;
                LicenseKeyDialog.CheckYourEmailStatusMessage.Visibility = Visibility.Visible;

                Close();

                return responseText == "SUCCESS";
            }
            catch (Exception)
            {
            }
            
            // Reached only after an exception, which leaves the owner dialog unchanged.
            Close();

            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            // The delegate is copied first, so an unsubscribe between the null check and the call
            // cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Linked to the Cancel button. IsCancel also lets Escape trigger it.
            Close();
        }
    }
}
