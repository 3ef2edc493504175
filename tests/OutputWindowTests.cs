/*
 * Drives the output panel's native record against a Scintilla-class control and a panel window,
 * and checks each result by sending messages to the control. The constructor creates both windows,
 * allocates and initializes the record, sets style 3 and visibility, then stores the record in the
 * panel's user data so the window procedure can find it. Write converts UTF-16 text into the
 * record's pending byte buffer and then calls the update routine that appends it. Dispose releases
 * that buffer before it frees the record.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using NppSharp;

public unsafe class OutputWindowTests : IDisposable
{
    private readonly HWND__* control;
    private readonly HWND__* panel;
    private readonly OutputWindow* window;

    public OutputWindowTests()
    {
        fixed (char* scintilla = "Scintilla", panelClass = "Panel")
        {
            control = Module1.CreateWindowExW(0, scintilla, null, 0, 0, 0, 10, 10, null, null, null, null);
            panel = Module1.CreateWindowExW(0, panelClass, null, 0, 0, 0, 10, 10, null, null, null, null);
        }
        // The record is raw unmanaged memory sized to the struct; InitOutputWindow fills it and
        // ties it to the control, and Dispose frees it with FreeHGlobal.
        window = (OutputWindow*)Marshal.AllocHGlobal(sizeof(OutputWindow));
        Module1.InitOutputWindow(window, control);
        Module1.SetOutputWindowStyle(window, 3);
        Module1.SetOutputWindowVisible(window, true);
        // -21 is the user-data slot that the window procedure reads, so messages sent to panel
        // reach this record.
        Module1.SetWindowLongW(panel, -21, (int)window);
    }

    public void Dispose()
    {
        // Offset 20 holds the pending byte buffer, which owns its own allocation, so it must be
        // released before the record's memory goes.
        Module1.ReleaseBuffer((ByteBuffer*)((byte*)window + 20));
        Marshal.FreeHGlobal((IntPtr)window);
    }

    private void Write(string text)
    {
        fixed (char* wide = text)
        {
            // The text does not reach the control here; it waits in the buffer until
            // UpdateOutputWindowScroll appends it.
            Module1.WideToUtf8Buffer(wide, (ByteBuffer*)((byte*)window + 20));
        }
        Module1.UpdateOutputWindowScroll(window);
    }

    private int Send(uint msg, uint wParam = 0, int lParam = 0) => Module1.SendMessageA(control, msg, wParam, lParam);

    private string Text()
    {
        // The first query answers the length in bytes without a terminator, so one byte is added
        // for the terminator that the second message writes, and GetString then drops that byte.
        byte[] text = new byte[Send(2183) + 1];
        fixed (byte* buffer = text)
        {
            Send(2182, (uint)text.Length, (int)buffer);
        }
        return System.Text.Encoding.UTF8.GetString(text, 0, text.Length - 1);
    }

    private (int Width, int Height) ControlSize()
    {
        tagRECT rect;
        Module1.GetClientRect(control, &rect);
        // The client rect starts at zero, so right and bottom are the width and height.
        return (rect.right, rect.bottom);
    }

    [Fact]
    public void HandlesTheWindowMessages()
    {
        // The lParam packs height 500 in the high word and width 800 in the low word; message 5
        // must size the control to 800 by 500 and answer 1.
        Assert.Equal(1, Module1.OutputWindowWndProc(panel, 5, 0, (500 << 16) | 800));
        Assert.Equal((800, 500), ControlSize());

        // wParam 1 shows and 0 hides, as read back through the record's visible flag.
        Module1.OutputWindowWndProc(panel, 24, 1, 0);
        Assert.True(Module1.IsOutputWindowVisible(window));
        Module1.OutputWindowWndProc(panel, 24, 0, 0);
        Assert.False(Module1.IsOutputWindowVisible(window));

        Write("to clear");
        // Message 123 empties the control and answers 1, while the read-only flag queried by 2140
        // stays set.
        Assert.Equal(1, Module1.OutputWindowWndProc(panel, 123, 0, (20 << 16) | 10));
        Assert.Equal("", Text());
        Assert.Equal(1, Send(2140));

        // Messages the procedure does not handle answer 0.
        Assert.Equal(0, Module1.OutputWindowWndProc(panel, 15, 0, 0));
        Assert.Equal(0, Module1.OutputWindowWndProc(panel, 1, 0, 0));
    }

    [Fact]
    public void AppendsPendingTextStyledAndReadOnly()
    {
        Write("one\n");
        Module1.SetOutputWindowStyle(window, 5);
        Write("two\u00e9\n");
        Assert.Equal("one\ntwo\u00e9\n", Text());
        // Positions count bytes: "one\n" fills 0 to 3 with style 3, and "two", the two-byte é and
        // the newline fill 4 to 9 with style 5, so the caret ends at 10.
        Assert.Equal(3, Send(2010, 3));
        Assert.Equal(5, Send(2010, 4));
        Assert.Equal(5, Send(2010, 9));
        Assert.Equal(1, Send(2140));
        Assert.Equal(10, Send(2008));
    }

    [Fact]
    public void CaretFollowsTheEndOnlyWhenItWasThere()
    {
        Write("one\n");
        // Moving the caret to 2 takes it off the end, so the next append must leave it there.
        Send(2025, 2);
        Write("two\n");
        Assert.Equal(2, Send(2008));
    }

    [Fact]
    public void NoPendingTextChangesNothing()
    {
        Write("one\n");
        // Read-only is cleared first so the test can see whether the update touches the control at
        // all: with an empty buffer, both the text and the flag must stay as they are.
        Send(2171, 0);
        Module1.ClearBufferLength((ByteBuffer*)((byte*)window + 20));
        Module1.UpdateOutputWindowScroll(window);
        Assert.Equal("one\n", Text());
        Assert.Equal(0, Send(2140));
    }

    [Fact]
    public void ClearsAndResizes()
    {
        Write("one\n");
        Module1.ClearOutputWindow(window);
        Assert.Equal("", Text());
        Assert.Equal(1, Send(2140));
        // ResizeOutputWindow takes the width, then the height.
        Module1.ResizeOutputWindow(window, 300, 200);
        Assert.Equal((300, 200), ControlSize());
    }

    [Fact]
    public void StylesReachTheRecordAndTheControl()
    {
        fixed (byte* font = System.Text.Encoding.ASCII.GetBytes("Mono\0"))
        {
            Module1.SetOutputFontName(window, 7, (sbyte*)font);
        }
        Module1.SetOutputFontSize(window, 7, 12);
        Module1.SetOutputFontBold(window, 7, true);
        Module1.SetOutputFontItalic(window, 7, true);
        Module1.SetOutputFontUnderline(window, 7, true);
        Module1.SetOutputForeColor(window, 7, 0x0000FF);
        Module1.SetOutputBackColor(window, 7, 0x00FF00);

        // The record layout read below is: size at offset 32, bold, italic and underline bytes at
        // 36 to 38, foreground at 40 and background at 44.
        byte* rec = (byte*)Module1.GetOutputStyleRec(window, 7);
        // The same index must give the same record, and a different index a different one.
        Assert.True(rec == Module1.GetOutputStyleRec(window, 7));
        Assert.True(rec != Module1.GetOutputStyleRec(window, 8));
        Assert.Equal(12, *(int*)(rec + 32));
        Assert.Equal(new byte[] { 1, 1, 1 }, new[] { rec[36], rec[37], rec[38] });
        Assert.Equal(0x0000FF, *(int*)(rec + 40));
        Assert.Equal(0x00FF00, *(int*)(rec + 44));

        byte* name = stackalloc byte[32];
        // Reading the font back answers its length, 4 for "Mono", and fills the buffer with the
        // name.
        Assert.Equal(4, Send(2486, 7, (int)name));
        Assert.Equal("Mono", Marshal.PtrToStringAnsi((IntPtr)name));
        Assert.Equal(new[] { 12, 1, 1, 1, 0x0000FF, 0x00FF00 },
            new[] { Send(2485, 7), Send(2483, 7), Send(2484, 7), Send(2488, 7), Send(2481, 7), Send(2482, 7) });
    }

    [Fact]
    public void WithoutControlOnlyTheRecordChanges()
    {
        *(HWND__**)((byte*)window + 16) = null;
        // With the control handle at offset 16 cleared, the setters update only the record; the
        // control still answers size 10 and bold 0 for style 2.
        Module1.SetOutputFontSize(window, 2, 20);
        Module1.SetOutputFontBold(window, 2, true);
        byte* rec = (byte*)Module1.GetOutputStyleRec(window, 2);
        Assert.Equal(20, *(int*)(rec + 32));
        Assert.Equal(1, rec[36]);
        Assert.Equal(10, Send(2485, 2));
        Assert.Equal(0, Send(2483, 2));
    }
}
