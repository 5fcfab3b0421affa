using Autodesk.Inventor.WebBrowser;
using System;
using System.Linq;

// WV2
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Forms;
using System.Windows.Interop;
using Microsoft.Web.WebView2;
using System.ComponentModel.Design;
using System.Runtime.InteropServices.ComTypes;

namespace Autodesk.Inventor.WebBrowserWV2;

    /// <summary>
    /// Settings for initialising a provider. Nothing is validated here: unset strings stay null and
    /// flags stay false, so binding is async and the context menu is off unless set.
    /// </summary>
    internal class WV2BrowserProviderInitCtx
    {
        // WebBrowser Implementation Type
        public EWebBrowserImplementationType Type { get; set; }
        // Cache directory for the browser.
        public string CachePath { get; set; }
        // Option to have the Language of the browser control.
        public string Language { get; set; }
        // Option to have the context menu on the control.
        public bool EnableContextMenu { get; set; }
        // Option to allow asynchronous (false) or synchronous (true) JS binding.
        // By default all javascript bindings are async, if this is true calls to the model 
        // object from JS are marshalled to the UI thread and thus synchronous. 
        // However, this means that the calls on the UI thread willnot be as expected as the 
        // real UI thread is blocked waiting for the call into the .Net object to complete.
        public bool HostObjectsAsSyncProxies { get; set; }
    }
