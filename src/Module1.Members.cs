/*
 * Holds Module1's start and unload state and the helpers it relies on. The static constructor
 * starts the module through StartModuleLoad with a LanguageSupport that is freed whatever happens.
 * There are two exit lists, one per domain and one per process. Both are stored encoded, and
 * RunExitList runs each from its last entry to its first. Raw-offset helpers manage native wide
 * strings and byte and wide buffers that start inline and move to the heap. Further helpers handle
 * the output panel's style records, which are found by style number or created on first request.
 */
using System;
using System.Runtime.InteropServices;
using CrtImplementationDetails;

// Module1's state for start and unload, its exit lists and lock handle, and the wide-string,
// buffer, facet and output-panel members that Module1.cs calls.
internal partial class Module1
{
    /// <summary>
    /// Head of a singly linked list of _Fac_node: the next node is at +0 and the facet at +4, and
    /// RegisterFacet adds new nodes at the head.
    /// </summary>
    internal static unsafe std._Fac_node* facetList;

    // uint.MaxValue: not inside DllMain.
    internal static uint __native_dllmain_reason = uint.MaxValue;
    /// <summary>
    /// Uses the same uint.MaxValue sentinel as the reason above.
    /// </summary>
    internal static uint __native_vcclrit_reason = uint.MaxValue;

    internal static int appDomainCount;
    internal static bool initializedVtables;
    internal static bool initializedPerProcess;
    internal static bool initializedNative;
    internal static bool nativeCrtStarted;
    internal static __enative_startup_state __native_startup_state;

    // The process-wide exit list, stored encoded like the app-domain one.
    internal static unsafe void* exitListBegin;
    /// <summary>
    /// End pointer of the process list, encoded like its begin.
    /// </summary>
    internal static unsafe void* exitListEnd;
    /// <summary>
    /// Capacity in entries: ExitListTests shows a 32-entry list growing to 64 when 40 functions are
    /// added.
    /// </summary>
    internal static uint exitListSize;

    /// <summary>
    /// The finally block frees the support even when StartModuleLoad throws a load exception.
    /// </summary>
    static unsafe Module1()
    {
        LanguageSupport support;
        AllocLanguageSupport(&support);
        try
        {
            StartModuleLoad(&support);
        }
        finally
        {
            FreeLanguageSupport(&support);
        }
    }

    /// <summary>
    /// Returns the object the lock's GC handle points to, or null when there is no handle value.
    /// </summary>
    internal static object GetLockObject()
    {
        GCHandle? handle = (GCHandle?)GetHandleValue();
        return handle?.Target;
    }

