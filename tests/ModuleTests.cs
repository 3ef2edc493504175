/*
 * Tests facet reference counting and tidying, start-failure paths and small runtime helpers.
 * Start-failure tests run in fresh child domains, so FailStartup and StartModuleLoad act on that
 * domain's statics and exit list. Results come back through domain data. Tests that change
 * handleValue, lockDepth or the DllMain reasons put the old values back afterwards. These tests
 * read fields at raw offsets: the facet count at +4 and a facet node's facet pointer at +4.
 */
using System;
using System.Reflection;
using System.Threading;
using CrtImplementationDetails;
using Xunit;
using std;

public unsafe class FacetTests
{
    [Fact]
    public void TidyReleasesEveryNodeAndKeepsSharedFacets()
    {
        locale.facet* shared = (locale.facet*)Module1.@new(8);
        locale.facet* alone = (locale.facet*)Module1.@new(8);
        ((int*)shared)[1] = 1;
        ((int*)alone)[1] = 1;
        locale owner, copy;
        *(locale.facet**)&owner = shared;
        // AssignLocale shares the facet pointer and raises its count from 1 to 2.
        Module1.AssignLocale(&copy, &owner);
        Assert.True(*(locale.facet**)&copy == shared);
        Assert.Equal(2, ((int*)shared)[1]);

        _Fac_node* before = Module1.facetList;
        // RegisterFacet adds at the head, so after these two calls the list runs alone, shared,
        // then the earlier head.
        Module1.RegisterFacet(shared);
        Module1.RegisterFacet(alone);
        _Fac_node* first = Module1.facetList;
        _Fac_node* second = *(_Fac_node**)first;
        Assert.True(*(locale.facet**)((byte*)first + 4) == alone);
        Assert.True(*(locale.facet**)((byte*)second + 4) == shared);
        Assert.True(*(_Fac_node**)second == before);

        // Tidying releases every node and empties the list; shared drops back from 2 to 1 and is
        // kept.
        Module1.RunFacetTidy();
        Assert.True(Module1.facetList == null);
        Assert.Equal(1, ((int*)shared)[1]);
    }
}

public unsafe class StartFailureTests
{
    private static void Throw() => throw new InvalidOperationException("exit function");

    [Fact]
    public void FailStartupRestoresTheDomainCount()
    {
        object count = ChildDomain.Run(() =>
        {
            LanguageSupport support;
            Module1.AllocLanguageSupport(&support);
            // The assertion expects FailStartup to take back this one increment.
            Interlocked.Increment(ref Module1.appDomainCount);
            Module1.FailStartup(&support, null);
            AppDomain.CurrentDomain.SetData("result", Module1.appDomainCount);
        });
        Assert.Equal(1, count);
    }

    [Fact]
    public void FailureWhileFailingCarriesBothExceptions()
    {
        object messages = ChildDomain.Run(() =>
        {
            LanguageSupport support;
            Module1.AllocLanguageSupport(&support);
            // Throw sits on the domain's exit list, so running that list during the failure throws
            // a second exception while the first is being handled.
            Module1._atexit_m_appdomain(&Throw);
            try
            {
                Module1.FailStartup(&support, new ArgumentException("start"));
            }
            catch (ModuleLoadExceptionHandlerException e)
            {
                AppDomain.CurrentDomain.SetData("result", e.InnerException.Message + "|" + e.NestedException.Message);
            }
            Module1.ResetUnloadEnabled();
        });
        Assert.Equal("start|exit function", messages);
    }

    [Fact]
    public void FailingStageNamesItselfInTheLoadException()
    {
        AppDomain domain = ChildDomain.Create();
        // Passes this domain's handle value as an int, so the child domain gets a handle it cannot
        // read.
        domain.SetData("foreign", (int)Module1.handleValue);
        domain.DoCallBack(() =>
        {
            LanguageSupport support;
            Module1.AllocLanguageSupport(&support);
            void* lockHandle = Module1.handleValue;
            // A handle of another domain: the lock cannot be read, so the stage fails.
            Module1.handleValue = (void*)(int)AppDomain.CurrentDomain.GetData("foreign");
            try
            {
                Module1.StartModuleLoad(&support);
            }
            catch (ModuleLoadException e)
            {
                AppDomain.CurrentDomain.SetData("result", e.Message);
            }
            Module1.handleValue = lockHandle;
        });
        object message = domain.GetData("result");
        AppDomain.Unload(domain);
        Assert.Equal("The C++ module failed to load during appdomain initialization.\n", message);
    }
}

