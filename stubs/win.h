// Shared by the stand-ins for the Windows DLLs: the calling conventions that the module's imports
// name. On i386 they differ; on ARM there is one.
#pragma once
#include <cstdint>

#if defined(__i386__)
#define WINAPI __attribute__((stdcall))
#define THISCALL __attribute__((thiscall))
#else
#define WINAPI
#define THISCALL
#endif

#define EXPORT extern "C" __attribute__((visibility("default")))
