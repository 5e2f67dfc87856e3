/*
 * Runs editor logic without the UI: the undo stacks, the loader for still images, storyboard save
 * and reopen through JSON, curve codes, timecode and frame maths, output size estimates, and
 * template package extraction. The still loader is reached by reflection through its non-public
 * delegate field. The storyboard goes through serialize, JSON text and deserialize in turn.
 */
using System;
using System.Collections;
using System.IO;
using Ionic.Zip;
using Newtonsoft.Json;
using VelsaDex;
using Xunit;

namespace GarmeNia.Tests
{
    public class EditorLogicTests
    {
        static CFMediaPlayerUndoState State(string name)
        {
            // Only the name matters to these tests, which compare State() alone, so the second
            // argument is null.
            return new CFMediaPlayerUndoState(name, null);
        }

        [Fact]
        public void UndoStepsThroughTheHistoryAndANewEditDropsWhatCouldBeRedone()
        {
            // As the editor uses it: an empty state seeded at start, then one push per edit.
            CFMediaPlayerUndo undo = new CFMediaPlayerUndo(50);
            undo.PushState(State("start"));
            undo.PushState(State("a"));
            undo.PushState(State("b"));
            undo.PushState(State("c"));

            // After pushing start, a, b and c, c is current. Each undo returns the state below it,
            // b and then a, and a redo climbs back to b.
            Assert.Equal("b", undo.RetrieveUndoState().State());
            Assert.Equal("a", undo.RetrieveUndoState().State());
            Assert.Equal("b", undo.RetrieveRedoState().State());
            Assert.Equal("a", undo.RetrieveUndoState().State());
            Assert.True(undo.CanRedo());

            // Pushing d while a is current discards b and c above it, so nothing is left to redo.
            undo.PushState(State("d"));
            Assert.False(undo.CanRedo());
            Assert.Null(undo.RetrieveRedoState());

            Assert.Equal("a", undo.RetrieveUndoState().State());
            // Undo runs down to start, the first push, then returns null. A redo from start gives
            // a again.
            Assert.Equal("start", undo.RetrieveUndoState().State());
            Assert.Null(undo.RetrieveUndoState());
            Assert.False(undo.CanUndo());
            Assert.Equal("a", undo.RetrieveRedoState().State());
        }

        [Fact]
        public void UndoKeepsOnlyMaxDepthStatesBelowTheCurrentOne()
        {
            CFMediaPlayerUndo undo = new CFMediaPlayerUndo(2);
            for (int i = 0; i < 5; i++)
            {
                undo.PushState(State(i.ToString()));
            }

            // With depth 2 and pushes of 0 to 4, 4 stays current and only 3 and 2 remain below it.
            // 1 and 0 are dropped.
            Assert.Equal("3", undo.RetrieveUndoState().State());
            Assert.Equal("2", undo.RetrieveUndoState().State());
            Assert.Null(undo.RetrieveUndoState());
            Assert.False(undo.CanUndo());
            Assert.Equal("3", undo.RetrieveRedoState().State());
        }

        [Fact]
        public void LoweringTheUndoDepthKeepsTheStatesWithinTheNewDepth()
        {
            CFMediaPlayerUndo undo = new CFMediaPlayerUndo(50);
            for (int i = 0; i < 5; i++)
            {
                undo.PushState(State(i.ToString()));
            }

            // SetMaxDepth returns true and trims the history already held, leaving the same 3 and
            // 2 as a stack built at depth 2.
            Assert.True(undo.SetMaxDepth(2));
            Assert.Equal("3", undo.RetrieveUndoState().State());
            Assert.Equal("2", undo.RetrieveUndoState().State());
            Assert.Null(undo.RetrieveUndoState());
        }

