/*
 * Exercises native output items, style records, string stores and the handle holders that tie
 * managed objects to native memory. An item is built from a hand-made wide string, then copied
 * into a list node, and both copies are read back. DockWindowWndProc finds its panel through a
 * holder stored in the window's user data and forwards some messages to it. Each kind of holder is
 * allocated, given a target, read back and freed, and freeing must zero it. A lexer wrapper is
 * checked for its default answers.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using NppSharp;
using std;

public unsafe class OutputItemTests
{
    /// <summary>
    /// The length sits at offset 16, and GetStringPointer picks the inline or the heap data, so
    /// this reads exactly the stored characters.
    /// </summary>
    private static string Read(NativeHandle* str) => new string(Module1.GetStringPointer(str), 0, *(int*)((byte*)str + 16));

    [Fact]
    public void ItemsCopyTheirTextAndFreeIt()
    {
        NativeHandle text;
        // An empty string is set up first and then switched by hand to a 34-byte heap block: 16
        // chars plus a terminator, with capacity 16 at offset 20.
        Module1.ResizeString(&text, false, 0);
        fixed (char* chars = "a line of output")
        {
            *(char**)&text = (char*)Module1.@new(34);
            *(int*)((byte*)&text + 20) = 16;
            Module1.wmemcpy(*(char**)&text, chars, 16);
            Module1.SetStringLength(&text, 16);
        }
        OutputItem item;
        // The item stores the action at offset 0, the int at 4 and its own copy of the string at
        // 8.
        Module1.InitOutputItem(&item, (OutputItemAction)2, 4, &text);
        Assert.Equal(new[] { 2, 4 }, new[] { *(int*)&item, ((int*)&item)[1] });
        Assert.Equal("a line of output", Read((NativeHandle*)((byte*)&item + 8)));

        // The copy is built at offset 8 of a 40-byte node, which leaves 32 bytes for the item.
        OutputItemListBase._Node* node = (OutputItemListBase._Node*)Module1.@new(40);
        OutputItem* copy = (OutputItem*)((byte*)node + 8);
        Module1.InitOutputItem(copy, &item);
        Assert.Equal(new[] { 2, 4 }, new[] { *(int*)copy, ((int*)copy)[1] });
        Assert.Equal("a line of output", Read((NativeHandle*)((byte*)copy + 8)));

        // Destroying the item empties its string, and the source text is still freed on its own
        // because the item took a copy.
        Module1.DestroyOutputItem(&item);
        Assert.Equal("", Read((NativeHandle*)((byte*)&item + 8)));
        // The release call answers the pointer it was given.
        Assert.True(Module1.ReleaseOutputItemNode(node, 1) == node);
        Module1.FreeString(&text);
    }

    [Fact]
    public void StyleRecordsAndStringStoresConstructAndRelease()
    {
        OutputStyleRec rec;
        Module1.InitOutputStyleRec(&rec);
        Module1.DestroyOutputStyleRec(&rec);
        // 48 bytes covers the record's last field, which is read at offset 44 in the output window
        // tests.
        OutputStyleRec* heap = (OutputStyleRec*)Module1.@new(48);
        Module1.InitOutputStyleRec(heap);
        Assert.True(Module1.ReleaseOutputStyleRec(heap, 1) == heap);

        StringStore store;
        // InitStringStore answers its own argument.
        Assert.True(Module1.InitStringStore(&store) == &store);
    }
}

public unsafe class DockWindowTests
{
    /// <summary>
    /// The subclass answers 42 and records the message, so a forwarded call can be told apart from
    /// the procedure's own answer of 0.
    /// </summary>
    private class Panel : DockWindow
    {
        internal uint LastMessage;

        internal override int WndProc(HWND__* hWnd, uint msg, uint wParam, int lParam)
        {
            LastMessage = msg;
            return 42;
        }
    }

    private static HWND__* NewWindow()
    {
        fixed (char* panelClass = "Panel")
        {
            return Module1.CreateWindowExW(0, panelClass, null, 0, 0, 0, 10, 10, null, null, null, null);
        }
    }

    [Fact]
    public void MessagesReachThePanelInTheWindowsUserData()
    {
        HWND__* hWnd = NewWindow();
        // With nothing in the user data, the procedure answers 0 instead of forwarding.
        Assert.Equal(0, Module1.DockWindowWndProc(hWnd, 15, 0, 0));

        var panel = new Panel();
        // The holder is a 4-byte heap block that points at the panel, and its address goes into
        // the user-data slot.
        DockWindowPtr* ptr = (DockWindowPtr*)Module1.@new(4);
        Module1.AllocDockWindowHandle(ptr);
        Module1.SetDockWindowHandleTarget((DockWindowRoot*)ptr, panel);
        Module1.SetWindowLongW(hWnd, -21, (int)ptr);
        // Message 1 answers 0 rather than 42, so it is not passed to the panel, while message 15
        // is.
        Assert.Equal(0, Module1.DockWindowWndProc(hWnd, 1, 0, 0));
        Assert.Equal(42, Module1.DockWindowWndProc(hWnd, 15, 0, 0));
        Assert.Equal(15u, panel.LastMessage);
        Assert.Equal(0, new DockWindow().WndProc(hWnd, 15, 0, 0));

        Module1.ReleaseDockWindowPtr(ptr, 1);
    }

    [Fact]
    public void HandleHoldersKeepAndFreeTheirObjects()
    {
        DockWindowPtr ptr;
        Module1.AllocDockWindowHandle(&ptr);
        // Releasing a stack holder with flag 0 must leave its handle word zero.
        Module1.ReleaseDockWindowPtr(&ptr, 0);
        Assert.Equal(0, *(int*)&ptr);

        var panel = new DockWindow();
        DockWindowRoot root;
        Module1.AllocDockWindowHandle(&root);
        Module1.SetDockWindowHandleTarget(&root, panel);
        Assert.Same(panel, Module1.GetDockWindowHandleTarget(&root));
        // Each Free call must zero the holder's first word, the same check used for the two kinds
        // below.
        Module1.FreeDockWindowHandle(&root);
        Assert.Equal(0, *(int*)&root);

        var npp = new NppInterface();
        NppInterfaceRoot nppRoot;
        Module1.AllocGcHandle(&nppRoot);
        Module1.SetGcHandleTarget(&nppRoot, npp);
        Assert.Same(npp, Module1.GetGcHandleTargetChecked(&nppRoot));
        Module1.FreeGcHandle(&nppRoot);
        Assert.Equal(0, *(int*)&nppRoot);

        var lexer = new Lexer();
        LexerRoot lexerRoot;
        Module1.AllocLexerHandle(&lexerRoot, lexer);
        Assert.Same(lexer, Module1.GetLexerHandleTarget(&lexerRoot));
        Module1.FreeLexerHandle(&lexerRoot);
        Assert.Equal(0, *(int*)&lexerRoot);
    }

    private class Lexer : ILexer
    {
    }

    [Fact]
    public void LexerWrapperAnswersItsDefaults()
    {
        LexerWrapper wrapper;
        // The four answers must add up to 0.
        Assert.Equal(0, Module1.LexerVersion(&wrapper) + Module1.LexerPropertyType(&wrapper, null)
            + Module1.LexerPropertySet(&wrapper, null, null) + Module1.LexerWordListSet(&wrapper, 0, null));
        Module1.LexerFold(&wrapper, 0, 0, 0, null);
        // Fold gives no result to check; PrivateCall answers null.
        Assert.True(Module1.LexerPrivateCall(&wrapper, 0, null) == null);
    }
}
