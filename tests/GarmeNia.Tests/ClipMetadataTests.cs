/*
 * Checks that a clip grade survives ClipMetadata's own file format. A grade is written with
 * UpdateClipMetadata and read back with LoadByteStreamMetadata. ClipGuid finds a clip's GUID
 * entry, keyframes are interpolated, and presets taken from one clip are applied to another. Each
 * test gets its own temporary root folder, and xUnit's per-test instance and Dispose remove it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarmeNia;
using WellaRen;
using Xunit;

namespace GarmeNia.Tests
{
    // Through ClipMetadata's own writer and reader. new ClipMetadata(file) only adds the database
    // path (MainWindow.LUTsPath, a WPF type that cannot load under Mono) in front of the same
    // file read, so the grade is read back with LoadByteStreamMetadata on the written file.
    public class ClipMetadataTests : IDisposable
    {
        /// <summary>
        /// A fresh name for each test instance keeps runs from sharing files. Nothing creates the
        /// folder here, so each test that writes makes it itself.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "clipmeta-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Some tests, such as the interpolation one, never create the folder, so it is checked
            // for before it is deleted.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        /// <summary>
        /// Parameter 0 gets first and parameter 12 gets ten times first, so Key(30, 2.0) carries
        /// 2.0 and 20.0. With two slots set, a test can see that more than one parameter is carried
        /// or interpolated.
        /// </summary>
        static KeyFrame Key(long position, double first)
        {
            KeyFrame k = new KeyFrame();
            k.position = position;
            k.parameters[0] = first;
            k.parameters[12] = first * 10;
            return k;
        }

        [Fact]
        public void GradeWrittenByUpdateClipMetadataReadsBackTheSame()
        {
            ClipMetadata grade = new ClipMetadata();
            // The test never creates the db folder under root, so the write itself has to make it
            // for the read below to find the file.
            grade.filenameGUID = Path.Combine(root, "db", Guid.NewGuid().ToString().ToUpper() + ".colr");
            grade.exposure[0] = 1.25;
            grade.primaries[0, 4] = 0.8;
            grade.kelvin[0] = 5200;
            grade.kelvinTintOrRGB[0] = 1;
            grade.offsetX = -0.2;
            grade.flipMask[1] = 0x01;
            grade.colorMatrix[2, 3] = 0.05;
            grade.colorMatrixSel = 4;
            grade.EnableFR = false;
            grade.lookName = "Warm";
            grade.lookCRC = 0xABCD1234;
            // The right eye as the sliders show it, stored as a difference from both eyes.
            grade.horizontal[0] = 0.2;
            grade.ChannelsToAbsolute(3);
            grade.horizontal[2] = 0.7;
            grade.keyframesIM.Add(Key(10, 1.0));
            grade.keyframesIM.Add(Key(30, 2.0));

            // Every field set above, the two keyframes included, goes into the one file named by
            // filenameGUID.
            grade.UpdateClipMetadata();

            ClipMetadata read = new ClipMetadata();
            read.LoadByteStreamMetadata(File.ReadAllBytes(grade.filenameGUID));
            // Before conversion the read value is the stored difference, 0.7 − 0.2 = 0.5.
            // ChannelsToAbsolute(3) then turns it back into the 0.7 that the sliders showed.
            Assert.Equal(0.5, read.horizontal[2], 12);
            read.ChannelsToAbsolute(3);

            Assert.Equal(1.25, read.exposure[0]);
            Assert.Equal(0.8, read.primaries[0, 4]);
            Assert.Equal(5200, read.kelvin[0]);
            Assert.Equal(1, read.kelvinTintOrRGB[0]);
            Assert.Equal(-0.2, read.offsetX);
            Assert.Equal(0x01, read.flipMask[1]);
            Assert.Equal(0.05, read.colorMatrix[2, 3]);
            Assert.Equal(4u, read.colorMatrixSel);
            Assert.False(read.EnableFR);
            Assert.Equal("Warm", read.lookName);
            Assert.Equal(0xABCD1234, read.lookCRC);
            Assert.Equal(0.7, read.horizontal[2], 12);
            // The keyframes come back in order at positions 10 and 30. The second still holds 2.0
            // × 10 = 20 in parameter 12.
            Assert.Equal(new long[] { 10, 30 }, read.keyframesIM.ConvertAll(k => k.position));
            Assert.Equal(20.0, read.keyframesIM[1].parameters[12]);
        }

        // new ClipMetadata(file) takes clipIsLoaded from ClipGuid before it looks for the .colr under
        // MainWindow.LUTsPath, so the clip check is followed through ClipGuid.
        [Fact]
        public void AClipCarryingItsGuidEntryPassesTheClipCheckAndOneWithoutDoesNot()
        {
            Directory.CreateDirectory(root);
            Guid guid = Guid.NewGuid();
            string clip = Path.Combine(root, "clip.mov"), other = Path.Combine(root, "other.mov");
            // The entry is the four characters G, U, I, D, then a size byte of 16 (the length of a
            // GUID), two zero bytes and the MetadataType.GUID code.
            byte[] entry = { (byte)'G', (byte)'U', (byte)'I', (byte)'D', 16, 0, 0, (byte)MetadataType.GUID };
            // The entry sits after 40 zero bytes, so ClipGuid has to find it away from the start
            // of the file. other.mov is 64 zeros with no entry.
            File.WriteAllBytes(clip, new byte[40].Concat(entry).Concat(guid.ToByteArray()).Concat(new byte[8]).ToArray());
            File.WriteAllBytes(other, new byte[64]);

            int loaded;
            // loaded comes back as 1 with the written GUID, and as 0 for the file without an
            // entry.
            Assert.Equal(guid, ClipMetadata.ClipGuid(clip, out loaded));
            Assert.Equal(1, loaded);
            ClipMetadata.ClipGuid(other, out loaded);
            Assert.Equal(0, loaded);
        }

        [Fact]
        public void KeyframesInterpolateBetweenAndHoldOutside()
        {
            ClipMetadata m = new ClipMetadata();
            List<KeyFrame> keys = new List<KeyFrame> { Key(10, 1.0), Key(30, 2.0) };

            // Position 20 is halfway from 10 to 30: (20 − 10) / (30 − 10) = 0.5. Parameter 0
            // becomes 1.5 and parameter 12 becomes 15, and no key flag is set between keys.
            Assert.True(m.InterpKeyframes(keys, 20));
            Assert.Equal(1.5, m.paramsInterp[0]);
            Assert.Equal(15.0, m.paramsInterp[12]);
            Assert.False(m.startkf || m.endkf || m.onKeyframe);

            // On the first key its own values are used, with startkf and onKeyframe set.
            Assert.True(m.InterpKeyframes(keys, 10));
            Assert.Equal(1.0, m.paramsInterp[0]);
            Assert.True(m.startkf && m.onKeyframe);
            Assert.False(m.endkf);

            // Past the last key its values hold. endkf is set, but onKeyframe is not, because no
            // key sits at 45.
            Assert.True(m.InterpKeyframes(keys, 45));
            Assert.Equal(2.0, m.paramsInterp[0]);
            Assert.True(m.endkf);
            Assert.False(m.onKeyframe);

            // With no keys there is nothing to interpolate, and the call returns false.
            Assert.False(m.InterpKeyframes(new List<KeyFrame>(), 20));
        }

        [Fact]
        public void PresetSavedFromAClipAppliesItsEnabledGroupsToAnother()
        {
            ClipMetadata clip = new ClipMetadata();
            clip.exposure[0] = 1.4;
            clip.primaries[0, 6] = 0.1;
            clip.wbB[0] = 1.2;
            clip.lookName = "Teal";
            clip.lookCRC = 0x1234;
            clip.Enable3D = false;
            clip.vertical[0] = 0.5;
            Directory.CreateDirectory(root);
            string file = Path.Combine(root, "teal.gpcfsp");
            // The preset is saved as teal.gpcfsp. Reading it back gives presetName "teal", the
            // file name without its extension.
            new SerialMetadataPresetItem(clip).SaveToFile(file);

            SerialMetadataPresetItem preset = new SerialMetadataPresetItem(file);
            ClipMetadata target = new ClipMetadata();
            target.ApplyPreset(preset);

            Assert.Equal("teal", preset.presetName);
            Assert.Equal(1.4, target.exposure[0]);
            Assert.Equal(0.1, target.primaries[0, 6]);
            Assert.Equal(1.2, target.wbB[0]);
            Assert.Equal(1, target.kelvinTintOrRGB[0]);
            // The Kelvin slider follows the gains: more blue balances warmer light.
            Assert.True(target.kelvin[0] < 6500.0);
            Assert.Equal("Teal", target.lookName);
            Assert.Equal(0x1234u, target.lookCRC);
            // 3D was off on the clip, so the preset leaves the target's alignment alone.
            Assert.Equal(0.0, target.vertical[0]);
        }

        [Fact]
        public void APresetFromAClipCarriesItsColourMatrixToAnother()
        {
            ClipMetadata clip = new ClipMetadata();
            clip.colorMatrixSel = 3;
            ClipMetadata target = new ClipMetadata();
            // This preset is built in memory and never saved, yet it still carries colorMatrixSel
            // 3 to the target.
            target.ApplyPreset(new SerialMetadataPresetItem(clip));

            Assert.Equal(3u, target.colorMatrixSel);
        }
    }
}