        [Fact]
        public unsafe void A24BitStillWithPaddedRowsLoadsEachRowAtItsPlace()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bmp");
            // A 3×2 24-bit BMP has 9 bytes of pixels per row, padded to 12 in the file. Copying
            // file rows as they are would put the second row at offset 12 rather than 9.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(3, 2, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                // Only pixel (0,1), the first pixel of the second row, is coloured: red 30, green
                // 20, blue 10.
                bitmap.SetPixel(0, 1, System.Drawing.Color.FromArgb(30, 20, 10));
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            // The delegate is held in a non-public instance field, so it is read by reflection
            // from a new instance.
            CFMediaPlayer_ImageLoadPixelData_ProcedureDelegate load = (CFMediaPlayer_ImageLoadPixelData_ProcedureDelegate)typeof(CFMediaPlayerUILayerEnabledImageAccessFulfillment)
                .GetField("imageLoadPixelDataDelegate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(new CFMediaPlayerUILayerEnabledImageAccessFulfillment());
            // 3 × 2 pixels at 3 bytes each is 18 bytes, the same 18 that is passed to the loader.
            byte[] pixels = new byte[18];
            int error;
            fixed (byte* buffer = pixels)
            {
                load(file, buffer, 3, 2, 5, 8, 0, 18, &error);
            }
            // The file is deleted before the asserts, so a failing assert does not leave it behind
            // in the temp folder.
            File.Delete(file);

            Assert.Equal(0, error);
            // The second row starts right after the first row's nine bytes, blue first.
            Assert.Equal(new byte[] { 10, 20, 30 }, new[] { pixels[9], pixels[10], pixels[11] });
        }

        [Fact]
        public void WithOneStoredStateUndoGivesNothingAndTheStateStaysCurrent()
        {
            // Setting Current alone stores a single state. Undo has nothing earlier to return and
            // leaves Current in place, for both the edit and the import stacks.
            EditState edit = new EditState();
            EditUndoRedo editUndo = new EditUndoRedo();
            editUndo.Current = edit;
            Assert.Null(editUndo.Undo);
            Assert.Same(edit, editUndo.Current);

            ImportState import = new ImportState();
            ImportUndoRedo importUndo = new ImportUndoRedo();
            importUndo.Current = import;
            Assert.Null(importUndo.Undo);
            Assert.Same(import, importUndo.Current);
        }

        // As CompileCurrentProject and SaveProjectFilesJSON write the storyboard and LoadProjectFilesJSON reads it.
        static Project SaveAndOpen(CFMediaPlayerPlayListStoryboardManaged storyboard)
        {
            // Serialize fills the serialization object. GetArrayList returns 0 and gives the list
            // that becomes the project's PlayListObjectArray.
            CFMediaPlayerSerializationObjectManaged serialized = new CFMediaPlayerSerializationObjectManaged();
            storyboard.Serialize(ref serialized);
            ArrayList list = new ArrayList();
            Assert.Equal(0, serialized.GetArrayList(ref list));
            Project project = new Project();
            project.PlayListObjectArray = list.ToArray();
            // Writing the project to indented JSON text and parsing it again stands for a save and
            // reopen without using a file.
            return JsonConvert.DeserializeObject<Project>(JsonConvert.SerializeObject(project, Formatting.Indented));
        }

        [Fact]
        public void ASavedStoryboardReopensWithItsEntriesAndAnEmptyOneSavesNone()
        {
            CFMediaPlayerStringAttributeManaged font = new CFMediaPlayerStringAttributeManaged();
            font.InitManaged("title.ttf", 1f, 1f, 1f, 1f, 72f, 0f, 0f, 0f, 1f, 2f);
            CFMediaPlayerPlayListEntryVisualTitleManaged entry = new CFMediaPlayerPlayListEntryVisualTitleManaged();
            // A single title entry, given 2.5 seconds below, is the storyboard's only visual
            // content.
            entry.InitManaged("Day one", font);
            CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged title = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged();
            title.InitManagedWithSourceBinAsset(entry, 1920, 1080);
            title.SetDurationSeconds(2.5);
            CFMediaPlayerPlayListStoryboardManaged storyboard = new CFMediaPlayerPlayListStoryboardManaged();
            storyboard.InitManaged(title, 1280, 720, 1001, 30000, 48000, 1.0);

            CFMediaPlayerSerializationObjectManaged opened = new CFMediaPlayerSerializationObjectManaged();
            // The reopened array goes through Utils.DeserializeJArrayToArrayList before
            // InitManaged. InitManaged returns 0 and reports the storyboard type, so the
            // deserializer can rebuild it.
            Assert.Equal(0, opened.InitManaged(Utils.DeserializeJArrayToArrayList(SaveAndOpen(storyboard).PlayListObjectArray)));
            Assert.Equal(typeof(CFMediaPlayerPlayListStoryboardManaged), opened.GetSerializedType());
            CFMediaPlayerPlayListStoryboardManaged reopened = new CFMediaPlayerPlayListDeserializerManaged().DeserializePlayList(opened, null, null) as CFMediaPlayerPlayListStoryboardManaged;

            uint entries, frames, width, height;
            reopened.GetNumberOfEntriesInPlayListTrackVisual(0, out entries);
            reopened.GetTotalNumPlayableFrames(out frames);
            reopened.GetFrameDimensions(out width, out height);
            // The one entry on visual track 0, 75 playable frames for the 2.5-second title and the
            // 1280×720 size given to InitManaged all come back.
            Assert.Equal(new uint[] { 1, 75, 1280, 720 }, new[] { entries, frames, width, height });

            // A storyboard that was never initialized saves an empty array.
            Assert.Empty(SaveAndOpen(new CFMediaPlayerPlayListStoryboardManaged()).PlayListObjectArray);
        }

