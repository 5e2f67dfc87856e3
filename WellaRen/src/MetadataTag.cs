using System.Collections.Generic;

namespace WellaRen
{
    /// <summary>
    /// Four-character tags of the tagged metadata format. Each entry is the tag as a
    /// little-endian int, then a word holding the type code in its top byte and the payload size
    /// in its low 24 bits, then the payload padded to 4 bytes. Readers rebuild the tag from the
    /// first four bytes with MAKETAG, so a tag written as an int reads back as the same value.
    /// </summary>
    public class MetadataTag
    {
        // Freeform name/value pairs
        public const uint NAME = 'N' | 'A' << 8 | 'M' << 16 | 'E' << 24;
        public const uint VALUE = 'V' | 'A' << 8 | 'L' << 16 | 'U' << 24;
        public const uint REGISTRY_NAME = 'R' | 'N' << 8 | 'A' << 16 | 'M' << 24;
        public const uint REGISTRY_VALUE = 'R' | 'V' << 8 | 'A' << 16 | 'L' << 24;
        public const uint FREESPACE = 'F' | 'R' << 8 | 'E' << 16 | 'E' << 24;

        // Display (burn-in) metadata; DISPLAY_METADATA holds the nested DISPLAY_* entries
        public const uint DISPLAY_METADATA = 'D' | 'S' << 8 | 'P' << 16 | 'Y' << 24;
        public const uint DISPLAY_FREEFORM = 'D' | 'F' << 8 | 'F' << 16 | 'M' << 24;
        public const uint DISPLAY_TAG = 'D' | 'T' << 8 | 'A' << 16 | 'G' << 24;
        public const uint DISPLAY_JUSTIFY = 'D' | 'J' << 8 | 'S' << 16 | 'T' << 24;
        public const uint DISPLAY_XYPOS = 'D' | 'X' << 8 | 'Y' << 16 | 'P' << 24;
        public const uint DISPLAY_FORMAT = 'D' | 'F' << 8 | 'M' << 16 | 'T' << 24;
        public const uint DISPLAY_FONT = 'D' | 'F' << 8 | 'N' << 16 | 'T' << 24;
        public const uint DISPLAY_FONTSIZE = 'D' | 'F' << 8 | 'S' << 16 | 'Z' << 24;
        public const uint DISPLAY_PARALLAX = 'D' | 'P' << 8 | 'L' << 16 | 'X' << 24;
        public const uint DISPLAY_TIMING_IN = 'D' | 'T' << 8 | 'I' << 16 | 'N' << 24;
        public const uint DISPLAY_TIMING_DUR = 'D' | 'T' << 8 | 'D' << 16 | 'R' << 24;
        public const uint DISPLAY_T_FADEIN = 'D' | 'T' << 8 | 'F' << 16 | 'I' << 24;
        public const uint DISPLAY_T_FADEOUT = 'D' | 'T' << 8 | 'F' << 16 | 'O' << 24;
        public const uint DISPLAY_FCOLOR = 'D' | 'F' << 8 | 'C' << 16 | 'L' << 24;
        public const uint DISPLAY_BCOLOR = 'D' | 'B' << 8 | 'C' << 16 | 'L' << 24;
        public const uint DISPLAY_SCOLOR = 'D' | 'S' << 8 | 'C' << 16 | 'L' << 24;
        public const uint DISPLAY_STROKE_WIDTH = 'D' | 'S' << 8 | 'T' << 16 | 'W' << 24;
        public const uint DISPLAY_OVERLAY_SAFE = 'D' | 'O' << 8 | 'S' << 16 | 'F' << 24;

