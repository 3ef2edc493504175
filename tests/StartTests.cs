using System;
using Xunit;

public unsafe class StartTests
{
    [Fact]
    public void ModuleStartsOnFirstUse()
    {
        Assert.Equal(4, IntPtr.Size);
        Assert.True(Module1.HasLockHandle());
        Assert.Equal(32u, Module1.exitListSize);
        Assert.Equal(32u, Module1.__exit_list_size_app_domain);
        void** begin = (void**)Module1.DecodePointer(Module1.__onexitbegin_app_domain);
        void** end = (void**)Module1.DecodePointer(Module1.__onexitend_app_domain);
        Assert.Equal(1, end - begin);
        Assert.True(*begin == (delegate*<void>)&Module1.TidyFacets);
        Assert.False(Module1.IsStartupPending());
        Assert.True(Module1.IsInitialized());
        Assert.Equal(1, Module1.unloadEnabled);
    }
}
