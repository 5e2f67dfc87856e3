/*
 * A WPF dialog that lets the user pick which parts of a filter take part in a copy or a paste,
 * held as one 32-bit mask in Flags. The constructor sets the starting mask and RefreshGUI copies
 * its bits into the checkboxes. Each checkbox Click handler sets or clears its bit (or group of
 * bits) and calls RefreshGUI again, so grouped boxes stay in step with their members. Only the OK
 * button copies Flags into retFlags; Cancel or any other close leaves retFlags at 0. The caller
 * can then read the public fields once the window has closed.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace GarmeNia
{
    /// <summary>
    /// Dialog for choosing which filter settings to copy or paste
    /// </summary>
    public partial class CustomCopy : Window
    {
        /// <summary>
        /// True from construction until OK, Cancel or the window closing clears it, so a caller can
        /// poll it to learn whether the dialog is still up.
        /// </summary>
        public bool open;
        /// <summary>
        /// Working selection, one bit per setting as laid out in CopyPasteMask; every Click handler
        /// edits it before calling RefreshGUI.
        /// </summary>
        public uint Flags = 0xFFFFFFFF;
        /// <summary>
        /// Result handed back to the caller: it stays 0 unless CustomCopyOK_Click copies Flags into
        /// it.
        /// </summary>
        public uint retFlags = 0;
        /// <summary>
        /// The Flags value the checkboxes last showed; RefreshGUI compares against it and skips the
        /// redraw when nothing changed.
        /// </summary>
        public uint guiFlags = 0;

        /// <summary>
        /// Bit layout of Flags: single bits for the eyes and each setting, plus three group masks
        /// (ORIENT, PRIMARIES, FRAMING) that are the OR of the bits listed after them.
        /// </summary>
        public class CopyPasteMask
        {
            /// <summary>
            /// Eye choice in bits 0 to 2; the eye handlers keep at least one of these three set.
            /// </summary>
            public static uint MASTER = 0x0001;
            public static uint LEFT = 0x0002;
            public static uint RGHT = 0x0004;

            /// <summary>
            /// Group mask equal to SKEW | ZOOM | VERT | HORI | KEYT | MASK (0x08 + 0x10 + 0x20 +
            /// 0x40 + 0x80 + 0x100 = 0x1F8), so the Orientation box sets or clears all six at once.
            /// </summary>
            public static uint ORIENT = 0x000001F8;
            public static uint SKEW = 0x00000008;
            public static uint ZOOM = 0x00000010;
            public static uint VERT = 0x00000020;
            public static uint HORI = 0x00000040;
            public static uint KEYT = 0x00000080;
            public static uint MASK = 0x00000100;
            public static uint WORKSPACE = 0x00000200;
            public static uint WHITEBAL = 0x00000400;
            public static uint LOOK = 0x00000800;
            public static uint DEBAYER = 0x00001000;
            public static uint OVERLAY = 0x00002000;

            /// <summary>
            /// Group mask equal to EXPOSURE through SHARPEN, the seven bits 0x010000 to 0x400000,
            /// which are driven together by the Primaries box.
            /// </summary>
            public static uint PRIMARIES = 0x007F0000;
            public static uint EXPOSURE = 0x00010000;
            public static uint CONTRAST = 0x00020000;
            public static uint SATURATION = 0x00040000;
            public static uint LIFT = 0x00080000;
            public static uint GAMMA = 0x00100000;
            public static uint GAIN = 0x00200000;
            public static uint SHARPEN = 0x00400000;
            /// <summary>
            /// Group mask equal to XYZROT | DYNAMIC | VIGNETTE | LBMASK | FLIPS, the five bits
            /// 0x01000000 to 0x10000000, which are driven together by the Framing box.
            /// </summary>
            public static uint FRAMING = 0x1F000000;
            public static uint XYZROT = 0x01000000;
            public static uint DYNAMIC = 0x02000000;
            public static uint VIGNETTE = 0x04000000;
            public static uint LBMASK = 0x08000000;
            public static uint FLIPS = 0x10000000;
        }

        /// <summary>
        /// type picks the caption (0 for copy, anything else for paste) and flags is the starting
        /// selection shown in the checkboxes.
        /// </summary>
        public CustomCopy(UInt32 type, UInt32 flags)
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            // Only 0 counts as copy; any other value, not just 1, gives the paste caption.
            if (type == 0)
            {
                this.Title = "Copy Filter";
                CustomCopyOK.Content = "Copy";
            }
            else
            {
                this.Title = "Paste Filter";
                CustomCopyOK.Content = "Paste";
            }

            this.open = true;
            this.Flags = flags;
            // retFlags is set to 0 so the result stays 0 unless the user confirms.
            this.retFlags = 0;

            // guiFlags is set to 0 so RefreshGUI sees a change from the incoming flags and writes
            // every checkbox.
            this.guiFlags = 0;
            RefreshGUI();
        }

        /// <summary>
        /// Runs on every close, including the Close() calls from OK and Cancel, so open always ends
        /// up false.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.open = false;
        }

        private void CustomCopyOK_Click(object sender, RoutedEventArgs e)
        {
            this.open = false;
            // The only place retFlags gets a value; Flags is copied as it stands, including any
            // bits that no mask names.
            this.retFlags = this.Flags;
            this.Close();
        }

        /// <summary>
        /// Writes every checkbox from Flags. A group box shows checked when any of its member bits
        /// is set: with Flags = 0x20 (VERT only), ORIENT &amp; 0x20 is nonzero, so both Orientation
        /// and Vert show checked.
        /// </summary>
        private void RefreshGUI()
        {
            // When Flags matches what is already shown, this skips the redraw. A handler whose
            // change was undone (see BothEyes_Click) must therefore set its own checkbox.
            if (this.guiFlags != this.Flags)
            {
                this.Orientation.IsChecked = (((this.Flags & CopyPasteMask.ORIENT) != 0) ? true : false);

                this.Skew.IsChecked = (((this.Flags & CopyPasteMask.SKEW) != 0) ? true : false);
                this.Zoom.IsChecked = (((this.Flags & CopyPasteMask.ZOOM) != 0) ? true : false);
                this.Vert.IsChecked = (((this.Flags & CopyPasteMask.VERT) != 0) ? true : false);
                this.Hori.IsChecked = (((this.Flags & CopyPasteMask.HORI) != 0) ? true : false);
                this.KeystoneTilt.IsChecked = (((this.Flags & CopyPasteMask.KEYT) != 0) ? true : false);
                this.Masks.IsChecked = (((this.Flags & CopyPasteMask.MASK) != 0) ? true : false);

                this.BothEyes.IsChecked = (((this.Flags & CopyPasteMask.MASTER) != 0) ? true : false);
                this.LeftEye.IsChecked = (((this.Flags & CopyPasteMask.LEFT) != 0) ? true : false);
                this.RightEye.IsChecked = (((this.Flags & CopyPasteMask.RGHT) != 0) ? true : false);

                this.WhiteBalance.IsChecked = (((this.Flags & CopyPasteMask.WHITEBAL) != 0) ? true : false);
                this.WorkspaceCurves.IsChecked = (((this.Flags & CopyPasteMask.WORKSPACE) != 0) ? true : false);
                this.Primaries.IsChecked = (((this.Flags & CopyPasteMask.PRIMARIES) != 0) ? true : false);
                this.Exposure.IsChecked = (((this.Flags & CopyPasteMask.EXPOSURE) != 0) ? true : false);
                this.Contrast.IsChecked = (((this.Flags & CopyPasteMask.CONTRAST) != 0) ? true : false);
                this.Saturation.IsChecked = (((this.Flags & CopyPasteMask.SATURATION) != 0) ? true : false);
                this.Sharpen.IsChecked = (((this.Flags & CopyPasteMask.SHARPEN) != 0) ? true : false);
                this.Lift.IsChecked = (((this.Flags & CopyPasteMask.LIFT) != 0) ? true : false);
                this.Gamma.IsChecked = (((this.Flags & CopyPasteMask.GAMMA) != 0) ? true : false);
                this.Gain.IsChecked = (((this.Flags & CopyPasteMask.GAIN) != 0) ? true : false);
                this.Look.IsChecked = (((this.Flags & CopyPasteMask.LOOK) != 0) ? true : false);

                this.Debayer.IsChecked = (((this.Flags & CopyPasteMask.DEBAYER) != 0) ? true : false);
                // Framing, like Orientation and Primaries, is tested against its whole group mask,
                // so it shows checked if only one of its five member bits remains.
                this.Framing.IsChecked = (((this.Flags & CopyPasteMask.FRAMING) != 0) ? true : false);
                this.XYZR.IsChecked = (((this.Flags & CopyPasteMask.XYZROT) != 0) ? true : false);
                this.Dynamic.IsChecked = (((this.Flags & CopyPasteMask.DYNAMIC) != 0) ? true : false);
                this.Vignette.IsChecked = (((this.Flags & CopyPasteMask.VIGNETTE) != 0) ? true : false);
                this.LBMask.IsChecked = (((this.Flags & CopyPasteMask.LBMASK) != 0) ? true : false);
                this.Flips.IsChecked = (((this.Flags & CopyPasteMask.FLIPS) != 0) ? true : false);
                this.Overlays.IsChecked = (((this.Flags & CopyPasteMask.OVERLAY) != 0) ? true : false);

                // Remember what is now shown so the next call can tell whether anything changed.
                this.guiFlags = this.Flags;
            }
        }

        /// <summary>
        /// Closes without touching retFlags, so the caller sees 0.
        /// </summary>
        private void CustomCopyCancel_Click(object sender, RoutedEventArgs e)
        {
            this.open = false;
            this.Close();
        }

        /// <summary>
        /// Checking Orientation sets all six orientation bits. Unchecking it clears all six, so a
        /// single Vert choice is lost too; RefreshGUI then unchecks the member boxes.
        /// </summary>
        private void Orientation_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is bool?, so comparing with true treats the indeterminate state (null) as
            // unchecked and clears the bit.
            if ((this.Orientation.IsChecked == true))
                this.Flags |= CopyPasteMask.ORIENT;
            else
                this.Flags &= ~CopyPasteMask.ORIENT;
            RefreshGUI();
        }

        /// <summary>
        /// A single-bit toggle: setting SKEW also makes the Orientation box show checked on
        /// refresh, because ORIENT includes this bit.
        /// </summary>
        private void Skew_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Skew.IsChecked == true))
                this.Flags |= CopyPasteMask.SKEW;
            else
                this.Flags &= ~CopyPasteMask.SKEW;
            RefreshGUI();
        }

        private void Zoom_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Zoom.IsChecked == true))
                this.Flags |= CopyPasteMask.ZOOM;
            else
                this.Flags &= ~CopyPasteMask.ZOOM;
            RefreshGUI();
        }

        private void KeyTilt_Click(object sender, RoutedEventArgs e)
        {
            if ((this.KeystoneTilt.IsChecked == true))
                this.Flags |= CopyPasteMask.KEYT;
            else
                this.Flags &= ~CopyPasteMask.KEYT;
            RefreshGUI();
        }

        private void Vert_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Vert.IsChecked == true))
                this.Flags |= CopyPasteMask.VERT;
            else
                this.Flags &= ~CopyPasteMask.VERT;
            RefreshGUI();
        }

        /// <summary>
        /// Drives the Hori checkbox and the HORI bit.
        /// </summary>
        private void Hozi_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Hori.IsChecked == true))
                this.Flags |= CopyPasteMask.HORI;
            else
                this.Flags &= ~CopyPasteMask.HORI;
            RefreshGUI();
        }

        private void WhiteBalance_Click(object sender, RoutedEventArgs e)
        {
            if ((this.WhiteBalance.IsChecked == true))
                this.Flags |= CopyPasteMask.WHITEBAL;
            else
                this.Flags &= ~CopyPasteMask.WHITEBAL;
            RefreshGUI();
        }

        private void WorkspaceCurves_Click(object sender, RoutedEventArgs e)
        {
            if ((this.WorkspaceCurves.IsChecked == true))
                this.Flags |= CopyPasteMask.WORKSPACE;
            else
                this.Flags &= ~CopyPasteMask.WORKSPACE;
            RefreshGUI();
        }

        /// <summary>
        /// Sets or clears the seven primaries bits together, like Orientation_Click does for its
        /// group.
        /// </summary>
        private void Primaries_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Primaries.IsChecked == true))
                this.Flags |= CopyPasteMask.PRIMARIES;
            else
                this.Flags &= ~CopyPasteMask.PRIMARIES;
            RefreshGUI();
        }

        private void Exposure_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Exposure.IsChecked == true))
                this.Flags |= CopyPasteMask.EXPOSURE;
            else
                this.Flags &= ~CopyPasteMask.EXPOSURE;
            RefreshGUI();
        }

        private void Contrast_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Contrast.IsChecked == true))
                this.Flags |= CopyPasteMask.CONTRAST;
            else
                this.Flags &= ~CopyPasteMask.CONTRAST;
            RefreshGUI();
        }

        private void Saturation_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Saturation.IsChecked == true))
                this.Flags |= CopyPasteMask.SATURATION;
            else
                this.Flags &= ~CopyPasteMask.SATURATION;
            RefreshGUI();
        }

        private void Lift_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Lift.IsChecked == true))
                this.Flags |= CopyPasteMask.LIFT;
            else
                this.Flags &= ~CopyPasteMask.LIFT;
            RefreshGUI();
        }

        private void Gamma_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Gamma.IsChecked == true))
                this.Flags |= CopyPasteMask.GAMMA;
            else
                this.Flags &= ~CopyPasteMask.GAMMA;
            RefreshGUI();
        }

        private void Gain_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Gain.IsChecked == true))
                this.Flags |= CopyPasteMask.GAIN;
            else
                this.Flags &= ~CopyPasteMask.GAIN;
            RefreshGUI();
        }

        private void Look_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Look.IsChecked == true))
                this.Flags |= CopyPasteMask.LOOK;
            else
                this.Flags &= ~CopyPasteMask.LOOK;
            RefreshGUI();
        }

        private void Debayer_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Debayer.IsChecked == true))
                this.Flags |= CopyPasteMask.DEBAYER;
            else
                this.Flags &= ~CopyPasteMask.DEBAYER;
            RefreshGUI();
        }

        /// <summary>
        /// Sets or clears the five framing bits together; RefreshGUI then brings XYZR, Dynamic,
        /// Vignette, LBMask and Flips in line.
        /// </summary>
        private void Framing_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Framing.IsChecked == true))
                this.Flags |= CopyPasteMask.FRAMING;
            else
                this.Flags &= ~CopyPasteMask.FRAMING;
            RefreshGUI();
        }

        private void Overlays_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Overlays.IsChecked == true))
                this.Flags |= CopyPasteMask.OVERLAY;
            else
                this.Flags &= ~CopyPasteMask.OVERLAY;
            RefreshGUI();
        }

        private void Mask_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Masks.IsChecked == true))
                this.Flags |= CopyPasteMask.MASK;
            else
                this.Flags &= ~CopyPasteMask.MASK;
            RefreshGUI();
        }

        /// <summary>
        /// Keeps at least one eye bit set. Unchecking Both Eyes while Left and Right are clear puts
        /// MASTER back, so Flags ends equal to guiFlags and RefreshGUI skips. The box must then be
        /// re-checked here by hand.
        /// </summary>
        private void BothEyes_Click(object sender, RoutedEventArgs e)
        {
            if ((this.BothEyes.IsChecked == true))
                this.Flags |= CopyPasteMask.MASTER;
            else
                this.Flags &= ~CopyPasteMask.MASTER;
            // Tests MASTER, LEFT and RGHT together (mask 0x7); zero means no eye is chosen.
            if ((this.Flags & (CopyPasteMask.MASTER | CopyPasteMask.LEFT | CopyPasteMask.RGHT)) == 0)
            {
                this.Flags |= CopyPasteMask.MASTER;
                this.BothEyes.IsChecked = true;
            }
            RefreshGUI();
        }

        /// <summary>
        /// If the user unchecks Left while it was the only eye bit (Flags 0x2 becomes 0x0), MASTER
        /// is set instead (0x1). That value differs from guiFlags, so RefreshGUI checks Both Eyes
        /// and leaves Left unchecked.
        /// </summary>
        private void LeftEye_Click(object sender, RoutedEventArgs e)
        {
            if ((this.LeftEye.IsChecked == true))
                this.Flags |= CopyPasteMask.LEFT;
            else
                this.Flags &= ~CopyPasteMask.LEFT;
            // Same eye rule as BothEyes_Click; no manual IsChecked is needed because the resulting
            // Flags always differs from what was shown.
            if ((this.Flags & (CopyPasteMask.MASTER | CopyPasteMask.LEFT | CopyPasteMask.RGHT)) == 0)
                this.Flags |= CopyPasteMask.MASTER;
            RefreshGUI();
        }

        /// <summary>
        /// Mirror of LeftEye_Click for the RGHT bit, with the same fallback to MASTER when no eye
        /// is left.
        /// </summary>
        private void RightEye_Click(object sender, RoutedEventArgs e)
        {
            if ((this.RightEye.IsChecked == true))
                this.Flags |= CopyPasteMask.RGHT;
            else
                this.Flags &= ~CopyPasteMask.RGHT;
            if ((this.Flags & (CopyPasteMask.MASTER | CopyPasteMask.LEFT | CopyPasteMask.RGHT)) == 0)
                this.Flags |= CopyPasteMask.MASTER;
            RefreshGUI();
        }

        private void CustomCopySetAll_Click(object sender, RoutedEventArgs e)
        {
            // All 32 bits are set, including ones no mask names, and they reach retFlags as they
            // are if the user confirms.
            this.Flags = 0xFFFFFFFF;
            RefreshGUI();
        }

        /// <summary>
        /// Clears every setting but keeps MASTER (Flags becomes 0x1), so the eye rule still holds
        /// after a reset.
        /// </summary>
        private void CustomCopyReset_Click(object sender, RoutedEventArgs e)
        {
            this.Flags = 0x0;
            this.Flags |= CopyPasteMask.MASTER;
            RefreshGUI();
        }

        /// <summary>
        /// A single primaries bit; setting it alone still makes the Primaries box show checked on
        /// refresh.
        /// </summary>
        private void Sharpen_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Sharpen.IsChecked == true))
                this.Flags |= CopyPasteMask.SHARPEN;
            else
                this.Flags &= ~CopyPasteMask.SHARPEN;
            RefreshGUI();
        }

        /// <summary>
        /// A single framing bit (0x01000000); setting it alone still makes the Framing box show
        /// checked on refresh.
        /// </summary>
        private void XYZR_Click(object sender, RoutedEventArgs e)
        {
            if ((this.XYZR.IsChecked == true))
                this.Flags |= CopyPasteMask.XYZROT;
            else
                this.Flags &= ~CopyPasteMask.XYZROT;
            RefreshGUI();
        }

        private void Dynamic_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Dynamic.IsChecked == true))
                this.Flags |= CopyPasteMask.DYNAMIC;
            else
                this.Flags &= ~CopyPasteMask.DYNAMIC;
            RefreshGUI();
        }

        private void Vignette_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Vignette.IsChecked == true))
                this.Flags |= CopyPasteMask.VIGNETTE;
            else
                this.Flags &= ~CopyPasteMask.VIGNETTE;
            RefreshGUI();
        }

        /// <summary>
        /// LBMASK is its own framing bit (0x08000000) and has nothing to do with the MASK bit in
        /// the orientation group.
        /// </summary>
        private void LBMask_Click(object sender, RoutedEventArgs e)
        {
            if ((this.LBMask.IsChecked == true))
                this.Flags |= CopyPasteMask.LBMASK;
            else
                this.Flags &= ~CopyPasteMask.LBMASK;
            RefreshGUI();
        }

        /// <summary>
        /// The last framing bit (0x10000000); unchecking the Framing box clears it together with
        /// the other four.
        /// </summary>
        private void Flips_Click(object sender, RoutedEventArgs e)
        {
            if ((this.Flips.IsChecked == true))
                this.Flags |= CopyPasteMask.FLIPS;
            else
                this.Flags &= ~CopyPasteMask.FLIPS;
            RefreshGUI();
        }

    }
}
