// Stand-in for Inventor's Autodesk.Inventor.WebBrowser assembly (the host), which no registry serves.
namespace Autodesk.Inventor.WebBrowser;

public interface IWebBrowserServiceProvider
{
    string CachePath { get; set; }
    string Locale { get; set; }
    int RemoteDebuggingPort { get; set; }
    string CommandLineArguments { get; set; }
    bool IsInitialized { get; }

    IWebBrowserProvider CreateBrowser(EWebBrowserImplementationType type, bool bEnableContextMenu, IDragCallback callback, bool bHostObjectsAsSyncProxies);
    bool Initialize();
    void Shutdown();
    bool RegisterCustomSchemes(ICustomSchemeCallback callback, params ECustomScheme[] schemes);
    void UnregisterCustomSchemes();
}