        [Fact]
        public void CurveCodesPackFamilyAndPowerAndReadBack()
        {
            // Gamma 2.2 is found as 11/5 in the low bytes, under family 2.
            uint gamma = Curve.ComputeCurve(0, 0, 2.2);
            // In 0x020B05, 0x0B is 11 and 0x05 is 5, so CurvePower gives 11/5 = 2.2. The index
            // read back is 0, not the 2 in the third byte.
            Assert.Equal(0x020B05u, gamma);
            Assert.Equal(0, Curve.CurveIndex(gamma));
            Assert.Equal(2.2, Curve.CurvePower(gamma));

            // The log preset is the named Protune code and its power cannot be edited.
            uint protune = Curve.ComputeCurve(1, 0, 113);
            Assert.Equal(Curve.CURVE_PROTUNE, protune);
            Assert.Equal(1, Curve.CurveIndex(protune));
            Assert.False(Curve.CurvePowerEnabled(protune));

            // Powers above 255 are kept whole behind the extended flag.
            uint log = Curve.ComputeCurve(5, 0, 400);
            // The low 16 bits, 0x0190, are the 400 that CurvePower returns whole.
            Assert.Equal(0x40010190u, log);
            Assert.Equal(400.0, Curve.CurvePower(log));
            Assert.Equal(5, Curve.CurveIndex(log));
            Assert.True(Curve.CurvePowerEnabled(log));

            // Index 10 is the fixed parametric curve, whatever power is passed.
            Assert.Equal(Curve.CURVE_REDSPACE, Curve.ComputeCurve(10, 0, 1));
            Assert.Equal(10, Curve.CurveIndex(Curve.CURVE_REDSPACE));
            // CURVE_REDSPACE carries no power, so CurvePower reads 0.
            Assert.Equal(0.0, Curve.CurvePower(Curve.CURVE_REDSPACE));
        }

        [Fact]
        public void TimecodesCountWholeFramesAtTheRoundedRate()
        {
            // 1000 ms at 29.97 fps is 29.97 frames, rounded to 30: one second at 30, no drop-frame.
            Assert.Equal("00:00:01:00", Utils.GetTimecodeFromMilliseconds(1000, 29.97, 0));
            // The clip's start (frames since midnight) is added before splitting.
            Assert.Equal("01:00:01:00", Utils.GetTimecodeFromMilliseconds(1000, 29.97, 108000));
            // With a rate of 0, the zero time is written with a dot before the last field instead
            // of a colon.
            Assert.Equal("00:00:00.00", Utils.GetTimecodeFromMilliseconds(1000, 0, 0));

            Assert.Equal("00:00:01:15", Utils.GetTimecodeFromFrames(45, 30));
            // 3000 frames at 29.97 fps is about 100.1 seconds: 1 minute 40 seconds, with 3 frames
            // left over.
            Assert.Equal("00:01:40:03", Utils.GetTimecodeFromFrames(3000, 29.97));

            Assert.Equal(1500, Utils.FramesToMilliseconds(45, 30));
            // 45 frames at 30 fps is 1.5 s, or 1500 ms, and 1500 ms converts back to 45 frames.
            Assert.Equal(45, Utils.MillisecondsToFrames(1500, 30));
            // A conversion's in point kept in milliseconds comes back as the same frame.
            Assert.Equal(100, Utils.MillisecondsToFrames(Utils.FramesToMilliseconds(100, 29.97), 29.97));
        }

