/*
 * Code-behind for the Chart user control. The constructor's InitializeComponent loads the markup,
 * which declares an empty UserControl, so a new Chart shows no content.
 */
namespace Ixvatro.Vivid.Visualizers.Charting
{
    #region Using Directives

    using System.Windows;
    using System.Windows.Media.Animation;

    using ReportInterface;

    #endregion Using Directives

    /// <summary>
    /// Interaction logic for Chart.xaml
    /// </summary>
    public partial class Chart
    {
        #region Constructors

        public Chart()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
