using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WellaRen;
using Xunit;

namespace GarmeNia.Tests
{
    // Mono can't load FirmwareUpdateController: its instance fields are the WPF user controls, and
    // once one of its methods runs Mono lays out those fields, which needs PresentationFramework.
    sealed class FactWhereWpfLoadsAttribute : FactAttribute
    {
        public FactWhereWpfLoadsAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
                Skip = "FirmwareUpdateController needs PresentationFramework, which Mono lacks";
        }
    }

    // The importer's firmware catalog check, through FirmwareUpdateController's own static code.
    // It reads its override file and writes its cache where the program does (LocalApplicationData),
    // so the test writes and removes exactly those paths.
    public class FirmwareCatalogTests : IDisposable
    {
        static readonly string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        static readonly string testLocationsPath = localAppData + "\\JalteTor\\com.jaltetor.testlocations.json";
        static readonly string cacheRoot = Path.GetFullPath(localAppData + "\\JalteTor\\FirmwareCache\\");
        static readonly string[] models = { "HDT.01", "HDT.02" };

        readonly int port;
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>();
        string catalogAuthorization;
        string ownTestLocations;    // a developer's own override file, put back afterwards

        public FirmwareCatalogTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            if (File.Exists(testLocationsPath))
                ownTestLocations = File.ReadAllText(testLocationsPath);
            Directory.CreateDirectory(Path.GetDirectoryName(testLocationsPath));
            File.WriteAllText(testLocationsPath,
                "{\"GPFWCatalogURL\":\"http://tester:secret@127.0.0.1:" + port + "/v2/firmware/catalog\"}");
        }

        public void Dispose()
        {
            listener.Close();
            if (ownTestLocations != null)
                File.WriteAllText(testLocationsPath, ownTestLocations);
            else
                File.Delete(testLocationsPath);
            foreach (string model in models)
            {
                string cameraPath = Path.GetFullPath(cacheRoot + model);
                if (Directory.Exists(cameraPath + "\\UPDATE"))
                    Directory.Delete(cameraPath + "\\UPDATE", true);
                foreach (string file in new[] { "\\License.html", "\\ReleaseNotes.html", "\\Version.txt" })
                    File.Delete(cameraPath + file);
                if (Directory.Exists(cameraPath))
                    Directory.Delete(cameraPath, true);
            }
        }

        // Answers at most a few requests on 127.0.0.1 in the background, then stops.
        void Serve()
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Thread thread = new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < served.Count + 2; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] body;
                        if (context.Request.Url.AbsolutePath == "/v2/firmware/catalog")
                            catalogAuthorization = context.Request.Headers["Authorization"];
                        if (served.TryGetValue(context.Request.Url.AbsolutePath, out body))
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        else
                            context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                }
                catch (Exception)   // listener closed
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        static byte[] Zip(string entryName, string content)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
                    writer.Write(content);
                return ms.ToArray();
            }
        }

        [FactWhereWpfLoads]
        public void TheCatalogIsDownloadedAndEachCamerasFirmwareIsUnpackedIntoTheCache()
        {
            string cameras = string.Empty;
            for (int i = 0; i < models.Length; i++)
            {
                served["/fw/" + models[i] + "/UPDATE.zip"] = Zip("DATA" + i + ".bin", "firmware " + i);
                cameras += (i > 0 ? "," : "") + "{\"model\":\"" + models[i] + "\",\"name\":\"Test " + i + "\",\"version\":\"02.0" + i + ".00\"," +
                    "\"model_string\":\"test-" + i + "\",\"release_date\":\"2026-01-0" + (i + 1) + "\"," +
                    "\"url\":\"http://127.0.0.1:" + port + "/fw/" + models[i] + "/UPDATE.zip\"," +
                    "\"release_html\":\"<p>notes " + i + "</p>\",\"license_html\":\"<p>licence " + i + "</p>\"}";
            }
            served["/v2/firmware/catalog"] = Encoding.UTF8.GetBytes("{\"version\":\"1\",\"magic\":\"m\",\"cameras\":[" + cameras + "]}");
            Serve();
            DateTime before = DateTime.Now;

            FirmwareUpdateController.CatalogThread_DoWork(null, null);

            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("tester:secret")), catalogAuthorization);
            for (int i = 0; i < models.Length; i++)
            {
                // Kept under the model, the name NeedFirmwareUpdate looks a camera up by (its CameraCode).
                string cameraPath = Path.GetFullPath(cacheRoot + models[i]);
                Assert.Equal("firmware " + i, File.ReadAllText(Path.Combine(cameraPath + "\\UPDATE", "DATA" + i + ".bin")));
                Assert.False(File.Exists(Path.Combine(cameraPath, "UPDATE.zip")));
                Assert.Equal("<p>notes " + i + "</p>", File.ReadAllText(cameraPath + "\\ReleaseNotes.html"));
                Assert.Equal("<p>licence " + i + "</p>", File.ReadAllText(cameraPath + "\\License.html"));
                Assert.Contains("Version = 02.0" + i + ".00", File.ReadAllLines(cameraPath + "\\Version.txt"));
            }
            Assert.True(WellaRen.Properties.Settings.Default.LastFirmwareCheck >= before);
            Assert.True(FirmwareUpdateController.CurrentCatalogDownloaded());
        }

        [FactWhereWpfLoads]
        public void ACatalogThatCannotBeFetchedLeavesTheLastCheckDateAsItWas()
        {
            DateTime lastCheck = new DateTime(2020, 1, 2, 3, 4, 5);
            WellaRen.Properties.Settings.Default.LastFirmwareCheck = lastCheck;
            Serve();    // serves no catalog: 404

            FirmwareUpdateController.CatalogThread_DoWork(null, null);

            Assert.Equal(lastCheck, WellaRen.Properties.Settings.Default.LastFirmwareCheck);
            Assert.False(FirmwareUpdateController.CurrentCatalogDownloaded());
        }
    }
}
