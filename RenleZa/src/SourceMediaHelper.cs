using System;
using System.IO;
using System.Text.RegularExpressions;

namespace RenleZa
{
    public enum SourceMediaType
    {
        Unknown,
        Video,
        LiveStream,
        VideoStType1,
        Photo,
        CzPhoto,
        GphSt1Left,
        PhotoSeq,
        CzPhotoSeq,
        Burst
    }

    public static class SourceMediaHelper
    {
        /// <summary>
        /// Classifies a camera file by its name. Single photos are GOPRnnnn.JPG; photos of a
        /// sequence are Gsssnnnn.JPG (sequence sss, shot nnnn) and go to a time lapse folder, which
        /// the importer renames to a burst folder when the group has a burst's size.
        /// </summary>
        public static SourceMediaType GetCameraMediaType(string filePath)
        {
            string name = Path.GetFileNameWithoutExtension(filePath).ToUpperInvariant();
            switch (Path.GetExtension(filePath).ToUpperInvariant())
            {
                case ".MP4":
                case ".MOV":
                    return SourceMediaType.Video;
                case ".JPG":
                    if (name.StartsWith("GOPR"))
                        return SourceMediaType.Photo;
                    return Regex.IsMatch(name, @"^G\d{7}$") ? SourceMediaType.PhotoSeq : SourceMediaType.Photo;
                default:
                    return SourceMediaType.Unknown;
            }
        }
    }
}
