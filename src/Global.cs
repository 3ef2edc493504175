using System.Runtime.InteropServices;

// Windows handle types: opaque, only their pointers are passed around.
internal struct HWND__ { }
internal struct HMENU__ { }
internal struct HDC__ { }
internal struct HINSTANCE__ { }
internal struct HICON__ { }
internal struct HBITMAP__ { }

internal struct tagRECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}

internal struct tagWNDCLASSEXW { }
internal struct tagMENUITEMINFOW { }
internal struct _s__ThrowInfo { }
internal struct _EXCEPTION_POINTERS { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID { }

// Four-byte holders of a GC handle, read back with *(int*).
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct MessageRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct NppInterfaceRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct DockWindowRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct LexerRoot { }

// Holds the MessageRoot of the start's error message at +0.
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct LanguageSupport { }
