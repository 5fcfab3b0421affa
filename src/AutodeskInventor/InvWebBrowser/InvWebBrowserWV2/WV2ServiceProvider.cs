/*
 * Factory and lifecycle flag for WebView2 browsers. Initialize and Shutdown only change a status
 * field. CreateBrowser copies the cache path, locale and the caller's flags into a
 * WV2BrowserProviderInitCtx for a new WV2BrowserProvider, and it does not check IsInitialized.
 * Scheme registration goes to the static WV2CustomSchemes, so it is shared by every provider and
 * browser in the process.
 */
using System;

using Autodesk.Inventor.WebBrowser;

namespace Autodesk.Inventor.WebBrowserWV2
{
    internal class WV2ServiceProvider : IWebBrowserServiceProvider
    {
        /// <summary>
        /// Unless set first, this default is copied into every context that CreateBrowser builds.
        /// </summary>
        public string CachePath { get; set; } = "Undefined";
        public string Locale { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public string CommandLineArguments { get; set; }

        public WV2ServiceProvider()
        {
            _status = WV2InitializedStatus.None;
        }

        public bool IsInitialized
        {
            get
            {
                // Only the Initialized state counts; None and Initializing both read as false.
                if (_status == WV2InitializedStatus.Initialized)
                {
                    return true;
                }
                return false;
            }
        }

        public IWebBrowserProvider CreateBrowser(EWebBrowserImplementationType type, bool bEnableContextMenu, IDragCallback callback, bool bHostObjectsAsSyncProxies)
        {
            var ctx = new WV2BrowserProviderInitCtx()
            {
                Type = type,
                CachePath = this.CachePath,
                Language = this.Locale,
                EnableContextMenu = bEnableContextMenu,
                HostObjectsAsSyncProxies = bHostObjectsAsSyncProxies
            };
            return new WV2BrowserProvider(ctx);
        }

        public bool Initialize()
        {
            _status = WV2InitializedStatus.Initialized;
            return true;
        }

        public void Shutdown()
        {
            _status = WV2InitializedStatus.None;
        }

        private WV2InitializedStatus _status;

        public bool RegisterCustomSchemes(ICustomSchemeCallback callback, params ECustomScheme[] schemes)
        {
            // This always returns true, because WV2CustomSchemes.Initialize does.
            return WV2CustomSchemes.Initialize(callback, schemes);
        }

        public void UnregisterCustomSchemes()
        {
            WV2CustomSchemes.Uninitialize();
        }
    }

    internal enum WV2InitializedStatus
    {
        None,
        Initializing,
        Initialized
    }
}
