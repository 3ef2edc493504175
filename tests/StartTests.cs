/*
 * Checks that first use starts the module: a lock handle exists, both exit lists have 32 slots and
 * hold one entry, and the module reports itself initialized with unloading enabled.
 */
using System;
using Xunit;

public unsafe class StartTests
{
    [Fact]
    public void ModuleStartsOnFirstUse()
    {
        // The layouts that these tests use assume 4-byte pointers.
        Assert.Equal(4, IntPtr.Size);
        Assert.True(Module1.HasLockHandle());
        Assert.Equal(32u, Module1.exitListSize);
        Assert.Equal(32u, Module1.__exit_list_size_app_domain);
        void** begin = (void**)Module1.DecodePointer(Module1.__onexitbegin_app_domain);
        void** end = (void**)Module1.DecodePointer(Module1.__onexitend_app_domain);
        Assert.Equal(1, end - begin);
        // The entry is TidyFacets: run, it empties the facet list.
        std.locale.facet* facet = (std.locale.facet*)Module1.@new(8);
        ((int*)facet)[1] = 2;
        // The facet's count at index 1 is set to 2 before registering; running the exit entry must
        // empty the list and drop the count to 1.
        Module1.RegisterFacet(facet);
        ((delegate*<void>)*begin)();
        Assert.True(Module1.facetList == null);
        Assert.Equal(1, ((int*)facet)[1]);
        Assert.False(Module1.IsStartupPending());
        Assert.True(Module1.IsInitialized());
        Assert.Equal(1, Module1.unloadEnabled);
    }
}
