// Stand-in for Inventor's Autodesk.Inventor.WebBrowser assembly (the host), which no registry serves.
namespace Autodesk.Inventor.WebBrowser;

public static class ModuleInterface
{
    private static IWebBrowserServiceProvider _ServiceProvider;

    public static void SetWebBrowserServiceProvider(IWebBrowserServiceProvider provider)
    {
        _ServiceProvider = provider;
    }

    public static IWebBrowserServiceProvider GetWebBrowserServiceProvider()
    {
        return _ServiceProvider;
    }
}
