/*
 * Checks that constructing the add-in's ModuleInterface registers a WV2ServiceProvider with the
 * host, and that IsInitialized follows Initialize and Shutdown.
 */
using Xunit;

namespace Autodesk.Inventor.WebBrowserWV2.Tests;

public class ModuleInterfaceTests
{
    [Fact]
    public void StartRegistersServiceWithHost()
    {
        // The instance is discarded; only the registration its constructor performs is tested.
        new ModuleInterface();
        // The qualified name reaches the host's static class, because the bare name
        // ModuleInterface here resolves to the add-in's class.
        var service = WebBrowser.ModuleInterface.GetWebBrowserServiceProvider();

        Assert.IsType<WV2ServiceProvider>(service);
        Assert.False(service.IsInitialized);
        Assert.True(service.Initialize());
        Assert.True(service.IsInitialized);
        service.Shutdown();
        Assert.False(service.IsInitialized);
    }
}