    internal static unsafe void StoreHandleValue(object value)
    {
        // A normal GC handle keeps the object alive until ReleaseLockHandle frees it; only its
        // IntPtr form is kept.
        handleValue = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static unsafe void ReleaseLockHandle()
    {
        // The null check plus the reset below make a second release a no-op.
        if (handleValue != null)
        {
            GCHandle.FromIntPtr(new IntPtr(handleValue)).Free();
            handleValue = null;
        }
    }

    internal static unsafe char* GetStringPointer(std.NativeHandle* n)
    {
        // A capacity below 8 means the characters sit inline at +0; otherwise +0 holds a heap
        // pointer.
        if (*(uint*)((byte*)n + 20) < 8u)
        {
            return (char*)n;
        }
        return *(char**)n;
    }

    internal static unsafe std.NativeHandle* AssignStringRange(std.NativeHandle* n, std.NativeHandle* _Right, uint _Roff, uint _Count)
    {
        // Copies from _Roff to the end of _Right, clamped to _Count: a size of 10, _Roff 3 and
        // _Count 100 give 7 characters.
        uint count = *(uint*)((byte*)_Right + 16) - _Roff;
        if (_Count < count)
        {
            count = _Count;
        }
        uint capacity = *(uint*)((byte*)n + 20);
        // Grows only when the current capacity is too small. The new block has one extra character
        // for the terminator, and the old block is deleted only if it was on the heap (capacity 8
        // or more).
        if (capacity < count)
        {
            char* block = AllocateChars(count + 1, null);
            if (8u <= capacity)
            {
                delete(*(void**)n);
            }
            *(char**)n = block;
            *(uint*)((byte*)n + 20) = count;
        }
        // wmemmove rather than a plain copy, because source and destination may be the same
        // string.
        wmemmove(GetStringPointer(n), GetStringPointer(_Right) + _Roff, count);
        SetStringLength(n, count);
        return n;
    }

    internal static unsafe char* AllocateChars(uint _Count, char* hint)
    {
        // Characters are two bytes each, so 5 characters need 10 bytes.
        return (char*)@new(_Count << 1);
    }

    /// <summary>
    /// Copies only the proxy word at +0; the next-iterator link at +4 is left as it was.
    /// </summary>
    internal static unsafe void AdoptIterator(std._Iterator_base12* n, std._Iterator_base12* _Right)
    {
        *(int*)n = *(int*)_Right;
    }

    internal static unsafe void EnsureBufferCapacity(NppSharp.ByteBuffer* n, int size)
    {
        // Room for size bytes and the terminator; the heap block replaces the inline storage or
        // the smaller block.
        if (*(int*)((byte*)n + 264) < size + 1)
        {
            // With 256 inline bytes, size 255 needs 256 and stays inline, while size 256 needs 257
            // and comes here; the new block is allocated before the old one is released.
            void* block = AllocNativeBlock((uint)(size + 1));
            // Frees an earlier heap block if there is one; BufferTests checks that the inline
            // storage is never freed. Then both the data pointer and the heap field point at the
            // new block.
            ReleaseBuffer(n);
            *(void**)n = block;
            *(void**)((byte*)n + 260) = block;
            *(int*)((byte*)n + 264) = size + 1;
        }
        *(int*)((byte*)n + 268) = size;
    }

    /// <summary>
    /// The wide version: 300 characters need 301 slots, so 602 bytes are allocated.
    /// </summary>
    internal static unsafe void EnsureCharBufferCapacity(NppSharp.CharBuffer* n, int size)
    {
        if (*(int*)((byte*)n + 520) < size + 1)
        {
            void* block = AllocNativeBlock((uint)(size + 1) << 1);
            ReleaseCharBuffer(n);
            *(void**)n = block;
            *(void**)((byte*)n + 516) = block;
            *(int*)((byte*)n + 520) = size + 1;
        }
        *(int*)((byte*)n + 524) = size;
    }

    /// <summary>
    /// Deletes the facet only when DecrementFacetRef hands it back; FacetTests shows that a facet
    /// still holding a second reference is kept.
    /// </summary>
    internal static unsafe void ReleaseFacet(std._Fac_node* n)
    {
        std.locale.facet* facet = DecrementFacetRef(*(std.locale.facet**)((byte*)n + 4));
        if (facet != null)
        {
            delete(facet);
        }
    }

    /// <summary>
    /// fixed pins the static fields so their addresses can be passed to _atexit_helper, which
    /// updates them as the list grows. The result is 0 on success and -1 for a null function or
    /// when there is no lock handle.
    /// </summary>
    internal static unsafe int _atexit_m_appdomain(delegate*<void> func)
    {
        fixed (uint* size = &__exit_list_size_app_domain)
        fixed (void** end = &__onexitend_app_domain)
        fixed (void** begin = &__onexitbegin_app_domain)
        {
            return _atexit_helper(func, size, end, begin);
        }
    }

    /// <summary>
    /// Runs the current domain's list; _exit_callback below runs the process-wide list.
    /// </summary>
    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
    }

    internal static unsafe void _exit_callback()
    {
        RunExitList(ref exitListBegin, ref exitListEnd, ref exitListSize);
    }

    // Runs a list's functions, last registered first, frees the list and leaves the lock depth
    // that its start entered.
    private static unsafe void RunExitList(ref void* encodedBegin, ref void* encodedEnd, ref uint size)
    {
        // A null begin means the list was never set up or has already run, so a repeat call
        // neither runs anything nor leaves the lock depth a second time.
        if (encodedBegin == null)
        {
            return;
        }
        void** begin = (void**)DecodePointer(encodedBegin);
        void** end = (void**)DecodePointer(encodedEnd);
        // Walks backwards from end, so functions registered as First then Second run as Second
        // then First.
        while (begin < end)
        {
            end = end - 1;
            ((delegate*<void>)*end)();
        }
        Marshal.FreeHGlobal(new IntPtr(begin));
        encodedBegin = null;
        encodedEnd = null;
        size = 0;
        // Leaves one lock depth; RuntimeHelperTests shows the handle being released at the last
        // exit.
        ExitLockDepthChecked();
    }

