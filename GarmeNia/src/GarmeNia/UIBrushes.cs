using System.Windows.Media;

namespace GarmeNia
{
    /// <summary>
    /// Text and button colours of the dark main window: the room step buttons (mode), the list
    /// items' main and secondary lines, and black text for the light hover state. The brushes are
    /// frozen, so items built on worker threads can use them too.
    /// </summary>
    public static class UIBrushes
    {
        public static readonly SolidColorBrush ActiveText = MakeBrush(0xFF, 0xFF, 0xFF);
        public static readonly SolidColorBrush InactiveText = MakeBrush(0x8C, 0x8C, 0x8C);
        public static readonly SolidColorBrush ActiveModeText = MakeBrush(0x2E, 0xA8, 0xE6);
        public static readonly SolidColorBrush InactiveModeText = MakeBrush(0x8C, 0x8C, 0x8C);
        public static readonly SolidColorBrush BlackText = MakeBrush(0x00, 0x00, 0x00);
        public static readonly SolidColorBrush ActiveModeBrush = MakeBrush(0x3C, 0x3C, 0x3C);
        public static readonly SolidColorBrush InactiveModeBrush = MakeBrush(0x20, 0x20, 0x20);
        public static readonly SolidColorBrush GreyHoverBrush = MakeBrush(0x59, 0x59, 0x59);

        private static SolidColorBrush MakeBrush(byte r, byte g, byte b)
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(r, g, b));
            brush.Freeze();
            return brush;
        }
    }
}
