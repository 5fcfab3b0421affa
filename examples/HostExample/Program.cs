// A short host: does Inventor's part to start the WebView2 plug-in and show a page served through its custom scheme.
// Usage: HostExample <folder with index.html> [wpf]. Needs Windows with the WebView2 runtime; under Mono it stops at the first WPF type.
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Inventor.WebBrowser;

namespace HostExample;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        // The new instance is not kept, so only its construction matters, and it happens before
        // the provider is fetched on the next line.
        new Autodesk.Inventor.WebBrowserWV2.ModuleInterface();
        IWebBrowserServiceProvider service = ModuleInterface.GetWebBrowserServiceProvider();
        service.CachePath = Path.Combine(Path.GetTempPath(), "HostExample");
        service.Locale = CultureInfo.CurrentUICulture.Name;
        service.Initialize();
        // With no arguments, args[0] throws IndexOutOfRangeException before any window opens; the
        // folder is stored as given and checked only per request.
        service.RegisterCustomSchemes(new FolderSchemeCallback(args[0]), ECustomScheme.Local);

        // The match is exact and case-sensitive: "HostExample site wpf" picks WPF, while "WPF",
        // any other word or a missing second argument picks Winforms.
        var type = args.Length > 1 && args[1] == "wpf" ? EWebBrowserImplementationType.WPF : EWebBrowserImplementationType.Winforms;
        IWebBrowserProvider browser = service.CreateBrowser(type, true, null, false);
        var grid = new Grid();
        var window = new Window { Title = "HostExample", Content = grid };
        // Initialized once the window runs, so that the plug-in's awaits come back to this UI thread.
        window.Loaded += (sender, e) =>
        {
            browser.Initialize(null, new ConsoleCallback(browser), true);
            browser.InstallWithin(grid);
        };
        new Application().Run(window);
    }
}

/// <summary>
/// Answers Local-scheme requests by opening files under one folder.
/// </summary>
internal class FolderSchemeCallback : ICustomSchemeCallback
{
    private readonly string _folder;

    public FolderSchemeCallback(string folder)
    {
        _folder = folder;
    }

    public CustomSchemeStream GetRequestContent(string fileName, ECustomScheme scheme, string schemeData)
    {
        // The leading slash is trimmed because Path.Combine returns a rooted second part
        // unchanged, so "/index.html" would drop the folder; trimmed, it becomes
        // folder\index.html.
        string path = Path.Combine(_folder, fileName.TrimStart('/'));
        // A missing file yields null; a found file is opened read-only and wrapped.
        return File.Exists(path) ? new CustomSchemeStream(File.OpenRead(path)) : null;
    }
}

internal class ConsoleCallback : IWebBrowserProviderCallback
{
    /// <summary>
    /// Kept so the callback can start navigation once the browser reports it is initialized.
    /// </summary>
    private readonly IWebBrowserProvider _browser;

    public ConsoleCallback(IWebBrowserProvider browser)
    {
        _browser = browser;
    }

    public void OnIsInitializedChanged()
    {
        Console.WriteLine("OnIsInitializedChanged");
        // Requests index.html through the Local scheme registered in Main.
        _browser.LoadCustomScheme("index.html", ECustomScheme.Local, "HostExample");
    }

    /// <summary>
    /// These callbacks only log their arguments.
    /// </summary>
    public void OnBrowserTitleChanged(string title) => Console.WriteLine($"OnBrowserTitleChanged({title})");
    public void OnFrameLoadStart(bool isMainFrame) => Console.WriteLine($"OnFrameLoadStart({isMainFrame})");
    public void OnFrameLoadEnd(bool isMainFrame, int httpStatusCode) => Console.WriteLine($"OnFrameLoadEnd({isMainFrame}, {httpStatusCode})");
    public void OnLoadingStateChanged(bool canGoBack, bool canGoForward, bool isLoading) => Console.WriteLine($"OnLoadingStateChanged({canGoBack}, {canGoForward}, {isLoading})");
    public void OnLoadError(string errorCode, string errorText, string failedUrl) => Console.WriteLine($"OnLoadError({errorCode}, {errorText}, {failedUrl})");

    public void GetAuthCredentials(string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
    {
        Console.WriteLine($"GetAuthCredentials({originUrl})");
        // Every credential request is refused, whatever its host or realm.
        callback.Cancel();
    }
}
