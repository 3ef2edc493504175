/*
 * Runs the module in a console process. Main prepares the output panel's state in unmanaged memory
 * and stores it on a window. It stores a GC-handled dock panel on a second window the same way. It
 * then sends four editor messages to both window procedures, converts one line into the panel's
 * pending buffer and reads the result back from the edit control through its messages.
 * InitOutputWindow has to come first, because it sets the control pointer, the buffer and the
 * style list that the later calls use.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using NppSharp;

// Plays the host editor's part: loads the module, hands it a stand-in edit control, builds an
// output panel and a dock panel, sends them the editor's window messages, writes one line (the
// arguments, or a default) and prints what the control shows. The unload at exit runs the exit
// lists.
internal static unsafe class Program
{
    /// <summary>
    /// Records each message number it receives, then lets DockWindow.WndProc give it the system's
    /// default handling.
    /// </summary>
    private class HostPanel : DockWindow
    {
        internal readonly StringBuilder Messages = new StringBuilder();

        internal override int WndProc(HWND__* hWnd, uint msg, uint wParam, int lParam)
        {
            // Separates entries with ", " after the first one, so messages 5 and 24 give "5, 24".
            Messages.Append(Messages.Length == 0 ? "" : ", ").Append(msg);
            return base.WndProc(hWnd, msg, wParam, lParam);
        }
    }

    private static void AtUnload()
    {
        Console.WriteLine("unload: the app-domain exit list ran");
    }

    /// <summary>
    /// Creates a 100x100 window of the given class at 0,0, with no title, parent or menu; fixed
    /// pins the class name while the native call reads it.
    /// </summary>
    private static HWND__* CreateWindow(string className)
    {
        fixed (char* name = className)
        {
            return Module1.CreateWindowExW(0, name, null, 0, 0, 0, 100, 100, null, null, null, null);
        }
    }

    private static void Main(string[] args)
    {
        // The default line holds é and €, so the UTF-8 conversion has to write multi-byte
        // sequences (two and three bytes).
        string line = args.Length != 0 ? string.Join(" ", args) : "Hello from the host \u00e9\u20ac";
        // AtUnload goes on the app-domain exit list, which RunExitList later walks from the last
        // entry to the first.
        Module1._atexit_m_appdomain(&AtUnload);

        HWND__* control = CreateWindow("Scintilla");
        HWND__* outputPanel = CreateWindow("OutputPanel");
        // AllocHGlobal leaves this memory uninitialised; InitOutputWindow fills only +16, +20 and
        // +300, and the next three calls set the docked flag, the visible flag and the style.
        OutputWindow* output = (OutputWindow*)Marshal.AllocHGlobal(sizeof(OutputWindow));
        Module1.InitOutputWindow(output, control);
        Module1.SetOutputWindowDocked(output, true);
        Module1.SetOutputWindowVisible(output, true);
        // Style 1 is the same number that the font, bold and colour calls below configure.
        Module1.SetOutputWindowStyle(output, 1);
        // Stores the panel pointer in the window's long at index -21, so it travels with the
        // window handle.
        Module1.SetWindowLongW(outputPanel, -21, (int)output);
        // GetBytes adds no terminator, so "\0" is appended for the native side, which takes a C
        // string.
        fixed (byte* font = Encoding.ASCII.GetBytes("Courier New\0"))
        {
            Module1.SetOutputFontName(output, 1, (sbyte*)font);
        }
        Module1.SetOutputFontBold(output, 1, true);
        Module1.SetOutputForeColor(output, 1, 0x0000C0);

        HWND__* dockWindow = CreateWindow("DockPanel");
        var panel = new HostPanel();
        // Four bytes, the size of DockWindowPtr, which holds one GC handle.
        DockWindowPtr* panelPtr = (DockWindowPtr*)Module1.@new(4);
        Module1.AllocDockWindowHandle(panelPtr);
        // Makes the managed HostPanel the handle's target; the last printed line shows what its
        // WndProc recorded.
        Module1.SetDockWindowHandleTarget((DockWindowRoot*)panelPtr, panel);
        Module1.SetWindowLongW(dockWindow, -21, (int)panelPtr);

        // The editor's messages: size 640x480, show, the context menu, then hide.
        foreach ((uint msg, uint wParam, int lParam) in new[] { (5u, 0u, (480 << 16) | 640), (24u, 1u, 0), (123u, 0u, (40 << 16) | 30), (24u, 0u, 0) })
        {
            // Each message goes to both panels in the same order; the size message packs height
            // into the high word, so 480x640 becomes 480*65536+640 = 31458560.
            Module1.OutputWindowWndProc(outputPanel, msg, wParam, lParam);
            Module1.DockWindowWndProc(dockWindow, msg, wParam, lParam);
        }

        fixed (char* wide = line + "\n")
        {
            // Offset +20 is the panel's pending-text ByteBuffer; the appended "\n" is trimmed off
            // again when the text is printed.
            Module1.WideToUtf8Buffer(wide, (ByteBuffer*)((byte*)output + 20));
        }
        Module1.UpdateOutputWindowScroll(output);

        // The returned length leaves out the terminator, so the array below gets one extra byte
        // for it.
        int length = Module1.SendMessageA(control, 2183, 0, 0);
        byte[] text = new byte[length + 1];
        // A 64-byte space that receives the style's font name from the query below.
        byte* fontName = stackalloc byte[64];
        tagRECT rect;
        fixed (byte* buffer = text)
        {
            Module1.SendMessageA(control, 2182, (uint)text.Length, (int)buffer);
        }
        Module1.GetClientRect(control, &rect);
        // wParam 0 asks for the style at the first position of the text.
        int style = Module1.SendMessageA(control, 2010, 0, 0);
        Module1.SendMessageA(control, 2486, (uint)style, (int)fontName);

        // Decodes only length bytes, so the terminator written by the text query is not part of
        // the string.
        Console.WriteLine("control text: " + Encoding.UTF8.GetString(text, 0, length).TrimEnd('\n'));
        Console.WriteLine($"control text length: {length} bytes, caret at {Module1.SendMessageA(control, 2008, 0, 0)}, read-only: {Module1.SendMessageA(control, 2140, 0, 0) != 0}");
        Console.WriteLine($"control size: {rect.right}x{rect.bottom}");
        Console.WriteLine($"style of the line: {style} ({Marshal.PtrToStringAnsi((IntPtr)fontName)}, bold: {Module1.SendMessageA(control, 2483, (uint)style, 0) != 0}, fore: #{Module1.SendMessageA(control, 2481, (uint)style, 0):X6})");
        Console.WriteLine($"output panel: visible {Module1.IsOutputWindowVisible(output)}, docked {Module1.IsOutputWindowDocked(output)}");
        Console.WriteLine($"dock panel messages: {panel.Messages}");
    }
}
