/*
 * Code-behind for the spinner control; its static constructor changes the default DesiredFrameRate
 * of every Timeline to 30 once this control type is first used.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// Interaction logic for ProgressBarCircular.xaml
    /// </summary>
    public partial class ProgressBarCircular
    {
        /// <summary>
        /// The manditory static constuctor
        /// </summary>
        static ProgressBarCircular()
        {
            // FrameworkPropertyMetadataOptions: http://msdn.microsoft.com/en-us/library/ms575587.aspx 

            Timeline.DesiredFrameRateProperty.OverrideMetadata(
                typeof(Timeline),
                new FrameworkPropertyMetadata { DefaultValue = 30 });
        }

        /// <summary>
        /// Builds the canvas and its named scale and rotate transforms from the XAML.
        /// </summary>
        public ProgressBarCircular()
        {
            InitializeComponent();
        }
    }
}
