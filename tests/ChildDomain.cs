using System;

// Runs a callback in a new AppDomain with its own start of the module, and unloads it.
internal static class ChildDomain
{
    internal static AppDomain Create()
    {
        var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
        return AppDomain.CreateDomain("child" + Guid.NewGuid(), null, setup);
    }

    internal static object Run(CrossAppDomainDelegate callback)
    {
        AppDomain domain = Create();
        try
        {
            domain.DoCallBack(callback);
            return domain.GetData("result");
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }
}
