/*
 * Wraps an image file as a comment attachment. Both constructors load the file into Image straight
 * away. Display converts that image to a WPF bitmap and shows it at its pixel size in a WpfHost
 * window parented to Excel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Ixvatro.Windows.Controls.Converters;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Comments
{
    /// <summary>
    /// An image attachment to be saved into the xaml schema
    /// </summary>
    [Serializable]
    public class ImageAttachment : Attachment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAttachment"/> class.
        /// </summary>
        /// <param name="pathName">Name of the image</param>
        public ImageAttachment(string pathName) : this(pathName, Path.GetFileName(pathName))
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAttachment"/> class.
        /// </summary>
        /// <param name="pathName">Name of the image</param>
        /// <param name="displayName">Display name.</param>
        public ImageAttachment(string pathName, string displayName)
        {
            // The display name is assigned before loading, so it is kept even when the image
            // cannot be read.
            DisplayName = displayName;
            try
            {
                // The file is read into memory so it is not kept open or locked while the image
                // is in use.
                Image = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(pathName)));
            }
            catch(Exception exception)
            {
                string msg = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    "Error attempting to load image {0} with error {1}.", pathName, exception.Message);
                // A load failure is reported in a message box rather than thrown, so the object is
                // still created, with Image left null.
                MessageBox.Show(msg);
            }
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>The image.</value>
        public Image Image { get; set; }

        /// <summary>
        /// Displays this instance as a standalone window.
        /// </summary>
        public override void Display()
        {
            if (Image == null)
            {
                return;
            }
            ImageToBitmapImage converter = new ImageToBitmapImage();
            System.Windows.Controls.Image imageDisplayArea = new System.Windows.Controls.Image();
            imageDisplayArea.Source = (BitmapSource)converter.Convert(Image,typeof(BitmapImage),null,null); 
            // The WPF control takes the image's pixel width and height as its size.
            imageDisplayArea.Width = Image.Width;
            imageDisplayArea.Height = Image.Height;

            WpfHost host = new WpfHost("Image","Image Attachment:" + DisplayName, imageDisplayArea, true );
            Helper.ShowFormAsExcelChild(host, false);
        }
    }
}
