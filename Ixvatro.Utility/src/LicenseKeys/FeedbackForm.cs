/*
 * Window that asks the user for feedback on a product. It shows the caller's text, takes the
 * user's answer and, on Send, posts it with the product and licence key to the feedback service
 * the caller names; a link opens the feedback page instead. A failed post is shown to the user and
 * the window stays open.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace Ixvatro.Utility.LicenseKeys
{
    /// <summary>
    /// Feedback window posting to a feedback service.
    /// </summary>
    public class FeedbackForm : Form
    {
        private readonly Label _blurbLabel;
        private readonly TextBox _feedbackTextBox;
        private string _productName;

        /// <summary>
        /// Builds the window: the text, the answer box, a link to the feedback page, Send and
        /// Cancel.
        /// </summary>
        public FeedbackForm()
        {
            Text = "Feedback";
            ClientSize = new Size(480, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;

            _blurbLabel = new Label { Location = new Point(12, 12), Size = new Size(456, 48) };
            _feedbackTextBox = new TextBox { Location = new Point(12, 66), Size = new Size(456, 170), Multiline = true, ScrollBars = ScrollBars.Vertical };
            var pageLink = new LinkLabel { Location = new Point(12, 250), Size = new Size(220, 20), Text = "Open the feedback page" };
            var sendButton = new Button { Location = new Point(312, 262), Size = new Size(75, 26), Text = "Send" };
            var cancelButton = new Button { Location = new Point(393, 262), Size = new Size(75, 26), Text = "Cancel", DialogResult = DialogResult.Cancel };

            pageLink.LinkClicked += (sender, e) => Process.Start(FeebackPageUri);
            sendButton.Click += (sender, e) => Send();
            Controls.AddRange(new Control[] { _blurbLabel, _feedbackTextBox, pageLink, sendButton, cancelButton });
            AcceptButton = sendButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Address of the service the feedback is posted to.
        /// </summary>
        public string FeebackServiceUri { get; set; }

        /// <summary>
        /// Address of the feedback web page.
        /// </summary>
        public string FeebackPageUri { get; set; }

        /// <summary>
        /// Product code sent with the feedback.
        /// </summary>
        public string SourceProduct { get; set; }

        /// <summary>
        /// Product name shown in the title.
        /// </summary>
        public new string ProductName
        {
            get { return _productName; }
            set
            {
                _productName = value;
                Text = value + " Feedback";
            }
        }

        /// <summary>
        /// Text shown above the answer box.
        /// </summary>
        public string TextBlurb
        {
            get { return _blurbLabel.Text; }
            set { _blurbLabel.Text = value; }
        }

        /// <summary>
        /// Licence key text sent with the feedback.
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Posts the feedback and closes the window, or shows why the post failed.
        /// </summary>
        private void Send()
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.UploadValues(FeebackServiceUri, new NameValueCollection
                    {
                        { "product", SourceProduct },
                        { "licenseKey", LicenseKey },
                        { "feedback", _feedbackTextBox.Text }
                    });
                }

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (WebException exception)
            {
                MessageBox.Show(this, "The feedback could not be sent: " + exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
