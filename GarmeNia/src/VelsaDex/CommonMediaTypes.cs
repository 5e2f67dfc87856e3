namespace VelsaDex
{
    public class PlayListUIControlEnums
    {
        public PlayListUIControlEnums() { }

        public enum ScrollingThreshold
        {
            None,
            Left,
            Right,
            Top,
            Bottom,
            /// <summary>
            /// Nearest means the edge closest to the pointer picks the scroll direction.
            /// </summary>
            HorizontalNearest,//scroll left or right, whichever is nearest
            VerticalNearest,
            HorizontalVerticalNearest
        }

        public enum DisplayType
        {
            None = 0,
            StoryBoard,
            NLE
        }

        /// <summary>
        /// Values are single bits so keys can be combined, e.g. Shift|Control is 3.
        /// </summary>
        public enum ModifierKey
        {
            None = 0,       // none
            Shift = 1,      // SHIFT key
            Control = 2,    // CTRL key
            Alt = 4,        // ALT key
            Command = 8     // COMMAND key
        }

        public enum MouseButton
        {
            None = 0,       // not initialized
            Left = 1,       // left mouse button
            Right = 2       // right mouse button
        }

        public enum CursorType
        {
            Standard = 0,   // the standard arrow cursor
            EntryGrab,      // the grabber cursor for the entry
            EntryInPoint,       // entry "in" point cursor
            EntryOutPoint       // entry "out" point cursor
        }

        public enum MoveTo
        {
            NextEditPoint = 0,
            PreviousEditPoint = 1
        }
    }
    
    /// <summary>
    /// Numeric values are passed on as encoder codes, so they must not be renumbered.
    /// </summary>
    public class H264ExportParams
    {
        public H264ExportParams() { 
        }

        /// <summary>
        /// H.264 or MPEG2 encode profiles.
        /// </summary>
        public enum Profile
        {
            /// <summary>
            /// H.264 values match the profile_idc numbers of the H.264 standard, e.g. 100 for High.
            /// </summary>
            PF_AUTOSELECT = 0,          //!< library automatically select a proper profile for you
            PF_H264_BASELINE = 66,      //!< H.264 Baseline profile
            PF_H264_MAIN = 77,          //!< H.264 Main profile
            PF_H264_HIGH = 100,         //!< H.264 High profile
            PF_H264_HIGH10 = 110,       //!< H.264 High 10 profile
            PF_H264_HIGH422 = 122,      //!< H.264 High 4:2:2 profile
            PF_MPEG2_SIMPLE = 0x50, //!< MPEG-2 simple profile
            PF_MPEG2_MAIN = 0x40,   //!< MPEG-2 main profile
            PF_MPEG2_SNR = 3,    //!< MPEG-2 SNR scalable profile
            PF_MPEG2_SPATIAL = 2,    //!< MPEG-2 spatial scalable profile
            PF_MPEG2_HIGH = 0x10    //!< MPEG-2 high profile
        };

        /// <summary>
        /// H.264 or MPEG2 encode levels.
        /// </summary>
        public enum Level
        {
            LL_AUTOSELECT = 0, //!< automatically select a proper level
            /// <summary>
            /// H.264 levels are the level number times ten, e.g. 4.1 is 41; level 1b uses 9.
            /// </summary>
            LL_1 = 10,      //!< H.264 level 1
            LL_1b = 9,      //!< H.264 level 1b
            LL_11 = 11,     //!< H.264 level 1.1
            LL_12 = 12,     //!< H.264 level 1.2
            LL_13 = 13,     //!< H.264 level 1.3
            LL_2 = 20,      //!< H.264 level 2
            LL_21 = 21,     //!< H.264 level 2.1
            LL_22 = 22,     //!< H.264 level 2.2
            LL_3 = 30,      //!< H.264 level 3
            LL_31 = 31,     //!< H.264 level 3.1
            LL_32 = 32,     //!< H.264 level 3.2
            LL_4 = 40,      //!< H.264 level 4
            LL_41 = 41,     //!< H.264 level 4.1
            LL_42 = 42,     //!< H.264 level 4.2
            LL_5 = 50,      //!< H.264 level 5
            LL_51 = 51,     //!< H.264 level 5.1
            /// <summary>
            /// LL_LOW shares the value 10 with LL_1, so the two cannot be told apart by value.
            /// </summary>
            LL_LOW = 10,        //!< MPEG-2 low level
            LL_MAIN = 8,        //!< MPEG-2 main level
            LL_HIGH1440 = 6,    //!< MPEG-2 high 1440 level
            LL_HIGH = 4         //!< MPEG-2 high level
        };

        /// <summary>
        /// H.264 or MPEG2 encode codec presets.
        /// </summary>
        public enum CodecPreset
        {
            /// <summary>
            /// Members after PRESET_UNKNOWN count up from 0, so PRESET_USER_DEFINED is 0.
            /// </summary>
            PRESET_UNKNOWN = -1,
            /** use user defined parameters.
            */
            PRESET_USER_DEFINED,

            /** Today's most popular format for online, Blu-Ray, DVD. 
		     * This preset is typically used for general purpose encoding.
		     */
            PRESET_BALANCED,

            /** An MPEG-4 format for best possible quality at the expense of speed
             * and a larger resulting file size than the Balanced Preset.
		     * This preset is typically used for encoding high-quality delivery files.
		     */
            PRESET_BEST_QUALITY,

            /** Optimized for fast performance with minimal impact on quality characteristics.
             * This preset is typically used for encoding speed.
             */
            PRESET_FAST,

            /** Optimized for reduced real time encoding latency with minimal impact on quality characteristics.
             * This preset is typically used for encoding live source in real-time.
             */
            PRESET_LOW_LATENCY

        };

        /// <summary>
        /// PC encoding control flags.
        /// </summary>
        public enum PCControl
        {
            /// <summary>
            /// Bit flags, so frame and field modes may be combined.
            /// </summary>
            PC_FRAME = 0x01,
            PC_FIELD_TFF = 0x02,
            PC_FIELD_BFF = 0x04
        };

        /// <summary>
        /// Rate control methods.
        /// </summary>
        public enum RCMethod
        {
            RC_CBR = 0x01,
            RC_VBR = 0x02
        };
    }
}
