using System;
using Autodesk.Inventor.WebBrowser;

namespace Autodesk.Inventor.WebBrowserWV2;

internal class WV2AuthCallback : IAuthCallback, IDisposable
    {
        public WV2AuthCallback()
        {
            _Disposed = false;
        }

        bool IAuthCallback.IsDisposed { get { return _Disposed; } }
        public void Cancel()
        {
        }

        public void Continue(string username, string password)
        {
        }

        public void Dispose()
        {
            _Disposed = true;
        }

        private bool _Disposed;
    }
