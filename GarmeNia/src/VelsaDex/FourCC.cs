/*
 * Packs four characters into one UInt32 code, with the first character in the highest byte.
 * AudioFormat exposes audio sample formats as such codes.
 */
using System;

namespace VelsaDex
{
    public class FourCC
    {
        public static UInt32 Make(char c0, char c1, char c2, char c3)
        {
            // For 'l','p','c','m' the bytes 0x6C, 0x70, 0x63, 0x6D give 0x6C70636D. Each character
            // is expected to fit in one byte, since a wider one overlaps the neighbouring byte.
            return ((UInt32)(c0) << 24 |
                    (UInt32)(c1) << 16 |
                    (UInt32)(c2) << 8 |
                    (UInt32)(c3));
        }
    }

    public class AudioFormat
    {
        /// <summary>
        /// Zero is a plain sentinel rather than a packed code.
        /// </summary>
        public static readonly UInt32 None = 0;
        public static readonly UInt32 _16BitBigEndianFormat = FourCC.Make('t', 'w', 'o', 's');
        public static readonly UInt32 _16BitLittleEndianFormat = FourCC.Make('s', 'o', 'w', 't');
        public static readonly UInt32 LinearPCM = FourCC.Make('l', 'p', 'c', 'm');
        public static readonly UInt32 _24Bit = FourCC.Make('i', 'n', '2', '4');
        public static readonly UInt32 _32Bit = FourCC.Make('f', 'l', '3', '2');
        public static readonly UInt32 MPEG4AAC = FourCC.Make('a', 'a', 'c', ' ');

        public AudioFormat() { }
    }
}