        [Fact]
        public void OutputSizesFollowTheScaleTablesAndTheQualityBands()
        {
            // At 720 lines, a 1920×1080 source gives 1280 and a 4:3 source of 1440×1080 gives 960.
            // Passing true gives the 1440 source the 16:9 width 1280 instead. Further down, 600 ×
            // 16 / 9 ≈ 1066.7 rounds down to 66 × 16 = 1056, and 1440 × 4096 / 2160 ≈ 2730.7
            // rounds down to 2720.
            Assert.Equal(1280u, Utils.GetScaledWidthFromScaleHeight(1920, 1080, 720, false));
            Assert.Equal(960u, Utils.GetScaledWidthFromScaleHeight(1440, 1080, 720, false));
            Assert.Equal(1280u, Utils.GetScaledWidthFromScaleHeight(1440, 1080, 720, true));
            // An unlisted height gets a 16:9 width rounded down to a multiple of 16.
            Assert.Equal(1056u, Utils.GetScaledWidthFromScaleHeight(1920, 1080, 600, false));
            // Other shapes keep their aspect; 2720 at 1440 is replaced by 2704.
            Assert.Equal(2704u, Utils.GetScaledWidthFromScaleHeight(4096, 2160, 1440, false));
            // A source width of zero gives a width of zero.
            Assert.Equal(0u, Utils.GetScaledWidthFromScaleHeight(0, 1080, 720, false));

            // Heights of exactly 1080 fall in the band above 960.
            Assert.Equal(516666UL * 10, Utils.GetEstimatedCFHDOutputSizeInBytes(1080, 10, 3));
            // The expected sizes are each band's value times the second argument, 10. Just above
            // 1080 the value rises from 516666 to 687166.
            Assert.Equal(687166UL * 10, Utils.GetEstimatedCFHDOutputSizeInBytes(1081, 10, 3));
            // Passing 6 as the third argument gives 0.
            Assert.Equal(0UL, Utils.GetEstimatedCFHDOutputSizeInBytes(1080, 10, 6));
        }

        [Fact]
        public void ATemplatePackageUnpacksIntoTheTemplatesFolderAndGivesItsTemplateFile()
        {
            // The package's top folder carries the same unique name, so extraction lands in a new
            // folder under LocalTemplateLocation that the finally block can remove.
            string name = "test-" + Guid.NewGuid().ToString("N");
            string package = Path.Combine(Path.GetTempPath(), name + ".gptz");
            string folder = Path.Combine(EditTemplate.LocalTemplateLocation(), name);
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddEntry(name + "/" + name + ".gpt", "{}");
                    zip.AddEntry(name + "/Media/clip.mp4", new byte[1]);
                    zip.Save(package);
                }

                // ExtractTemplate unpacks the whole package, media included, and returns the full
                // path of the .gpt file inside its folder.
                string template = EditTemplate.ExtractTemplate(package);

                Assert.Equal(Path.GetFullPath(Path.Combine(folder, name + ".gpt")), template);
                Assert.True(File.Exists(template));
                // FullPath built from the folder alone names the same file, whose name repeats the
                // folder's.
                Assert.Equal(template, new EditTemplate { TemplatePath = Path.GetDirectoryName(template) }.FullPath);
                Assert.True(File.Exists(Path.Combine(folder, "Media", "clip.mp4")));
                // Nothing was written under the .zip name, and for that path ExtractTemplate
                // returns null.
                Assert.Null(EditTemplate.ExtractTemplate(Path.ChangeExtension(package, ".zip")));
            }
            finally
            {
                // The extracted folder lies under the templates location, not the temp folder. It
                // is removed here even when an assert fails.
                File.Delete(package);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
