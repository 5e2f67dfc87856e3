namespace GarmeNia
{
    /// <summary>
    /// One keyframe of a ClipMetadata keyframe list: the clip frame it sits on and the values of
    /// its group at that frame (3D 0-7, white balance 0-4, image 0-12, framing 0-11).
    /// </summary>
    public class KeyFrame
    {
        public const int MAX_KEYFRAMED_PARAMS = 13;

        public long position;
        public double[] parameters = new double[MAX_KEYFRAMED_PARAMS];

        public KeyFrame Clone()
        {
            KeyFrame k = new KeyFrame();
            k.position = position;
            parameters.CopyTo(k.parameters, 0);
            return k;
        }
    }
}
