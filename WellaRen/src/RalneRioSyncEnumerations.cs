/*
 * Groups three enums under one class, naming the active metadata categories, the 3D display modes
 * and the demosaic methods; each enum numbers its members from 0 in declaration order.
 */
namespace WellaRen
{
public class RalneRioSyncEnumerations {
    public enum ActiveMetadata { Orientation, WhiteBalance, Primaries, Looks, Framing, Flips, Tools, Overlay };
    public enum ThreeDDisplayType { LeftEye, RightEye, AnaglyphRedCyan, AnaglyphRedCyanBW, AnaglyphOptimized
                        , AnaglyphAmberBlue, AnaglyphAmberBlueBW, AnaglyphGreenMagenta, AnaglyphGreenMagentaBW
                        , LineInterleaved, OnionSkin, Difference, OverUnder, SideBySide, FreeView };
    public enum DemosaicType { Auto, Bilinear, Matrix5x5, Smooth, Detail1, Detail2, Detail3, SimpleSmooth, SimpleDetail1, SimpleDetail2 };
}
}
