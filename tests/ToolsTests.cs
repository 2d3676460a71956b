/*
 * Checks the Tools byte helpers: spaced hex text and big-endian addition on byte arrays.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ToolsTests
    {
        [Fact]
        public void ByteToStringGivesSpacedHex()
        {
            Assert.Equal("00 A8 FF", Tools.ByteToString(new byte[] { 0x00, 0xA8, 0xFF }));
        }

        [Fact]
        public void SumByteArrayAddsBigEndianAndLeavesTheCallersArray()
        {
            byte[] counter = { 0x00, 0xFF };
            Assert.Equal(new byte[] { 0x01, 0x00 }, Tools.SumByteArray(counter, 1));
            Assert.Equal(new byte[] { 0x00, 0xFF }, counter);
            // Addition wraps on overflow: 0xFFFF plus 1 gives 0x0000, and 0x0000FFFF plus 2 gives
            // 0x00010001.
            Assert.Equal(new byte[] { 0x00, 0x00 }, Tools.SumByteArray(new byte[] { 0xFF, 0xFF }, 1));
            Assert.Equal(new byte[] { 0x00, 0x01, 0x00, 0x01 }, Tools.SumByteArray(new byte[] { 0x00, 0x00, 0xFF, 0xFF }, 2));
        }
    }
}
