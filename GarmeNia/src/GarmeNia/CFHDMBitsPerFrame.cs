/*
 * Assigns an integer to each pairing of an image size family with a quality tier, Low through FS2;
 * within every family the values never decrease from Low to FS2, and some names share a value.
 */
namespace GarmeNia
{  
    /// <summary>
    /// Because names share values, converting a number back to this type cannot tell them apart;
    /// for example, 2 could be SD480Medium, SD480High or HD720Low.
    /// </summary>
    public enum CFHDMBitsPerFrame
    {
        SD480Low        = 1,
        SD480Medium     = 2,
        /// <summary>
        /// Equal to SD480Medium, so comparing the two gives true.
        /// </summary>
        SD480High       = 2,
        SD480FS1        = 3,
        SD480FS2        = 3,
        HD720Low        = 2,
        HD720Medium     = 3,
        HD720High       = 3,
        HD720FS1        = 4,
        HD720FS2        = 5,
        HD960Low        = 3,
        HD960Medium     = 4,
        HD960High       = 4,
        HD960FS1        = 5,
        HD960FS2        = 6,
        HD1080Low       = 3,
        HD1080Medium    = 4,
        HD1080High      = 5,
        HD1080FS1       = 6,
        HD1080FS2       = 8,
        HD1440Low       = 4,
        HD1440Medium    = 5,
        HD1440High      = 6,
        HD1440FS1       = 8,
        HD1440FS2       = 11,
        CIN27kLow       = 6,
        CIN27kMedium    = 7,
        CIN27kHigh      = 9,
        CIN27kFS1       = 10,
        CIN27kFS2       = 17,
        CIN4kLow        = 10,
        CIN4kMedium     = 12,
        CIN4kHigh       = 16,
        CIN4kFS1        = 19,
        CIN4kFS2        = 40,
        JPG7MPLow       = 8,
        JPG7MPMedium    = 10,
        JPG7MPHigh      = 12,
        JPG7MPFS1       = 20,
        JPG7MPFS2       = 25,
        JPG12MPLow      = 15,
        JPG12MPMedium   = 18,
        JPG12MPHigh     = 24,
        JPG12MPFS1      = 28,
        /// <summary>
        /// JPG12MPFS2 is the largest value here, at 60.
        /// </summary>
        JPG12MPFS2      = 60,
    }
}
