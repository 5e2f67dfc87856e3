/*
 * Holds one metadata entry: a numeric tag, a type code from MetadataType and a boxed content
 * value, plus display settings for text and overlays. Constructors set tag, type and content from
 * either a numeric tag or a tag string passed to MetadataTag.MAKETAG. ToString and Equals use the
 * optional name in place of the tag when it is set.
 */
using System;

namespace WellaRen
{
    public class RalneRioMetadata
    {
        public char type;
        public uint tag;
        public object content;
        public string name;

        public int frameDuration = 100000;

        public uint justification;
        public string formatString;

        public string fontName;
        public float fontSize;
        /// <summary>
        /// Fill channels, and the alpha of the slate and stroke colors, default to 1.0; the other
        /// slate and stroke channels start at zero.
        /// </summary>
        public float fillColorR = 1.0f;
        public float fillColorG = 1.0f;
        public float fillColorB = 1.0f;
        public float fillColorA = 1.0f;

        public int parallax;
        public int frameIn;
        public int frameFade;
        public float slateColorR;
        public float slateColorG;
        public float slateColorB;
        public float slateColorA = 1.0f;
        public float strokeColorR;
        public float strokeColorG;
        public float strokeColorB;
        public float strokeColorA = 1.0f;
        public int strokeWidth;
        /// <summary>
        /// Overlay centre and mouse position both start at 0.5 on each axis.
        /// </summary>
        public float xOverlayCenter = 0.5f;
        public float yOverlayCenter = 0.5f;
        public float mouseX = 0.5f;
        public float mouseY = 0.5f;

        public string AddNoteString;

        /// <summary>
        /// Yields a STRING-typed FREESPACE entry with empty content, so ToString can format it
        /// without meeting null content.
        /// </summary>
        public RalneRioMetadata()
        {
            type = MetadataType.STRING;
            tag = MetadataTag.FREESPACE;
            content = "";
        }

        public RalneRioMetadata(uint ulTag, char cType, object oContent)
        {
            this.tag = ulTag;
            this.type = cType;
            this.content = oContent;
        }

        /// <summary>
        /// Only the first four characters form the tag, and later ones are ignored; a string
        /// shorter than four throws IndexOutOfRangeException.
        /// </summary>
        public RalneRioMetadata(string sTag, char cType, object oContent)
        {
            this.tag = MetadataTag.MAKETAG(sTag[0], sTag[1], sTag[2], sTag[3]);
            this.type = cType;
            this.content = oContent;
        }

        public override string ToString()
        {
            string description;
            if (this.name != null)
                description = this.name + ": ";
            else
                description = MetadataTag.getDescription(this.tag) + ": ";

            // The unbox needs content to be a boxed uint, or it throws InvalidCastException; a
            // value of 0x0A prints as "A".
            if (this.type == MetadataType.UNSIGNED_LONG_HEX) // C tag format, no leading zeros
                description += string.Format("{0:X}", (uint)this.content);
            else if (this.type == MetadataType.STRING)
                description += (string)this.content;
            else
                description += this.content.ToString();

            return description;
        }

        /// <summary>
        /// Entries compare by name when this one has a name, or else by tag. Passing a
        /// non-RalneRioMetadata object throws InvalidCastException.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A named entry compared with an unnamed one returns false, while an unnamed entry
            // compares only tags and ignores the other's name.
            if (this.name != null)
                return this.name.Equals(((RalneRioMetadata)obj).name);
            else
                return this.tag.Equals(((RalneRioMetadata)obj).tag);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
