/*
 * Single-character codes saying how a metadata entry's content is typed; RalneRioMetadata stores
 * one in its type field, and its ToString formats UNSIGNED_LONG_HEX and STRING specially and all
 * others generically.
 */
namespace WellaRen
{
    public class MetadataType
    {
        public static char STRING = 'c';
        public static char SIGNED_BYTE = 'b';
        public static char UNSIGNED_BYTE = 'B';
        public static char DOUBLE = 'd';
        public static char FLOAT = 'f';
        public static char GUID = 'G';
        public static char UNSIGNED_LONG_HEX = 'H';
        public static char SIGNED_LONG = 'l';
        public static char UNSIGNED_LONG = 'L';
        public static char SIGNED_SHORT = 's';
        public static char UNSIGNED_SHORT = 'S';
        public static char XML = 'x';
        public static char CUSTOM_DATA = '\0';

    }
}
