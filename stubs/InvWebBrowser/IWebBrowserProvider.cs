// Stand-in for Inventor's Autodesk.Inventor.WebBrowser assembly (the host), which no registry serves.
using System.Collections.Generic;
using System.Windows.Controls;

namespace Autodesk.Inventor.WebBrowser;

public interface IWebBrowserProvider
{
    IWebBrowserProviderCallback Callback { get; }
    EWebBrowserImplementationType ImplementationType { get; }
    bool IsInitialized { get; }
    string ToolTipText { get; }
    bool CanExecuteJavascriptInMainFrame { get; }
    string Address { get; }
    int Identifier { get; }
    bool IsLoading { get; }
    bool CanGoForward { get; }
    bool CanGoBack { get; }
    bool EnableContextMenu { get; set; }
    bool IsNewWindowUsingOSDefaultBrowser { get; set; }

    bool Initialize(Dictionary<string, object> javascriptObjects, IWebBrowserProviderCallback callback, bool bAsyncInitialize);
    void Close(bool bForceClose);
    IJavascriptCall CreateJavascriptCall(object resolve, object reject);
    void ExecuteScriptAsync(string script);
    void ExecuteScriptAsync(string methodName, params object[] args);
    void InvokeJavascriptCallback(string callbackId, string value);
    void InvokeJavascriptCallback(string callbackId, bool value);
    void InvokeJavascriptCallback(string callbackId, int value);
    void GoBack();
    void GoForward();
    void InstallWithin(Panel holder);
    void Load(string url);
    void LoadHtml(string html);
    string BuildCustomSchemeURL(ECustomScheme scheme, string fileName, string schemeData);
    void LoadCustomScheme(string fileName, ECustomScheme scheme, string schemeData);
    void RegisterLoadHandler(InvWebBrowserUserControl ctrl, ILoadHandlerEvents handler);
    void RegisterLegacyJavascriptObjectBinding(string jsBindingName, object hostObject, bool isAsync, bool isDefaultHostObject);
    void RegisterJavascriptObjectBinding(string jsBindingName, object hostObject, bool isDefaultHostObject);
    void Reload(bool ignoreCache = false);
    void ShowDevTools();
    void StopLoad();
    void Uninitialize();
    void UnregisterJavascriptObjectBinding(string jsBindingName);
}