    internal static unsafe void UninitializeProcess()
    {
        RunExitCallback(null);
    }

    /// <summary>
    /// Default-domain setup comes first, then the failure message. A failure in the steps after it
    /// is reported with this message, and the flags are set only once every step has returned.
    /// </summary>
    internal static unsafe void InitializeModule(LanguageSupport* support)
    {
        InitializeDefaultDomain(support);
        SetNativeHandleMessage((MessageRoot*)support, "The C++ module failed to load during appdomain initialization.\n");
        _initatexit_app_domain();
        RegisterFacetTidy();
        RegisterUnloadHandler(support);
        unloadEnabled = 1;
        initializedNative = true;
    }

    /// <summary>
    /// Does nothing unless IsStartupPending reports that native start-up has not run yet;
    /// afterwards it records start-up as done.
    /// </summary>
    internal static void RunDefaultDomainInit()
    {
        if (IsStartupPending())
        {
            _initatexit_m();
            initializedVtables = true;
            initializedPerProcess = true;
            __native_startup_state = __enative_startup_state.__initialized;
            nativeCrtStarted = true;
        }
    }

    internal static bool NeedsVtableInitialization()
    {
        return true;
    }

    internal static bool NeedsNativeInitialization()
    {
        return true;
    }

    /// <summary>
    /// Fills only the control pointer (+16), the pending buffer (+20) and the style list (+300);
    /// the caller sets the other fields.
    /// </summary>
    internal static unsafe NppSharp.OutputWindow* InitOutputWindow(NppSharp.OutputWindow* n, HWND__* scintillaWindow)
    {
        *(HWND__**)((byte*)n + 16) = scintillaWindow;
        InitBuffer((NppSharp.ByteBuffer*)((byte*)n + 20));
        ConstructOutputStyleList((std.OutputStyleList*)((byte*)n + 300));
        return n;
    }

    /// <summary>
    /// Searches linearly for the style number. If it is not found, it appends a new 48-byte record
    /// with size, flags and both colours zeroed. The list stores pointers, so the address of made
    /// is passed.
    /// </summary>
    internal static unsafe NppSharp.OutputStyleRec* GetOutputStyleRec(NppSharp.OutputWindow* n, int style)
    {
        std.OutputStyleList* list = (std.OutputStyleList*)((byte*)n + 300);
        std.OutputStyleListIterator iterator;
        std.OutputStyleListIterator end;
        GetOutputStyleListBegin(list, &iterator);
        GetOutputStyleListEnd(list, &end);
        while (!OutputStyleIteratorsEqual((std.OutputStyleListConstIterator*)&iterator, (std.OutputStyleListConstIterator*)&end))
        {
            NppSharp.OutputStyleRec* rec = *GetOutputStyle(&iterator);
            if (*(int*)rec == style)
            {
                return rec;
            }
            NextOutputStyle(&iterator);
        }
        NppSharp.OutputStyleRec* made = (NppSharp.OutputStyleRec*)@new(48);
        InitOutputStyleRec(made);
        *(int*)made = style;
        *(int*)((byte*)made + 32) = 0;
        *(int*)((byte*)made + 36) = 0;
        *(int*)((byte*)made + 40) = 0;
        *(int*)((byte*)made + 44) = 0;
        AddOutputStyle(list, &made);
        return made;
    }

    /// <summary>
    /// Shows a one-item popup menu whose "Clear" item has id 1. Dismissing the menu returns 0, so
    /// only choosing the item clears the panel.
    /// </summary>
    internal static unsafe void ShowOutputContextMenu(NppSharp.OutputWindow* n, int x, int y)
    {
        HWND__* scintillaWindow = *(HWND__**)((byte*)n + 16);
        HMENU__* menu = CreatePopupMenu();
        int command;
        fixed (char* clear = "Clear")
        {
            AppendMenuW(menu, 0, 1, clear);
            // TPM_RETURNCMD: the chosen item's id comes back instead of a command message.
            command = TrackPopupMenu(menu, 256, x, y, 0, scintillaWindow, null);
        }
        DestroyMenu(menu);
        if (command == 1)
        {
            ClearOutputWindow(n);
        }
    }
}
