/*
 * Tests the native wide string, which keeps up to 7 chars inline or points to a heap block, with
 * its length at offset 16 and capacity at offset 20. Make and Read build and read handles by that
 * layout. The tests check copying, freeing, shrinking, raw char copies and iterator base links.
 */
using Xunit;
using std;

public unsafe class StringTests
{
    // Lays out a wide string as the module does: inline while it fits 7 chars, else a heap block.
    private static void Make(NativeHandle* str, string text)
    {
        Module1.ResizeString(str, false, 0);
        char* data = (char*)str;
        // Eight or more chars go to the heap, with capacity set to the length; for the 25-char
        // string below the block is (25 + 1) * 2 = 52 bytes.
        if (text.Length >= 8)
        {
            data = (char*)Module1.@new((uint)(text.Length + 1) * 2);
            *(char**)str = data;
            *(int*)((byte*)str + 20) = text.Length;
        }
        for (int i = 0; i < text.Length; i++)
        {
            data[i] = text[i];
        }
        // SetStringLength stores the length and writes a terminator after it.
        Module1.SetStringLength(str, (uint)text.Length);
    }

    private static string Read(NativeHandle* str)
    {
        return new string(Module1.GetStringPointer(str), 0, *(int*)((byte*)str + 16));
    }

    [Fact]
    public void CopiesShortStringInline()
    {
        NativeHandle source, copy;
        Make(&source, "short");
        Module1.ConstructString(&copy, &source);
        Assert.Equal("short", Read(&copy));
        // A short copy stays inline: its data pointer is the handle itself, capacity is 7, and a
        // terminator follows the 5 chars.
        Assert.True(Module1.GetStringPointer(&copy) == (char*)&copy);
        Assert.Equal(7u, Module1.GetStringCapacity(&copy));
        Assert.Equal(0, Module1.GetStringPointer(&copy)[5]);
    }

    [Fact]
    public void CopiesLongStringToItsOwnHeapBlock()
    {
        NativeHandle source, copy;
        Make(&source, "a string past eight chars");
        Module1.ConstructString(&copy, &source);
        Assert.Equal("a string past eight chars", Read(&copy));
        Assert.True(Module1.GetStringPointer(&copy) != Module1.GetStringPointer(&source));
        // The copy's capacity equals the length, 25.
        Assert.Equal(25u, Module1.GetStringCapacity(&copy));
        // Freeing returns the handle to the empty inline state with capacity 7.
        Module1.FreeString(&copy);
        Assert.Equal("", Read(&copy));
        Assert.Equal(7u, Module1.GetStringCapacity(&copy));
        Module1.FreeString(&source);
    }

    [Fact]
    public void ResizeKeepsPrefixInline()
    {
        NativeHandle str;
        Make(&str, "abcdefghijkl");
        // Shrinking to 3 with the keep flag set copies the prefix back inline.
        Module1.ResizeString(&str, true, 3);
        Assert.Equal("abc", Read(&str));
        Assert.True(Module1.GetStringPointer(&str) == (char*)&str);
        Module1.SetStringLength(&str, 2);
        Assert.Equal("ab", Read(&str));
        Assert.Equal(0, Module1.GetStringPointer(&str)[2]);
    }

    [Fact]
    public void WideCopyAndOverlappingMove()
    {
        char* chars = stackalloc char[8];
        fixed (char* source = "abcdef")
        {
            Module1.wmemcpy(chars, source, 6);
        }
        // The ranges overlap, so the move must act as if through a temporary: moving "abcd" to
        // index 2 gives "ababcd", whereas a plain forward copy would give "ababab".
        Module1.wmemmove(chars + 2, chars, 4);
        Assert.Equal("ababcd", new string(chars, 0, 6));
    }

    [Fact]
    public void IteratorTakesProxyOfOtherAndOfContainer()
    {
        _Iterator_base12 other, copy;
        *(int*)&other = 0x1234;
        *((int*)&other + 1) = 0x5678;
        // Copying an iterator base keeps the other's first word and zeroes the second.
        Module1.CopyIteratorBase(&copy, &other);
        Assert.Equal(0x1234, *(int*)&copy);
        Assert.Equal(0, *((int*)&copy + 1));

        _Container_base12 container;
        *(int*)&container = 0x4321;
        // Attaching takes the container's first word; attaching to null leaves the previous value.
        Module1.AttachIteratorToContainer(&copy, &container);
        Assert.Equal(0x4321, *(int*)&copy);
        Module1.AttachIteratorToContainer(&copy, null);
        Assert.Equal(0x4321, *(int*)&copy);
    }
}
