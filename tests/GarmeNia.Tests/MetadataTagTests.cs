using System.IO;
using WellaRen;
using Xunit;

namespace GarmeNia.Tests
{
    public class MetadataTagTests
    {
        [Fact]
        public void TagWrittenAsIntReadsBackThroughMakeTag()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((int)MetadataTag.DISPLAY_FONT);
            bw.Write((int)MetadataTag.VALUE);
            byte[] b = ms.ToArray();

            Assert.Equal(MetadataTag.DISPLAY_FONT, MetadataTag.MAKETAG(b[0], b[1], b[2], b[3]));
            Assert.Equal(MetadataTag.VALUE, MetadataTag.MAKETAG(b[4], b[5], b[6], b[7]));
            Assert.Equal(MetadataTag.NAME, new RalneRioMetadata("NAME", MetadataType.STRING, "x").tag);
        }

        [Fact]
        public void EntriesDescribeThemselvesByNameOrTag()
        {
            Assert.Equal("Value: RGB", new RalneRioMetadata(MetadataTag.VALUE, MetadataType.STRING, "RGB").ToString());
            Assert.Equal("ABCD: 7", new RalneRioMetadata("ABCD", MetadataType.SIGNED_LONG, 7).ToString());
            Assert.Equal("Tool:Grid3: 1F", new RalneRioMetadata(MetadataTag.NAME, MetadataType.UNSIGNED_LONG_HEX, 0x1Fu) { name = "Tool:Grid3" }.ToString());
        }
    }
}
