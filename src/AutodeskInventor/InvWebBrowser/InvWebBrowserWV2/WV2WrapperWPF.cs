/*
 * WPF variant of the wrapper. It creates the WPF WebView2 control once and hands the environment
 * to the control's EnsureCoreWebView2Async. When the control reports initialization complete, the
 * wrapper unsubscribes, marks itself initialized and raises Initialized. The control is added
 * straight into the given panel.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Autodesk.Inventor.WebBrowserWV2
{
    internal class WV2WrapperWPF : WV2WrapperBase, IDisposable
    {
        private WebView2 _Browser;
        /// <summary>
        /// This flag is separate from the base's own flag. The override disposes the control first,
        /// then lets the base run its part, which calls _Uninitialize on an explicit Dispose.
        /// </summary>
        private bool _disposedValue;
        public WV2WrapperWPF() : base()
        {
        }

        private void _Browser_CoreWebView2InitializationCompleted(object sender, EventArgs e)
        {
            // The handler unsubscribes itself, so it runs at most once per control.
            _Browser.CoreWebView2InitializationCompleted -= _Browser_CoreWebView2InitializationCompleted;
            _IsInitialized = true;
            _fire_initialized(e);
        }

        public override void InstallWithin(Panel holder)
        {
            holder.Children.Add(_Browser);
        }

        protected override void _InitializeCtx(WV2BrowserProviderInitCtx initCtx)
        {
            // A repeated InitializeAsync keeps the existing control and its subscription.
            if (_Browser == null)
            {
                _Browser = new WebView2();
                _Browser.CoreWebView2InitializationCompleted += _Browser_CoreWebView2InitializationCompleted;
            }
        }

        protected override void _Uninitialize()
        {
            if (_Browser != null)
            {
                // when the _Browser is a WPF version, this operation effectively disposes the webview2 object (will cause the dispose of CoreWebView2 as well).
                _Browser.Dispose();
                _Browser = null;
                _IsInitialized = false;
            }
        }

        /// <summary>
        /// There is no null check, so reading Core before _InitializeCtx or after _Uninitialize
        /// throws. The base's Load, LoadHtml and scheme methods catch that.
        /// </summary>
        public override CoreWebView2 Core => _Browser.CoreWebView2;

        protected override Task _InitializeAsync(CoreWebView2Environment environment)
        {
            return _Browser.EnsureCoreWebView2Async(environment);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_Browser != null)
                    {
                        _Browser.Dispose();
                    }
                }
                _disposedValue = true;
            }
            base.Dispose(disposing);
        }
    }
}
