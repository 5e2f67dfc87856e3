/*
 * Declares seven codec values, each a distinct single bit, so any set can be OR-ed into one mask.
 */
using System.Management;

namespace GarmeNia
{
    public enum MainConceptFlags { 
        /// <summary>
        /// AVCI_flag is bit 0; the rest occupy bits 16 to 21.
        /// </summary>
        AVCI_flag = 0x00000001, 
        MPEG2_flag = 0x00010000, 
        H264_flag = 0x00020000, 
        MPEG4_flag = 0x00040000, 
        J2K_flag = 0x00080000, 
        VC1_flag = 0x00100000, 
        DV_flag = 0x00200000 
    };    
}
