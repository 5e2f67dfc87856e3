using System;
using System.Collections;

namespace GarmeNia
{
    /// <summary>
    /// A look (*.cflook) found in the LUTs folder: its display name and its CRC, which is also the
    /// file name. FoundLooks.IndexOf(crc) and MissingLooks.IndexOf(name) search the lists with a
    /// CRC or a name, so a look equals a uint of its CRC and a string of its name.
    /// </summary>
    public class CFLook
    {
        public string name;
        public uint crc;

        public CFLook(string name, uint crc)
        {
            this.name = name;
            this.crc = crc;
        }

        public override bool Equals(object obj)
        {
            if (obj is uint)
                return crc == (uint)obj;
            if (obj is string)
                return string.Equals(name, (string)obj);
            CFLook look = obj as CFLook;
            return look != null && crc == look.crc && string.Equals(name, look.name);
        }

        public override int GetHashCode()
        {
            return crc.GetHashCode();
        }
    }

    /// <summary>
    /// Orders looks by name, ignoring case, for the look combo box.
    /// </summary>
    public class CFLookComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare(((CFLook)x).name, ((CFLook)y).name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
