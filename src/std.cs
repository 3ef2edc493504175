using System.Runtime.InteropServices;

// The native half's C++ standard library types, as the module lays them out.
namespace std
{
    // Wide string: 8 inline chars or a heap pointer at +0, size at +16, capacity at +20.
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeHandle { }

    // Narrow string as the stand-in library lays it out.
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct NativeString { }

    // Facet list node: next at +0, facet at +4.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _Fac_node { }

    // Facet pointer at +0.
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct locale
    {
        // Vtable at +0, reference count at +4.
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal struct facet { }
    }

    // Vtable at +0, message at +4, a flag at +8 that says the object owns its message.
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct exception { }
    internal struct runtime_error { }
    internal struct system_error { }

    internal struct ios_base
    {
        internal struct failure { }
    }

    // Exception object at +0, its reference-count block at +4.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _Exception_ptr { }
    internal struct ExceptionPtrWrapper { }

    // Proxy at +0, next iterator at +4.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _Iterator_base12 { }

    // Proxy at +0.
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Container_base12 { }

    internal struct NativeSlot { }
    internal struct NativeNode { }
    internal struct NativeAllocatorProxy { }
    internal struct _Fac_tidy_reg_t { }

    // Lists and vectors with their iterators; the lists that callers allocate take the
    // stand-in library's layout (a std::list of pointers).
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct StringStoreList { }
    internal struct StringStoreListIterator { }
    internal struct StringStoreListConstIterator { }
    internal struct StringStoreListIteratorBase { }

    internal struct LexerList { }
    internal struct LexerListIterator { }
    internal struct LexerListConstIterator { }
    internal struct LexerListIteratorBase { }

    internal struct OutputItemList { }
    internal struct OutputItemListIterator { }
    internal struct OutputItemListConstIterator { }
    internal struct OutputItemListIteratorBase { }

    internal struct OutputItemListBase
    {
        // Next at +0, previous at +4, the OutputItem at +8.
        [StructLayout(LayoutKind.Sequential, Size = 40)]
        internal struct _Node { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct OutputStyleList { }
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct OutputStyleListIterator { }
    internal struct OutputStyleListConstIterator { }
    internal struct OutputStyleListIteratorBase { }

    internal struct ShortcutKeyVector { }
    internal struct ShortcutKeyIterator { }
    internal struct ShortcutKeyConstIterator { }
    internal struct ShortcutKeyIteratorBase { }
}
