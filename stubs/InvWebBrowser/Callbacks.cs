// Stand-in for Inventor's Autodesk.Inventor.WebBrowser assembly (the host), which no registry serves.
namespace Autodesk.Inventor.WebBrowser;

public interface IWebBrowserProviderCallback
{
    void OnIsInitializedChanged();
    void OnBrowserTitleChanged(string title);
    void OnFrameLoadStart(bool isMainFrame);
    void OnFrameLoadEnd(bool isMainFrame, int httpStatusCode);
    void OnLoadingStateChanged(bool canGoBack, bool canGoForward, bool isLoading);
    void OnLoadError(string errorCode, string errorText, string failedUrl);
    void GetAuthCredentials(string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
}

public interface ICustomSchemeCallback
{
    CustomSchemeStream GetRequestContent(string fileName, ECustomScheme scheme, string schemeData);
}

public interface ILoadHandlerEvents
{
    void OnFrameLoadStart(InvWebBrowserUserControl ctrl, FrameLoadStartEventArgs args);
    void OnFrameLoadEnd(InvWebBrowserUserControl ctrl, FrameLoadEndEventArgs args);
    void OnLoadingStateChange(InvWebBrowserUserControl ctrl, LoadingStateChangedEventArgs args);
    void OnLoadError(InvWebBrowserUserControl ctrl, LoadErrorEventArgs args);
}

public class FrameLoadStartEventArgs
{
    public InvWebBrowserUserControl Browser { get; set; }
    public string Url { get; set; }
}

public class FrameLoadEndEventArgs
{
    public InvWebBrowserUserControl Browser { get; set; }
    public int HttpStatusCode { get; set; }
    public string Url { get; set; }
}

public class LoadingStateChangedEventArgs
{
    public InvWebBrowserUserControl Browser { get; set; }
    public bool CanGoBack { get; set; }
    public bool CanGoForward { get; set; }
    public bool CanReload { get; set; }
    public bool IsLoading { get; set; }
}

public class LoadErrorEventArgs
{
    public InvWebBrowserUserControl Browser { get; set; }
    public string FailedUrl { get; set; }
    public string ErrorText { get; set; }
    public ErrorCodes ErrorCode { get; set; }
}

public interface IDragCallback
{
}

public interface IJavascriptCall
{
    bool RespondCommandSuccess();
    bool RespondFailed();
    bool RespondQuery(string response);
    bool RespondQuery(bool response);
    bool RespondQuery(int response);
}

public interface IAuthCallback
{
    bool IsDisposed { get; }
    void Cancel();
    void Continue(string username, string password);
}
