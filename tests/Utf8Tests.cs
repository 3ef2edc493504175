/*
 * Checks the UTF-8 helpers on one-, two-, three- and four-byte characters: decoding a whole
 * buffer, taking a sequence length from its lead byte, and stepping backwards one character at a
 * time.
 */
using System.Text;
using Xunit;

public unsafe class Utf8Tests
{
    /// <summary>
    /// The bytes are 1 + 2 + 3 + 4 + 1 = 11, and the four-byte character decodes to a surrogate
    /// pair.
    /// </summary>
    private static readonly byte[] Mixed = Encoding.UTF8.GetBytes("a\u00e9\u20ac\U0001F600z");

    [Fact]
    public void DecodesMixedString()
    {
        fixed (byte* bytes = Mixed)
        {
            Assert.Equal("a\u00e9\u20ac\U0001F600z", Module1.DecodeUtf8(bytes, Mixed.Length));
        }
    }

    /// <summary>
    /// 0x82 is a continuation byte rather than a lead, and it counts as 1.
    /// </summary>
    [Theory]
    [InlineData(0x41, 1)]
    [InlineData(0xC3, 2)]
    [InlineData(0xE2, 3)]
    [InlineData(0xF0, 4)]
    [InlineData(0x82, 1)]
    public void CountsSequenceFromLeadByte(int lead, int length)
    {
        sbyte b = (sbyte)lead;
        Assert.Equal(length, Module1.Utf8SequenceLength(&b));
    }

    [Fact]
    public void WalksBackFromEndToStart()
    {
        byte[] text = Encoding.UTF8.GetBytes("a\u00e9\u20acz");
        var decoded = new StringBuilder();
        fixed (byte* start = text)
        {
            sbyte* p = (sbyte*)start + text.Length;
            while (p > (sbyte*)start)
            {
                // Each call moves p back over one whole character and answers it; over 7 bytes p
                // goes 7, 6, 3, 1, 0, so inserting at the front restores the order.
                decoded.Insert(0, Module1.DecodeUtf8Char(&p));
            }
            Assert.True(p == (sbyte*)start);
        }
        Assert.Equal("a\u00e9\u20acz", decoded.ToString());
    }
}
