/*
 * Base for the WPF and WinForms WebView2 wrappers; it fixes the startup order and shares the
 * common operations. InitializeAsync first has the subclass create its control. It then creates an
 * environment from the context's cache folder and language plus the given command line, awaits the
 * subclass's core setup, and turns off zoom control. Load, LoadHtml and scheme install/uninstall
 * forward to Core and swallow exceptions, so calls made before Core exists fail silently. Dispose
 * follows the standard pattern: subclass cleanup runs only on an explicit Dispose, not from the
 * finalizer.
 */
using System;
using System.Windows.Controls;

using Microsoft.Web.WebView2.Core;

namespace Autodesk.Inventor.WebBrowserWV2
{
    internal abstract class WV2WrapperBase : IDisposable
    {
        public abstract CoreWebView2 Core { get; }
        public abstract void InstallWithin(Panel holder);

        protected abstract void _InitializeCtx(WV2BrowserProviderInitCtx initCtx);
        protected abstract void _Uninitialize();
        protected abstract System.Threading.Tasks.Task _InitializeAsync(CoreWebView2Environment environment);

        public async System.Threading.Tasks.Task InitializeAsync(WV2BrowserProviderInitCtx initCtx, string cmdLine)
        {
            _InitializeCtx(initCtx);

            // A null browser folder makes WebView2 use the installed runtime. The cache path
            // becomes the user data folder.
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(
                null,
                initCtx.CachePath,
                new CoreWebView2EnvironmentOptions(cmdLine, initCtx.Language));

            await _InitializeAsync(environment);
            // Core can be null here, e.g. in the WinForms wrapper without a control, and settings
            // are then skipped.
            if (Core != null)
            {
                _ConfigWebView2(Core.Settings);
            }
        }

        ~WV2WrapperBase()
        {
            // Passing false skips _Uninitialize, so the managed control is not touched on the
            // finalizer thread.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void _ConfigWebView2(CoreWebView2Settings settings)
        {
            if (settings != null)
            {
                settings.IsZoomControlEnabled = false;
            }
        }

        private bool _disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _Uninitialize();
                }
                // The flag makes every later Dispose call a no-op for this level.
                _disposedValue = true;
            }
        }

        public bool IsInitialized => _IsInitialized;
        /// <summary>
        /// Subclasses set this in their initialization-completed handler and clear it in
        /// _Uninitialize.
        /// </summary>
        protected bool _IsInitialized = false;

        public void Load(string url)
        {
            try
            {
                Core.Navigate(url);
            }
            catch (Exception)
            {
                // ignore WV2.
            }
        }

        public void LoadHtml(string htmlContent)
        {
            try
            {
                Core.NavigateToString(htmlContent);
            }
            catch (Exception)
            {
                // ignore WV2.
            }
            return;
        }

        public void InstallCustomSchemes()
        {
            try
            {
                WV2CustomSchemes.InstallCustomSchemes(Core);
            }
            catch (Exception)
            {
                // ignore.
            }
        }

        public void UninstallCustomSchemes()
        {
            try
            {
                WV2CustomSchemes.UninstallCustomSchemes(Core);
            }
            catch (Exception)
            {
                // ignore.
            }
        }

        /// <summary>
        /// Event occurs when browser has been initialized.
        /// </summary>
        public event EventHandler<EventArgs> Initialized;
        protected void _fire_initialized(EventArgs args)
        {
            // Subclasses raise this once their control reports core initialization complete. With
            // no subscribers, nothing happens.
            if (Initialized != null)
            {
                Initialized(this, args);
            }
        }
    }
}
