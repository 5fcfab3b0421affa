/*
 * Wraps a WebView2 basic-authentication request so that it can be answered later. The constructor
 * takes a deferral, and Cancel or Continue fills in the response and then completes that deferral.
 */
using System;
using Autodesk.Inventor.WebBrowser;
using Microsoft.Web.WebView2.Core;

namespace Autodesk.Inventor.WebBrowserWV2;

internal class WV2AuthCallback : IAuthCallback, IDisposable
    {
        public WV2AuthCallback(CoreWebView2BasicAuthenticationRequestedEventArgs args)
        {
            _Disposed = false;
            _Args = args;
            // Holding the deferral lets the event handler return before credentials or a cancel
            // are supplied.
            _Deferral = args.GetDeferral();
        }

        bool IAuthCallback.IsDisposed { get { return _Disposed; } }
        public void Cancel()
        {
            _Args.Cancel = true;
            _CompleteDeferral();
        }

        public void Continue(string username, string password)
        {
            _Args.Response.UserName = username;
            _Args.Response.Password = password;
            _CompleteDeferral();
        }

        private void _CompleteDeferral()
        {
            _Deferral?.Complete();
            // Clearing the field makes a second Cancel or Continue call skip Complete, so the
            // deferral is completed at most once.
            _Deferral = null;
        }

        public void Dispose()
        {
            _Disposed = true;
        }

        private bool _Disposed;
        private CoreWebView2BasicAuthenticationRequestedEventArgs _Args;
        private CoreWebView2Deferral _Deferral;
    }
