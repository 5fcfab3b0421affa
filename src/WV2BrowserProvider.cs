/*
 * Adapts a WebView2 control, hosted through a WinForms or WPF wrapper chosen at construction, to
 * the host's browser-provider interface. Initialize starts the wrapper's asynchronous setup,
 * either returning at once or waiting in a nested dispatcher frame. When the wrapper reports a
 * successful initialization, the provider attaches navigation handlers, installs custom schemes,
 * applies context-menu settings and exposes host objects to page script. Host objects and scripts
 * requested before the WebView2 core exists are queued in _JavascriptObjects,
 * _RegisterDefaultHostObject and _JavascriptsToExecute, then replayed after initialization or on
 * DOMContentLoaded. Navigation events go to the provider callback and to an optional load-handler
 * proxy, with a navigation-id-to-URL map supplying the URL for completions and errors.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Controls;
using Autodesk.Inventor.WebBrowser;
using Autodesk.Inventor.WebBrowserWV2;

namespace Autodesk.Inventor.WebBrowserWV2
{
    class WV2BrowserProvider : IWebBrowserProvider, IDisposable
    {
        #region IWebBrowserProvider
        /// <summary>
        /// Set by Initialize and cleared by Uninitialize; event handlers test it or run inside
        /// _safe_call, so a null callback does not stop event processing.
        /// </summary>
        public IWebBrowserProviderCallback Callback { get; private set; }
        /// <summary>
        /// _InitCtx is dereferenced in the constructor, so after construction this always reflects
        /// the type passed in.
        /// </summary>
        public EWebBrowserImplementationType ImplementationType { get { return _InitCtx.Type; } }
        public bool IsInitialized { get { return _core.IsInitialized; } }
        public string ToolTipText { get { return string.Empty; } }
        public bool CanExecuteJavascriptInMainFrame { get ; }= true;
        public string Address { get{ return string.Empty; } }
        public int Identifier { get ; } = 1;
        public bool IsLoading { get ; } = true;
        /// <summary>
        /// Reads live from the wrapper's core object rather than caching, so the value tracks the
        /// current history.
        /// </summary>
        public bool CanGoForward { get { return _core.Core.CanGoForward; } }
        public bool CanGoBack { get { return _core.Core.CanGoBack; } }
        /// <summary>
        /// While the core and its Settings exist, the live WebView2 setting is read and written.
        /// Before that, the value lives in the init context, and _LoadContextMenuSetting copies it
        /// into the core after initialization. A value set early therefore still takes effect.
        /// </summary>
        public bool EnableContextMenu { 
            get {
                if (_core.Core != null && _core.Core.Settings != null)
                    return _core.Core.Settings.AreDefaultContextMenusEnabled;
                else
                    return _InitCtx != null ? _InitCtx.EnableContextMenu : false;
            }
            set
            {
                if (_core.Core != null && _core.Core.Settings != null)
                    _core.Core.Settings.AreDefaultContextMenusEnabled = value;
                else
                    if(_InitCtx != null)
                        _InitCtx.EnableContextMenu = value;
            }
        }

        /// <summary>
        /// When true, _Browser_NewWindowRequested opens absolute http and https new-window targets
        /// in the shell's default handler instead of a WebView2 window.
        /// </summary>
        public bool IsNewWindowUsingOSDefaultBrowser { get; set; }

        /// <summary>
        /// Scripts waiting for a document. _ExecutePendingJavascripts runs and clears them on
        /// DOMContentLoaded, and ExecuteScriptAsync appends here while the core is null.
        /// </summary>
        List<string> _JavascriptsToExecute = new()
        {
            "window.__internal__hostname__ = 'WebView2'"
        };
        #endregion

        /// <summary>
        /// Chooses the wrapper from the context type. Any type other than Winforms or WPF leaves
        /// _core null.
        /// </summary>
        public WV2BrowserProvider(WV2BrowserProviderInitCtx ctx) 
        {
            _InitCtx = ctx;
            if (_InitCtx.Type == EWebBrowserImplementationType.Winforms)
                _core = new WV2WrapperWinForm();
            else
            if(_InitCtx.Type == EWebBrowserImplementationType.WPF)
                _core = new WV2WrapperWPF();
        }

        #region IDisposable
        /// <summary>
        /// The finalizer passes false, so it only marks the object disposed and never touches the
        /// wrapper, which may already have been finalized.
        /// </summary>
        ~WV2BrowserProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The wrapper has been released explicitly, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls no-ops after the first.
            if (!_disposedValue)
            {
                if (disposing)
                    _core.Dispose();
                _disposedValue = true;
            }
        }
        #endregion

        #region Public Method
        
        /// <summary>
        /// Does work only while the wrapper is not yet initialized and returns true in every case.
        /// Success or failure of the setup is reported through the Initialized event and
        /// Callback.OnIsInitializedChanged, not through the return value.
        /// </summary>
        public bool Initialize(Dictionary<string, object> javascriptObjects, IWebBrowserProviderCallback callback, bool bAsyncInitialize)
        {
            if (!IsInitialized)
            {
                // Subscribes before starting the setup so that a completion raised during
                // InitializeAsync is not missed.
                _core.Initialized += _OnWebView2Initialized;
                Callback = callback;
                _JavascriptObjects = javascriptObjects;

                string arguments = string.Empty;

                // A non-empty CHROME_LOG_FILE variable turns on Chromium logging switches. The
                // trailing space keeps them apart from any service-provider arguments appended
                // next. For example, provider arguments "--x" give "--enable-logging --log-level=0
                // --log-net-log --enable-extension-activity --x".
                var env = System.Environment.GetEnvironmentVariable("CHROME_LOG_FILE");
                if (!string.IsNullOrEmpty(env))
                {
                    arguments = "--enable-logging --log-level=0 --log-net-log --enable-extension-activity ";
                }
                // Extra command-line arguments are added only when the global service provider is
                // a WV2ServiceProvider.
                if(WebBrowser.ModuleInterface.GetWebBrowserServiceProvider() is WV2ServiceProvider sp)
                    arguments += sp.CommandLineArguments;
                #region Handling
                // Asynchronous mode returns immediately. Readiness then arrives later through
                // _OnWebView2Initialized.
                if (bAsyncInitialize)
                {
                    _core.InitializeAsync(_InitCtx, arguments).ContinueWith(task =>
                    {

                    });
                }
                else
                {
                    // Synchronous mode runs a nested dispatcher loop on the calling thread, so
                    // queued dispatcher work keeps running while Initialize waits. The
                    // continuation ends the frame by setting Continue to false when the setup task
                    // finishes, whether it succeeded or failed.
                    var nestedFrame = new System.Windows.Threading.DispatcherFrame();
                    _core.InitializeAsync(_InitCtx, arguments).ContinueWith(task =>
                    {
                        return nestedFrame.Continue = false;
                    });
                    System.Windows.Threading.Dispatcher.PushFrame(nestedFrame);
                }
                #endregion
            }
            return true;
        }

        /// <summary>
        /// Runs only after a successful initialization, so _core.Core is present for every step.
        /// Host objects and their per-document alias scripts are added here, before later
        /// navigations create the documents that use them.
        /// </summary>
        private void _DoPostInitializationWithSuccess()
        {
            _RegisterEventHandlers();
            _core.InstallCustomSchemes();
            _LoadContextMenuSetting();
            _RegisterAllJavascriptObjects();
            // Replays a default-host-object registration that RegisterJavascriptObjectBinding
            // deferred while the core was null. If none was deferred, this does nothing.
            _RegisterDefaultHostObject?.Invoke();
            // Registers the hostname marker for every future document. The queued copy in
            // _JavascriptsToExecute runs once, on the next DOMContentLoaded.
            _core.Core.AddScriptToExecuteOnDocumentCreatedAsync("window.__internal__hostname__ = 'WebView2'");

            if (Callback != null)
            {
                Callback.OnIsInitializedChanged();
            }
        }

        private void _OnWebView2Initialized(object sender, EventArgs e)
        {
            // Unsubscribes first so that post-initialization runs at most once per subscription.
            _core.Initialized -= _OnWebView2Initialized;

            // Any other event-args type, or a failed initialization, skips all
            // post-initialization. No handlers are attached and OnIsInitializedChanged is not
            // raised.
            var initArgs = e as CoreWebView2InitializationCompletedEventArgs;
            if(initArgs != null && initArgs.IsSuccess)
            {
                _DoPostInitializationWithSuccess();
            }
        }

        /// <summary>
        /// Starts each queued script without awaiting its result, then empties the queue. Later
        /// DOMContentLoaded events run nothing unless new scripts were queued in between.
        /// </summary>
        private void _ExecutePendingJavascripts()
        {
            if(_JavascriptsToExecute != null)
            {
                _JavascriptsToExecute.ForEach(script =>
                {
                    _core.Core.ExecuteScriptAsync(script);
                });
                _JavascriptsToExecute.Clear();
            }
        }
        /// <summary>
        /// Exposes obj to page script, then adds a per-document script that copies the host-object
        /// proxy onto window under the same name. For example, objectName "foo" with sync proxies
        /// gives "window.foo = chrome.webview.hostObjects.sync.foo". The alias reaches only
        /// documents created after this call. Exceptions are discarded, so one failing object does
        /// not stop the loop in _RegisterJavascriptObjectsFrom.
        /// </summary>
        private void _RegisterJavascriptObject(string objectName, object obj)
        {
            try
            {
                _core.Core.AddHostObjectToScript(objectName, obj);
                string hostObjectAccessor = _InitCtx.HostObjectsAsSyncProxies ? "chrome.webview.hostObjects.sync"
                    : "chrome.webview.hostObjects";
                string script = string.Format("console.log('Migratation from CEFSharp to Ms Webview2 hence assigning window object to chrome host'); window.{0} = {1}.{0}", objectName, hostObjectAccessor);
                _core.Core.AddScriptToExecuteOnDocumentCreatedAsync(script);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Registers obj under the fixed name EventsHostObject, whatever objectName is. It then
        /// installs a script stub that assigns string ids to JavaScript callbacks and forwards
        /// calls to that host object, and points window.objectName at the stub.
        /// </summary>
        private void _RegisterJavascriptObjectWithBuiltInHostObject(string objectName, object obj)
        {
            _RegisterJavascriptObject("EventsHostObject", obj);
            // In the stub, encodeCallback hands out ids "1", "2", and so on per page. The first
            // executeCommandAsync call therefore sends resolveId "1" and rejectId "2" to the host.
            // The host later runs invokeCallback with an id to call the stored function and
            // removeCallbacks to forget a resolve/reject pair.
            string script = @"
            // JavaScript source code
            class CallbackEncoder {
                constructor() {
                    this.mapping = {};
                    this.seed = 1;
                }

                // encode a callback, return the id
                encodeCallback(callback) {
                    let seedText = this.seed.toString();
                    this.seed = this.seed + 1;
                    this.mapping[seedText] = callback;
                    return seedText;
                }

                // given a id, return the callback
                getCallback(id) {
                    return this.mapping[id];
                }

                // remove a callback
                removeCallback(id) {
                    delete this.mapping[id];
                }
            };

            class EventsHostObjectStub {
                constructor() {
                    this.encoder = new CallbackEncoder();
                }

                async executeCommandAsync(resolve, reject, name, jsonParameters) {
                    let resolveId = this.encoder.encodeCallback(resolve);
                    let rejectId = this.encoder.encodeCallback(reject);
                    console.log('executeCommandAsync(' + resolveId + ', ' + rejectId +', ' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeCommandAsync(resolveId, rejectId, name, jsonParameters);
                }

                async executeQueryAsync(resolve, reject, name, jsonParameters) {
                    let resolveId = this.encoder.encodeCallback(resolve);
                    let rejectId = this.encoder.encodeCallback(reject);
                    console.log('executeQueryAsync(' + resolveId + ', ' + rejectId +', ' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeQueryAsync(resolveId, rejectId, name, jsonParameters);
                }
                async executeCommand(name, jsonParameters) {
                    console.log('executeCommand(' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeCommand(name, jsonParameters);
                }
                async executeQuery(name, jsonParameters) { 
                    console.log('executeQuery(' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeQuery(name, jsonParameters);
                }

                //  explicitly tell the host object a callback
                async sendCallback(callbackName, callback) {
                    console.log('sendCallback(' + callbackName + ')');
                    let callbackId = this.encoder.encodeCallback(callback);
                    return await window.EventsHostObject.onNotifyCallback(callbackName, callbackId);
                }

                //  called by C#
                removeCallbacks(resolveId, rejectId) {
                    this.encoder.removeCallback(resolveId);
                    this.encoder.removeCallback(rejectId);
                }

                //  called by C#
                invokeCallback(callbackId, callbackValue) {
                    console.log('invokeCallback');
                    console.log(callbackValue);
                    let callback = this.encoder.getCallback(callbackId);
                    if (callback) {
                        console.log('invoking callback...');
                        callback(callbackValue);
                    }
                }
            };
            window.MessageDispatcherInterface = new EventsHostObjectStub();
            ";
            // Runs the stub in the current document now and registers it for every document
            // created later, so the stub exists both before and after navigation.
            _core.Core.ExecuteScriptAsync(script);
            _core.Core.AddScriptToExecuteOnDocumentCreatedAsync(script);
            // Aliases the caller's binding name to the stub. For example, objectName "host" yields
            // "window.host = window.MessageDispatcherInterface;".
            script = $"window.{objectName} = window.MessageDispatcherInterface;";
            _core.Core.ExecuteScriptAsync(script);
            _core.Core.AddScriptToExecuteOnDocumentCreatedAsync(script);
        }

        /// <summary>
        /// A null map is a no-op. Entries are registered one by one, each with its own exception
        /// handling.
        /// </summary>
        private void _RegisterJavascriptObjectsFrom(Dictionary<string, object> source)
        {
            if (source == null)
                return;

            foreach (KeyValuePair<string, object> iter in source)
            {
                _RegisterJavascriptObject(iter.Key, iter.Value);
            }
        }

        /// <summary>
        /// Each removal is wrapped separately, so one failure does not stop the remaining entries.
        /// </summary>
        private void _UnregisterJavascriptObjectsFrom(Dictionary<string, object> source)
        {
            if (source == null)
                return;

            foreach (KeyValuePair<string, object> iter in source)
            {
                try
                {
                    UnregisterJavascriptObjectBinding(iter.Key);
                }
                catch(Exception) { }
            }
        }

        /// <summary>
        /// Stock objects are registered before the caller's objects.
        /// </summary>
        private void _RegisterAllJavascriptObjects()
        {
            _RegisterJavascriptObjectsFrom(_StockJavascriptObjects);
            _RegisterJavascriptObjectsFrom(_JavascriptObjects);
        }

        /// <summary>
        /// Removes in the reverse order of _RegisterAllJavascriptObjects.
        /// </summary>
        private void _UnregisterAllJavascriptObjects()
        {
            _UnregisterJavascriptObjectsFrom(_JavascriptObjects);
            _UnregisterJavascriptObjectsFrom(_StockJavascriptObjects);
        }

        /// <summary>
        /// The single EnableContextMenu flag drives both the script-dialog and the context-menu
        /// settings. Exceptions from the settings object are discarded.
        /// </summary>
        private void _LoadContextMenuSetting()
        {
            if (_InitCtx == null)
                return;

            try
            {
                _core.Core.Settings.AreDefaultScriptDialogsEnabled = _InitCtx.EnableContextMenu;
                _core.Core.Settings.AreDefaultContextMenusEnabled = _InitCtx.EnableContextMenu;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only detaches navigation handlers. The wrapper and host objects remain until
        /// Uninitialize or Dispose.
        /// </summary>
        public void Close(bool bForceClose)
        {
            _UnRegisterEventHandlers();
        }

        /// <summary>
        /// Both ids are turned into strings with ToString, so a null resolve or reject throws
        /// NullReferenceException.
        /// </summary>
        public IJavascriptCall CreateJavascriptCall(object resolve, object reject)
        {
            return new WV2JavascriptCall(this, resolve.ToString(), reject.ToString());
        }

        /// <summary>
        /// Runs the script now if the core exists, otherwise queues it for the next
        /// DOMContentLoaded. Being async void, it cannot be awaited and returns no script result to
        /// the caller.
        /// </summary>
        public async void ExecuteScriptAsync(string script)
        {
            if(_JavascriptsToExecute == null)
            {
                _JavascriptsToExecute = new List<string>();
            }
            if(_core.Core != null)
            {
                await _core.Core.ExecuteScriptAsync(script);
            }
            else
                _JavascriptsToExecute.Add(script);
        }

        /// <summary>
        /// Builds a call expression in which every argument becomes a quoted JavaScript string. For
        /// example, methodName "f" with args 1 and a"b produces f("1","a\"b"). With no arguments it
        /// produces f(). A null argument throws NullReferenceException at ToString.
        /// </summary>
        public void ExecuteScriptAsync(string methodName, params object[] args)
        {
            string value = "(";
            foreach (var a in args)
            {
                // Backslashes are doubled first, so the backslashes added by the later quote and
                // newline escapes are not doubled again.
                var tmp = a.ToString().Replace(@"\", @"\\");
                tmp = tmp.Replace(@"""", @"\""");
                tmp = tmp.Replace("\r", @"\r").Replace("\n", @"\n");
                tmp = string.Format(@"""{0}""", tmp);
                value += tmp + ",";
            }
            // Trim also works on the leading end, but the string starts with "(", so only the
            // trailing comma is removed.
            value = value.Trim(',');
            value += ")";
            ExecuteScriptAsync(methodName + value);
        }

        /// <summary>
        /// The three overloads pass this provider and the id through to
        /// WV2JavascriptCall.InvokeCallback, differing only in the value's type.
        /// </summary>
        public void InvokeJavascriptCallback(string callbackId, string value)
        {
            WV2JavascriptCall.InvokeCallback(this, callbackId, value);
        }

        public void InvokeJavascriptCallback(string callbackId, bool value)
        {
            WV2JavascriptCall.InvokeCallback(this, callbackId, value);
        }

        public void InvokeJavascriptCallback(string callbackId, int value)
        {
            WV2JavascriptCall.InvokeCallback(this, callbackId, value);
        }

        /// <summary>
        /// Calls the core directly without _safe_call, so exceptions reach the caller.
        /// </summary>
        public void GoBack()
        {
            _core.Core.GoBack();
        }

        public void GoForward()
        {
            _core.Core.GoForward();
        }

        public void InstallWithin(Panel holder)
        {
            _core.InstallWithin(holder);
        }

        /// <summary>
        /// Unlike LoadHtml, Load discards exceptions from the wrapper.
        /// </summary>
        public void Load(string url)
        {
            _safe_call(() => { _core.Load(url); });
        }

        public void LoadHtml(string html)
        {
            _core.LoadHtml(html);
        }

        /// <summary>
        /// Returns an empty string if the scheme lookup or URL building throws.
        /// </summary>
        public string BuildCustomSchemeURL(ECustomScheme scheme, string fileName, string schemeData)
        {
            try
            {
                return WV2CustomSchemes.Find(scheme).BuildURL(fileName, schemeData);
            }
            catch(Exception) { }
            return "";
        }

        /// <summary>
        /// On any failure in lookup or building, nothing is loaded and no error is reported.
        /// </summary>
        public void LoadCustomScheme(string fileName, ECustomScheme scheme, string schemeData)
        {
            try
            {
                var url = WV2CustomSchemes.Find(scheme).BuildURL(fileName, schemeData);
                Load(url);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Keeps a single proxy; each call replaces the previous control and handler. Frame and
        /// navigation events forward to it when it is set.
        /// </summary>
        public void RegisterLoadHandler(InvWebBrowserUserControl ctrl, ILoadHandlerEvents handler)
        {
            _proxy = new (ctrl, handler);
        }

        /// <summary>
        /// Pairs the control passed in event arguments with the handler that receives load events.
        /// </summary>
        private class LoadHandlerProxy
        {
            public InvWebBrowserUserControl Ctrl;
            public ILoadHandlerEvents Handler;
            public LoadHandlerProxy(InvWebBrowserUserControl ctrl, ILoadHandlerEvents handler) { Ctrl = ctrl; Handler = handler; }

        }

        /// <summary>
        /// Delegates to RegisterJavascriptObjectBinding with the same name, object and default
        /// flag.
        /// </summary>
        public void RegisterLegacyJavascriptObjectBinding(string jsBindingName, object hostObject, bool isAsync, bool isDefaultHostObject)
        {
            RegisterJavascriptObjectBinding(jsBindingName, hostObject, isDefaultHostObject);
        }

        /// <summary>
        /// Before the core exists, the object is stored in _JavascriptObjects for replay by
        /// _RegisterAllJavascriptObjects. A default host object also gets a deferred registration
        /// action and has its stub and alias scripts queued for the next DOMContentLoaded. After
        /// the core exists, registration happens at once and exceptions are discarded.
        /// </summary>
        public void RegisterJavascriptObjectBinding(string jsBindingName, object hostObject, bool isDefaultHostObject)
        {
            if (_core.Core == null)
            {
                if (_JavascriptObjects == null)
                    _JavascriptObjects = new Dictionary<string, object>();
                if (isDefaultHostObject)
                {
                    // Stored under the fixed key so post-initialization exposes it as
                    // EventsHostObject. Only the last default object is kept, because the key and
                    // the Action are both overwritten on each call.
                    _JavascriptObjects["EventsHostObject"] = hostObject;
                    _RegisterDefaultHostObject = () => _RegisterJavascriptObjectWithBuiltInHostObject(jsBindingName, hostObject);
                    if(_JavascriptsToExecute == null)
                    {
                        _JavascriptsToExecute = new List<string>();
                    }
                    // Queues the same stub that _RegisterJavascriptObjectWithBuiltInHostObject
                    // installs, so the first document gets it from the queue.
                    _JavascriptsToExecute.Add(@"
            // JavaScript source code
            class CallbackEncoder {
                constructor() {
                    this.mapping = {};
                    this.seed = 1;
                }

                // encode a callback, return the id
                encodeCallback(callback) {
                    let seedText = this.seed.toString();
                    this.seed = this.seed + 1;
                    this.mapping[seedText] = callback;
                    return seedText;
                }

                // given a id, return the callback
                getCallback(id) {
                    return this.mapping[id];
                }

                // remove a callback
                removeCallback(id) {
                    delete this.mapping[id];
                }
            };

            class EventsHostObjectStub {
                constructor() {
                    this.encoder = new CallbackEncoder();
                }

                async executeCommandAsync(resolve, reject, name, jsonParameters) {
                    let resolveId = this.encoder.encodeCallback(resolve);
                    let rejectId = this.encoder.encodeCallback(reject);
                    console.log('executeCommandAsync(' + resolveId + ', ' + rejectId +', ' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeCommandAsync(resolveId, rejectId, name, jsonParameters);
                }

                async executeQueryAsync(resolve, reject, name, jsonParameters) {
                    let resolveId = this.encoder.encodeCallback(resolve);
                    let rejectId = this.encoder.encodeCallback(reject);
                    console.log('executeQueryAsync(' + resolveId + ', ' + rejectId +', ' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeQueryAsync(resolveId, rejectId, name, jsonParameters);
                }
                async executeCommand(name, jsonParameters) {
                    console.log('executeCommand(' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeCommand(name, jsonParameters);
                }
                async executeQuery(name, jsonParameters) { 
                    console.log('executeQuery(' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeQuery(name, jsonParameters);
                }

                //  explicitly tell the host object a callback
                async sendCallback(callbackName, callback) {
                    console.log('sendCallback(' + callbackName + ')');
                    let callbackId = this.encoder.encodeCallback(callback);
                    return await window.EventsHostObject.onNotifyCallback(callbackName, callbackId);
                }

                //  called by C#
                removeCallbacks(resolveId, rejectId) {
                    this.encoder.removeCallback(resolveId);
                    this.encoder.removeCallback(rejectId);
                }

                //  called by C#
                invokeCallback(callbackId, callbackValue) {
                    console.log('invokeCallback');
                    console.log(callbackValue);
                    let callback = this.encoder.getCallback(callbackId);
                    if (callback) {
                        console.log('invoking callback...');
                        callback(callbackValue);
                    }
                }
            };
            window.MessageDispatcherInterface = new EventsHostObjectStub();
            ");
                    // Queued after the stub, so the alias runs once MessageDispatcherInterface
                    // exists.
                    string script = $"window.{jsBindingName} = window.MessageDispatcherInterface;";
                    _JavascriptsToExecute.Add(script);
                }
                else
                    _JavascriptObjects[jsBindingName] = hostObject;
            }
            else
            {
                _safe_call(() => 
                {
                    if (isDefaultHostObject)
                        _RegisterJavascriptObjectWithBuiltInHostObject(jsBindingName, hostObject);
                    else
                        _RegisterJavascriptObject(jsBindingName, hostObject);
                });
            }
        }

        /// <summary>
        /// Reloads through the core. Any exception, including one caused by a null core, is
        /// discarded.
        /// </summary>
        public void Reload(bool ignoreCache = false)
        {
            _safe_call(() => { _core.Core.Reload(); });
        }

        public void ShowDevTools()
        {
            _safe_call(() => { _core.Core.OpenDevToolsWindow(); });
        }

        public void StopLoad()
        {
            _safe_call(() => { _core.Core.Stop(); });
        }

        /// <summary>
        /// Custom schemes and host objects are removed while the wrapper is still alive, and
        /// handlers are detached before the wrapper is disposed at the end. Callback and the
        /// caller's object map are dropped, so later events no longer reach the old callback.
        /// </summary>
        public void Uninitialize()
        {
            _core.UninstallCustomSchemes();
            _UnregisterAllJavascriptObjects();
            _JavascriptObjects = null;
            Callback = null;
            _UnRegisterEventHandlers();
            _core.Dispose();
        }

        /// <summary>
        /// Removal is attempted only when both the wrapper and its core exist. Otherwise nothing
        /// happens.
        /// </summary>
        public void UnregisterJavascriptObjectBinding(string jsBindingName)
        {
            _safe_call(() =>
            {
                if (_core != null && _core.Core != null)
                    _core.Core.RemoveHostObjectFromScript(jsBindingName);
            });
        }

        #endregion


        #region Private Methods
        /// <summary>
        /// Runs the action and discards any exception, so the caller continues exactly as if the
        /// action had succeeded.
        /// </summary>
        void _safe_call(System.Action action)
        {
            try
            {
                action();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Detaches the handlers for navigation, source, content, history, DOM, frame and title
        /// events. It does nothing while the core is null.
        /// </summary>
        void _UnRegisterEventHandlers()
        {
            if (_core.Core != null)
            {
                _core.Core.NavigationStarting -= _Browser_NavigationStarting;
                _core.Core.SourceChanged -= _Browser_SourceChanged;
                _core.Core.ContentLoading -= _Browser_ContentLoading;
                _core.Core.HistoryChanged -= _Browser_HistoryChanged;
                _core.Core.DOMContentLoaded -= _Browser_DOMContentLoaded;
                _core.Core.NavigationCompleted -= _Browser_NavigationCompleted;
                _core.Core.FrameNavigationStarting -= _Browser_FrameNavigationStarting;
                _core.Core.FrameNavigationCompleted -= _Browser_FrameNavigationCompleted;
                _core.Core.DocumentTitleChanged -= _Browser_DocumentTitleChanged;
            }
        }

        /// <summary>
        /// Called once from post-initialization, after the core exists, so page events start
        /// reaching this provider only after a successful initialization.
        /// </summary>
        void _RegisterEventHandlers()
        {
            if (_core.Core != null)
            {
                _core.Core.NavigationStarting += _Browser_NavigationStarting;
                _core.Core.SourceChanged += _Browser_SourceChanged;
                _core.Core.ContentLoading += _Browser_ContentLoading;
                _core.Core.HistoryChanged += _Browser_HistoryChanged;
                _core.Core.DOMContentLoaded += _Browser_DOMContentLoaded;
                _core.Core.NavigationCompleted += _Browser_NavigationCompleted;
                _core.Core.FrameNavigationStarting += _Browser_FrameNavigationStarting;
                _core.Core.FrameNavigationCompleted += _Browser_FrameNavigationCompleted;
                _core.Core.DocumentTitleChanged += _Browser_DocumentTitleChanged;
                _core.Core.BasicAuthenticationRequested += _Browser_BasicAuthenticationRequested;
                _core.Core.NewWindowRequested += _Browser_NewWindowRequested;
            }
        }
        /// <summary>
        /// The first point at which a document exists, so scripts queued before initialization run
        /// here.
        /// </summary>
        private void _Browser_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs args)
        {
            _ExecutePendingJavascripts();
        }
        /// <summary>
        /// Passes the request's URI parts to the callback. The WV2AuthCallback wrapping the event
        /// args lets the callback answer the authentication request.
        /// </summary>
        private void _Browser_BasicAuthenticationRequested(object sender, CoreWebView2BasicAuthenticationRequestedEventArgs args)
        {
            var uri = new Uri(args.Uri);
            _safe_call(() => { Callback.GetAuthCredentials(uri.OriginalString, false, uri.Host, uri.Port, "", uri.Scheme, new WV2AuthCallback(args)); });
        }
        /// <summary>
        /// Forwards the current document title only while a callback is registered.
        /// </summary>
        private void _Browser_DocumentTitleChanged(object sender, object e)
        {
            if (Callback != null)
            {
                Callback.OnBrowserTitleChanged(_core.Core.DocumentTitle);
            }
        }

        /// <summary>
        /// Maps WebView2 navigation ids to the URI recorded when the navigation or frame navigation
        /// started. Completion handlers look up the URL here.
        /// </summary>
        private Dictionary<ulong, string> _NavigationUrls = new ();

        /// <summary>
        /// Reports status 200 on success, otherwise the value Utils maps from WebErrorStatus. The
        /// provider callback runs inside _safe_call, but the proxy handler call is not wrapped.
        /// </summary>
        private void _Browser_FrameNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            _safe_call(() => { Callback.OnFrameLoadEnd(true, e.IsSuccess ? 200 : Utils.CoreWebView2WebErrorStatusToHttpsErrorCode(e.WebErrorStatus)); });
            if(_proxy != null)
            {
                string url = "";
                // TryGetValue sets url to null, not the initial empty string, when the id was
                // never recorded.
                _NavigationUrls.TryGetValue(e.NavigationId, out url);
                _proxy.Handler.OnFrameLoadEnd(_proxy.Ctrl, new()
                {
                    Browser = _proxy.Ctrl,
                    HttpStatusCode = e.IsSuccess ? 200 : Utils.CoreWebView2WebErrorStatusToHttpsErrorCode(e.WebErrorStatus),
                    Url = url
                });
            }
        }

        /// <summary>
        /// Records the frame's URI before signaling the start, so the matching completion can
        /// report it.
        /// </summary>
        private void _Browser_FrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            _NavigationUrls[e.NavigationId] = e.Uri;
            _safe_call(() => { Callback.OnFrameLoadStart(true); });
            if (_proxy != null)
            {
                _proxy.Handler.OnFrameLoadStart(_proxy.Ctrl, new ()
                {
                    Browser = _proxy.Ctrl,
                    Url = e.Uri
                });
            }
        }
        private void _Browser_ContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        {
        }

        /// <summary>
        /// Records main-frame URIs so that NavigationCompleted can name the failed URL.
        /// </summary>
        private void _Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            _NavigationUrls[e.NavigationId] = e.Uri;
        }

        private void _Browser_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
        }

        private void _Browser_HistoryChanged(object sender, object e)
        {
        }

        /// <summary>
        /// Success reports a finished load with the current back and forward state. Failure reports
        /// the WebErrorStatus name as both the error code and the error text. The proxy handler
        /// receives the same outcome, with a numeric code from Utils.
        /// </summary>
        private void _Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                _safe_call(() => { Callback.OnLoadingStateChanged(_core.Core.CanGoBack, _core.Core.CanGoForward, false); });
            }
            else
            {
                string url = "";
                _NavigationUrls.TryGetValue(e.NavigationId, out url);
                _safe_call(() => { Callback.OnLoadError(e.WebErrorStatus.ToString(), e.WebErrorStatus.ToString(), url); });
            }
            if (_proxy != null)
            {
                if (e.IsSuccess)
                {
                    _safe_call(() => 
                    { _proxy.Handler.OnLoadingStateChange(_proxy.Ctrl, new()
                        {
                            CanGoBack = _core.Core.CanGoBack,
                            CanGoForward = _core.Core.CanGoForward,
                            CanReload = true,
                            Browser = _proxy.Ctrl,
                            IsLoading = false
                        });
                    });
                }
                else
                {
                    string url = "";
                    _NavigationUrls.TryGetValue(e.NavigationId, out url);
                    _safe_call(() => 
                    { _proxy.Handler.OnLoadError(_proxy.Ctrl, new ()
                        {
                            Browser = _proxy.Ctrl,
                            FailedUrl = url,
                            ErrorText = e.WebErrorStatus.ToString(),
                            ErrorCode = Utils.CoreWebView2WebErrorStatusToErrorCode(e.WebErrorStatus)
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Handles the request only when the flag is set and the target is an absolute http or
        /// https URI. For example, a mailto target falls through to WebView2's default handling.
        /// </summary>
        void _Browser_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            if (IsNewWindowUsingOSDefaultBrowser
                && Uri.TryCreate(e.Uri, UriKind.Absolute, out Uri target)
                && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
            {
                // UseShellExecute hands the URL to the shell, which opens it in the system's
                // default browser.
                ProcessStartInfo sInfo = new ProcessStartInfo(target.AbsoluteUri);
                sInfo.UseShellExecute = true;
                Process.Start(sInfo);
                // Marks the request handled so WebView2 does not also open its own window.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Set once by Dispose and never reset.
        /// </summary>
        private bool _disposedValue;
        private WV2WrapperBase _core;
        private WV2BrowserProviderInitCtx _InitCtx;
        /// <summary>
        /// Caller-supplied host objects keyed by script name. Uninitialize sets this to null.
        /// </summary>
        private Dictionary<string, object> _JavascriptObjects;
        /// <summary>
        /// Deferred registration of the default host object, run once during post-initialization.
        /// </summary>
        private Action _RegisterDefaultHostObject;
        private LoadHandlerProxy _proxy;
        /// <summary>
        /// Static, so every provider instance registers this same bridge object.
        /// </summary>
        private static Dictionary<string, object> _StockJavascriptObjects = new()
        {
            { "CefSharp", new CefSharpBridge() }
        };
        #endregion
    }
}
