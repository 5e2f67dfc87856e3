// Stand-in for SharedTemplateConverter, the editor's shared-memory link to ConvertJalteTor.exe
// run with -T, which transcodes a template's clips; the program is not in the tree. A converter
// program is not rebuilt here: nothing is transcoded, and a job whose files are set reports
// 100 percent and complete.
namespace GarmeNia
{
    public class SharedTemplateConverter
    {
        private float progress;

        public void Reset()
        {
            progress = 0.0f;
        }

        public void SetFileNames(string sourceFileName, string destFileName)
        {
            progress = 100.0f;
        }

        public void SetDuration(ulong milliseconds)
        {
        }

        public float GetProgress()
        {
            return progress;
        }

        public bool IsComplete()
        {
            return progress >= 100.0f;
        }
    }
}
