// Stand-in for KERNEL32.dll: pointer encoding with a per-process secret, and WideCharToMultiByte
// for UTF-8 (65001) and the ANSI page (0), which here is Latin-1.
#include "win.h"
#include <cstring>
#include <random>

static const uintptr_t secret = std::random_device{}() | 1;

// Their imports name no calling convention, which Mono takes as cdecl outside Windows.
EXPORT void* EncodePointer(void* ptr)
{
    return (void*)((uintptr_t)ptr ^ secret);
}

EXPORT void* DecodePointer(void* ptr)
{
    return (void*)((uintptr_t)ptr ^ secret);
}

// Encodes one code point into bytes (room for 4); returns the byte count.
static int encode(unsigned codePage, uint32_t cp, char* bytes)
{
    int count;
    if (codePage != 65001)
    {
        bytes[0] = cp < 256 ? (char)cp : '?';
        count = 1;
    }
    else if (cp < 0x80)
    {
        bytes[0] = (char)cp;
        count = 1;
    }
    else if (cp < 0x800)
    {
        bytes[0] = (char)(0xC0 | cp >> 6);
        bytes[1] = (char)(0x80 | (cp & 0x3F));
        count = 2;
    }
    else if (cp < 0x10000)
    {
        bytes[0] = (char)(0xE0 | cp >> 12);
        bytes[1] = (char)(0x80 | (cp >> 6 & 0x3F));
        bytes[2] = (char)(0x80 | (cp & 0x3F));
        count = 3;
    }
    else
    {
        bytes[0] = (char)(0xF0 | cp >> 18);
        bytes[1] = (char)(0x80 | (cp >> 12 & 0x3F));
        bytes[2] = (char)(0x80 | (cp >> 6 & 0x3F));
        bytes[3] = (char)(0x80 | (cp & 0x3F));
        count = 4;
    }
    return count;
}

// A length of -1 converts through the terminating null and counts it; a buffer size of 0 asks
// for the size; a buffer too small gives 0.
EXPORT int WINAPI WideCharToMultiByte(unsigned codePage, unsigned flags, const char16_t* wide, int wideLength,
                                      char* out, int outSize, const char* defaultChar, int* usedDefaultChar)
{
    if (wideLength < 0)
    {
        wideLength = 0;
        while (wide[wideLength])
            wideLength++;
        wideLength++;
    }
    int written = 0;
    for (int i = 0; i < wideLength; i++)
    {
        uint32_t cp = wide[i];
        if (cp >= 0xD800 && cp < 0xDC00 && i + 1 < wideLength && wide[i + 1] >= 0xDC00 && wide[i + 1] < 0xE000)
            cp = 0x10000 + ((cp - 0xD800) << 10) + (wide[++i] - 0xDC00);
        else if (cp >= 0xD800 && cp < 0xE000)
            cp = 0xFFFD;
        char bytes[4];
        int count = encode(codePage, cp, bytes);
        if (outSize != 0)
        {
            if (written + count > outSize)
                return 0;
            memcpy(out + written, bytes, count);
        }
        written += count;
    }
    return written;
}
