// Stand-in for SharedConverter, the editor's shared-memory link to the separate stereo converter
// program ConvertJalteTor.exe, which is not in the tree. (SharedExporter in 001 is a block of the
// same family, but for the exporter: it has neither the file names, conversion options nor the
// completion check that the conversion queue uses.) A converter program is not rebuilt here: the
// options are taken and dropped, nothing is converted, and a job whose files are set reports
// 100 percent and complete unless it was killed.
namespace GarmeNia
{
    public class SharedConverter
    {
        public bool active;

        private float progress;
        private bool killed;

        public void Reset()
        {
            progress = 0.0f;
            killed = false;
        }

        public void SetFileNames(string fileNameL, string fileNameR, string fileNameOut)
        {
            progress = 100.0f;
        }

        public void SetQuality(uint quality)
        {
        }

        public void SetInOutPoints(ulong inPoint, ulong outPoint)
        {
        }

        public void SetInOutPoints(double inPoint, double outPoint)
        {
        }

        public void SetTrimEnd(bool trimEnd)
        {
        }

        public void SetScale(bool scale, uint width, uint height, uint newWidth, uint newHeight)
        {
        }

        public void SetFieldOptions(bool progressive, bool deinterlace, bool removePulldown)
        {
        }

        public void SetVideoTimelapse(bool videoToTimelapse, int dropFrames, bool frameBlend)
        {
        }

        public void SetDeflicker(bool deflicker)
        {
        }

        public void SetAutoDevelop(bool autoDevelop)
        {
        }

        public void SetLensCorrectMode(int mode)
        {
        }

        public void SetLensCorrectFOV(int fov)
        {
        }

        public void SetRate(bool overrideRate, float newRate, bool maintainPitch, double sourceRate)
        {
        }

        public void SetAudio(bool leftEyeAudio, bool rightEyeAudio)
        {
        }

        public void SetRotate(bool flipHorizontal, bool flipVertical)
        {
        }

        public float GetProgress()
        {
            return progress;
        }

        public bool IsComplete()
        {
            return progress >= 100.0f && !killed;
        }

        public void Kill()
        {
            killed = true;
        }
    }
}
