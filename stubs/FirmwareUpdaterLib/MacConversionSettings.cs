// Replacement for FirmwareUpdaterLib.MacConversionSettings (the conversion settings record that a
// saved conversion queue item carries). It holds the frame range it is given.
namespace FirmwareUpdaterLib
{
    public class MacConversionSettings
    {
        public ulong inframe;
        public ulong outframe;

        public MacConversionSettings(ulong inframe, ulong outframe)
        {
            this.inframe = inframe;
            this.outframe = outframe;
        }
    }
}
