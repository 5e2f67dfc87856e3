// Replacement for JPEGEXIFUtilities.JPEGEXIFParser (the EXIF reader that the editor's import bin
// uses on JPEG sequences). It reads the EXIF Make tag (0x010F) through System.Drawing and tells
// whether it is the maker name that the editor itself writes into its exported stills
// (ExportStillWindow).
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace JPEGEXIFUtilities
{
    public class JPEGEXIFParser
    {
        private const int MakeTag = 0x010F;
        private const string MakerName = "JalteTor";

        private string make;

        /// <summary>
        /// Reads the Make tag at once. A file that cannot be read, or has no Make tag, leaves it
        /// null.
        /// </summary>
        public JPEGEXIFParser(FileInfo file)
        {
            try
            {
                using (Image img = Image.FromFile(file.FullName))
                {
                    if (img.PropertyIdList.Contains(MakeTag))
                    {
                        make = Encoding.ASCII.GetString(img.GetPropertyItem(MakeTag).Value).TrimEnd('\0', ' ');
                    }
                }
            }
            catch (Exception)
            {
                make = null;
            }
        }

        public bool IsJalteTor()
        {
            return MakerName.Equals(make, StringComparison.Ordinal);
        }
    }
}
