// Stand-in for MSVCP100.dll, the C++ standard library: facet reference counts, the locale lock,
// and the std::string and std::list of pointers that the module keeps in its own structures (the
// C++ standard library here does the work; the module's structures leave room for them).
#include "win.h"
#include <list>
#include <mutex>
#include <new>
#include <string>

struct Facet
{
    void* vtable;
    unsigned refs;
};

EXPORT void THISCALL IncrementFacetRef(Facet* facet)
{
    __atomic_add_fetch(&facet->refs, 1, __ATOMIC_SEQ_CST);
}

// Returns the facet when no reference is left, for the caller to delete.
EXPORT Facet* THISCALL DecrementFacetRef(Facet* facet)
{
    return __atomic_sub_fetch(&facet->refs, 1, __ATOMIC_SEQ_CST) == 0 ? facet : nullptr;
}

static std::recursive_mutex localeLock;

EXPORT void EnterLocaleLock(int kind)
{
    localeLock.lock();
}

EXPORT void LeaveLocaleLock(int kind)
{
    localeLock.unlock();
}

static_assert(sizeof(std::string) <= 28, "NativeString is 28 bytes");

EXPORT std::string* THISCALL ConstructStyleString(std::string* str)
{
    return new (str) std::string();
}

EXPORT void THISCALL DestroyStyleString(std::string* str)
{
    str->~basic_string();
}

EXPORT std::string* THISCALL AssignStyleString(std::string* str, const char* text)
{
    return &str->assign(text);
}

typedef std::list<void*> List;
typedef List::iterator Iterator;
static_assert(sizeof(List) <= 12 && sizeof(Iterator) <= 4, "the lists are 12 bytes, their iterators 4");

EXPORT List* THISCALL ConstructStringStoreList(List* list)
{
    return new (list) List();
}

EXPORT List* THISCALL ConstructOutputStyleList(List* list)
{
    return new (list) List();
}

EXPORT Iterator* THISCALL GetOutputStyleListBegin(List* list, Iterator* result)
{
    return new (result) Iterator(list->begin());
}

EXPORT Iterator* THISCALL GetOutputStyleListEnd(List* list, Iterator* result)
{
    return new (result) Iterator(list->end());
}

EXPORT void THISCALL AddOutputStyle(List* list, void** style)
{
    list->push_back(*style);
}

EXPORT void** THISCALL GetOutputStyle(Iterator* iterator)
{
    return &**iterator;
}

EXPORT Iterator* THISCALL NextOutputStyle(Iterator* iterator)
{
    return &++*iterator;
}

EXPORT bool THISCALL OutputStyleIteratorsEqual(Iterator* iterator, Iterator* other)
{
    return *iterator == *other;
}

// An exception pointer: the exception object at +0 and its count block at +4. The stand-in's
// count block holds the reference count at +0.
struct ExceptionPtr
{
    void* exception;
    unsigned* countBlock;
};

EXPORT void __ExceptionPtrCopy(ExceptionPtr* destination, const ExceptionPtr* source)
{
    destination->exception = source->exception;
    destination->countBlock = source->countBlock;
    if (destination->countBlock)
        __atomic_add_fetch(destination->countBlock, 1, __ATOMIC_SEQ_CST);
}
