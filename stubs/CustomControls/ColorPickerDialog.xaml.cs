// Replacement for CustomControls.ColorPickerDialog (the editor's title colour dialog). The caller
// sets StartingColor, shows the dialog and reads SelectedColor: the picked colour after OK, the
// starting colour after Cancel or closing.
using System.Windows;
using System.Windows.Media;

namespace CustomControls
{
    public partial class ColorPickerDialog : Window
    {
        private Color selectedColor;

        public ColorPickerDialog()
        {
            InitializeComponent();
            selectedColor = cPicker.SelectedColor;
        }

        public Color StartingColor
        {
            set
            {
                selectedColor = value;
                cPicker.SelectedColor = value;
            }
        }

        public Color SelectedColor
        {
            get { return selectedColor; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            selectedColor = cPicker.SelectedColor;
            DialogResult = true;
        }
    }
}
