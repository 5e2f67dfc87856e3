/*
 * Checks where imports are placed and whether they fit. FileSystemIO builds destination folders
 * from the capture date, the camera name and the photo sequence. SourceMediaHelper classifies
 * camera files by name and extension, and reserved space is taken off a volume's free space. Each
 * test gets a new root with a camera folder; the constructor creates it and Dispose deletes it.
 */
using System;
using System.IO;
using RenleZa;
using Xunit;

namespace GarmeNia.Tests
{
    public class FileSystemIOTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "fsio-" + Guid.NewGuid().ToString("N"));
        readonly string camera;

        public FileSystemIOTests()
        {
            camera = Path.Combine(root, "camera");
            Directory.CreateDirectory(camera);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        string CameraFile(string name)
        {
            // Every camera file is exactly 10 bytes, and the space checks below rely on that size.
            string path = Path.Combine(camera, name);
            File.WriteAllBytes(path, new byte[10]);
            return path;
        }

        [Fact]
        public void ImportedFilesLandInDatedFoldersWithTheirSequenceSubfolders()
        {
            DateTime day = new DateTime(2014, 9, 14, 10, 0, 0);
            FileSystemIO fsio = new FileSystemIO();
            string dest = Path.Combine(root, "dest");
            fsio.SetDestinationDirectory(dest);

            // In the default layout a video goes straight into a yyyy-MM-dd folder. A sequence
            // photo goes under the camera name into a numbered Time Lapse folder.
            Assert.Equal(Path.Combine(dest, "2014-09-14"), fsio.GetDirectoryNameForFileWithDateTime(CameraFile("GOPR0001.MP4"), day));
            Assert.Equal(Path.Combine(dest, "2014-09-14", "HERO4", "Time Lapse 1"),
                fsio.GetDirectoryNameForFileWithCameraName(CameraFile("G0010001.JPG"), "HERO4", day));

            // The deep layout splits the date into year, month and day folders and sorts files
            // into Videos or Pictures. A single GOPR photo gets no sequence folder.
            fsio.SetDirectoryStructureType(FileSystemIO.DirectoryStructureType.Deep);
            Assert.Equal(Path.Combine(dest, "2014", "09", "14", "Videos"), fsio.GetDirectoryNameForFileWithDateTime(CameraFile("GOPR0002.MP4"), day));
            Assert.Equal(Path.Combine(dest, "2014", "09", "14", "HERO4", "Pictures"),
                fsio.GetDirectoryNameForFileWithCameraName(CameraFile("GOPR0003.JPG"), "HERO4", day));
        }

        [Fact]
        public void ASecondSequenceOfTheDayGetsTheNextFolderNumberAndItsOwnFilesKeepTheirs()
        {
            DateTime day = new DateTime(2014, 9, 14);
            FileSystemIO fsio = new FileSystemIO();
            string dest = Path.Combine(root, "dest");
            fsio.SetDestinationDirectory(dest);
            string first = Path.Combine(dest, "2014-09-14", "Time Lapse 1");
            Directory.CreateDirectory(first);
            File.WriteAllBytes(Path.Combine(first, "G0010001.JPG"), new byte[1]);

            // A second file of sequence 001 joins the folder that already holds that sequence.
            // Sequence 002 gets the next number, 2.
            Assert.Equal(first, fsio.GetDirectoryNameForFileWithDateTime(CameraFile("G0010002.JPG"), day));
            Assert.Equal(Path.Combine(dest, "2014-09-14", "Time Lapse 2"), fsio.GetDirectoryNameForFileWithDateTime(CameraFile("G0020001.JPG"), day));
        }

        [Fact]
        public void WithTenSequencesOfTheDayEachFileKeepsItsFolderNumber()
        {
            FileSystemIO fsio = new FileSystemIO();
            string dest = Path.Combine(root, "dest");
            fsio.SetDestinationDirectory(dest);
            // Each of the ten folders holds the first file of its own sequence. Time Lapse 1 and
            // Time Lapse 10 share a leading name, so each lookup must still pick its own folder.
            for (int i = 1; i <= 10; i++)
            {
                string folder = Path.Combine(dest, "2014-09-14", "Time Lapse " + i);
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, string.Format("G{0:000}0001.JPG", i)), new byte[1]);
            }

            for (int i = 1; i <= 10; i++)
            {
                Assert.Equal(Path.Combine(dest, "2014-09-14", "Time Lapse " + i),
                    fsio.GetDirectoryNameForFileWithDateTime(CameraFile(string.Format("G{0:000}0002.JPG", i)), new DateTime(2014, 9, 14)));
            }
        }

        [Theory]
        [InlineData("GOPR0001.MP4", SourceMediaType.Video)]
        [InlineData("GP010001.mov", SourceMediaType.Video)]
        [InlineData("GOPR0001.JPG", SourceMediaType.Photo)]
        [InlineData("G0010001.JPG", SourceMediaType.PhotoSeq)]
        [InlineData("GOPR0001.THM", SourceMediaType.Unknown)]
        public void CameraFilesAreClassifiedByNameAndExtension(string name, SourceMediaType expected)
        {
            // Only the file name and extension decide the type, and the lowercase .mov is still a
            // video.
            Assert.Equal(expected, SourceMediaHelper.GetCameraMediaType(Path.Combine("DCIM", name)));
        }

        [Fact]
        public void ReservedSpaceIsTakenFromTheVolumeUntilFilesNoLongerFit()
        {
            FileSystemIO fsio = new FileSystemIO();
            string file = CameraFile("GOPR0001.MP4");
            Assert.True(fsio.WillItFit(file, root));
            Assert.True(fsio.WillItFitInReservedSpace(file, root));

            fsio.ReserveSpaceInBytes(root, 0);
            long free = fsio.GetAvailableSizeInBytesReserved(root);
            // Reserving all but 10 bytes leaves 10 available. The 10-byte file is then reported as
            // not fitting by both the single-path and the array overloads.
            fsio.ReserveSpaceInBytes(root, free - 10);
            Assert.Equal(10, fsio.GetAvailableSizeInBytesReserved(root));
            Assert.False(fsio.WillItFitInReservedSpace(file, root));
            Assert.False(fsio.WillItFitInReservedSpace(new[] { file }, root));

            // After ResetAllReservedSpace the reservation is gone, and the file fits again.
            fsio.ResetAllReservedSpace();
            Assert.True(fsio.WillItFitInReservedSpace(file, root));
        }

        [Fact]
        public void FreeSpaceForADestinationThatCannotBeCreatedIsZero()
        {
            FileSystemIO fsio = new FileSystemIO();
            // The destination would sit inside a regular file, so it can never become a folder.
            // Both free-space readings for it are 0.
            string dest = Path.Combine(CameraFile("GOPR0001.MP4"), "dest");

            Assert.Equal(0, fsio.GetAvailableSizeInBytes(dest));
            Assert.Equal(0, fsio.GetAvailableSizeInBytesReserved(dest));
        }
    }
}
