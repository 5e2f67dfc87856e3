/*
 * Window defined wholly by its XAML; the constructor only builds it.
 */
namespace GarmeNia
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class WebBrowserWindow : Window
    {
        public WebBrowserWindow()
        {
            this.InitializeComponent();
        }
    }
}
