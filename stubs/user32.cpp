// Stand-in for USER32.dll: windows that keep their class, place and user data, popup menus, and
// the editor's edit control (a Scintilla window) answering the messages the module sends to it
// and the matching readers.
#include "win.h"
#include <cstring>
#include <map>
#include <string>
#include <vector>

struct RECT
{
    int left, top, right, bottom;
};

struct Style
{
    int fore = 0, back = 0xFFFFFF, size = 10;
    bool bold = false, italic = false, underline = false;
    std::string font;
};

// The edit control: text with a style byte each, caret, read-only state and style attributes.
struct Scintilla
{
    std::string text;
    std::vector<unsigned char> styles;
    int caret = 0, stylingPos = 0, stylingMask = 0xFF;
    bool readOnly = false;
    std::map<int, Style> styleAttributes;

    int handle(unsigned msg, unsigned wParam, intptr_t lParam)
    {
        Style& style = styleAttributes[wParam];
        switch (msg)
        {
        case 2004: // CLEARALL
            if (!readOnly)
            {
                text.clear();
                styles.clear();
                caret = stylingPos = 0;
            }
            return 0;
        case 2008: // GETCURRENTPOS
            return caret;
        case 2010: // GETSTYLEAT
            return wParam < styles.size() ? styles[wParam] : 0;
        case 2025: // GOTOPOS
            caret = wParam <= text.size() ? wParam : text.size();
            return 0;
        case 2032: // STARTSTYLING
            stylingPos = wParam;
            stylingMask = lParam;
            return 0;
        case 2033: // SETSTYLING
            for (unsigned i = 0; i < wParam && stylingPos < (int)styles.size(); i++, stylingPos++)
                styles[stylingPos] = (styles[stylingPos] & ~stylingMask) | (lParam & stylingMask);
            return 0;
        case 2051: style.fore = lParam; return 0;
        case 2052: style.back = lParam; return 0;
        case 2053: style.bold = lParam != 0; return 0;
        case 2054: style.italic = lParam != 0; return 0;
        case 2055: style.size = lParam; return 0;
        case 2056: style.font = (const char*)lParam; return 0;
        case 2059: style.underline = lParam != 0; return 0;
        case 2481: return style.fore;
        case 2482: return style.back;
        case 2483: return style.bold;
        case 2484: return style.italic;
        case 2485: return style.size;
        case 2486: // STYLEGETFONT
            if (lParam)
                strcpy((char*)lParam, style.font.c_str());
            return style.font.size();
        case 2488: return style.underline;
        case 2140: // GETREADONLY
            return readOnly;
        case 2171: // SETREADONLY
            readOnly = wParam != 0;
            return 0;
        case 2182: // GETTEXT: at most wParam - 1 bytes and a terminator
        {
            size_t count = wParam == 0 ? 0 : std::min<size_t>(wParam - 1, text.size());
            if (lParam && wParam)
            {
                memcpy((char*)lParam, text.data(), count);
                ((char*)lParam)[count] = 0;
            }
            return count;
        }
        case 2183: // GETTEXTLENGTH
            return text.size();
        case 2282: // APPENDTEXT
            if (!readOnly)
            {
                text.append((const char*)lParam, wParam);
                styles.resize(text.size(), 0);
            }
            return 0;
        }
        return 0;
    }
};

struct HWND__
{
    std::u16string className;
    RECT rect;
    int userData = 0;
    Scintilla* scintilla = nullptr;
};

// A popup menu keeps its items' ids.
struct HMENU__
{
    std::vector<unsigned> items;
};

EXPORT HWND__* WINAPI CreateWindowExW(unsigned exStyle, const char16_t* className, const char16_t* windowName,
                                      unsigned style, int x, int y, int width, int height, HWND__* parent,
                                      HMENU__* menu, void* instance, void* param)
{
    HWND__* window = new HWND__{className, {x, y, x + width, y + height}};
    if (window->className == u"Scintilla")
        window->scintilla = new Scintilla();
    return window;
}

EXPORT int WINAPI DefWindowProcW(HWND__* window, unsigned msg, unsigned wParam, int lParam)
{
    return 0;
}

EXPORT int WINAPI SendMessageW(HWND__* window, unsigned msg, unsigned wParam, int lParam)
{
    if (window->scintilla)
        return window->scintilla->handle(msg, wParam, lParam);
    return DefWindowProcW(window, msg, wParam, lParam);
}

EXPORT int WINAPI SendMessageA(HWND__* window, unsigned msg, unsigned wParam, int lParam)
{
    return SendMessageW(window, msg, wParam, lParam);
}

EXPORT int WINAPI MoveWindow(HWND__* window, int x, int y, int width, int height, int repaint)
{
    window->rect = {x, y, x + width, y + height};
    return 1;
}

EXPORT int WINAPI GetClientRect(HWND__* window, RECT* rect)
{
    *rect = {0, 0, window->rect.right - window->rect.left, window->rect.bottom - window->rect.top};
    return 1;
}

// Only the user data slot (-21) is kept.
EXPORT int WINAPI GetWindowLongW(HWND__* window, int index)
{
    return index == -21 ? window->userData : 0;
}

EXPORT int WINAPI SetWindowLongW(HWND__* window, int index, int value)
{
    int old = GetWindowLongW(window, index);
    if (index == -21)
        window->userData = value;
    return old;
}

EXPORT HMENU__* WINAPI CreatePopupMenu()
{
    return new HMENU__();
}

EXPORT int WINAPI AppendMenuW(HMENU__* menu, unsigned flags, unsigned id, const char16_t* text)
{
    menu->items.push_back(id);
    return 1;
}

// With TPM_RETURNCMD (0x100) the first item's id comes back, as a click on it would give.
EXPORT int WINAPI TrackPopupMenu(HMENU__* menu, unsigned flags, int x, int y, int reserved, HWND__* owner,
                                 const RECT* rect)
{
    if (menu->items.empty())
        return 0;
    return (flags & 0x100) ? menu->items[0] : 1;
}

EXPORT int WINAPI DestroyMenu(HMENU__* menu)
{
    delete menu;
    return 1;
}
