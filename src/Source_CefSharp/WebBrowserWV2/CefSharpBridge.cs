/*
 * A COM-visible bridge class with no generated class interface; its BindObjectAsync accepts any
 * name and returns true without using the name.
 */
using Autodesk.Inventor.WebBrowser;
using System.Runtime.InteropServices;

// WV2
using Microsoft.Web.WebView2;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Autodesk.Inventor.WebBrowserWV2;

[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
public class CefSharpBridge
    {
        public bool BindObjectAsync(string name)
        {
            return true;
        }
    }
