/*
 * Serialises the window's override settings to a binary "override.colr" file in OverridePath and
 * reads them back into the shared `global` state and item lists. Each record is an 8-byte
 * descriptor followed by a payload padded to a multiple of 4 bytes. The descriptor is a 4-byte
 * tag, then a 4-byte int whose low three bytes hold the payload length and whose top byte the
 * reader keeps as a type. UpdateOverrideMetadata writes the global values and fixed tool
 * name/value pairs first, then hands the freeform, burn-in and active-tool lists to
 * ExportFreeformItems and ExportBurninItems, and ends with a zero tag. LoadOverrideMetadata walks
 * the same records, passing each DISPLAY_METADATA block to ParseDisplayMetadata and turning
 * "Tool:" burn-ins back into the tool arrays.
 */
using WellaRen;

namespace GarmeNia
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Writes each freeform item as a NAME record followed by a VALUE record, with each string
        /// padded with zero bytes to a 4-byte boundary; LoadOverrideMetadata pairs them again by
        /// reading a NAME and then expecting a VALUE right after it.
        /// </summary>
        private void ExportFreeformItems(System.IO.BinaryWriter bw, System.Collections.ArrayList FreeformItems)
        {
            // Write the Freeform metadata that has a name/value pair
            foreach (RalneRioMetadata model in FreeformItems)
            {
                int totalSize = 0;
                int length = 0;
                int len = 0;
                int length2 = 0;
                int len2 = 0;
                byte withNull = 0;

                // Items with a null name write nothing, so the NAME/VALUE pair is never split.
                if (model.name != null)
                {
                    length = model.name.Length;
                    length2 = model.content.ToString().Length;

                    // "Tool:" pairs are written by UpdateOverrideMetadata itself; skipping them
                    // here stops them being doubled when a reloaded file, whose tool pairs land in
                    // the freeform list, is saved again.
                    if ((length <= 0) || (model.name.ToString().StartsWith("Tool:")))
                    {
                        continue;
                    }
                    // len and len2 are length and length2 padded to a multiple of 4.
                    len = length;
                    // Adding 3 and clearing the low two bits rounds up: a 5-character name gives
                    // 8, so 3 zero bytes follow, while an 8-character name stays at 8 and gets no
                    // padding.
                    len += 3;
                    len &= ~3;
                    len2 = length2;
                    len2 += 3;
                    len2 &= ~3;

                    // totalSize is summed here but is not written for freeform records, since each
                    // NAME and VALUE carries its own length.
                    totalSize += len + 8 + len2 + 8;
                    bw.Write((int)MetadataTag.NAME);
                    // The low bits carry the unpadded character count, which the reader takes from
                    // descriptor bytes 4 to 6 before rounding it up itself to skip the padding.
                    bw.Write(0x63000000 | length);
                    bw.Write(model.name.ToCharArray());
                    // Pads from the true length up to the rounded length, so the next descriptor
                    // starts on a 4-byte boundary.
                    while (length < len)                                             // null termination
                    {
                        bw.Write(withNull);
                        length++;
                    }
                    bw.Write((int)MetadataTag.VALUE);
                    bw.Write(0x63000000 | length2);
                    bw.Write(model.content.ToString().ToCharArray());
                    while (length2 < len2)                                             // null termination
                    {
                        bw.Write(withNull);
                        length2++;
                    }
                }
            }
        }

        /// <summary>
        /// Writes each burn-in item as one DISPLAY_METADATA record whose payload is a run of nested
        /// sub-records. The payload size is worked out first, using the same conditions as the
        /// write blocks below, because the reader uses it to know where the block ends. Any field
        /// added to or removed from one half must be changed in the other in step, or
        /// ParseDisplayMetadata will overrun or stop short.
        /// </summary>
        private void ExportBurninItems(System.IO.BinaryWriter bw, System.Collections.ArrayList BurninItems)
        {
            byte withNull = 0;
            // Write the Burnin metadata that has a name/value pair
            foreach (RalneRioMetadata model in BurninItems)
            {
                int totalSize = 0;
                int length = 0;
                int len = 0;
                int length2 = 0;
                int len2 = 0;
                int length3 = 0;
                int len3 = 0;

                // Each string sub-record costs 8 bytes of descriptor plus its padded length, e.g.
                // a 6-character format string adds 8 + 8 = 16.
                if (model.formatString != null)
                {
                    length = model.formatString.Length;
                    if (length > 0)
                    {
                        len = length;
                        len += 3;
                        len &= ~3;
                        totalSize += len + 8;
                    }
                }

                if (model.fontName != null)
                {
                    length3 = model.fontName.Length;
                    if (length3 > 0)
                    {
                        len3 = length3;
                        len3 += 3;
                        len3 &= ~3;
                        totalSize += len3 + 8;
                    }
                }

                // A named item is sized as a DISPLAY_FREEFORM string; an unnamed one falls to the
                // else branch and is sized as a 4-byte DISPLAY_TAG.
                if (model.name != null && model.name.Length > 0)
                {
                    length2 = model.name.Length;
                    if (length2 > 0)
                    {
                        len2 = length2;
                        len2 += 3;
                        len2 &= ~3;
                        totalSize += len2 + 8;
                    }
                }
                else
                {
                    // Matches the DISPLAY_TAG sub-record written when the item has no name: an
                    // 8-byte descriptor plus a 4-byte uint.
                    totalSize += 8 + 4;
                }

                // DISPLAY_JUSTIFY & DISPLAY_XYPOS are mutually exclusive
                // at least one must be present
                if (model.justification > 0)
                    totalSize += 8 + 4;
                else if (model.xOverlayCenter != 0.5f || model.yOverlayCenter != 0.5f)
                    totalSize += 8 + 8;

                // Fixed-size scalars each cost an 8-byte descriptor plus 4 payload bytes.
                if (model.fontSize > 0)
                    totalSize += 8 + 4;                                           // DISPLAY_FONTSIZE tag

                if (model.parallax != 0)
                    totalSize += 8 + 4;

                if (model.frameIn != 0)
                    totalSize += 8 + 4;

                // A duration of 100000 is treated as the default and left out;
                // ParseDisplayMetadata clamps any read duration above 99999 to 100000.
                if (model.frameDuration != 100000)
                {
                    totalSize += 8 + 4;

                    // Two sub-records of 12 bytes each, one for fade-in and one for fade-out, give
                    // 24 = 8 * 3.
                    if (model.frameFade != 0)
                        totalSize += 8 * 3;
                }

                // Color values default to opaque white
                if (model.fillColorR != 1.0f || model.fillColorG != 1.0f || model.fillColorB != 1.0f || model.fillColorA != 1.0f)
                {
                    // A colour sub-record is an 8-byte descriptor plus four 4-byte floats (R, G,
                    // B, A).
                    totalSize += 8;
                    totalSize += 4 * 4;
                }

                if (model.slateColorR != 0.0f || model.slateColorG != 0.0f || model.slateColorB != 0.0f || model.slateColorA != 1.0f)
                {
                    totalSize += 8;
                    totalSize += 4 * 4;
                }

                if (model.strokeColorR != 0.0f || model.strokeColorG != 0.0f || model.strokeColorB != 0.0f || model.strokeColorA != 1.0f)
                {
                    totalSize += 8;
                    totalSize += 4 * 4;
                }

                if (model.strokeWidth != 0)
                {
                    totalSize += 8;
                    totalSize += 4;
                }

                // only write burnins w/ some data
                if (totalSize > 0)
                {
                    // The record's size field is totalSize, the exact length of the sub-records
                    // that follow, so the order of writes below does not affect the reader but
                    // their sizes must add up to it.
                    bw.Write((int)MetadataTag.DISPLAY_METADATA);
                    bw.Write(totalSize);

                    // If this burnin has a name, then it's freeform item (vs a tag item)
                    if (length2 > 0)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_FREEFORM);
                        // The name is written unpadded and then topped up to len2 with zero bytes,
                        // which keeps the later sub-records 4-byte aligned.
                        bw.Write(0x63000000 | length2);
                        bw.Write(model.name.ToCharArray());
                        while (length2 < len2)                                             // null termination
                        {
                            bw.Write(withNull);
                            length2++;
                        }
                    }
                    else
                    {
                        // model.tag is written as a 4-byte value, matching the 12 bytes counted
                        // for this case.
                        bw.Write((int)MetadataTag.DISPLAY_TAG);
                        bw.Write(0x46000004);
                        bw.Write(model.tag);
                    }

                    // Justification takes precedence: the XY position is written only when
                    // justification is zero, mirroring the sizing branch above.
                    if (model.justification > 0)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_JUSTIFY);
                        bw.Write(0x48000004);
                        bw.Write(model.justification);
                    }
                    else if (model.xOverlayCenter != 0.5f || model.yOverlayCenter != 0.5f)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_XYPOS);
                        bw.Write(0x66000008);
                        bw.Write(model.xOverlayCenter);
                        bw.Write(model.yOverlayCenter);
                    }

                    // length and length3 still hold their original counts here, since only the
                    // sizing block read them; the padding loops below advance them.
                    if (length > 0)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_FORMAT);
                        bw.Write(0x63000000 | length);
                        bw.Write(model.formatString.ToCharArray());
                        while (length < len)                                             // null termination
                        {
                            bw.Write(withNull);
                            length++;
                        }
                    }

                    if (length3 > 0)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_FONT);
                        bw.Write(0x63000000 | length3);
                        bw.Write(model.fontName.ToCharArray());
                        while (length3 < len3)                                             // null termination
                        {
                            bw.Write(withNull);
                            length3++;
                        }
                    }

                    if (model.fontSize > 0)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_FONTSIZE);
                        bw.Write(0x66000004);
                        bw.Write(model.fontSize);
                    }

                    if (model.parallax != 0)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_PARALLAX);
                        bw.Write(0x6C000004);
                        bw.Write(model.parallax);
                    }

                    if (model.frameIn != 0)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_TIMING_IN);
                        bw.Write(0x4C000004);
                        bw.Write(model.frameIn);
                    }

                    if (model.frameDuration != 100000)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_TIMING_DUR);
                        bw.Write(0x4C000004);
                        bw.Write(model.frameDuration);

                        // Fade is written only together with a non-default duration, as the sizing
                        // step assumes.
                        if (model.frameFade != 0)
                        {
                            bw.Write((int)MetadataTag.DISPLAY_T_FADEIN);
                            bw.Write(0x4C000004);
                            bw.Write(model.frameFade);

                            // The same fade value goes into fade-out; ParseDisplayMetadata stores
                            // only fade-in and skips the fade-out payload as unknown.
                            bw.Write((int)MetadataTag.DISPLAY_T_FADEOUT);
                            bw.Write(0x4C000004);
                            bw.Write(model.frameFade);
                        }
                    }

                    // Fill colour is written only when it differs from opaque white (1, 1, 1, 1);
                    // slate and stroke below default to opaque black (0, 0, 0, 1).
                    if (model.fillColorR != 1.0f || model.fillColorG != 1.0f || model.fillColorB != 1.0f || model.fillColorA != 1.0f)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_FCOLOR);
                        bw.Write(0x66000010);
                        bw.Write(model.fillColorR);
                        bw.Write(model.fillColorG);
                        bw.Write(model.fillColorB);
                        bw.Write(model.fillColorA);
                    }

                    if (model.slateColorR != 0.0f || model.slateColorG != 0.0f || model.slateColorB != 0.0f || model.slateColorA != 1.0f)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_BCOLOR);
                        bw.Write(0x66000010);
                        bw.Write(model.slateColorR);
                        bw.Write(model.slateColorG);
                        bw.Write(model.slateColorB);
                        bw.Write(model.slateColorA);
                    }

                    if (model.strokeColorR != 0.0f || model.strokeColorG != 0.0f || model.strokeColorB != 0.0f || model.strokeColorA != 1.0f)
                    {
                        bw.Write((int)MetadataTag.DISPLAY_SCOLOR);
                        bw.Write(0x66000010);
                        bw.Write(model.strokeColorR);
                        bw.Write(model.strokeColorG);
                        bw.Write(model.strokeColorB);
                        bw.Write(model.strokeColorA);
                    }

                    if (model.strokeWidth != 0)
                    {
                        // strokeWidth is an integer on the model but is stored as a float, and
                        // ParseDisplayMetadata truncates it back to an int.
                        float ft_strokewidth = (float)model.strokeWidth;
                        bw.Write((int)MetadataTag.DISPLAY_STROKE_WIDTH);
                        bw.Write(0x66000004);
                        bw.Write(ft_strokewidth);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds override.colr from scratch. FileMode.Create truncates any existing file, and
        /// FileShare.None keeps others out during the write. The order is: global scalar records,
        /// fixed "Tool:" name/value pairs, ghost-bust values, freeform items, the overlay-safe
        /// ratios, burn-ins, active-tool burn-ins, then a zero terminator. Any exception is caught
        /// and dropped, so callers get no sign that the write failed.
        /// </summary>
        private void UpdateOverrideMetadata()
        {
            try
            {
                byte withNull = 0;
                string tempFilePath;
                tempFilePath = OverridePath + "\\override.colr";

                // Opening with Create truncates the old file, so every save writes the whole set
                // of records again.
                System.IO.FileStream fs = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
                if (bw == null)
                {
                    return;
                }

                bw.Write((int)MetadataTag.CHANNELS_ACTIVE);
                bw.Write(0x48000004);
                bw.Write(this.global.channelActive);

                bw.Write((int)MetadataTag.CHANNELS_MIX);
                bw.Write(0x48000004);
                bw.Write(this.global.channelMix);

                bw.Write((int)MetadataTag.CHANNELS_MIX_VAL);
                bw.Write(0x48000004);
                // Only the low 16 bits of channelMixVal are kept; LoadOverrideMetadata masks with
                // 65535 again when reading.
                uint wmv = (uint)this.global.channelMixVal & 65535;
                bw.Write(wmv);

                bw.Write((int)MetadataTag.TOOLS);
                bw.Write(0x48000004);
                // Booleans are written as 4-byte ints (1 or 0); the reader treats any non-zero
                // value as true.
                bw.Write(global.tools ? 1 : 0);

                // Write overlay bool
                bw.Write((int)MetadataTag.OVERLAYS);
                bw.Write(0x48000004);
                bw.Write(global.overlay ? 1 : 0);

                // Write override colorspace filters
                bw.Write((int)MetadataTag.COLORSPACE_FTR);
                bw.Write(0x48000004);
                bw.Write(global.decoderFilters);

                // colorSpace is written only when non-zero, so on load the field keeps its earlier
                // value when the record is absent.
                if (global.colorSpace != 0)
                {
                    bw.Write((int)MetadataTag.COLORSPACE_RGB);
                    bw.Write(0x48000004);
                    bw.Write(global.colorSpace);
                }

                // Split point is a 4-byte float, read back by ReadSingle with no conversion.
                bw.Write((int)MetadataTag.SPLIT_POINT);
                bw.Write(0x66000004);
                bw.Write(global.splitPoint);

                // Export histogram
                string wName = "Tool:Histogram";
                // Each fixed tool entry is a NAME record then a VALUE record, laid out the same
                // way as ExportFreeformItems; on reload these pairs go into the freeform list, and
                // the "Tool:" filter there keeps them from being written twice.
                int length = wName.Length;
                // `+` binds tighter than `&`, so this is (length + 3) & ~3: the 14-character
                // "Tool:Histogram" rounds to 16.
                int len = length + 3 & ~3;          // 4-byte align
                bw.Write((int)MetadataTag.NAME);
                bw.Write(0x63000000 | length);
                bw.Write(wName.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }
                string wValue = "RGB";
                length = wValue.Length;
                len = length + 3 & ~3;
                bw.Write((int)MetadataTag.VALUE);
                bw.Write(0x63000000 | length);
                bw.Write(wValue.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }

                // Export waveform
                wName = "Tool:Waveform";
                length = wName.Length;
                len = length + 3 & ~3;          // 4-byte align
                bw.Write((int)MetadataTag.NAME);
                bw.Write(0x63000000 | length);
                bw.Write(wName.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }
                wValue = "RGB";
                length = wValue.Length;
                len = length + 3 & ~3;
                bw.Write((int)MetadataTag.VALUE);
                bw.Write(0x63000000 | length);
                bw.Write(wValue.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }

                // Export vectorscope
                wName = "Tool:Vectorscope";
                length = wName.Length;
                len = length + 3 & ~3;          // 4-byte align
                bw.Write((int)MetadataTag.NAME);
                bw.Write(0x63000000 | length);
                bw.Write(wName.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }
                wValue = "Style1";
                length = wValue.Length;
                len = length + 3 & ~3;
                bw.Write((int)MetadataTag.VALUE);
                bw.Write(0x63000000 | length);
                bw.Write(wValue.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }
                // Export vectorscope 2
                wName = "Tool:Vectorscope2";
                length = wName.Length;
                len = length + 3 & ~3;          // 4-byte align
                bw.Write((int)MetadataTag.NAME);
                bw.Write(0x63000000 | length);
                bw.Write(wName.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }
                wValue = "Style2";
                length = wValue.Length;
                len = length + 3 & ~3;
                bw.Write((int)MetadataTag.VALUE);
                bw.Write(0x63000000 | length);
                bw.Write(wValue.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }

                // Export grid1
                wName = "Tool:Grid1";
                length = wName.Length;
                len = length + 3 & ~3;          // 4-byte align
                bw.Write((int)MetadataTag.NAME);
                bw.Write(0x63000000 | length);
                bw.Write(wName.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }
                wValue = "Vertical";
                length = wValue.Length;
                len = length + 3 & ~3;
                bw.Write((int)MetadataTag.VALUE);
                bw.Write(0x63000000 | length);
                bw.Write(wValue.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }
                // Export grid2
                wName = "Tool:Grid2";
                length = wName.Length;
                len = length + 3 & ~3;          // 4-byte align
                bw.Write((int)MetadataTag.NAME);
                bw.Write(0x63000000 | length);
                bw.Write(wName.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }
                wValue = "Horiztonal";
                length = wValue.Length;
                len = length + 3 & ~3;
                bw.Write((int)MetadataTag.VALUE);
                bw.Write(0x63000000 | length);
                bw.Write(wValue.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }
                // Export grid3
                wName = "Tool:Grid3";
                length = wName.Length;
                len = length + 3 & ~3;          // 4-byte align
                bw.Write((int)MetadataTag.NAME);
                bw.Write(0x63000000 | length);
                bw.Write(wName.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }
                wValue = "Both";
                length = wValue.Length;
                len = length + 3 & ~3;
                bw.Write((int)MetadataTag.VALUE);
                bw.Write(0x63000000 | length);
                bw.Write(wValue.ToCharArray());
                while (length < len)                // null termination
                {
                    bw.Write(withNull);
                    length++;
                }

                // Write left/right ghost bust data
                this.global.channelGhostBustLeftVal = (int)((this.global.LeftBustValue * 65535.0) / 100.0);
                // With channelMix of 16 or more the right channel has its own bust value; below
                // that it mirrors the left one, so both records are always written and hold equal
                // values in that case.
                if (this.global.channelMix >= 16)
                {
                    this.global.channelGhostBustRightVal = (int)((this.global.RightBustValue * 65535.0) / 100.0);
                }
                else
                {
                    this.global.channelGhostBustRightVal = this.global.channelGhostBustLeftVal;
                }

                bw.Write((int)MetadataTag.TAG_GHOST_BUST_LEFT);
                bw.Write(0x4C000004);
                bw.Write(this.global.channelGhostBustLeftVal);

                bw.Write((int)MetadataTag.TAG_GHOST_BUST_RIGHT);
                bw.Write(0x4C000004);
                bw.Write(this.global.channelGhostBustRightVal);

                // The freeform and burn-in lists are the same objects LoadOverrideMetadata clears
                // and refills, so a load followed by a save writes back what was read.
                System.Collections.ArrayList FreeformItems = this.GlobalFreeformItems;
                int count2 = FreeformItems.Count;

                if (count2 > 0)
                    ExportFreeformItems(bw, FreeformItems);

                System.Collections.ArrayList BurninItems = this.GlobalBurninItems;
                int count = BurninItems.Count;

                // Both ratios start at 0.005; each aspect index changes only one of them, so
                // indices 0–3 set X and keep Y at 0.005, while 4–8 set Y and keep X at 0.005, and
                // any other index keeps both.
                float overlaySafeXRatio = 0.005f;
                float overlaySafeYRatio = 0.005f;

                int aspectRatio = this.AspectComboBox.SelectedIndex;
                switch (aspectRatio)
                {
                    case 0:
                        overlaySafeXRatio = 0.225f;
                        break;
                    case 1:
                        overlaySafeXRatio = 0.125f;
                        break;
                    case 2:
                        overlaySafeXRatio = 0.08f;
                        break;
                    case 3:
                        overlaySafeXRatio = 0.035f;
                        break;
                    case 4:
                        overlaySafeYRatio = 0.005f;
                        break;
                    case 5:
                        overlaySafeYRatio = 0.027f;
                        break;
                    case 6:
                        overlaySafeYRatio = 0.06f;
                        break;
                    case 7:
                        overlaySafeYRatio = 0.14f;
                        break;
                    case 8:
                        overlaySafeYRatio = 0.175f;
                        break;
                }
                // The loader turns each float into an integer by multiplying by 200, e.g. 0.225
                // becomes 45 in overlaySafeXValue.
                bw.Write((int)MetadataTag.DISPLAY_OVERLAY_SAFE);
                bw.Write(0x66000008);
                bw.Write(overlaySafeXRatio);
                bw.Write(overlaySafeYRatio);

                // Write the burnin metadata sequence
                if (count > 0)
                    ExportBurninItems(bw, BurninItems);

                // Counts active tools; only indices 0 to 3 are checked, and at least one must be
                // set before any tool burn-ins are built.
                int totalActiveTools = (this.global.toolActive[0] ? 1 : 0) +
                                   (this.global.toolActive[1] ? 1 : 0) +
                                   (this.global.toolActive[2] ? 1 : 0) +
                                   (this.global.toolActive[3] ? 1 : 0);

                if (totalActiveTools > 0)
                {
                    System.Collections.ArrayList ToolItems = new System.Collections.ArrayList();

                    // Index 3 (Grid3) is added first so that it leads the tool burn-ins in the
                    // file.
                    if (this.global.toolActive[3])
                    {
                        RalneRioMetadata model = new RalneRioMetadata();
                        model.name = "Tool:Grid3";

                        model.justification = this.global.toolPlacement[3];
                        model.fontSize = (float)this.global.toolSize[3] / 1080.0F;
                        model.fillColorA = (float)this.global.toolAlpha[3] / 100.0F;

                        ToolItems.Add(model);
                    }

                    // The loop stops one short of max_tools, and index 3 was handled above, so
                    // case 3 only runs when max_tools is greater than 4.
                    for (int i = 0; i < this.global.max_tools - 1; i++)
                    {
                        if (this.global.toolActive[i])
                        {
                            RalneRioMetadata model = new RalneRioMetadata();

                            // Names must start with "Tool:" and a prefix the loader recognises
                            // ("Tool:Waveform", "Tool:Histogram", "Tool:Vectorscope",
                            // "Tool:Grid"), or the entry reloads as an ordinary burn-in.
                            switch (i)
                            {
                                case 0:
                                    model.name = "Tool:Waveform";
                                    break;
                                case 1:
                                    model.name = "Tool:Histogram";
                                    break;
                                case 2:
                                    model.name = "Tool:Vectorscope2";
                                    break;
                                case 3:
                                    model.name = "Tool:Grid3";
                                    break;
                            }
                            model.justification = this.global.toolPlacement[i];
                            model.fontSize = (float)this.global.toolSize[i] / 1080.0F;
                            model.fillColorA = (float)this.global.toolAlpha[i] / 100.0F;

                            ToolItems.Add(model);
                        }
                    }

                    // Tool settings travel in burn-in fields: placement as justification, size
                    // divided by 1080 as fontSize (50 gives about 0.0463), and alpha divided by
                    // 100 as fill alpha (80 gives 0.8). The loader multiplies back to recover
                    // them.
                    ExportBurninItems(bw, ToolItems);
                    ToolItems.Clear();
                }

                // Terminate the metadata with a zero tag
                bw.Write((int)0x00000000);
                // The writer is closed before the stream; the zero tag above is read by the loader
                // as an unknown tag with no payload, taking up the last 8 bytes.
                bw.Close();
                fs.Close();
            }
            catch (System.Exception e)
            {
            }
        }

        /// <summary>
        /// Resets the tool arrays to their defaults, then parses override.colr record by record
        /// into `global`, GlobalBurninItems and GlobalFreeformItems. Unknown top-level tags are
        /// consumed as 8-byte descriptors with no payload, and only NAME/VALUE pairs are rebuilt
        /// from them. A missing file, a read past the end or any other exception is caught and
        /// ignored, and the reader and stream are closed afterwards when they were opened.
        /// </summary>
        public void LoadOverrideMetadata()
        {
            System.IO.FileStream fs = null;
            System.IO.BinaryReader br = null;

            try
            {
                // Defaults are set before the file is opened, so a missing file still leaves every
                // tool inactive at alpha 80, size 50, bottom-left.
                for (int i = 0; i < this.global.max_tools; ++i)
                {
                    this.global.toolActive[i] = false;
                    this.global.toolAlpha[i] = 80;
                    this.global.toolSize[i] = 50;
                    this.global.toolPlacement[i] = this.global.PLACE_BOTTOM | this.global.PLACE_LEFT;
                }

                string tempFilePath;
                tempFilePath = OverridePath + "\\override.colr";
                // FileMode.Open throws when the file does not exist; the catch below takes it,
                // leaving only the defaults above applied.
                fs = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

                if (fs == null)
                {
                    return;
                }

                br = new System.IO.BinaryReader(fs);

                byte[] desc = new byte[8];
                // totalSize drives the loop: parsing stops once the counted bytes reach the file
                // length.
                int totalSize = (int)fs.Length;

                if (totalSize > 0)
                {
                    int streamSize = 0;

                    // Clear Burnin items on BIM files before loading the items that belong BIM file
                    System.Collections.ArrayList BurninItems = this.GlobalBurninItems;
                    // Both lists are emptied only when the file has content, so an empty file
                    // leaves the current items as they were.
                    int count = BurninItems.Count;
                    if (count > 0)
                    {
                        BurninItems.Clear();
                    }

                    System.Collections.ArrayList FreeformItems = this.GlobalFreeformItems;
                    count = FreeformItems.Count;
                    if (count > 0)
                    {
                        FreeformItems.Clear();
                    }

                    while (streamSize < totalSize)
                    {

                        int metaSize = 0;
                        // Descriptor layout as read here: bytes 0–3 form the tag, bytes 4–6 a
                        // little-endian payload length, and byte 7 the type.
                        br.Read(desc, 0, 8);
                        metaSize += 8;
                        int type = (int)desc[7];
                        int size = desc[4] + (desc[5] << 8) + (desc[6] << 16);
                        // Rebuilds the tag from the first four bytes so it can be compared with
                        // the MetadataTag constants written by UpdateOverrideMetadata.
                        uint md = MetadataTag.MAKETAG(desc[0], desc[1], desc[2], desc[3]);

                        // Load Tools and overlays
                        if (md == MetadataTag.TOOLS)
                        {
                            // Each fixed-size handler reads its value and then counts the declared
                            // size, which keeps streamSize in step even if the payload were
                            // padded.
                            uint layers = br.ReadUInt32();
                            this.global.tools = layers == 0 ? false : true;
                            metaSize = metaSize + size;
                        }
                        else if (md == MetadataTag.OVERLAYS)
                        {
                            uint layers = br.ReadUInt32();
                            this.global.overlay = layers == 0 ? false : true;
                            metaSize = metaSize + size;
                        }

                        // Parse Bust & Channels metadata
                        else if (md == MetadataTag.CHANNELS_ACTIVE)
                        {
                            this.global.channelActive = br.ReadInt32();
                            metaSize = metaSize + size;
                        }
                        else if (md == MetadataTag.COLORSPACE_FTR)
                        {
                            this.global.decoderFilters = br.ReadInt32();
                            metaSize = metaSize + size;
                        }
                        else if (md == MetadataTag.COLORSPACE_RGB)
                        {
                            this.global.colorSpace = br.ReadInt32();
                            metaSize = metaSize + size;
                        }
                        else if (md == MetadataTag.CHANNELS_MIX)
                        {
                            this.global.channelMix = br.ReadInt32();
                            metaSize = metaSize + size;
                        }
                        else if (md == MetadataTag.CHANNELS_MIX_VAL)
                        {
                            // The mask keeps the low 16 bits, matching the writer.
                            this.global.channelMixVal = br.ReadInt32() & 65535;
                            metaSize = metaSize + size;
                        }
                        else if (md == MetadataTag.TAG_GHOST_BUST_LEFT)
                        {
                            this.global.channelGhostBustLeftVal = br.ReadInt32();
                            // Reverses the save-time scaling: 32767 gives 32767 * 100 / 65535,
                            // about 49.999.
                            this.global.LeftBustValue = (double)this.global.channelGhostBustLeftVal * 100.0 / 65535;

                            metaSize = metaSize + size;
                        }
                        else if (md == MetadataTag.TAG_GHOST_BUST_RIGHT)
                        {
                            this.global.channelGhostBustRightVal = br.ReadInt32();
                            this.global.RightBustValue = (double)this.global.channelGhostBustRightVal * 100.0 / 65535;
                            metaSize = metaSize + size;
                        }
                        // Load overlay safe region
                        else if (md == MetadataTag.DISPLAY_OVERLAY_SAFE)
                        {
                            // The saved ratio is scaled by 200 before being stored as a uint, e.g.
                            // 0.08 becomes 16.
                            this.global.overlaySafeXValue = (uint)(200.0f * (br.ReadSingle()));
                            this.global.overlaySafeYValue = (uint)(200.0f * (br.ReadSingle()));
                            metaSize = metaSize + size;
                        }
                        // Load split point
                        else if (md == MetadataTag.SPLIT_POINT)
                        {
                            this.global.splitPoint = br.ReadSingle();
                            metaSize = metaSize + size;
                        }
                        // Parse BURNIN metadata
                        else if (md == MetadataTag.DISPLAY_METADATA)
                        {
                            int mSize = 0;
                            RalneRioMetadata model = new RalneRioMetadata();

                            // ParseDisplayMetadata returns the bytes it consumed, which on
                            // well-formed input equals size; a zero result adds nothing, so only
                            // the 8-byte descriptor is counted.
                            mSize = ParseDisplayMetadata(model, br, size);

                            if (mSize > 0)
                            {
                                // Burn-ins named with "Tool:" are tool settings saved by
                                // UpdateOverrideMetadata and go back into the tool arrays instead
                                // of the burn-in list.
                                if (model.name != null && model.name.StartsWith("Tool:") == true)
                                {
                                    int tnumber = -1;
                                    if (model.name.StartsWith("Tool:Waveform") == true)
                                        tnumber = 0;
                                    if (model.name.StartsWith("Tool:Histogram") == true)
                                        tnumber = 1;
                                    // "Tool:Vectorscope2" also matches this prefix, so both
                                    // vectorscope names map to index 2, and every "Tool:Grid" name
                                    // maps to 3.
                                    if (model.name.StartsWith("Tool:Vectorscope") == true)
                                        tnumber = 2;
                                    if (model.name.StartsWith("Tool:Grid") == true)
                                        tnumber = 3;

                                    // A "Tool:" name matching none of the prefixes leaves tnumber
                                    // at -1 and is dropped rather than listed as a burn-in.
                                    if (tnumber >= 0)
                                    {
                                        this.global.toolActive[tnumber] = true;
                                        this.global.toolAlpha[tnumber] = (int)(model.fillColorA * 100.0f);
                                        this.global.toolSize[tnumber] = (int)(model.fontSize * 1080.0f);
                                        this.global.toolPlacement[tnumber] = model.justification;
                                    }
                                }
                                else
                                {
                                    // The model is added before metaSize is updated; its fields
                                    // are whatever ParseDisplayMetadata filled in, with defaults
                                    // for any sub-record that was absent.
                                    BurninItems.Add(model);
                                }
                                metaSize = metaSize + mSize;
                            }
                        }
                        else
                        {
                            // Parse Freeform metadata
                            RalneRioMetadata model = new RalneRioMetadata();

                            // A NAME record is expected to be followed directly by its VALUE
                            // record, so both are consumed together here.
                            if (md == MetadataTag.NAME || md == MetadataTag.REGISTRY_NAME)
                            {
                                int len = size;
                                // Make sure the stream pointer is 4-byte aligned
                                len += 3;
                                len &= ~3;

                                // The payload length is a character count; ReadChars reads that
                                // many characters, and the second ReadChars consumes the zero
                                // padding up to the 4-byte boundary, e.g. 5 characters then 3
                                // padding.
                                char[] chars = new char[size];
                                chars = br.ReadChars(size);
                                br.ReadChars(len - size);
                                model.name = new string(chars);
                                metaSize = metaSize + len;
                                // The NAME record's bytes are counted here because metaSize is
                                // reset next to count the VALUE record separately; both totals end
                                // up in streamSize.
                                streamSize = streamSize + metaSize;

                                // Get next tag
                                metaSize = 0;
                                // Reads the following descriptor in place of the main loop, since
                                // the value belongs to this name.
                                br.Read(desc, 0, 8);
                                metaSize = metaSize + 8;
                                type = (int)desc[7];
                                size = desc[4] + (desc[5] << 8) + (desc[6] << 16);
                                md = MetadataTag.MAKETAG(desc[0], desc[1], desc[2], desc[3]);
                                // A name followed by anything other than a VALUE is discarded, and
                                // that descriptor's payload is not read, so later records are
                                // parsed from the wrong offset.
                                if (md == MetadataTag.VALUE || md == MetadataTag.REGISTRY_VALUE)
                                {
                                    len = size;
                                    // Make sure the stream pointer is 4-byte aligned
                                    len += 3;
                                    len &= ~3;

                                    chars = new char[size];
                                    chars = br.ReadChars(size);
                                    br.ReadChars(len - size);
                                    model.content = new string(chars);
                                    metaSize = metaSize + len;

                                    FreeformItems.Add(model);
                                }
                            }
                        }

                        // Adds the bytes used by this record; the freeform branch has already
                        // added its NAME part, so only the VALUE part is added here.
                        streamSize = streamSize + metaSize;
                    }
                }
                else
                {
                    // An empty file is closed and deleted; the close must come first so that
                    // Delete does not fail on the open handle.
                    if (br != null)
                        br.Close();

                    if (fs != null)
                        fs.Close();

                    br = null;
                    fs = null;

                    System.IO.File.Delete(tempFilePath);
                }

            }
            catch (System.IO.EndOfStreamException e1)
            {
            }
            catch (System.Exception e)
            {
            }

            // Runs after success or a caught exception alike, closing whatever was opened; on the
            // empty-file path both are already null.
            if (br != null)
                br.Close();

            if (fs != null)
                fs.Close();

        }

        /// <summary>
        /// Fills newMetadata from the sub-records inside one DISPLAY_METADATA payload of `size`
        /// bytes and returns the bytes consumed. Each sub-record is counted as 8 plus its length
        /// rounded up to 4, and whatever part of that padded length a handler did not read is
        /// skipped. A 5-character DISPLAY_FREEFORM name therefore uses 8 + 8 = 16 bytes, of which 3
        /// are skipped.
        /// </summary>
        private int ParseDisplayMetadata(RalneRioMetadata newMetadata, System.IO.BinaryReader br, int size)
        {
            int totalSize = 0;
            byte[] desc = new byte[8];

            // Stops once the counted bytes reach the block size written by ExportBurninItems; the
            // return value can exceed size if a sub-record runs past the end.
            while (totalSize < size)
            {
                int metaSize = 0;
                br.Read(desc, 0, 8);
                totalSize = totalSize + 8;
                int type = (int)desc[7];
                // moreSize is the unpadded payload length, used both for reading strings and for
                // working out the padding to skip.
                int moreSize = desc[4] + (desc[5] << 8) + (desc[6] << 16);
                uint md = MetadataTag.MAKETAG(desc[0], desc[1], desc[2], desc[3]);

                if (md == MetadataTag.DISPLAY_FREEFORM)
                {
                    // Strings are read with their exact character count and no trailing padding;
                    // the skip step below consumes the padding.
                    char[] chars = br.ReadChars(moreSize);
                    metaSize = moreSize;
                    newMetadata.name = new string(chars);
                }
                else if (md == MetadataTag.DISPLAY_TAG)
                {
                    newMetadata.tag = br.ReadUInt32();
                    metaSize = 4;
                }
                else if (md == MetadataTag.DISPLAY_JUSTIFY)
                {
                    newMetadata.justification = (uint)br.ReadInt32();
                    metaSize = 4;
                }
                else if (md == MetadataTag.DISPLAY_FORMAT)
                {
                    char[] chars = br.ReadChars(moreSize);
                    metaSize = moreSize;
                    newMetadata.formatString = new string(chars);
                }
                else if (md == MetadataTag.DISPLAY_FONT)
                {
                    char[] chars = br.ReadChars(moreSize);
                    metaSize = moreSize;
                    newMetadata.fontName = new string(chars);
                }
                else if (md == MetadataTag.DISPLAY_FONTSIZE)
                {
                    newMetadata.fontSize = br.ReadSingle();
                    metaSize = 4;
                }
                else if (md == MetadataTag.DISPLAY_PARALLAX)
                {
                    newMetadata.parallax = br.ReadInt32();
                    metaSize = 4;
                }
                else if (md == MetadataTag.DISPLAY_TIMING_IN)
                {
                    newMetadata.frameIn = br.ReadInt32();
                    metaSize = 4;
                }
                else if (md == MetadataTag.DISPLAY_TIMING_DUR)
                {
                    newMetadata.frameDuration = br.ReadInt32();
                    // Durations above 99999 are clamped to 100000, the value ExportBurninItems
                    // treats as the default and leaves out.
                    if (newMetadata.frameDuration > 99999)
                    {
                        newMetadata.frameDuration = 100000;
                    }

                    metaSize = 4;
                }
                else if (md == MetadataTag.DISPLAY_T_FADEIN)
                {
                    newMetadata.frameFade = br.ReadInt32();
                    // Fade is capped at 60.
                    if (newMetadata.frameFade > 60)
                    {
                        newMetadata.frameFade = 60;
                    }

                    metaSize = 4;
                }
                else if (md == MetadataTag.DISPLAY_FCOLOR)
                {
                    newMetadata.fillColorR = br.ReadSingle();
                    newMetadata.fillColorG = br.ReadSingle();
                    newMetadata.fillColorB = br.ReadSingle();
                    newMetadata.fillColorA = br.ReadSingle();
                    metaSize = 16;
                }
                else if (md == MetadataTag.DISPLAY_BCOLOR)
                {
                    newMetadata.slateColorR = br.ReadSingle();
                    newMetadata.slateColorG = br.ReadSingle();
                    newMetadata.slateColorB = br.ReadSingle();
                    newMetadata.slateColorA = br.ReadSingle();
                    metaSize = 16;
                }
                else if (md == MetadataTag.DISPLAY_SCOLOR)
                {
                    newMetadata.strokeColorR = br.ReadSingle();
                    newMetadata.strokeColorG = br.ReadSingle();
                    newMetadata.strokeColorB = br.ReadSingle();
                    newMetadata.strokeColorA = br.ReadSingle();
                    metaSize = 16;
                }
                else if (md == MetadataTag.DISPLAY_STROKE_WIDTH)
                {
                    newMetadata.strokeWidth = (int)br.ReadSingle();
                    metaSize = 4;
                }
                else if (md == MetadataTag.DISPLAY_XYPOS)
                {
                    newMetadata.xOverlayCenter = br.ReadSingle();
                    newMetadata.yOverlayCenter = br.ReadSingle();
                    metaSize = 8;
                }
                else
                {
                    // Unhandled tags, including DISPLAY_T_FADEOUT, have their payload read and
                    // thrown away, so parsing continues at the next sub-record.
                    byte[] skipData = new byte[moreSize];
                    br.Read(skipData, 0, moreSize);
                    metaSize = moreSize;
                }

                // Advance the stream pointer to the next metadata descriptor
                moreSize = moreSize + 3;
                // Rounds the payload length up to 4 so the next descriptor is read from an aligned
                // offset, matching how the writers pad.
                moreSize &= ~3;
                totalSize = totalSize + moreSize;

                // metaSize is what the handler actually read; the difference is padding, e.g. 8 -
                // 5 = 3 bytes for a 5-character string.
                if (moreSize != metaSize)
                {
                    byte[] skipData = new byte[moreSize - metaSize];
                    br.Read(skipData, 0, moreSize - metaSize);
                }
            }

            // For well-formed input this equals size, and LoadOverrideMetadata adds it to the
            // record's 8-byte descriptor to advance streamSize.
            return totalSize;
        }

        /// <summary>
        /// Forwards to the overload with false.
        /// </summary>
        private void UpdateMetadata()
        {
            UpdateMetadata(false);
        }

    }
}
