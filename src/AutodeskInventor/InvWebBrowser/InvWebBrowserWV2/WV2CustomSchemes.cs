using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

using Microsoft.Web.WebView2.Core;

using Autodesk.Inventor.WebBrowser;

namespace Autodesk.Inventor.WebBrowserWV2
{
    internal static class WV2CustomSchemes
    {
        public static bool Initialize(ICustomSchemeCallback callback, params ECustomScheme[] schemes)
        {
            Callback = callback;
            // A second Initialize appends to the existing list without clearing it. An enum value
            // given twice gets two objects with different ids, and Find(ECustomScheme) returns the
            // first.
            _RegisterAllCustomSchemes(schemes);
            return true;
        }

        private static void _RegisterAllCustomSchemes( ECustomScheme[] schemes)
        {
            foreach (var scheme in schemes)
            {
                _AllSchemes.Add(new WV2CustomScheme(scheme));
            }
        }

        public static void Uninitialize()
        {
            Callback = null;
            _AllSchemes.Clear();
        }

        public static void InstallCustomSchemes(this CoreWebView2 ctrl)
        {
            ctrl.WebResourceRequested += CoreWebView2_WebResourceRequested;
            // Each call subscribes the handler again, so installing twice on one control runs the
            // handler twice per request.
            _AllSchemes.ForEach(x => ctrl.AddWebResourceRequestedFilter(_BuildURLPattern(x), CoreWebView2WebResourceContext.All));
        }

        public static void UninstallCustomSchemes(this CoreWebView2 ctrl)
        {
            if (ctrl != null)
            {
                ctrl.WebResourceRequested -= CoreWebView2_WebResourceRequested;
                _AllSchemes.ForEach(x => ctrl.RemoveWebResourceRequestedFilter(_BuildURLPattern(x), CoreWebView2WebResourceContext.All));
            }
        }

        public const string PROTOCOL_STRING = "https://";

        private static string _BuildURLPattern(WV2CustomScheme scheme)
        {
            return string.Format("{0}{1}.*/*", PROTOCOL_STRING, scheme.Id);
        }

        private static void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            try
            {
                Uri uri = new Uri(e.Request.Uri);

                string fileName = uri.AbsolutePath;
                string host = uri.Host;

                // parse {id}.{data-GUID}
                string[] schemeBits = host.Split(new char[] { '.' }, 2);
                string schemeId = schemeBits[0];
                string schemeDataGUID = schemeBits[1];

                WV2CustomScheme s = WV2CustomSchemes.Find(schemeId.ToLower());
                Stream stream = s.OnRequestedFilter(fileName, schemeDataGUID);

                if (stream != null)
                {
                    // Header lines are separated by "\n". The request's Origin is echoed back for
                    // CORS, and if GetHeader throws, only that line is left out.
                    string header = "Content-Type: " + GetMimeType(fileName);
                    try
                    {
                        header += "\nAccess-Control-Allow-Origin: " + e.Request.Headers.GetHeader("Origin");
                    }
                    catch
                    {

                    }

                    e.Response = ((CoreWebView2)sender).Environment.CreateWebResourceResponse(stream, 200, "OK", header);
                }
                else
                {
                    // A null stream covers every failure inside OnRequestedFilter and becomes a
                    // 404 with no body.
                    e.Response = ((CoreWebView2)sender).Environment.CreateWebResourceResponse(null, 404, "File Not Found", null);
                }
            }
            catch (Exception)
            {
            }
        }

        private static string GetMimeType(string filename)
        {
            // The case-insensitive ".svg" check runs before MimeMapping, so SVG files always get
            // "image/svg+xml".
            if(filename.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            {
                return "image/svg+xml";
            }
            return MimeMapping.GetMimeMapping(filename);
        }

        private static List<WV2CustomScheme> _AllSchemes = new List<WV2CustomScheme>();

        public static WV2CustomScheme Find(string id)
        {
            // Ordinal ==, so the id must be lowercase; the request handler lowercases it before
            // calling.
            return _AllSchemes.FirstOrDefault(x => x.Id == id);
        }

        public static WV2CustomScheme Find(ECustomScheme scheme)
        {
            return _AllSchemes.FirstOrDefault(x => x.Scheme == scheme);
        }

        public static ICustomSchemeCallback Callback { get; private set; }
    }
}
