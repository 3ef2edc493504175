// Stand-in for MSVCR100.dll, the C runtime. malloc, free, memcpy and memmove are not defined
// here: a lookup in this library finds them in the C library it depends on, which does that work.
#include "win.h"
#include <cstdio>
#include <cstdlib>

EXPORT void* msvcr_new(unsigned size) __asm__("new");
void* msvcr_new(unsigned size)
{
    return malloc(size ? size : 1);
}

EXPORT void msvcr_delete(void* block) __asm__("delete");
void msvcr_delete(void* block)
{
    free(block);
}

// The C runtime's exit work without ending the process: its streams are flushed.
EXPORT void _cexit()
{
    fflush(nullptr);
}

// The C runtime's exception object: vtable at +0, message at +4, and at +8 a flag that says the
// object owns its message.
struct Exception
{
    void* vtable;
    char* message;
    int ownsMessage;
};

EXPORT void THISCALL DestroyExceptionObject(Exception* exception)
{
    if (exception->ownsMessage)
    {
        free(exception->message);
        exception->message = nullptr;
        exception->ownsMessage = 0;
    }
}