        // Channels, colour space, tools and overlays
        public const uint CHANNELS_ACTIVE = 'C' | 'H' << 8 | 'A' << 16 | 'N' << 24;
        public const uint CHANNELS_MIX = 'C' | 'M' << 8 | 'I' << 16 | 'X' << 24;
        public const uint CHANNELS_MIX_VAL = 'C' | 'M' << 8 | 'X' << 16 | 'V' << 24;
        public const uint COLORSPACE_FTR = 'C' | 'S' << 8 | 'F' << 16 | 'T' << 24;
        public const uint COLORSPACE_RGB = 'C' | 'S' << 8 | 'R' << 16 | 'G' << 24;
        public const uint TOOLS = 'T' | 'O' << 8 | 'O' << 16 | 'L' << 24;
        public const uint OVERLAYS = 'O' | 'V' << 8 | 'E' << 16 | 'R' << 24;
        public const uint SPLIT_POINT = 'S' | 'P' << 8 | 'L' << 16 | 'T' << 24;

        // Ghost busting (anaglyph crosstalk reduction), per eye
        public const uint TAG_GHOST_BUST_LEFT = 'G' | 'B' << 8 | 'S' << 16 | 'L' << 24;
        public const uint TAG_GHOST_BUST_RIGHT = 'G' | 'B' << 8 | 'S' << 16 | 'R' << 24;

        private static Dictionary<uint, string> descriptions = new Dictionary<uint, string>
        {
            { NAME, "Name" },
            { VALUE, "Value" },
            { REGISTRY_NAME, "Registry name" },
            { REGISTRY_VALUE, "Registry value" },
            { FREESPACE, "Free space" },
            { DISPLAY_METADATA, "Display metadata" },
            { DISPLAY_FREEFORM, "Display freeform" },
            { DISPLAY_TAG, "Display tag" },
            { DISPLAY_JUSTIFY, "Display justification" },
            { DISPLAY_XYPOS, "Display position" },
            { DISPLAY_FORMAT, "Display format" },
            { DISPLAY_FONT, "Display font" },
            { DISPLAY_FONTSIZE, "Display font size" },
            { DISPLAY_PARALLAX, "Display parallax" },
            { DISPLAY_TIMING_IN, "Display in frame" },
            { DISPLAY_TIMING_DUR, "Display duration" },
            { DISPLAY_T_FADEIN, "Display fade in" },
            { DISPLAY_T_FADEOUT, "Display fade out" },
            { DISPLAY_FCOLOR, "Display fill colour" },
            { DISPLAY_BCOLOR, "Display background colour" },
            { DISPLAY_SCOLOR, "Display stroke colour" },
            { DISPLAY_STROKE_WIDTH, "Display stroke width" },
            { DISPLAY_OVERLAY_SAFE, "Display overlay safe area" },
            { CHANNELS_ACTIVE, "Active channels" },
            { CHANNELS_MIX, "Channel mix" },
            { CHANNELS_MIX_VAL, "Channel mix value" },
            { COLORSPACE_FTR, "Decoder colour space filters" },
            { COLORSPACE_RGB, "Colour space" },
            { TOOLS, "Tools" },
            { OVERLAYS, "Overlays" },
            { SPLIT_POINT, "Split point" },
            { TAG_GHOST_BUST_LEFT, "Ghost bust left" },
            { TAG_GHOST_BUST_RIGHT, "Ghost bust right" },
        };

        /// <summary>
        /// Builds a tag from its four characters, the first in the lowest byte, the same order in
        /// which the characters lie in the file.
        /// </summary>
        public static uint MAKETAG(char a, char b, char c, char d)
        {
            return (uint)(byte)a | (uint)(byte)b << 8 | (uint)(byte)c << 16 | (uint)(byte)d << 24;
        }

        public static uint MAKETAG(byte a, byte b, byte c, byte d)
        {
            return MAKETAG((char)a, (char)b, (char)c, (char)d);
        }

        /// <summary>
        /// A readable name for a known tag, or else the tag's four characters.
        /// </summary>
        public static string getDescription(uint tag)
        {
            string description;
            if (descriptions.TryGetValue(tag, out description))
                return description;

            char[] chars = { (char)(tag & 0xFF), (char)((tag >> 8) & 0xFF), (char)((tag >> 16) & 0xFF), (char)(tag >> 24) };
            return new string(chars);
        }
    }
}
