/*
 * Tests the byte and wide buffers and the wide-to-UTF-8 and wide-to-ANSI conversions by reading
 * their fields at fixed offsets. For the byte buffer these are the data pointer +0, inline bytes
 * +4, heap block +260, capacity +264 and used length +268; the wide buffer uses +516, +520 and
 * +524. Utf8Of is the shared path: initialise, convert, copy out the used bytes, check the
 * terminator, release.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using NppSharp;

public unsafe class BufferTests
{
    private static byte[] Utf8Of(string text)
    {
        ByteBuffer buffer;
        Module1.InitBuffer(&buffer, 0);
        fixed (char* wide = text)
        {
            Module1.WideToUtf8Buffer(wide, &buffer);
        }
        byte[] bytes = new byte[Module1.GetBufferUsedLength(&buffer)];
        Marshal.Copy((IntPtr)Module1.GetBufferData(&buffer), bytes, 0, bytes.Length);
        // The conversion always leaves a zero byte right after the used bytes.
        Assert.Equal(0, *Module1.GetBufferAt(&buffer, bytes.Length));
        Module1.ReleaseBuffer(&buffer);
        return bytes;
    }

    [Fact]
    public void ConvertsWideTextToUtf8()
    {
        // é takes two bytes and € takes three.
        Assert.Equal(new byte[] { 0x61, 0xC3, 0xA9, 0xE2, 0x82, 0xAC }, Utf8Of("a\u00e9\u20ac"));
    }

    [Fact]
    public void CharacterOutsideTheBasicPlaneTakesFourBytes()
    {
        // A surrogate pair becomes one four-byte sequence, not two three-byte ones.
        Assert.Equal(new byte[] { 0xF0, 0x9F, 0x98, 0x80 }, Utf8Of("\U0001F600"));
    }

    [Fact]
    public void EmptyTextLeavesNothingUsed()
    {
        ByteBuffer buffer;
        // The buffer is initialised with a size of 5, so the zero checks show that empty input
        // resets the used length; it is initialised again before the ANSI conversion.
        Module1.InitBuffer(&buffer, 5);
        fixed (char* wide = "")
        {
            Module1.WideToUtf8Buffer(wide, &buffer);
            Assert.Equal(0, Module1.GetBufferUsedLength(&buffer));
            Module1.InitBuffer(&buffer, 5);
            Module1.WideToAnsiBuffer(wide, &buffer);
            Assert.Equal(0, Module1.GetBufferUsedLength(&buffer));
        }
    }

    [Fact]
    public void AnsiConversionMarksWhatThePageCannotHold()
    {
        ByteBuffer buffer;
        Module1.InitBuffer(&buffer, 0);
        fixed (char* wide = "a\u20ac\u00e9")
        {
            Module1.WideToAnsiBuffer(wide, &buffer);
        }
        sbyte* data = Module1.GetBufferData(&buffer);
        // Expects an ANSI code page that holds é as 0xE9 and has no €, which becomes '?' (0x3F).
        Assert.Equal(new byte[] { 0x61, 0x3F, 0xE9, 0 }, new[] { (byte)data[0], (byte)data[1], (byte)data[2], (byte)data[3] });
        Assert.Equal(3, Module1.GetBufferUsedLength(&buffer));
    }

    [Fact]
    public void TextThatFitsStaysInlineAndLongerTextMovesToTheHeap()
    {
        ByteBuffer buffer;
        Module1.InitBuffer(&buffer, 0);
        fixed (char* fits = new string('a', 255), full = new string('b', 256), longer = new string('c', 600))
        {
            Module1.WideToUtf8Buffer(fits, &buffer);
            // Fits inline: data points at +4 and the heap field at +260 stays zero.
            Assert.True(Module1.GetBufferData(&buffer) == (sbyte*)&buffer + 4);
            Assert.Equal(0, *(int*)((byte*)&buffer + 260));

            // 256 bytes and the terminator do not fit the 256 inline bytes.
            Module1.WideToUtf8Buffer(full, &buffer);
            sbyte* heap = *(sbyte**)((byte*)&buffer + 260);
            Assert.True(heap != null && Module1.GetBufferData(&buffer) == heap);
            // Capacity is 256 + 1 for the terminator.
            Assert.Equal(257, Module1.GetBufferLength(&buffer));
            Assert.Equal(256, Module1.GetBufferUsedLength(&buffer));
            Assert.Equal((sbyte)'b', *Module1.GetBufferAt(&buffer, 255));
            Assert.Equal(0, *Module1.GetBufferAt(&buffer, 256));

            // Growing again frees the first heap block, never the inline storage.
            Module1.WideToUtf8Buffer(longer, &buffer);
            // 600 characters plus the terminator.
            Assert.Equal(601, Module1.GetBufferLength(&buffer));
            Assert.Equal(new string('c', 600), new string(Module1.GetBufferData(&buffer)));
        }
        Module1.ReleaseBuffer(&buffer);
    }

    [Fact]
    public void WideCharBufferGrowsPastItsInlineChars()
    {
        CharBuffer buffer;
        // 300 is more than the 256 inline characters, so the buffer starts on the heap with
        // capacity 301.
        Module1.InitCharBuffer(&buffer, 300);
        char* heap = *(char**)((byte*)&buffer + 516);
        Assert.True(heap != null && Module1.GetCharBufferData(&buffer) == heap);
        Assert.Equal(301, *(int*)((byte*)&buffer + 520));
        Assert.Equal(300, *(int*)((byte*)&buffer + 524));
        // Index 300 is the terminator slot, still inside the 301-character block.
        heap[300] = 'x';
        Module1.ReleaseCharBuffer(&buffer);

        Module1.InitCharBuffer(&buffer, 10);
        // Ten characters fit inline, so data points at +4.
        Assert.True(Module1.GetCharBufferData(&buffer) == (char*)((byte*)&buffer + 4));
        Module1.ReleaseCharBuffer(&buffer);
    }
}
