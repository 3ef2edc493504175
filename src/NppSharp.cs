using System.Runtime.InteropServices;

// The plug-in's own types, as Module1 lays them out.
namespace NppSharp
{
    // Data pointer at +0, 256 inline bytes at +4, heap block +260, capacity +264, used length +268.
    [StructLayout(LayoutKind.Sequential, Size = 272)]
    internal struct ByteBuffer { }

    // The same in wide chars: 256 inline at +4, heap block +516, capacity +520, used length +524.
    [StructLayout(LayoutKind.Sequential, Size = 528)]
    internal struct CharBuffer { }

    internal enum OutputItemAction { }

    // Action at +0, style at +4, wide string at +8.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct OutputItem { }

    // Style at +0, font name at +4, size +32, bold/italic/underline +36/37/38, fore +40, back +44.
    [StructLayout(LayoutKind.Sequential, Size = 48)]
    internal struct OutputStyleRec { }

    // Docked flag +8, edit control +16, pending text (a ByteBuffer) +20, style +292, visible flag
    // +296, style records (an OutputStyleList) +300.
    [StructLayout(LayoutKind.Sequential, Size = 312)]
    internal struct OutputWindow { }

    internal struct LexerWrapper { }

    // A StringStoreList.
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct StringStore
    {
        internal struct StringStoreDef { }
    }

    // A GC handle to the DockWindow, read back with *(int*).
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct DockWindowPtr { }

    internal interface ILexer { }

    internal class NppInterface { }

    internal unsafe class DockWindow
    {
        // The panel's window procedure; by default the message gets the system's handling.
        internal virtual int WndProc(HWND__* hWnd, uint msg, uint wParam, int lParam)
        {
            return Module1.DefWindowProcW(hWnd, msg, wParam, lParam);
        }
    }
}
