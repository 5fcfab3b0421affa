/*
 * WinForms variant of the wrapper. The WinForms WebView2 control is placed in a WindowsFormsHost
 * so it can sit inside a WPF panel. Each _InitializeCtx creates a fresh control and subscribes the
 * completion handler. That handler unsubscribes, marks the wrapper initialized and raises
 * Initialized. Core returns null while there is no control, which the base's null checks rely on.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace Autodesk.Inventor.WebBrowserWV2
{
    internal class WV2WrapperWinForm : WV2WrapperBase, IDisposable
    {
        private WebView2 _Browser;
        private bool _disposedValue;
        public WV2WrapperWinForm() : base()
        {

        }

        private void _Browser_CoreWebView2InitializationCompleted(object sender, EventArgs e)
        {
            _Browser.CoreWebView2InitializationCompleted -= _Browser_CoreWebView2InitializationCompleted;
            _IsInitialized = true;
            _fire_initialized(e);
        }

        public override void InstallWithin(Panel holder)
        {
            // A new host is created per call and added to the panel before the control becomes its
            // child.
            var formsHost = new WindowsFormsHost();
            holder.Children.Add(formsHost);
            formsHost.Child = _Browser;
        }

        protected override void _InitializeCtx(WV2BrowserProviderInitCtx initCtx)
        {
            // // for Winform version, this has to be done before coreweb is initialized.
            _Browser = new WebView2();
            _Browser.CoreWebView2InitializationCompleted += _Browser_CoreWebView2InitializationCompleted;
        }

        protected override void _Uninitialize()
        {
            if (_Browser != null)
            {
                _Browser.Dispose();
                _Browser = null;
                _IsInitialized = false;
            }
        }

        public override CoreWebView2 Core
        {
            get
            {
                // Returning null instead of throwing lets InitializeAsync skip settings, and lets
                // UninstallCustomSchemes take its null guard.
                if (_Browser == null)
                {
                    return null;
                }
                return _Browser.CoreWebView2;
            }
        }

        protected override Task _InitializeAsync(CoreWebView2Environment environment)
        {
            return _Browser.EnsureCoreWebView2Async(environment);
        }

        ~WV2WrapperWinForm()
        {
            // The finalizer passes false, so only the disposed flags are set and no control is
            // touched.
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if(_Browser != null)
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
