/*
 * Calls _atexit_helper directly on hand-built encoded lists, and runs the full unload path in a
 * child domain. In that domain each callback appends one character to a zeroed unmanaged log
 * shared through domain data. The tests run one at a time because some of them swap the static
 * lock handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using CrtImplementationDetails;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class ExitListTests
{
    [Fact]
    public void EntriesKeepTheirOrderWhileTheListGrows()
    {
        // 128 bytes hold 32 four-byte entries.
        uint size = 32;
        void* begin = Module1.EncodePointer(Marshal.AllocHGlobal(128).ToPointer());
        void* end = begin;
        for (int i = 1; i <= 40; i++)
        {
            // The integers are never called; they only mark the order of registration.
            Assert.Equal(0, Module1._atexit_helper((delegate*<void>)i, &size, &end, &begin));
        }
        // Adding 40 entries to a 32-entry list doubles its capacity once.
        Assert.Equal(64u, size);
        int* entries = (int*)Module1.DecodePointer(begin);
        Assert.Equal(40, (int*)Module1.DecodePointer(end) - entries);
        for (int i = 0; i < 40; i++)
        {
            Assert.Equal(i + 1, entries[i]);
        }
        Marshal.FreeHGlobal((IntPtr)entries);
    }

    [Fact]
    public void NullFunctionOrNoLockLeavesTheListAlone()
    {
        uint size = 32;
        void* begin = Module1.EncodePointer(Marshal.AllocHGlobal(128).ToPointer());
        void* end = begin;
        // A null function is refused; the next call shows that a missing lock handle is refused
        // too. Neither call touches the list.
        Assert.Equal(-1, Module1._atexit_helper(null, &size, &end, &begin));
        void* lockHandle = Module1.handleValue;
        Module1.handleValue = null;
        try
        {
            Assert.Equal(-1, Module1._atexit_helper((delegate*<void>)1, &size, &end, &begin));
        }
        finally
        {
            Module1.handleValue = lockHandle;
        }
        Assert.True(end == begin);
        Assert.Equal(32u, size);
        Marshal.FreeHGlobal((IntPtr)Module1.DecodePointer(begin));
    }
}

public unsafe class UnloadTests
{
    private static void Log(char mark)
    {
        // Finds the first zero byte in the log and writes the mark there; the zeroed byte after it
        // keeps the string terminated.
        byte* log = (byte*)(IntPtr)AppDomain.CurrentDomain.GetData("log");
        while (*log != 0)
        {
            log++;
        }
        *log = (byte)mark;
    }

    private static void First() => Log('1');
    private static void Second() => Log('2');
    private static void Process() => Log('P');

    // Added before the module starts, so it runs after the module's own unload handler.
    private static void AfterUnload(object source, EventArgs arguments)
    {
        Log(Module1.IsStartupPending() ? 'S' : 's');
        Log(Module1.HasLockHandle() ? 'L' : 'l');
        Module1.OnModuleUnload(null, null);
    }

    [Fact]
    public void UnloadRunsExitListsLastFirstAndTearsDownTheProcessState()
    {
        IntPtr log = Marshal.AllocHGlobal(16);
        Marshal.Copy(new byte[16], 0, log, 16);
        AppDomain domain = ChildDomain.Create();
        domain.SetData("log", log);
        domain.DoCallBack(() =>
        {
            ModuleUninitializer._ModuleUninitializer.AddHandler(AfterUnload);
            Module1._atexit_m_appdomain(&First);
            Module1._atexit_m_appdomain(&Second);
            fixed (uint* size = &Module1.exitListSize)
            fixed (void** end = &Module1.exitListEnd)
            fixed (void** begin = &Module1.exitListBegin)
            {
                // Process goes on the process-wide list, not the domain list.
                Module1._atexit_helper(&Process, size, end, begin);
            }
        });
        AppDomain.Unload(domain);
        // Second and First run in reverse from the domain list, then P from the process list.
        // AfterUnload then logs start-up still pending ('S') and no lock handle ('l').
        Assert.Equal("21PSl", Marshal.PtrToStringAnsi(log));
        Marshal.FreeHGlobal(log);
    }
}