public unsafe class RuntimeHelperTests
{
    [Fact]
    public void CopiesGuidFieldByField()
    {
        Guid guid = new Guid("00112233-4455-6677-8899-aabbccddeeff");
        fixed (byte* bytes = guid.ToByteArray())
        {
            // The GUID's byte layout matches _GUID, so its fields copied one by one must give back
            // the same GUID.
            Assert.Equal(guid, Module1.ToManagedGuid((_GUID*)bytes));
        }
    }

    [Fact]
    public void ResolvesMethodTokenToItsPointer()
    {
        MethodInfo method = typeof(Module1).GetMethod("TidyFacets", BindingFlags.NonPublic | BindingFlags.Static);
        // The method's metadata token is passed in place of a pointer and must resolve to the
        // runtime's own function pointer for that method.
        delegate*<void*> resolved = Module1.ResolveMethodPointer((delegate*<void*>)method.MetadataToken);
        Assert.Equal(method.MethodHandle.GetFunctionPointer(), (IntPtr)resolved);
    }

    [Fact]
    public void ExceptionHelpersFreeOwnedMessagesAndShareTheCount()
    {
        exception error;
        int* fields = (int*)&error;
        // The message block sits at +4, and the flag at +8 says the object owns it; destroying it
        // frees the block and zeroes both fields.
        fields[1] = (int)Module1.AllocNativeBlock(16);
        fields[2] = 1;
        Module1.DestroyIosFailure((ios_base.failure*)&error);
        Assert.Equal(0, fields[1]);
        Assert.Equal(0, fields[2]);

        int count = 1;
        _Exception_ptr source, copy;
        ((int*)&source)[0] = (int)&error;
        ((int*)&source)[1] = (int)&count;
        Assert.True(Module1.CopyExceptionPtr(&copy, &source) == &copy);
        Assert.Equal((int)&error, ((int*)&copy)[0]);
        Assert.Equal((int)&count, ((int*)&copy)[1]);
        Assert.Equal(2, count);
    }

    [Fact]
    public void LockHandleGoesWithTheLastExit()
    {
        void* lockHandle = Module1.handleValue;
        int depth = Module1.lockDepth;
        Module1.handleValue = null;
        try
        {
            // Each successful call raises the lock depth. The first exit leaves the handle in
            // place and the second one frees it.
            Assert.True(Module1.EnsureLockHandle());
            Assert.True(Module1.EnsureLockHandle());
            Module1.ExitLockDepthChecked();
            Assert.True(Module1.HasLockHandle());
            Module1.ExitLockDepthChecked();
            Assert.False(Module1.HasLockHandle());
        }
        finally
        {
            Module1.handleValue = lockHandle;
            Module1.lockDepth = depth;
        }
    }

    /// <summary>
    /// From the rows: DllMain reason 1 or 0 on its own stops native code, reason 2 does not, and
    /// reason 1 together with the other reason at 0 runs.
    /// </summary>
    [Theory]
    [InlineData(uint.MaxValue, uint.MaxValue, true)]
    [InlineData(1u, 0u, true)]
    [InlineData(1u, uint.MaxValue, false)]
    [InlineData(0u, uint.MaxValue, false)]
    [InlineData(2u, uint.MaxValue, true)]
    public void NativeRunsOutsideDllMainAttachAndDetach(uint dllMainReason, uint vcclritReason, bool running)
    {
        Module1.__native_dllmain_reason = dllMainReason;
        Module1.__native_vcclrit_reason = vcclritReason;
        try
        {
            Assert.Equal(running, Module1.IsNativeRunning());
        }
        finally
        {
            Module1.__native_dllmain_reason = uint.MaxValue;
            Module1.__native_vcclrit_reason = uint.MaxValue;
        }
    }
}
