using System;
using System.IO;
using System.IO.Pipes;
using WellaRen;
using Xunit;

namespace GarmeNia.Tests
{
    /// <summary>
    /// The rules WellaRen's import flow rests on. A Device creates WPF controls, so the flow itself
    /// is not run here.
    /// </summary>
    public class ImporterTests : IDisposable
    {
        const string Hero4Id = "USB\\VID_2672&PID_000D\\C3131125385063";
        const string CardId = "E:\\";

        readonly string root = Path.Combine(Path.GetTempPath(), "importer-" + Guid.NewGuid().ToString("N"));
        readonly string previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public ImporterTests()
        {
            Directory.CreateDirectory(root);
            // Under Mono the local application data folder follows XDG_DATA_HOME, so the cameras
            // file of these tests stays out of the user's own.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previousDataHome);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The path ConnectedCamerasFile reads, built the same way.
        /// </summary>
        static string CamerasFilePath()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\JalteTor\ConnectedCameras\";
            Directory.CreateDirectory(folder);
            return folder + "ConnectedCameras.xml";
        }

        static void WriteCamerasFile(string xml)
        {
            string path = CamerasFilePath();
            File.WriteAllText(path, xml);
            // XmlReader takes the path as a URI, which off Windows turns its backslashes into
            // folders.
            if (Path.DirectorySeparatorChar != '\\')
            {
                string uriPath = path.Replace('\\', '/');
                Directory.CreateDirectory(Path.GetDirectoryName(uriPath));
                File.WriteAllText(uriPath, xml);
            }
        }

        [Fact]
        public void RemembersConnectedCamerasAndTellsAFolderNameAnotherCameraUses()
        {
            WriteCamerasFile(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ConnectedCameras>\n" +
                "  <Camera>\n    <ID>USB\\VID_2672&amp;PID_000D\\C3131125385063</ID>\n    <CameraName>HERO4 Black</CameraName>\n    <CameraFolderName>Helmet</CameraFolderName>\n  </Camera>\n" +
                "  <Camera>\n    <ID>E:\\</ID>\n    <CameraName>HD2</CameraName>\n    <CameraFolderName>Bike</CameraFolderName>\n  </Camera>\n" +
                "</ConnectedCameras>\n");
            ConnectedCamerasFile camerasFile = new ConnectedCamerasFile();
            camerasFile.LoadPreviouslyConnectedCameras();

            Assert.Equal(new[] { Hero4Id, CardId }, camerasFile.GetPreviouslyConnectedCamerasIds());
            Assert.Equal("HERO4 Black", camerasFile.GetCameraName(Hero4Id));
            Assert.False(camerasFile.IsUniqueFolderName(CardId, "Helmet"));
            Assert.True(camerasFile.IsUniqueFolderName(Hero4Id, "Helmet"));
            Assert.True(camerasFile.IsUniqueFolderName(CardId, "Surf"));
        }

        [Fact]
        public void WithoutACamerasFileNoCameraIsKnownAndEveryFolderNameIsFree()
        {
            ConnectedCamerasFile camerasFile = new ConnectedCamerasFile();
            camerasFile.LoadPreviouslyConnectedCameras();

            Assert.Empty(camerasFile.GetPreviouslyConnectedCamerasIds());
            Assert.Equal("HERO", camerasFile.GetCameraName(Hero4Id));
            Assert.True(camerasFile.IsUniqueFolderName(Hero4Id, "Helmet"));
        }

        [Fact]
        public void TheLogReceiverEndsQuietlyWhenItsPipeNameIsAlreadyInUse()
        {
            using (new NamedPipeServerStream("JalteTorLogServer", PipeDirection.In))
            {
                Logger.DoWork();
            }
        }

        [Fact]
        public void AnOldCameraIsKnownByTheCameraNamedMediaUnderDcim()
        {
            string drive = Path.Combine(root, "card") + Path.DirectorySeparatorChar;
            string media = Path.Combine(drive, "DCIM", "100MEDIA");
            Directory.CreateDirectory(media);
            File.WriteAllBytes(Path.Combine(media, "IMG_0001.JPG"), new byte[1]);

            Assert.False(WellaRen.Utils.IsHeroOrHero2("USBSTOR\\DISK", drive));
            File.WriteAllBytes(Path.Combine(media, "GOPR0001.JPG"), new byte[1]);
            Assert.True(WellaRen.Utils.IsHeroOrHero2("USBSTOR\\DISK", drive));
            Assert.False(WellaRen.Utils.IsHeroOrHero2("USBSTOR\\DISK", Path.Combine(root, "gone")));
        }
    }
}
