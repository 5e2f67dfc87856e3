/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for TimelineSliderControl.xaml
    /// </summary>
    public partial class TimelineSliderControl : System.Windows.Controls.UserControl
    {
        public TimelineSliderControl()
        {
            this.InitializeComponent();
        }

    }
}
