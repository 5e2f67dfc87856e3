/*
 * Checks that FileMatcher pairs a left-eye file with the right-eye file recorded alongside it.
 * Each test writes small files under its own temporary root with Clip, builds a FileMatcher from
 * the left path, and asserts on PatternMatch, MatchFound, LeftFile and RightFile.
 */
using System;
using System.IO;
using GarmeNia;
using Xunit;

namespace GarmeNia.Tests
{
    public class FileMatcherTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each test instance its own root, so files from one test never take part
        /// in another test's match.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "match-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The delete is recursive, so it removes the whole DCIM tree the test wrote.
            Directory.Delete(root, true);
        }

        // A 3D camera's clip: the file in its eye's folder, with the MP4 header FileMatcher reads
        // (ftyp, then moov holding mvhd and the first trak's tkhd).
        string Clip(string folder, string name, uint timeStamp, uint seconds, int width, int height)
        {
            // 1100 bytes holds every box, since moov starts at 32 and spans 1000 bytes, ending at
            // 1032.
            byte[] data = new byte[1100];
            Box(data, 0, 32, "ftyp");
            Box(data, 32, 1000, "moov");
            Box(data, 40, 108, "mvhd");
            // The field at offset 16 gets the time stamp, offset 20 gets a timescale of 1000 and
            // offset 24 gets the duration in those units, so 12 seconds is written as 12000.
            Int(data, 40 + 16, timeStamp);
            Int(data, 40 + 20, 1000);
            Int(data, 40 + 24, seconds * 1000);
            Box(data, 148, 800, "trak");
            Box(data, 156, 92, "tkhd");
            // Width and height are 16.16 fixed point, so 1920 is written as 0x07800000.
            Int(data, 156 + 84, (uint)width << 16);
            Int(data, 156 + 88, (uint)height << 16);

            string dir = Path.Combine(root, "DCIM", folder);
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        static void Box(byte[] data, int offset, uint size, string type)
        {
            // Each box starts with its size, then four ASCII characters for its type.
            Int(data, offset, size);
            for (int i = 0; i < 4; i++)
            {
                data[offset + 4 + i] = (byte)type[i];
            }
        }

        static void Int(byte[] data, int offset, uint value)
        {
            // Bytes go most significant first, the big-endian order MP4 headers use.
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        [Fact]
        public void TheLeftEyeFileFindsItsRightEyeFile()
        {
            string left = Clip("100G3D_L", "3D_L0001.MP4", 3600000000, 12, 1920, 1080);
            string right = Clip("100G3D_R", "3D_R0001.MP4", 3600000001, 12, 1920, 1080);
            // This file is 100 stamp units later than the left clip and runs 30 seconds, so it
            // must not be chosen over R0001.
            Clip("100G3D_R", "3D_R0002.MP4", 3600000100, 30, 1920, 1080);

            FileMatcher matcher = new FileMatcher(left);

            Assert.True(matcher.PatternMatch());
            Assert.Equal(left, matcher.LeftFile);
            Assert.Equal(right, matcher.RightFile);
        }

        [Fact]
        public void ANewSourcePathFindsItsOwnPair()
        {
            string first = Clip("100G3D_L", "3D_L0001.MP4", 3600000000, 12, 1920, 1080);
            Clip("100G3D_R", "3D_R0001.MP4", 3600000001, 12, 1920, 1080);
            FileMatcher matcher = new FileMatcher(first);
            Assert.True(matcher.PatternMatch());

            // The next clip pair is recorded after the first match.
            string left = Clip("100G3D_L", "3D_L0002.MP4", 3600000100, 30, 1920, 1080);
            string right = Clip("100G3D_R", "3D_R0002.MP4", 3600000101, 30, 1920, 1080);
            // Only SourcePath is set here, and the match must already be refreshed without another
            // PatternMatch call.
            matcher.SourcePath = left;

            Assert.True(matcher.MatchFound);
            Assert.Equal(left, matcher.LeftFile);
            Assert.Equal(right, matcher.RightFile);
        }

        [Fact]
        public void APhotoPairsOnlyWithTheRightEyeFileOfItsNumber()
        {
            string lone = Clip("100G3D_L", "3D_L0001.JPG", 0, 0, 0, 0);
            string left = Clip("100G3D_L", "3D_L0002.JPG", 0, 0, 0, 0);
            string right = Clip("100G3D_R", "3D_R0002.JPG", 0, 0, 0, 0);

            // No file numbered 0001 exists in the R folder, so this photo has no pair.
            Assert.False(new FileMatcher(lone).PatternMatch());
            FileMatcher matcher = new FileMatcher(left);
            Assert.True(matcher.PatternMatch());
            Assert.Equal(right, matcher.RightFile);
        }

        [Fact]
        public void ClipsWhoseDurationsDifferAreNoPair()
        {
            string left = Clip("100G3D_L", "3D_L0001.MP4", 3600000000, 12, 1920, 1080);
            // The stamps are one unit apart, but a 15-second duration against 12 is enough to
            // reject the pair.
            Clip("100G3D_R", "3D_R0001.MP4", 3600000001, 15, 1920, 1080);

            FileMatcher matcher = new FileMatcher(left);

            Assert.False(matcher.PatternMatch());
            Assert.Equal("", matcher.RightFile);
        }
    }
}
