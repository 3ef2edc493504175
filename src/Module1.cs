/*
 * Connects the native side of a mixed-mode plugin to managed code. It declares the Win32, C
 * runtime and C++ library entry points it needs and adds helpers that read and write native
 * structs by fixed byte offsets. Several native structs keep a GCHandle in their first four bytes,
 * so a native pointer can reach a managed interface, dock window, lexer or load-error message;
 * each such handle is allocated, given a target and freed in matching pairs. Output-window helpers
 * store style settings in native records and also send them to the child editor window when it
 * exists. The rest covers module startup and teardown: an app-domain counter decides whether
 * process-wide cleanup runs, exit callbacks live in encoded, growable pointer lists guarded by a
 * lazily created lock object, and locale facets sit in a linked list that is freed under the
 * locale lock.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;

#region External
internal partial class Module1
{
    /// <summary>
    /// ReleaseCharBuffer and ReleaseBuffer call this only when their heap-block field is non-null,
    /// so the inline storage inside a buffer struct is never passed here.
    /// </summary>
    [DllImport("MSVCR100.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void FreeNativeBlock(void* block);

    [DllImport("MSVCR100.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* AllocNativeBlock(uint size);

    [DllImport("KERNEL32.dll", EntryPoint = "LocalFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* LocalFree(void* hMem);

    /// <summary>
    /// The exit-list begin and end pointers are kept encoded. _atexit_helper decodes both before
    /// using them and encodes them again after each append, and the two init routines store a new
    /// list already encoded, so those fields never hold a raw address.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* Ptr);

    [DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encoded_null();

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* Ptr);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize, sbyte** Arguments);

    [DllImport("KERNEL32.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetLastError();

    /// <summary>
    /// WideToAnsiBuffer and WideToUtf8Buffer each call this twice: first with a null output buffer
    /// and zero size to get the required byte count, then again to write into the buffer.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int WideCharToMultiByte(uint CodePage, uint dwFlags, char* lpWideCharStr, int cchWideChar, sbyte* lpMultiByteStr, int cchMultiByte, sbyte* lpDefaultChar, int* lpUsedDefaultChar);

    [DllImport("MSVCP100.dll", EntryPoint = "DestroyStyleString", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DestroyStyleString(std.NativeString* str);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.NativeString* ConstructStyleString(std.NativeString* str, sbyte* text);

    [DllImport("MSVCR100.dll", EntryPoint = "DestroyExceptionObject", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DestroyExceptionObject(std.exception* ex);

    [DllImport("MSVCR100.dll", EntryPoint = "CopyExceptionObject", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.exception* CopyExceptionObject(std.exception* ex, std.exception* other);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.NativeHandle* ConstructString(std.NativeHandle* str, char* text);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern uint GetStyleStringLength(std.NativeString* str);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern uint GetStringLength(std.NativeHandle* str);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.ShortcutKeyVector* ConstructShortcutKeyVector(std.ShortcutKeyVector* vector);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DestroyShortcutKeyVector(std.ShortcutKeyVector* vector);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.ShortcutKeyIterator* GetShortcutKeyVectorBegin(std.ShortcutKeyVector* vector, std.ShortcutKeyIterator* result);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void AddShortcutKey(std.ShortcutKeyVector* vector, npp.ShortcutKey* key);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern npp.ShortcutKey* GetShortcutKey(std.ShortcutKeyConstIterator* iterator);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.ShortcutKeyIteratorBase* AssignShortcutKeyIterator(std.ShortcutKeyIteratorBase* iterator, std.ShortcutKeyIteratorBase* other);

    [DllImport("MSVCR100.dll", EntryPoint = "wcsncpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern char* wcsncpy(char* destination, char* source, uint count);

    [DllImport("MSVCR100.dll", EntryPoint = "strncpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern sbyte* strncpy(sbyte* destination, sbyte* source, uint count);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern sbyte* GetStyleStringData(std.NativeString* str);

    [DllImport("KERNEL32.dll", EntryPoint = "lstrcmpW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int lstrcmpW(char* lpString1, char* lpString2);

    [DllImport("KERNEL32.dll", EntryPoint = "lstrcpyW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern char* lstrcpyW(char* lpString1, char* lpString2);

    [DllImport("MSVCR100.dll", EntryPoint = "GetExceptionMessage", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern sbyte* GetExceptionMessage(std.exception* ex);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern char* GetStringData(std.NativeHandle* str);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int MessageBox(HWND__* hWnd, char* lpText, char* lpCaption, uint uType);

    /// <summary>
    /// These C++ exception-runtime hooks take opaque exception-pointer and storage arguments, which
    /// are passed through without being read here.
    /// </summary>
    [DllImport("MSVCR100.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void __CxxUnregisterExceptionObject(void* exceptionObject, int state);

    [DllImport("MSVCR100.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("MSVCR100.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int __CxxDetectRethrow(void* exceptionPointers);

    [DllImport("MSVCR100.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

    [DllImport("MSVCR100.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int __CxxExceptionFilter(void* exceptionPointers, void* type, int flags, void* handler);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.NativeHandle* ConstructString(std.NativeHandle* str);

    [DllImport("USER32.dll", EntryPoint = "SendMessageA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int SendMessageA(HWND__* hWnd, uint Msg, uint wParam, int lParam);

    /// <summary>
    /// Two declarations bind SendMessageW. ClearOutputWindow sends through this one, while every
    /// other output-window message in this class goes through SendMessageA.
    /// </summary>
    [DllImport("USER32.dll", EntryPoint = "SendMessageW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam);

    [DllImport("MSVCR100.dll", EntryPoint = "delete", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void delete(void* block);

    [DllImport("USER32.dll", EntryPoint = "SendMessageW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int SendMessageW(HWND__* hWnd, uint Msg, uint wParam, int lParam);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.NativeHandle* CopyString(std.NativeHandle* str, std.NativeHandle* other);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.NativeHandle* AppendString(std.NativeHandle* str, std.NativeHandle* other);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.NativeHandle* AppendString(std.NativeHandle* str, char* text);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool IsStringEmpty(std.NativeHandle* str);

    [DllImport("USER32.dll", EntryPoint = "DestroyMenu", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int DestroyMenu(HMENU__* hMenu);

    [DllImport("USER32.dll", EntryPoint = "InsertMenuW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int InsertMenuW(HMENU__* hMenu, uint uPosition, uint uFlags, uint uIDNewItem, char* lpNewItem);

    [DllImport("USER32.dll", EntryPoint = "CreatePopupMenu", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HMENU__* CreatePopupMenu();

    [DllImport("MSVCR100.dll", EntryPoint = "_wcsicmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int _wcsicmp(char* left, char* right);

    [DllImport("USER32.dll", EntryPoint = "GetMenuItemCount", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int GetMenuItemCount(HMENU__* hMenu);

    [DllImport("USER32.dll", EntryPoint = "GetMenu", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HMENU__* GetMenu(HWND__* hWnd);

    [DllImport("USER32.dll", EntryPoint = "DeleteMenu", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int DeleteMenu(HMENU__* hMenu, uint uPosition, uint uFlags);

    [DllImport("USER32.dll", EntryPoint = "GetMenuItemInfoW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int GetMenuItemInfoW(HMENU__* hMenu, uint uItem, int fByPosition, tagMENUITEMINFOW* lpmii);

    [DllImport("USER32.dll", EntryPoint = "AppendMenuW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int AppendMenuW(HMENU__* hMenu, uint uFlags, uint uIDNewItem, char* lpNewItem);

    [DllImport("USER32.dll", EntryPoint = "ReleaseDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int ReleaseDC(HWND__* hWnd, HDC__* hDC);

    [DllImport("GDI32.dll", EntryPoint = "DeleteDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int DeleteDC(HDC__* hdc);

    [DllImport("GDI32.dll", EntryPoint = "BitBlt", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int BitBlt(HDC__* hdc, int x, int y, int cx, int cy, HDC__* hdcSrc, int x1, int y1, uint rop);

    [DllImport("GDI32.dll", EntryPoint = "CreateCompatibleBitmap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HBITMAP__* CreateCompatibleBitmap(HDC__* hdc, int cx, int cy);

    [DllImport("USER32.dll", EntryPoint = "GetDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HDC__* GetDC(HWND__* hWnd);

    [DllImport("GDI32.dll", EntryPoint = "SelectObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* SelectObject(HDC__* hdc, void* h);

    [DllImport("GDI32.dll", EntryPoint = "CreateCompatibleDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HDC__* CreateCompatibleDC(HDC__* hdc);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int GetObject(void* h, int c, void* pv);

    [DllImport("GDI32.dll", EntryPoint = "DeleteObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int DeleteObject(void* ho);

    [DllImport("USER32.dll", EntryPoint = "SetFocus", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HWND__* SetFocus(HWND__* hWnd);

    [DllImport("MSVCR100.dll", EntryPoint = "new", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* @new(uint size);

    [DllImport("MSVCP100.dll", EntryPoint = "ConstructStringStoreList", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.StringStoreList* ConstructStringStoreList(std.StringStoreList* list);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DestroyStringStoreList(std.StringStoreList* list);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.StringStoreListIterator* GetStringStoreListBegin(std.StringStoreList* list, std.StringStoreListIterator* result);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.StringStoreListIterator* GetStringStoreListEnd(std.StringStoreList* list, std.StringStoreListIterator* result);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void AddStringStoreDef(std.StringStoreList* list, NppSharp.StringStore.StringStoreDef** def);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void ClearStringStoreList(std.StringStoreList* list);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void RemoveStringStoreDef(std.StringStoreList* list, NppSharp.StringStore.StringStoreDef** def);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern NppSharp.StringStore.StringStoreDef** GetStringStoreDef(std.StringStoreListIterator* iterator);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.StringStoreListIterator* NextStringStoreDef(std.StringStoreListIterator* iterator);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool StringStoreIteratorsEqual(std.StringStoreListConstIterator* iterator, std.StringStoreListConstIterator* other);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.StringStoreListIteratorBase* AssignStringStoreIterator(std.StringStoreListIteratorBase* iterator, std.StringStoreListIteratorBase* other);

    [DllImport("USER32.dll", EntryPoint = "MoveWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int MoveWindow(HWND__* hWnd, int X, int Y, int nWidth, int nHeight, int bRepaint);

    [DllImport("USER32.dll", EntryPoint = "DefWindowProcW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int DefWindowProcW(HWND__* hWnd, uint Msg, uint wParam, int lParam);

    /// <summary>
    /// Both window procedures read this with index -21 to get back the native object pointer kept
    /// in the window's user data.
    /// </summary>
    [DllImport("USER32.dll", EntryPoint = "GetWindowLongW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int GetWindowLongW(HWND__* hWnd, int nIndex);

    [DllImport("USER32.dll", EntryPoint = "GetParent", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HWND__* GetParent(HWND__* hWnd);

    [DllImport("USER32.dll", EntryPoint = "SetParent", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HWND__* SetParent(HWND__* hWndChild, HWND__* hWndNewParent);

    [DllImport("USER32.dll", EntryPoint = "SetWindowLongW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int SetWindowLongW(HWND__* hWnd, int nIndex, int dwNewLong);

    [DllImport("USER32.dll", EntryPoint = "CreateWindowExW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HWND__* CreateWindowExW(uint dwExStyle, char* lpClassName, char* lpWindowName, uint dwStyle, int X, int Y, int nWidth, int nHeight, HWND__* hWndParent, HMENU__* hMenu, HINSTANCE__* hInstance, void* lpParam);

    [DllImport("USER32.dll", EntryPoint = "GetWindowRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int GetWindowRect(HWND__* hWnd, tagRECT* lpRect);

    [DllImport("USER32.dll", EntryPoint = "UnregisterClassW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int UnregisterClassW(char* lpClassName, HINSTANCE__* hInstance);

    [DllImport("USER32.dll", EntryPoint = "RegisterClassExW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern ushort RegisterClassExW(tagWNDCLASSEXW* windowClass);

    [DllImport("KERNEL32.dll", EntryPoint = "GetModuleHandleW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HINSTANCE__* GetModuleHandleW(char* lpModuleName);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.LexerList* ConstructLexerList(std.LexerList* list);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DestroyLexerList(std.LexerList* list);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.LexerListIterator* GetLexerListBegin(std.LexerList* list, std.LexerListIterator* result);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.LexerListIterator* GetLexerListEnd(std.LexerList* list, std.LexerListIterator* result);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void AddLexer(std.LexerList* list, NppSharp.LexerWrapper** lexer);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void RemoveLexer(std.LexerList* list, NppSharp.LexerWrapper** lexer);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern NppSharp.LexerWrapper** GetLexer(std.LexerListIterator* iterator);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.LexerListIterator* NextLexer(std.LexerListIterator* iterator);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool LexerIteratorsEqual(std.LexerListConstIterator* iterator, std.LexerListConstIterator* other);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.LexerListIteratorBase* AssignLexerIterator(std.LexerListIteratorBase* iterator, std.LexerListIteratorBase* other);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.NativeString* AssignStyleString(std.NativeString* str, std.NativeString* other);

    [DllImport("MSVCP100.dll", EntryPoint = "AssignStyleString", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.NativeString* AssignStyleString(std.NativeString* str, sbyte* text);

    [DllImport("MSVCP100.dll", EntryPoint = "ConstructStyleString", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.NativeString* ConstructStyleString(std.NativeString* str);

    [DllImport("USER32.dll", EntryPoint = "LoadIconW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HICON__* LoadIconW(HINSTANCE__* hInstance, char* lpIconName);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.OutputItemList* ConstructOutputItemList(std.OutputItemList* list);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void AddOutputItem(std.OutputItemList* list, NppSharp.OutputItem* item);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DestroyOutputItemList(std.OutputItemList* list);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.OutputItemListIterator* GetOutputItemListBegin(std.OutputItemList* list, std.OutputItemListIterator* result);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.OutputItemListIterator* GetOutputItemListEnd(std.OutputItemList* list, std.OutputItemListIterator* result);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool IsOutputItemListEmpty(std.OutputItemList* list);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void PopOutputItem(std.OutputItemList* list);

    [DllImport("MSVCP100.dll", EntryPoint = "ConstructOutputStyleList", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.OutputStyleList* ConstructOutputStyleList(std.OutputStyleList* list);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DestroyOutputStyleList(std.OutputStyleList* list);

    [DllImport("MSVCP100.dll", EntryPoint = "GetOutputStyleListBegin", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.OutputStyleListIterator* GetOutputStyleListBegin(std.OutputStyleList* list, std.OutputStyleListIterator* result);

    [DllImport("MSVCP100.dll", EntryPoint = "GetOutputStyleListEnd", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.OutputStyleListIterator* GetOutputStyleListEnd(std.OutputStyleList* list, std.OutputStyleListIterator* result);

    [DllImport("MSVCP100.dll", EntryPoint = "AddOutputStyle", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void AddOutputStyle(std.OutputStyleList* list, NppSharp.OutputStyleRec** style);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void ClearOutputStyleList(std.OutputStyleList* list);

    [DllImport("MSVCP100.dll", EntryPoint = "GetOutputStyle", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern NppSharp.OutputStyleRec** GetOutputStyle(std.OutputStyleListIterator* iterator);

    [DllImport("MSVCP100.dll", EntryPoint = "NextOutputStyle", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.OutputStyleListIterator* NextOutputStyle(std.OutputStyleListIterator* iterator);

    [DllImport("MSVCP100.dll", EntryPoint = "OutputStyleIteratorsEqual", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool OutputStyleIteratorsEqual(std.OutputStyleListConstIterator* iterator, std.OutputStyleListConstIterator* other);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern NppSharp.OutputItem* GetOutputItem(std.OutputItemListIterator* iterator);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.OutputItemListIterator* NextOutputItem(std.OutputItemListIterator* iterator);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool OutputItemIteratorsEqual(std.OutputItemListConstIterator* iterator, std.OutputItemListConstIterator* other);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.OutputItemListIteratorBase* AssignOutputItemIterator(std.OutputItemListIteratorBase* iterator, std.OutputItemListIteratorBase* other);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.OutputStyleListIteratorBase* AssignOutputStyleIterator(std.OutputStyleListIteratorBase* iterator, std.OutputStyleListIteratorBase* other);

    [DllImport("USER32.dll", EntryPoint = "TrackPopupMenu", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int TrackPopupMenu(HMENU__* hMenu, uint uFlags, int x, int y, int nReserved, HWND__* hWnd, tagRECT* prcRect);

    [DllImport("USER32.dll", EntryPoint = "ShowWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int ShowWindow(HWND__* hWnd, int nCmdShow);

    [DllImport("USER32.dll", EntryPoint = "GetClientRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int GetClientRect(HWND__* hWnd, tagRECT* lpRect);

    [DllImport("USER32.dll", EntryPoint = "LoadCursorW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern HICON__* LoadCursorW(HINSTANCE__* hInstance, char* lpCursorName);

    [DllImport("USER32.dll", EntryPoint = "DestroyWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int DestroyWindow(HWND__* hWnd);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* _getFiberPtrId();

    [DllImport("MSVCR100.dll", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int code);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint dwMilliseconds);

    [DllImport("MSVCR100.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("MSVCR100.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

    /// <summary>
    /// AssignLocale calls IncrementFacetRef when a second locale starts sharing a facet.
    /// DestroyFacetNode's release of the facet is the counterpart.
    /// </summary>
    [DllImport("MSVCP100.dll", EntryPoint = "IncrementFacetRef", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void IncrementFacetRef(std.locale.facet* facet);

    [DllImport("MSVCP100.dll", EntryPoint = "DecrementFacetRef", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.locale.facet* DecrementFacetRef(std.locale.facet* facet);

    [DllImport("MSVCR100.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

    [DllImport("MSVCR100.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* memmove(void* destination, void* source, uint count);

    [DllImport("MSVCP100.dll", EntryPoint = "__ExceptionPtrCopy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void __ExceptionPtrCopy(void* destination, void* source);

    [DllImport("MSVCP100.dll", EntryPoint = "ThrowLengthError", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowLengthError(sbyte* message);

    /// <summary>
    /// RunFacetTidy takes the locale lock with kind 0 around its walk of facetList and releases it
    /// with the same kind.
    /// </summary>
    [DllImport("MSVCP100.dll", EntryPoint = "EnterLocaleLock", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void EnterLocaleLock(int kind);

    [DllImport("MSVCP100.dll", EntryPoint = "LeaveLocaleLock", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void LeaveLocaleLock(int kind);

    [DllImport("MSVCP100.dll", EntryPoint = "ThrowOutOfRange", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowOutOfRange(sbyte* message);

    [DllImport("MSVCR100.dll", EntryPoint = "CopyExceptionObject", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.exception* CopyExceptionObject(std.exception* ex, sbyte** message);

    /// <summary>
    /// memcpy backs wmemcpy, WideMemCopy and the copy of heap characters back into inline storage
    /// in ResizeString. Overlapping ranges must go through memmove instead.
    /// </summary>
    [DllImport("MSVCR100.dll", EntryPoint = "memcpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* memcpy(void* destination, void* source, uint count);

    [DllImport("MSVCR100.dll", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();
    #endregion

    #region Fixups
    /// <summary>
    /// OnModuleUnload sets this to 1 with Interlocked.Exchange, so the unload teardown runs at most
    /// once until ResetExitCallbackEntered sets it back to 0. FixedAddressValueType keeps the
    /// static at one address, so native code can hold a pointer to it.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static int exitCallbackEntered;
    /// <summary>
    /// ResetStartupProgress sets this back to NotStarted. The other progress fields below each have
    /// a matching Reset method.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static Progress.State startupProgress;
    /// <summary>
    /// ResetRegistrationPending clears this flag to false.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static bool registrationPending;
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static Progress.State loaderProgress;
    /// <summary>
    /// OnModuleUnload does nothing while this is 0, and ResetUnloadEnabled sets it to 0.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static int unloadEnabled;
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static Progress.State unloadProgress;
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static Progress.State domainProgress;
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static std._Fac_tidy_reg_t facetTidyRegistry;
    /// <summary>
    /// Number of 4-byte slots in the per-app-domain exit list. _initatexit_app_domain sets it to
    /// 32, and _atexit_helper raises it when this field's address is passed as the size pointer.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static uint __exit_list_size_app_domain;
    
    /// <summary>
    /// Encoded start of the per-app-domain exit list. It must go through DecodePointer before the
    /// memory is touched.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static unsafe void* __onexitbegin_app_domain;
    
    /// <summary>
    /// Encoded address one slot past the last registered entry. It equals the begin pointer while
    /// the list is empty.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static unsafe void* __onexitend_app_domain;
    
    /// <summary>
    /// Raw value of a GCHandle. GetHandleValue turns it back into a handle when it is non-null, and
    /// SetHandleValue and EnterLockDepth clear it before a new value is stored.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static unsafe void* handleValue;

    /// <summary>
    /// Nesting count for the lock object. EnterLockDepth adds one, and ExitLockDepth and
    /// ExitLockDepthChecked each subtract one, releasing the lock handle when the count reaches
    /// zero.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType()]
    internal static int lockDepth;
    #endregion

    /// <summary>
    /// Copies len bytes from native memory into a managed array one byte at a time, then decodes
    /// them as UTF-8. A len of 0 skips the loop and returns an empty string, and a negative len
    /// makes the array allocation throw OverflowException. Invalid byte sequences are replaced as
    /// the default Encoding.UTF8 decoder does.
    /// </summary>
    internal static unsafe string DecodeUtf8(void* buf, int len)
    {
        int num;
        byte[] numArray = new byte[len];
        num = 0;
        // The guard is needed because the do-while body runs once before its test, which would
        // read a byte even when len is 0.
        if (0 < len)
        {
            do
            {
                numArray[num] = *((byte*)buf + num);
                num = num + 1;
            }
            while (num < len);
        }
        return System.Text.Encoding.UTF8.GetString(numArray);
    }
    
    /// <summary>
    /// Converts a null-terminated UTF-16 string to the system ANSI code page (code page 0) in two
    /// passes. The first call only measures; the second writes into the buffer's data pointer.
    /// </summary>
    internal static unsafe void WideToAnsiBuffer(char* wide, NppSharp.ByteBuffer* buf)
    {
        // Passing -1 as the input length makes the returned count include the terminator, so 1 is
        // subtracted: "abc" gives 4 - 1 = 3. An empty string gives 1 - 1 = 0 and a failed call
        // gives 0 - 1 = -1. Both cases take the early return, which sets the used-length field at
        // offset 268 to 0.
        int length = WideCharToMultiByte(0, 0, wide, -1, null, 0, null, null) - 1;
        if (length <= 0)
        {
            *(int*)((byte*)buf + 268) = 0;
            return;
        }
        // The buffer is asked for room for length bytes before the second pass. That pass writes
        // to the data pointer at offset 0 and uses the capacity field at offset 264 as the output
        // size.
        EnsureBufferCapacity(buf, length);
        WideCharToMultiByte(0, 0, wide, -1, *(sbyte**)buf, *(int*)((byte*)buf + 264), null, null);
    }

    /// <summary>
    /// Same two-pass conversion as WideToAnsiBuffer, but to UTF-8 (code page 65001), where one
    /// non-ASCII character can take several bytes. For "é" the first call returns 3 (two bytes plus
    /// the terminator), so length is 2.
    /// </summary>
    internal static unsafe void WideToUtf8Buffer(char* wide, NppSharp.ByteBuffer* buf)
    {
        int length = WideCharToMultiByte(65001, 0, wide, -1, null, 0, null, null) - 1;
        if (length <= 0)
        {
            *(int*)((byte*)buf + 268) = 0;
            return;
        }
        EnsureBufferCapacity(buf, length);
        WideCharToMultiByte(65001, 0, wide, -1, *(sbyte**)buf, *(int*)((byte*)buf + 264), null, null);
    }

    /// <summary>
    /// Returns the byte length of the UTF-8 sequence whose lead byte is at ptr, found by counting
    /// the lead byte's leading 1 bits. Any byte whose top two bits are not both set, which covers
    /// ASCII and continuation bytes, counts as length 1.
    /// </summary>
    internal static unsafe int Utf8SequenceLength(sbyte* ptr)
    {
        int length;
        uint lead = (byte)(*ptr);
        if ((byte)(lead & 192) != 192)
        {
            return 1;
        }
        length = 1;
        // Each left shift brings the next lead bit into bit 6. For 0xE2 (11100010): bit 6 set,
        // length 2, shift to 0xC4; bit 6 set, length 3, shift to 0x88; bit 6 clear, result 3. For
        // 0xC3 the loop stops after one step and returns 2.
        if ((byte)(lead & 64) != 0)
        {
            do
            {
                length = length + 1;
                lead = (byte)(lead << 1);
            }
            while ((byte)(lead & 64) != 0);
        }
        return length;
    }
   
    [return: MarshalAs(UnmanagedType.U2)]
    internal static unsafe char DecodeUtf8Char(sbyte** ptr)
    {
        char chr;
        byte num;
        byte num1;
        sbyte* num2 = *ptr - 1;
        num = (byte)(*num2);
        // A byte with the top bit clear is ASCII and is the whole character; *ptr moves back by
        // exactly one byte.
        if ((byte)(num & 128) == 0)
        {
            *ptr = num2;
            return (char)num;
        }
        // The last byte is a continuation byte, and its low 6 bits become the lowest bits of the
        // result. num1 starts at 63 and loses one bit on each step back, so it matches the payload
        // width of a lead byte for a sequence of that length.
        chr = (char)(num & 63);
        num1 = 63;
        int num3 = 6;
        num2 = num2 - 1;
        do
        {
            num1 = (byte)(num1 >> 1);
            num = (byte)(*num2);
            // A byte with bit 6 set is the lead byte: only its payload bits under the current mask
            // are merged in, and the loop stops. For "é" (C3 A9): A9 gives 0x29; stepping back
            // with mask 31, C3 gives 3, which shifted left by 6 is 0xC0, so the result is 0xE9.
            if ((byte)(num & 64) != 0)
            {
                chr = (char)(((num1 & num) << num3) | chr);
                break;
            }
            // Otherwise this is another continuation byte, and its 6 payload bits go 6 places
            // above the previous ones. For the euro sign (E2 82 AC): AC gives 0x2C, 82 adds 2 << 6
            // for 0xAC, then lead byte E2 under mask 15 adds 2 << 12, giving 0x20AC.
            chr = (char)(((num & 63) << num3) | chr);
            num3 = num3 + 6;
            num2 = num2 - 1;
        }
        while (num1 != 0);
        *ptr = num2;
        return chr;
    }

    /// <summary>
    /// Returns the field at offset 264, which InitBuffer sets to 256 and the conversions pass as
    /// the output size. The count of bytes in use is at offset 268 and is read by
    /// GetBufferUsedLength.
    /// </summary>
    internal static unsafe int GetBufferLength(NppSharp.ByteBuffer* n)
    {
        return *(int*)((byte*)n + 264);
    }

    /// <summary>
    /// Marks the buffer as empty without freeing or shrinking its storage. The data pointer and
    /// capacity are unchanged.
    /// </summary>
    internal static unsafe void ClearBufferLength(NppSharp.ByteBuffer* n)
    {
        *(int*)((byte*)n + 268) = 0;
    }

    /// <summary>
    /// The pointer at offset 0 points either at the inline storage at offset 4 or at a heap block,
    /// so callers must not assume either one.
    /// </summary>
    internal static unsafe sbyte* GetBufferData(NppSharp.ByteBuffer* n)
    {
        return *(sbyte**)n;
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores its value in the struct's first slot.
    /// SetGcHandleTarget later points it at the interface object, and FreeGcHandle must release it;
    /// otherwise the handle stays allocated for the life of the domain.
    /// </summary>
    [SecuritySafeCritical, DebuggerStepThrough]
    internal static unsafe NppInterfaceRoot* AllocGcHandle(NppInterfaceRoot* n)
    {
        IntPtr nullGlobalHandleValue = (IntPtr)GCHandle.Alloc(null);
        *(void**)n = nullGlobalHandleValue.ToPointer();
        return n;
    }
    
    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void FreeGcHandle(NppInterfaceRoot* n)
    {
        // The slot is read back as a 32-bit int. After Free it is zeroed, so the released handle
        // value is not left in place for a later read.
        IntPtr intPtr = new IntPtr(*(int*)n);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)n = 0;
    }
            
    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe NppInterfaceRoot* SetGcHandleTarget(NppInterfaceRoot* n, NppSharp.NppInterface s)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        GCHandle gCHandle = (GCHandle)intPtr;
        // Setting Target keeps the same handle, so any native copy of the slot value still refers
        // to it.
        gCHandle.Target = s;
        return n;
    }
    
    [SecuritySafeCritical]
    internal static unsafe NppSharp.NppInterface GetGcHandleTarget(NppInterfaceRoot* n)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        // Returns null while no target has been set. The cast throws InvalidCastException if the
        // target is some other type.
        return (NppSharp.NppInterface)((GCHandle)intPtr).Target;
    }

    /// <summary>
    /// Reads the handle the same way as GetGcHandleTarget; no additional test is made here.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe NppSharp.NppInterface GetGcHandleTargetChecked(NppInterfaceRoot* n)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        return (NppSharp.NppInterface)((GCHandle)intPtr).Target;
    }

    /// <summary>
    /// Sets up a wide-char buffer with 256 inline characters at offset 4 (512 bytes, ending at
    /// offset 516). The heap-block field at 516 starts null, the capacity at 520 is 256, the used
    /// count at 524 is 0, and the data pointer at 0 points at an empty inline string.
    /// EnsureCharBufferCapacity runs last, after every field it reads has been set.
    /// </summary>
    internal static unsafe NppSharp.CharBuffer* InitCharBuffer(NppSharp.CharBuffer* n, int size)
    {
        *(int*)((byte*)n + 516) = 0;
        *(int*)((byte*)n + 520) = 256;
        *(int*)((byte*)n + 524) = 0;
        char* inlineData = (char*)((byte*)n + 4);
        *inlineData = '\0';
        *(char**)n = inlineData;
        EnsureCharBufferCapacity(n, size);
        return n;
    }

    /// <summary>
    /// Frees only the heap block recorded at offset 516. The inline storage is part of the struct,
    /// so a buffer that never moved off it needs no free.
    /// </summary>
    internal static unsafe void ReleaseCharBuffer(NppSharp.CharBuffer* n)
    {
        void* block = *(void**)((byte*)n + 516);
        if (block != null)
        {
            FreeNativeBlock(block);
        }
    }

    internal static unsafe char* GetCharBufferData(NppSharp.CharBuffer* n)
    {
        return *(char**)n;
    }

    /// <summary>
    /// Byte version of the same layout: 256 inline bytes at offsets 4 to 259, heap block at 260
    /// (null), capacity at 264 (256), used length at 268 (0). The data pointer is aimed at the
    /// inline area, which holds an empty string.
    /// </summary>
    internal static unsafe NppSharp.ByteBuffer* InitBuffer(NppSharp.ByteBuffer* n, int size)
    {
        *(int*)((byte*)n + 260) = 0;
        *(int*)((byte*)n + 264) = 256;
        *(int*)((byte*)n + 268) = 0;
        sbyte* inlineData = (sbyte*)n + 4;
        *inlineData = 0;
        *(sbyte**)n = inlineData;
        // Capacity is requested only after every field is valid, so the growth routine sees a
        // consistent buffer.
        EnsureBufferCapacity(n, size);
        return n;
    }

    internal static unsafe void ReleaseBuffer(NppSharp.ByteBuffer* n)
    {
        void* block = *(void**)((byte*)n + 260);
        if (block != null)
        {
            FreeNativeBlock(block);
        }
    }

    /// <summary>
    /// No bounds check is made: index is added to the current data pointer as given.
    /// </summary>
    internal static unsafe sbyte* GetBufferAt(NppSharp.ByteBuffer* n, int index)
    {
        return *(sbyte**)n + index;
    }

    /// <summary>
    /// The store is passed as the list itself, so its list sits at offset 0 of the store.
    /// </summary>
    internal static unsafe NppSharp.StringStore* InitStringStore(NppSharp.StringStore* n)
    {
        ConstructStringStoreList((std.StringStoreList*)n);
        return n;
    }

    /// <summary>
    /// Deleting-destructor pattern: frees the GCHandle in the first slot and zeroes it, then frees
    /// the struct's own memory only when bit 0 of flags is set. With flags 0 the caller keeps the
    /// storage. The returned value is the argument pointer, which no longer refers to live memory
    /// after a delete.
    /// </summary>
    internal static unsafe void* ReleaseDockWindowPtr(NppSharp.DockWindowPtr* n, uint flags)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)n = 0;
        if ((flags & 1) != 0)
        {
            delete((void*)n);
        }
        return n;
    }

    /// <summary>
    /// Frees the GCHandle held in the first slot and zeroes the slot, without freeing the struct.
    /// </summary>
    internal static unsafe void FreeDockWindowHandle(NppSharp.DockWindowPtr* n)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)n = 0;
    }

    /// <summary>
    /// Stores a new, targetless GCHandle in the first slot. The struct must later be released
    /// through FreeDockWindowHandle or ReleaseDockWindowPtr.
    /// </summary>
    internal static unsafe NppSharp.DockWindowPtr* AllocDockWindowHandle(NppSharp.DockWindowPtr* n)
    {
        IntPtr nullGlobalHandleValue = (IntPtr)GCHandle.Alloc(null);
        *(void**)n = nullGlobalHandleValue.ToPointer();
        return n;
    }

    internal static unsafe int DockWindowWndProc(HWND__* hWindow, uint msg, uint wParam, int lParam)
    {
        // Message 1 is window creation; it returns 0 before the panelPtr pointer in the window's user
        // data is read, since that pointer is not yet stored.
        if (msg != 1)
        {
            // For any other message, the DockWindowPtr is taken from the user data. Its first slot
            // is a GCHandle whose target is the managed DockWindow, and that object's WndProc gets
            // the message. While no pointer is stored yet, messages go to DefWindowProcW.
            NppSharp.DockWindowPtr* panelPtr = (NppSharp.DockWindowPtr*)GetWindowLongW(hWindow, -21);
            if (panelPtr != null)
            {
                IntPtr intPtr = new IntPtr(*(int*)panelPtr);
                return ((NppSharp.DockWindow)((GCHandle)intPtr).Target).WndProc(hWindow, msg, wParam, lParam);
            }
            return DefWindowProcW(hWindow, msg, wParam, lParam);
        }
        return 0;
    }

    /// <summary>
    /// Same handle setup as AllocGcHandle, for the dock-window root. SetDockWindowHandleTarget
    /// attaches the DockWindow afterwards.
    /// </summary>
    [SecuritySafeCritical, DebuggerStepThrough]
    internal static unsafe DockWindowRoot* AllocDockWindowHandle(DockWindowRoot* n)
    {
        IntPtr nullGlobalHandleValue = (IntPtr)GCHandle.Alloc(null);
        *(void**)n = nullGlobalHandleValue.ToPointer();
        return n;
    }
    
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void FreeDockWindowHandle(DockWindowRoot* n)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)n = 0;
    }

    /// <summary>
    /// Points the existing handle at s without reallocating, so the slot value that native code
    /// already holds stays valid.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe DockWindowRoot* SetDockWindowHandleTarget(DockWindowRoot* n, NppSharp.DockWindow s)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Target = s;
        return n;
    }

    [SecuritySafeCritical]
    internal static unsafe NppSharp.DockWindow GetDockWindowHandleTarget(DockWindowRoot* n)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        return (NppSharp.DockWindow)((GCHandle)intPtr).Target;
    }

    internal static unsafe int LexerVersion(NppSharp.LexerWrapper* n)
    {
        return 0;
    }

    internal static unsafe int LexerPropertyType(NppSharp.LexerWrapper* n, sbyte* name)
    {
        return 0;
    }

    internal static unsafe int LexerPropertySet(NppSharp.LexerWrapper* n, sbyte* key, sbyte* val)
    {
        return 0;
    }

    internal static unsafe int LexerWordListSet(NppSharp.LexerWrapper* s, int n, sbyte* wl)
    {
        return 0;
    }

    internal static unsafe void LexerFold(NppSharp.LexerWrapper* n, uint startPos, int lengthDoc, int initStyle, npp.IDocument* pAccess)
    {
    }

    internal static unsafe void* LexerPrivateCall(NppSharp.LexerWrapper* n, int operation, void* pointer)
    {
        return null;
    }

    /// <summary>
    /// Unlike the other allocation helpers, this sets the handle's target to the lexer immediately.
    /// That keeps the lexer reachable from the managed heap for as long as the native side holds
    /// the handle, until FreeLexerHandle releases it.
    /// </summary>
    internal static unsafe LexerRoot* AllocLexerHandle(LexerRoot* n, NppSharp.ILexer t)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
        *(void**)n = intPtr.ToPointer();
        return n;
    }
    
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void FreeLexerHandle(LexerRoot* n)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)n = 0;
    }
    
    /// <summary>
    /// Casts the handle target back to ILexer. The slot must still hold a live handle from
    /// AllocLexerHandle.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe NppSharp.ILexer GetLexerHandleTarget(LexerRoot* n)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        return (NppSharp.ILexer)((GCHandle)intPtr).Target;
    }

    /// <summary>
    /// Offset 8 holds the docked flag as a single byte, and any nonzero value reads as true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsOutputWindowDocked(NppSharp.OutputWindow* n)
    {
        return *((byte*)n + 8) != 0;
    }

    /// <summary>
    /// Offset 292 holds the style number that UpdateOutputWindowScroll applies to newly appended
    /// text.
    /// </summary>
    internal static unsafe int GetOutputWindowStyle(NppSharp.OutputWindow* n)
    {
        return *(int*)((byte*)n + 292);
    }

    /// <summary>
    /// Offset 296 holds the visible flag. OutputWindowHandleMessage and ShowOutputWindow clear it
    /// when the window is hidden.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsOutputWindowVisible(NppSharp.OutputWindow* n)
    {
        return *((byte*)n + 296) != 0;
    }

    /// <summary>
    /// These setters only write the fields. They do not move, show or restyle the window itself.
    /// </summary>
    internal static unsafe void SetOutputWindowDocked(NppSharp.OutputWindow* n, [MarshalAs(UnmanagedType.U1)] bool docked)
    {
        *(bool*)((byte*)n + 8) = docked;
    }

    internal static unsafe void SetOutputWindowStyle(NppSharp.OutputWindow* n, int style)
    {
        *(int*)((byte*)n + 292) = style;
    }

    internal static unsafe void SetOutputWindowVisible(NppSharp.OutputWindow* n, [MarshalAs(UnmanagedType.U1)] bool visible)
    {
        *(bool*)((byte*)n + 296) = visible;
    }

    /// <summary>
    /// An output item stores the action at offset 0, the style at offset 4 and a native wide string
    /// at offset 8. The string is built as a copy of text through the copying ConstructString
    /// below.
    /// </summary>
    internal static unsafe NppSharp.OutputItem* InitOutputItem(NppSharp.OutputItem* n, NppSharp.OutputItemAction action, int style, std.NativeHandle* text)
    {
        *(int*)n = (int)action;
        *(int*)((byte*)n + 4) = style;
        ConstructString((std.NativeHandle*)((byte*)n + 8), text);
        return n;
    }

    /// <summary>
    /// Destroys the font-name string at offset 4 and also frees the record when bit 0 of flags is
    /// set. The returned pointer is the argument.
    /// </summary>
    internal static unsafe void* ReleaseOutputStyleRec(NppSharp.OutputStyleRec* n, uint flags)
    {
        DestroyStyleString((std.NativeString*)((byte*)n + 4));
        if ((flags & 1) != 0)
        {
            delete((void*)n);
        }
        return n;
    }

    /// <summary>
    /// Destroys only the font-name string. The record's memory stays with the caller.
    /// </summary>
    internal static unsafe void DestroyOutputStyleRec(NppSharp.OutputStyleRec* n)
    {
        DestroyStyleString((std.NativeString*)((byte*)n + 4));
    }
    
    /// <summary>
    /// Dispatches like DockWindowWndProc, except that the user data holds the native OutputWindow
    /// itself rather than a GCHandle. Messages therefore go directly to OutputWindowHandleMessage.
    /// </summary>
    internal static unsafe int OutputWindowWndProc(HWND__* hWindow, uint uiMsg, uint wParam, int lParam)
    {
        if (uiMsg != 1)
        {
            NppSharp.OutputWindow* window = (NppSharp.OutputWindow*)GetWindowLongW(hWindow, -21);
            if (window != null)
            {
                return OutputWindowHandleMessage(window, hWindow, uiMsg, wParam, lParam);
            }
            return DefWindowProcW(hWindow, uiMsg, wParam, lParam);
        }
        return 0;
    }

    /// <summary>
    /// Handles resize, hide and context-menu messages and returns 1 for them. Every other message
    /// goes to DefWindowProcW and its result is returned.
    /// </summary>
    internal static unsafe int OutputWindowHandleMessage(NppSharp.OutputWindow* n, HWND__* hWindow, uint uiMsg, uint wParam, int lParam)
    {
        // Message 5 (WM_SIZE) carries the new client width in the low word of lParam and the
        // height in the high word. The child window at offset 16 is resized to fill that area; for
        // example, lParam 0x012C0190 gives 400 by 300.
        if (uiMsg == 5)
        {
            HWND__* scintillaWindow = *(HWND__**)((byte*)n + 16);
            if (scintillaWindow != null)
            {
                MoveWindow(scintillaWindow, 0, 0, (ushort)lParam, (ushort)(lParam >> 16), 1);
            }
        }
        else if (uiMsg == 24)
        {
            // For message 24 (WM_SHOWWINDOW), a wParam of 0 means the window is being hidden, so
            // the visible flag at offset 296 is cleared. Showing the window leaves the flag
            // unchanged here.
            if (wParam == 0)
            {
                *((byte*)n + 296) = 0;
            }
        }
        else if (uiMsg != 123)
        {
            return DefWindowProcW(hWindow, uiMsg, wParam, lParam);
        }
        else
        {
            // Message 123 (WM_CONTEXTMENU) carries x in the low word and y in the high word of
            // lParam. Both are read as unsigned 16-bit values before being passed on.
            ShowOutputContextMenu(n, (ushort)lParam, (ushort)(lParam >> 16));
        }
        return 1;
    }

    /// <summary>
    /// Resizes the child window at offset 16 to the given size when it exists, anchored at 0,0.
    /// With no child window this does nothing.
    /// </summary>
    internal static unsafe void ResizeOutputWindow(NppSharp.OutputWindow* n, int width, int height)
    {
        HWND__* scintillaWindow = *(HWND__**)((byte*)n + 16);
        if (scintillaWindow != null)
        {
            MoveWindow(scintillaWindow, 0, 0, width, height, 1);
        }
    }
    
    /// <summary>
    /// Only hiding is handled here: false clears the visible flag, and true changes nothing.
    /// </summary>
    internal static unsafe void ShowOutputWindow(NppSharp.OutputWindow* n, [MarshalAs(UnmanagedType.U1)] bool show)
    {
        if (!show)
        {
            *((byte*)n + 296) = 0;
        }
    }

    /// <summary>
    /// Frees the item's string at offset 8. The item's own memory belongs to the caller.
    /// </summary>
    internal static unsafe void DestroyOutputItem(NppSharp.OutputItem* n)
    {
        FreeString((std.NativeHandle*)((byte*)n + 8));
    }
            
    /// <summary>
    /// Appends pending text to the child editor and styles it, keeping the view at the bottom if
    /// the caret was already there. Nothing happens while the pending length at offset 288 is 0.
    /// </summary>
    internal static unsafe void UpdateOutputWindowScroll(NppSharp.OutputWindow* n)
    {
        if (*(int*)((byte*)n + 288) != 0)
        {
            int caret = SendMessageA(*(HWND__**)((byte*)n + 16), 2008, 0, 0);
            int oldEnd = SendMessageA(*(HWND__**)((byte*)n + 16), 2183, 0, 0);
            // followsEnd is computed before the append, because afterwards oldEnd no longer marks
            // the end of the text.
            bool followsEnd = caret == oldEnd;
            // This message is sent with 0 here and with 1 after the update, bracketing the changes
            // the same way ClearOutputWindow does.
            SendMessageA(*(HWND__**)((byte*)n + 16), 2171, 0, 0);
            // Appends the pending text, passing its length from offset 288 as wParam and its
            // address from offset 20 as lParam.
            SendMessageA(*(HWND__**)((byte*)n + 16), 2282, *(uint*)((byte*)n + 288), *(int*)((byte*)n + 20));
            int newEnd = SendMessageA(*(HWND__**)((byte*)n + 16), 2183, 0, 0);
            // Styling starts at oldEnd and covers newEnd - oldEnd bytes with the style at offset
            // 292. For example, oldEnd 100 plus 20 appended bytes gives newEnd 120, and bytes 100
            // to 119 are styled.
            SendMessageA(*(HWND__**)((byte*)n + 16), 2032, (uint)oldEnd, 31);
            SendMessageA(*(HWND__**)((byte*)n + 16), 2033, (uint)(newEnd - oldEnd), *(int*)((byte*)n + 292));
            SendMessageA(*(HWND__**)((byte*)n + 16), 2171, 1, 0);
            // The caret moves only if it was at the old end, so a position set elsewhere in the
            // text is kept. With caret 100 and oldEnd 100 it moves to 120.
            if (followsEnd)
            {
                int end = SendMessageA(*(HWND__**)((byte*)n + 16), 2183, 0, 0);
                SendMessageA(*(HWND__**)((byte*)n + 16), 2025, (uint)end, 0);
            }
        }
    }

    /// <summary>
    /// Empties the child editor between the same pair of bracketing messages used when appending.
    /// The message in between goes through SendMessage, the SendMessageW binding.
    /// </summary>
    internal static unsafe void ClearOutputWindow(NppSharp.OutputWindow* n)
    {
        SendMessageA(*(HWND__**)((byte*)n + 16), 2171, 0, 0);
        SendMessage(*(HWND__**)((byte*)n + 16), 2004, 0, 0);
        SendMessageA(*(HWND__**)((byte*)n + 16), 2171, 1, 0);
    }
    
    /// <summary>
    /// Each font and color setter follows one pattern. It writes the value into the record returned
    /// by GetOutputStyleRec for style, then sends the same setting to the child window at offset 16
    /// if that window exists. The record keeps the value either way.
    /// </summary>
    internal static unsafe void SetOutputFontName(NppSharp.OutputWindow* n, int style, sbyte* pszFontName)
    {
        // The record's font name is a native string at offset 4. The window receives the caller's
        // pointer cast to int as lParam.
        AssignStyleString((std.NativeString*)((byte*)GetOutputStyleRec(n, style) + 4), pszFontName);
        HWND__* scintillaWindow = *(HWND__**)((byte*)n + 16);
        if (scintillaWindow != null)
        {
            SendMessageA(scintillaWindow, 2056, (uint)style, (int)pszFontName);
        }
    }

    /// <summary>
    /// The size is stored at offset 32 of the style record and passed to the window unchanged.
    /// </summary>
    internal static unsafe void SetOutputFontSize(NppSharp.OutputWindow* n, int style, int size)
    {
        *(int*)((byte*)GetOutputStyleRec(n, style) + 32) = size;
        HWND__* scintillaWindow = *(HWND__**)((byte*)n + 16);
        if (scintillaWindow != null)
        {
            SendMessageA(scintillaWindow, 2055, (uint)style, size);
        }
    }
    
    /// <summary>
    /// Bold, italic and underline are single bytes at record offsets 36, 37 and 38. The window
    /// receives 1 for true and 0 for false.
    /// </summary>
    internal static unsafe void SetOutputFontBold(NppSharp.OutputWindow* n, int style, [MarshalAs(UnmanagedType.U1)] bool bold)
    {
        *(bool*)((byte*)GetOutputStyleRec(n, style) + 36) = bold;
        HWND__* scintillaWindow = *(HWND__**)((byte*)n + 16);
        if (scintillaWindow != null)
        {
            SendMessageA(scintillaWindow, 2053, (uint)style, bold ? 1 : 0);
        }
    }

    internal static unsafe void SetOutputFontItalic(NppSharp.OutputWindow* n, int style, [MarshalAs(UnmanagedType.U1)] bool italic)
    {
        *(bool*)((byte*)GetOutputStyleRec(n, style) + 37) = italic;
        HWND__* scintillaWindow = *(HWND__**)((byte*)n + 16);
        if (scintillaWindow != null)
        {
            SendMessageA(scintillaWindow, 2054, (uint)style, italic ? 1 : 0);
        }
    }

    internal static unsafe void SetOutputFontUnderline(NppSharp.OutputWindow* n, int style, [MarshalAs(UnmanagedType.U1)] bool underline)
    {
        *(bool*)((byte*)GetOutputStyleRec(n, style) + 38) = underline;
        HWND__* scintillaWindow = *(HWND__**)((byte*)n + 16);
        if (scintillaWindow != null)
        {
            SendMessageA(scintillaWindow, 2059, (uint)style, underline ? 1 : 0);
        }
    }

    /// <summary>
    /// Colors are ints at record offsets 40 (foreground, here) and 44 (background, in
    /// SetOutputBackColor), passed to the window as they are.
    /// </summary>
    internal static unsafe void SetOutputForeColor(NppSharp.OutputWindow* n, int style, int foreColor)
    {
        *(int*)((byte*)GetOutputStyleRec(n, style) + 40) = foreColor;
        HWND__* scintillaWindow = *(HWND__**)((byte*)n + 16);
        if (scintillaWindow != null)
        {
            SendMessageA(scintillaWindow, 2051, (uint)style, foreColor);
        }
    }

    internal static unsafe void SetOutputBackColor(NppSharp.OutputWindow* n, int style, int backColor)
    {
        *(int*)((byte*)GetOutputStyleRec(n, style) + 44) = backColor;
        HWND__* scintillaWindow = *(HWND__**)((byte*)n + 16);
        if (scintillaWindow != null)
        {
            SendMessageA(scintillaWindow, 2052, (uint)style, backColor);
        }
    }

    /// <summary>
    /// Constructs only the font-name string at offset 4. The numeric and flag fields keep whatever
    /// the memory already held.
    /// </summary>
    internal static unsafe NppSharp.OutputStyleRec* InitOutputStyleRec(NppSharp.OutputStyleRec* n)
    {
        ConstructStyleString((std.NativeString*)((byte*)n + 4));
        return n;
    }

    /// <summary>
    /// Overload without a size: it sets the same fields as InitBuffer(n, size) but never requests
    /// growth, so the buffer stays at its 256-byte inline capacity.
    /// </summary>
    internal static unsafe NppSharp.ByteBuffer* InitBuffer(NppSharp.ByteBuffer* n)
    {
        *(int*)((byte*)n + 260) = 0;
        *(int*)((byte*)n + 264) = 256;
        *(int*)((byte*)n + 268) = 0;
        sbyte* inlineData = (sbyte*)n + 4;
        *inlineData = 0;
        *(sbyte**)n = inlineData;
        return n;
    }

    /// <summary>
    /// Reads the used-length field at offset 268. ClearBufferLength and the empty-input conversion
    /// path set it to 0.
    /// </summary>
    internal static unsafe int GetBufferUsedLength(NppSharp.ByteBuffer* n)
    {
        return *(int*)((byte*)n + 268);
    }

    /// <summary>
    /// A list node keeps its OutputItem at offset 8, so the item's string is at node offset 16.
    /// That string is freed, and the node itself is freed only when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void* ReleaseOutputItemNode(std.OutputItemListBase._Node* n, uint flags)
    {
        NppSharp.OutputItem* item = (NppSharp.OutputItem*)((byte*)n + 8);
        FreeString((std.NativeHandle*)((byte*)item + 8));
        if ((flags & 1) != 0)
        {
            delete((void*)n);
        }
        return n;
    }

    /// <summary>
    /// Copy constructor: copies the action and style ints, then builds an independent copy of s's
    /// string, so the two items do not share a buffer.
    /// </summary>
    [SpecialName]
    internal static unsafe NppSharp.OutputItem* InitOutputItem(NppSharp.OutputItem* n, NppSharp.OutputItem* s)
    {
        *(int*)n = *(int*)s;
        *(int*)((byte*)n + 4) = *(int*)((byte*)s + 4);
        ConstructString((std.NativeHandle*)((byte*)n + 8), (std.NativeHandle*)((byte*)s + 8));
        return n;
    }

    /// <summary>
    /// __native_dllmain_reason holds uint.MaxValue until a reason is recorded. Any other value
    /// counts as attached.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainAttached()
    {
        int num;
        if (__native_dllmain_reason == uint.MaxValue)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        return (byte)num != 0;
    }

    /// <summary>
    /// Reason 1 is DLL_PROCESS_ATTACH and reason 0 is DLL_PROCESS_DETACH in the Windows loader's
    /// numbering.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainProcessAttach()
    {
        return (byte)((__native_dllmain_reason == 1 ? 1 : 0)) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainProcessDetach()
    {
        return (byte)((__native_dllmain_reason == 0 ? 1 : 0)) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsVcclritAttached()
    {
        int num;
        if (__native_vcclrit_reason == uint.MaxValue)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        return (byte)num != 0;
    }

    /// <summary>
    /// Returns false only when a DllMain reason is recorded, that reason is process attach or
    /// process detach, and no vcclrit reason is recorded. Every other case returns true, including
    /// when no DllMain reason exists. With reason 1 and vcclrit unset the result is false; with
    /// reason 2 it is true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeRunning()
    {
        int num;
        if (__native_dllmain_reason == uint.MaxValue)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        if ((byte)num == 0)
        {
            return true;
        }
        int num1;
        if (__native_vcclrit_reason == uint.MaxValue)
        {
            num1 = 0;
        }
        else
        {
            num1 = 1;
        }
        if ((byte)num1 != 0)
        {
            return true;
        }
        int num2;
        if ((byte)(__native_dllmain_reason == 1 ? 1 : 0) == 0 && (byte)(__native_dllmain_reason == 0 ? 1 : 0) == 0)
        {
            num2 = 1;
        }
        else
        {
            num2 = 0;
        }
        return (byte)num2 != 0;
    }

    /// <summary>
    /// Used when cleanup after a failed load throws again. innerException is the first failure and
    /// nestedException the later one, which may be null.
    /// </summary>
    internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Registers handler with the module uninitializer, the same path RegisterUnloadHandler uses
    /// for OnModuleUnload.
    /// </summary>
    internal static void AddUninitializerHandler(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reads the native GUID field by field (4-byte Data1 at offset 0, 2-byte fields at offsets 4
    /// and 6, single bytes at 8 to 15) and builds the managed Guid. The integer fields are read in
    /// the process's own byte order.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Guid ToManagedGuid(_GUID* guid)
    {
        Guid guid1 = new Guid(*(uint*)guid, *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
        return guid1;
    }
            
    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }
            
    /// <summary>
    /// True when vtable setup is needed and not yet done, or when native setup is needed,
    /// per-process setup has not run and native startup is still uninitialized. &amp;&amp; binds
    /// tighter than ||, so the last three tests form one group.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsStartupPending()
    {
        int num;
        if (NeedsVtableInitialization() && !initializedVtables || NeedsNativeInitialization() && !initializedPerProcess && __native_startup_state == __enative_startup_state.__uninitialized)
        {
            num = 1;
        }
        else
        {
            num = 0;
        }
        return (byte)num != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInitialized()
    {
        return initializedNative;
    }

    internal static void ResetUnloadEnabled()
    {
        unloadEnabled = 0;
    }

    internal static void ResetExitCallbackEntered()
    {
        exitCallbackEntered = 0;
    }

    internal static void ResetRegistrationPending()
    {
        registrationPending = false;
    }

    internal static void ResetUnloadProgress()
    {
        unloadProgress = Progress.State.NotStarted;
    }

    internal static void ResetLoaderProgress()
    {
        loaderProgress = Progress.State.NotStarted;
    }

    internal static void ResetDomainProgress()
    {
        domainProgress = Progress.State.NotStarted;
    }

    internal static void ResetStartupProgress()
    {
        startupProgress = Progress.State.NotStarted;
    }
    
    /// <summary>
    /// Stores the phase message before running default-domain setup. If that step throws and the
    /// exception reaches StartModuleLoad, the ModuleLoadException there carries this message.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void InitializeDefaultDomain(LanguageSupport* support)
    {
        SetNativeHandleMessage((MessageRoot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        RunDefaultDomainInit();
    }

    /// <summary>
    /// Sets its own phase message first, then subscribes OnModuleUnload so the unload teardown runs
    /// when the uninitializer fires.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void RegisterUnloadHandler(LanguageSupport* support)
    {
        EventHandler eventHandler;
        SetNativeHandleMessage((MessageRoot*)support, "The C++ module failed to load during registration for the unload events.\n");
        eventHandler = new EventHandler(OnModuleUnload);
        ModuleUninitializer._ModuleUninitializer.AddHandler(eventHandler);
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Tears down per-process state in this order: run the exit callbacks, clear the vtable flag,
    /// shut down the native CRT with _cexit if it was started (resetting the startup state and
    /// flag), and finally clear the per-process flag so a later load starts again. The cookie is
    /// not read, and the result is always 0.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int RunExitCallback(void* cookie)
    {
        _exit_callback();
        initializedVtables = false;
        if (nativeCrtStarted)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            nativeCrtStarted = false;
        }
        initializedPerProcess = false;
        return 0;
    }
    
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical, PrePrepareMethod]
    internal static void OnModuleUnload(object source, EventArgs arguments)
    {
        // Exchange returns the previous value, so only the first caller after a reset sees 0 and
        // continues. Later calls, such as a second unload event, do nothing.
        if (unloadEnabled != 0 && Interlocked.Exchange(ref exitCallbackEntered, 1) == 0)
        {
            // The count is decremented before the callbacks run. Only the domain that brings it to
            // 0 also uninitializes the process, after running its own app exit callback.
            bool lastDomain = Interlocked.Decrement(ref appDomainCount) == 0;
            _app_exit_callback();
            if (lastDomain)
            {
                UninitializeProcess();
            }
        }
    }
    
    /// <summary>
    /// Undoes the appDomainCount increment made by StartModuleLoad. Every failing domain runs its
    /// app exit callback, and the one that brings the count to 0 also uninitializes the process.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void FailStartup(LanguageSupport* support, Exception innerException)
    {
        try
        {
            if (Interlocked.Decrement(ref appDomainCount) == 0)
            {
                RunAppExitCallback();
                UninitializeProcess();
            }
            else
            {
                RunAppExitCallback();
            }
        }
        catch (Exception ex1)
        {
            // A failure during cleanup is rethrown together with the original cause so neither is
            // lost. The parameterless catch below handles non-Exception throws and passes null as
            // the nested exception.
            ThrowNestedLoadException(innerException, ex1);
        }
        catch
        {
            ThrowNestedLoadException(innerException, null);
        }
    }

    /// <summary>
    /// LanguageSupport begins with the message-handle slot, so it is handled through MessageRoot
    /// casts. Alloc and Free must be paired just like the GCHandle helpers.
    /// </summary>
    [SecurityCritical]
    internal static unsafe LanguageSupport* AllocLanguageSupport(LanguageSupport* support)
    {
        AllocNativeHandle((MessageRoot*)support);
        return support;
    }

    [SecurityCritical]
    internal static unsafe void FreeLanguageSupport(LanguageSupport* support)
    {
        FreeNativeHandle((MessageRoot*)support);
    }

    [DebuggerStepThrough, SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void StartModuleLoad(LanguageSupport* support)
    {
        bool flag = false;
        // The empty try with its work in finally makes the increment and the flag one unit that a
        // thread abort cannot split. flag is true exactly when the count was raised and must be
        // undone on failure.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetNativeHandleMessage((MessageRoot*)support, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref appDomainCount);
                flag = true;
            }
            InitializeModule(support);
        }
        catch (Exception ex1)
        {
            // FailStartup runs only if the count was raised. The ModuleLoadException then carries
            // whichever phase message support held last, which names the step that was running.
            if (flag)
            {
                FailStartup(support, ex1);
            }
            throw new ModuleLoadException(GetNativeHandleMessage((MessageRoot*)support), ex1);
        }
        catch
        {
            if (flag)
            {
                FailStartup(support, null);
            }
            throw new ModuleLoadException(GetNativeHandleMessage((MessageRoot*)support), (Exception)null);
        }
    }

    /// <summary>
    /// The message handle starts with no target. SetNativeHandleMessage replaces the target string
    /// at each startup phase, and GetNativeHandleMessage reads the latest one.
    /// </summary>
    [SecuritySafeCritical, DebuggerStepThrough]
    internal static unsafe MessageRoot* AllocNativeHandle(MessageRoot* n)
    {
        IntPtr nullGlobalHandleValue = (IntPtr)GCHandle.Alloc(null);
        *(void**)n = nullGlobalHandleValue.ToPointer();
        return n;
    }
    
    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void FreeNativeHandle(MessageRoot* n)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)n = 0;
    }
            
    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe MessageRoot* SetNativeHandleMessage(MessageRoot* n, string s)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Target = s;
        return n;
    }

    /// <summary>
    /// Returns the last stored phase message, or null if none was set after allocation.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GetNativeHandleMessage(MessageRoot* n)
    {
        IntPtr intPtr = new IntPtr(*(int*)n);
        return (string)((GCHandle)intPtr).Target;
    }
    
    [SpecialName]
    internal static unsafe std._Exception_ptr* CopyExceptionPtr(std._Exception_ptr* n, std._Exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy((void*)n, (void*)_Rhs);
        return n;
    }

    /// <summary>
    /// Counts are in wide chars and are converted to bytes by the shift, so _N of 5 copies 10
    /// bytes. Overlapping ranges must go through wmemmove, which uses memmove.
    /// </summary>
    internal static unsafe char* wmemcpy(char* _S1, char* _S2, uint _N)
    {
        return (char*)memcpy(_S1, (void*)_S2, _N << 1);
    }

    internal static unsafe char* wmemmove(char* _S1, char* _S2, uint _N)
    {
        return (char*)memmove(_S1, (void*)_S2, _N << 1);
    }

    /// <summary>
    /// Same as wmemcpy with a different parameter naming: _Count chars become _Count * 2 bytes.
    /// </summary>
    internal static unsafe char* WideMemCopy(char* _First1, char* _First2, uint _Count)
    {
        return (char*)memcpy((void*)_First1, (void*)_First2, _Count << 1);
    }

    internal static unsafe char* WideMemMove(char* _First1, char* _First2, uint _Count)
    {
        return (char*)memmove((void*)_First1, (void*)_First2, _Count << 1);
    }

    internal static unsafe void AssignWideChar(char* _Left, char* _Right)
    {
        *(ushort*)_Left = *(ushort*)_Right;
    }

    /// <summary>
    /// Starts the new iterator detached (both words 0), then lets AdoptIterator take over whatever
    /// _Right is linked to.
    /// </summary>
    [SpecialName]
    internal static unsafe std._Iterator_base12* CopyIteratorBase(std._Iterator_base12* n, std._Iterator_base12* _Right)
    {
        *(int*)n = 0;
        *(int*)((byte*)n + 4) = 0;
        AdoptIterator(n, _Right);
        return n;
    }

    /// <summary>
    /// Copies the container's first word into the iterator's first word. A null parent leaves the
    /// iterator as it was.
    /// </summary>
    internal static unsafe void AttachIteratorToContainer(std._Iterator_base12* n, std._Container_base12* _Parent)
    {
        if (_Parent != null)
        {
            *(int*)n = *(int*)_Parent;
        }
    }

    [SpecialName]
    internal static unsafe std.ExceptionPtrWrapper* AssignExceptionPtr(std.ExceptionPtrWrapper* n, std.ExceptionPtrWrapper* s)
    {
        return n;
    }

    internal static unsafe void DestroyRuntimeError(std.runtime_error* n)
    {
        DestroyExceptionObject((std.exception*)n);
    }

    /// <summary>
    /// Shares _Right's facet pointer and increments its reference count, so both locales now hold a
    /// reference to the same facet.
    /// </summary>
    [SpecialName]
    internal static unsafe std.locale* AssignLocale(std.locale* n, std.locale* _Right)
    {
        std.locale.facet* facet = *(std.locale.facet**)_Right;
        *(std.locale.facet**)n = facet;
        IncrementFacetRef(facet);
        return n;
    }

    internal static unsafe void DestroySystemError(std.system_error* n)
    {
        DestroyExceptionObject((std.exception*)n);
    }

    /// <summary>
    /// The failure object is torn down as a system_error, which in turn goes through the common
    /// exception destructor.
    /// </summary>
    internal static unsafe void DestroyIosFailure(std.ios_base.failure* n)
    {
        DestroySystemError((std.system_error*)n);
    }

    internal static unsafe std._Fac_node* InitFacetNode(std._Fac_node* n, std._Fac_node* _Nextarg, std.locale.facet* _Facptrarg)
    {
        *(std._Fac_node**)n = _Nextarg;
        *(std.locale.facet**)((byte*)n + 4) = _Facptrarg;
        return n;
    }

    /// <summary>
    /// Empties facetList under locale lock 0. Each head node is unlinked before it is destroyed, so
    /// a node being destroyed is already off the list. The lock is released in finally only if it
    /// was taken.
    /// </summary>
    internal static unsafe void RunFacetTidy()
    {
        std._Fac_node* node;
        int num;
        bool flag = false;
        num = 0;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // Taking the lock inside a finally block keeps the lock and flag in step, so the
                // outer finally never releases a lock it did not take.
                EnterLocaleLock(num);
                flag = true;
            }
            while (facetList != null)
            {
                node = facetList;
                facetList = *(std._Fac_node**)facetList;
                DestroyFacetNode(node, 1);
            }
        }
        finally
        {
            if (flag)
            {
                LeaveLocaleLock(num);
            }
        }
    }

    /// <summary>
    /// Releases the facet held by the node, then frees the node itself when bit 0 of flags is set.
    /// RunFacetTidy passes 1.
    /// </summary>
    internal static unsafe void* DestroyFacetNode(std._Fac_node* n, uint flags)
    {
        ReleaseFacet(n);
        if ((flags & 1) != 0)
        {
            delete((void*)n);
        }
        return n;
    }

    internal static unsafe void DestroyFacetTidyRegistry(std._Fac_tidy_reg_t* n)
    {
        RunFacetTidy();
    }

    /// <summary>
    /// Passes TidyFacets to _atexit_m_appdomain, which is the way facet cleanup is scheduled.
    /// </summary>
    internal static unsafe void RegisterFacetTidy()
    {
        _atexit_m_appdomain(&TidyFacets);
    }

    internal static void TidyFacets()
    {
        RunFacetTidy();
    }

    /// <summary>
    /// Pushes facet n onto the front of facetList in a new 8-byte node. RunFacetTidy walks from the
    /// head, so facets are freed newest first.
    /// </summary>
    internal static unsafe void RegisterFacet(std.locale.facet* n)
    {
        std._Fac_node* node = (std._Fac_node*)@new(8);
        bool flag = false;
        std._Fac_node* head = null;
        try
        {
            if (node != null)
            {
                *(std._Fac_node**)node = facetList;
                *(std.locale.facet**)((byte*)node + 4) = n;
                head = node;
                flag = true;
            }
            else
            {
                head = null;
                flag = true;
            }
        }
        finally
        {
            // flag is set on both paths through the try, so this delete runs only if an exception
            // escapes before the node is linked in.
            if (!flag)
            {
                delete(node);
            }
        }
        facetList = head;
    }

    /// <summary>
    /// Starts n as an empty inline string, then copies _Right from offset 0 with count
    /// uint.MaxValue.
    /// </summary>
    [SpecialName]
    internal static unsafe std.NativeHandle* ConstructString(std.NativeHandle* n, std.NativeHandle* _Right)
    {
        ResizeString(n, false, 0);
        AssignStringRange(n, _Right, 0, uint.MaxValue);
        return n;
    }

    /// <summary>
    /// Frees any heap buffer and returns the string to the empty inline state, so n can be reused
    /// afterwards.
    /// </summary>
    internal static unsafe void FreeString(std.NativeHandle* n)
    {
        ResizeString(n, true, 0);
    }

    [SpecialName]
    internal static unsafe std.NativeSlot* AssignStringView(std.NativeSlot* n, std.NativeSlot* s)
    {
        return n;
    }

    /// <summary>
    /// String layout: offsets 0 to 15 hold either eight inline wide chars or a heap pointer, offset
    /// 16 holds the length and offset 20 the capacity. A capacity of 8 or more means the heap
    /// buffer is in use. For example, resetting a 20-char heap string with _Newsize 0 frees its
    /// block and leaves capacity 7, length 0 and a terminator at offset 0.
    /// </summary>
    internal static unsafe void ResizeString(std.NativeHandle* n, [MarshalAs(UnmanagedType.U1)] bool _Built, uint _Newsize)
    {
        // A heap buffer is freed only when _Built is true. With false the old contents are
        // ignored, as for a freshly constructed string.
        if (_Built && 8u <= *(uint*)((byte*)n + 20))
        {
            char* block = *(char**)n;
            if (0 < _Newsize)
            {
                // The first _Newsize chars are copied from the heap block into the inline area
                // before the block is freed. The inline area holds 7 chars plus a terminator, so
                // _Newsize must not exceed 7.
                memcpy(n, block, _Newsize << 1);
            }
            delete(block);
        }
        *(int*)((byte*)n + 20) = 7;
        *(int*)((byte*)n + 16) = (int)_Newsize;
        *(short*)((byte*)GetStringPointer(n) + _Newsize * 2) = 0;
    }

    internal static unsafe std.NativeAllocatorProxy* InitAllocator(std.NativeAllocatorProxy* n, std.NativeNode* _Al)
    {
        return n;
    }

    internal static unsafe void DestroyAllocator(std.NativeAllocatorProxy* n)
    {
    }

    [SpecialName]
    internal static unsafe std.NativeNode* AssignAllocator(std.NativeNode* n, std.NativeNode* s)
    {
        return n;
    }

    /// <summary>
    /// Capacity in chars, excluding the terminator. Values of 7 and below mean the text is stored
    /// inline.
    /// </summary>
    internal static unsafe uint GetStringCapacity(std.NativeHandle* n)
    {
        return (uint)(*(int*)((byte*)n + 20));
    }

    /// <summary>
    /// Writes the new length and puts a terminator right after it. The storage must already hold at
    /// least _Newsize + 1 chars.
    /// </summary>
    internal static unsafe void SetStringLength(std.NativeHandle* n, uint _Newsize)
    {
        *(int*)((byte*)n + 16) = (int)_Newsize;
        *(short*)((byte*)GetStringPointer(n) + _Newsize * 2) = 0;
    }

    internal static unsafe void FreeStringBuffer(std.NativeNode* n, char* _Ptr, uint count)
    {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// Fixed upper limit of 2147483646 chars, returned without reading n.
    /// </summary>
    internal static unsafe uint GetStringMaxSize(std.NativeHandle* n)
    {
        return 2147483646u;
    }

    /// <summary>
    /// Delegates to AllocateChars with a null hint. FreeStringBuffer releases such blocks with
    /// delete and ignores the count.
    /// </summary>
    internal static unsafe char* AllocStringBuffer(std.NativeNode* n, uint _Count)
    {
        return AllocateChars(_Count, (char*)null);
    }

    internal static unsafe uint GetAllocatorMaxSize(std.NativeNode* n)
    {
        return int.MaxValue;
    }

    /// <summary>
    /// Returns the GCHandle boxed as a ValueType when handleValue is set, or null when it is not.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe ValueType GetHandleValue()
    {
        if (handleValue != null)
        {
            IntPtr intPtr = new IntPtr(handleValue);
            return (ValueType)GCHandle.FromIntPtr(intPtr);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Clears handleValue first, then hands value to StoreHandleValue.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void SetHandleValue(object value)
    {
        handleValue = null;
        StoreHandleValue(value);
    }

    [SecuritySafeCritical, DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasLockHandle()
    {
        int num;
        if (GetLockObject() == null)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        return (byte)num != 0;
    }

    /// <summary>
    /// Creates the lock object on first use or after it was released, resetting the depth to 0,
    /// then counts this entry. Calls must be balanced: two enters and one exit leave depth 1 and
    /// the object still alive.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void EnterLockDepth()
    {
        if (!HasLockHandle())
        {
            handleValue = null;
            StoreHandleValue(new object());
            lockDepth = 0;
        }
        lockDepth = lockDepth + 1;
    }

    /// <summary>
    /// At depth 0 the lock object is released, so the next EnterLockDepth creates a new one.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static void ExitLockDepth()
    {
        lockDepth = lockDepth - 1;
        if (lockDepth == 0)
        {
            ReleaseLockHandle();
        }
    }

    /// <summary>
    /// Expects the lock object to exist, because Monitor.Enter throws ArgumentNullException for
    /// null. TryEnterLock checks for the object first.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static void EnterLock()
    {
        object obj = GetLockObject();
        Monitor.Enter(obj);
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static void ExitLock()
    {
        object obj = GetLockObject();
        Monitor.Exit(obj);
    }

    /// <summary>
    /// Returns false without blocking only when no lock object exists. Otherwise it waits for the
    /// monitor and returns true.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool flag = false;
        if (HasLockHandle())
        {
            object obj = GetLockObject();
            Monitor.Enter(obj);
            flag = true;
        }
        return flag;
    }

    /// <summary>
    /// Exits the monitor only when a lock object exists. It must follow a successful TryEnterLock
    /// on the same thread, as Monitor.Exit requires.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool flag = false;
        if (HasLockHandle())
        {
            object obj = GetLockObject();
            Monitor.Exit(obj);
            flag = true;
        }
        return flag;
    }
    
    /// <summary>
    /// Raises the depth, creating the lock object if needed, and reports whether one now exists.
    /// Each call adds a level that ExitLockDepthChecked removes.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EnsureLockHandle()
    {
        EnterLockDepth();
        return HasLockHandle();
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static void ExitLockDepthChecked()
    {
        lockDepth = lockDepth - 1;
        if (lockDepth == 0)
        {
            ReleaseLockHandle();
        }
    }
    
    /// <summary>
    /// Appends func to an exit list given by reference. The slot count and the encoded begin and
    /// end pointers are updated in place, so one routine serves any list. Returns 0 when func was
    /// stored, and -1 for a null func, when no lock object exists, or when memory could not be
    /// grown.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, void** __ponexitend_e, void** __ponexitbegin_e)
    {
        delegate*<void> registered = null;
        if (func == null)
        {
            return -1;
        }
        // Without a lock object nothing is registered and the call falls through to return -1.
        if (TryEnterLock())
        {
            try
            {
                try
                {
                    void** begin = (void**)DecodePointer(*__ponexitbegin_e);
                    void** end = (void**)DecodePointer(*__ponexitend_e);
                    // Entries are 4-byte function pointers, so usedBytes >> 2 is the number of
                    // entries already stored.
                    int usedBytes = (int)((byte*)end - (byte*)begin);
                    // Growth happens only when every slot is taken. With 32 slots and 31 entries,
                    // 31 < 31 is false and the 32nd entry fits; with 32 entries, 31 < 32 triggers
                    // growth.
                    if (*__pexit_list_size - 1 < (uint)usedBytes >> 2)
                    {
                        try
                        {
                            uint size = *__pexit_list_size * 4;
                            uint byteGrowth;
                            // The added bytes equal the current byte size capped at 2048. 32 slots
                            // (128 bytes) grow to 256 bytes and 64 slots, while 1024 slots (4096
                            // bytes) grow by 2048 bytes to 1536 slots.
                            if (2048 < size)
                            {
                                byteGrowth = 2048;
                            }
                            else
                            {
                                byteGrowth = size;
                            }
                            IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(size + byteGrowth)));
                            // end is rebuilt from the saved byte offset because ReAllocHGlobal may
                            // move the block to a new address.
                            end = (void**)((byte*)grown.ToPointer() + usedBytes);
                            begin = (void**)grown.ToPointer();
                            uint slots = *__pexit_list_size;
                            uint slotGrowth;
                            // The slot count grows by min(slots, 512), which is the same growth as
                            // min(bytes, 2048) expressed in 4-byte slots.
                            if (512 < slots)
                            {
                                slotGrowth = 512;
                            }
                            else
                            {
                                slotGrowth = slots;
                            }
                            *__pexit_list_size = slots + slotGrowth;
                        }
                        catch (OutOfMemoryException)
                        {
                            // If the large growth fails, a minimal growth of 16 bytes is tried; if
                            // that also fails, the outer handler swallows it and the function
                            // returns -1 because nothing was registered.
                            IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4 + 16)));
                            end = (void**)((byte*)grown.ToPointer() + usedBytes);
                            begin = (void**)grown.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4;
                        }
                    }
                    *end = func;
                    // The entry has just been written at the old end. Advancing end and then
                    // re-encoding both pointers makes it part of the list.
                    end = end + 1;
                    // registered marks success. It stays null if an OutOfMemoryException skipped
                    // the store, which leads to the -1 return.
                    registered = func;
                    *__ponexitbegin_e = EncodePointer(begin);
                    *__ponexitend_e = EncodePointer(end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                // The lock is released in finally, so it is freed even when growing the list
                // fails.
                TryExitLock();
            }
            if (registered != null)
            {
                return 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// Creates the module exit list: 128 bytes from AllocHGlobal give 32 four-byte slots, stored
    /// encoded, with end equal to begin because the list starts empty. Returns 1 only when
    /// EnsureLockHandle reports a lock object; otherwise it returns 0 and leaves the list
    /// untouched.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        bool flag = true;
        int num = 0;
        if (EnsureLockHandle() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            exitListBegin = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            exitListEnd = exitListBegin;
            exitListSize = 32;
            num = 1;
        }
        return num;
    }

    /// <summary>
    /// Same setup for the per-app-domain list, but it returns 1 whether or not a lock object
    /// exists.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        bool flag = true;
        if (EnsureLockHandle() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }
        return 1;
    }

    /// <summary>
    /// Gets the handle of the module that defines ThisModule. That is the module in which
    /// ResolveMethodPointer resolves its tokens.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        ModuleHandle moduleHandle = typeof(ThisModule).Module.ModuleHandle;
        return moduleHandle;
    }

    /// <summary>
    /// The incoming value is never called. It is read as a method metadata token, resolved in this
    /// module, and replaced by the method's native entry point from GetFunctionPointer.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        IntPtr functionPointer;
        RuntimeMethodHandle runtimeMethodHandle;
        ModuleHandle moduleHandle = GetThisModuleHandle();
        runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
