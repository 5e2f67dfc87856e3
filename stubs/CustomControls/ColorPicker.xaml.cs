// Replacement for CustomControls.ColorPicker (the colour picker control of the editor's title
// colour dialog). SelectedColor is the colour the sliders show; the alpha slider shows only when
// ShowAlpha is set, which the dialog's "...WithAlpha" style does.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CustomControls
{
    public partial class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.White, (d, e) => ((ColorPicker)d).ShowColor((Color)e.NewValue)));

        public static readonly DependencyProperty ShowAlphaProperty = DependencyProperty.Register(
            "ShowAlpha", typeof(bool), typeof(ColorPicker),
            new FrameworkPropertyMetadata(false, (d, e) => ((ColorPicker)d).ShowAlphaSlider((bool)e.NewValue)));

        private bool showing;

        public ColorPicker()
        {
            InitializeComponent();
            ShowColor(SelectedColor);
            ShowAlphaSlider(ShowAlpha);
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public bool ShowAlpha
        {
            get { return (bool)GetValue(ShowAlphaProperty); }
            set { SetValue(ShowAlphaProperty, value); }
        }

        private void ShowColor(Color c)
        {
            showing = true;
            RedSlider.Value = c.R;
            GreenSlider.Value = c.G;
            BlueSlider.Value = c.B;
            AlphaSlider.Value = c.A;
            showing = false;
            Swatch.Fill = new SolidColorBrush(c);
        }

        private void ShowAlphaSlider(bool show)
        {
            Visibility v = show ? Visibility.Visible : Visibility.Collapsed;
            AlphaLabel.Visibility = AlphaSlider.Visibility = AlphaValue.Visibility = v;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Sliders fire while InitializeComponent builds them and while ShowColor sets them.
            if (showing || AlphaSlider == null)
                return;
            SelectedColor = Color.FromArgb((byte)AlphaSlider.Value, (byte)RedSlider.Value, (byte)GreenSlider.Value, (byte)BlueSlider.Value);
        }
    }
}
