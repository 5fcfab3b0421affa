using System;
using System.Collections.Generic;
using System.IO;

using Autodesk.Inventor.WebBrowser;

namespace Autodesk.Inventor.WebBrowserWV2
{
    internal class WV2CustomScheme
    {
        public WV2CustomScheme(ECustomScheme scheme)
        {
            Scheme = scheme;
            // The "N" format gives 32 hex digits with no hyphens, which fits in a single host
            // label. It is lowercased because WV2CustomSchemes.Find compares ids with ordinal ==.
            _GenerateId();
        }

        private void _GenerateId()
        {
            Id = Guid.NewGuid().ToString("N").ToLower();
        }

        public string BuildURL(string fileName, string schemeData)
        {
            return string.Format("{0}{1}.{2}/{3}", WV2CustomSchemes.PROTOCOL_STRING, Id, _EncodeSchemeData(schemeData), fileName);
        }

        private string _EncodeSchemeData(string schemeData)
        {
            return _schemeDataEncoder.Encode(schemeData);
        }

        /// <summary>
        /// Any failure returns null: an unknown key, empty data, a missing callback or a throwing
        /// callback. The request handler answers null with a 404.
        /// </summary>
        public Stream OnRequestedFilter(string fileName, string schemeDataGuid)
        {
            try
            {
                string schemeData = _schemeDataEncoder.Decode(schemeDataGuid);
                // Decode returns an empty string for an unknown key, so data that was registered
                // as empty can never be served either.
                if (string.IsNullOrEmpty(schemeData))
                {
                    return null;
                }
                return _OnRequestedFilter(fileName, schemeData);
            }
            catch(Exception)
            {
                return null;
            }
        }

        private Stream _OnRequestedFilter(string fileName, string schemeData)
        {
            CustomSchemeStream stream = WV2CustomSchemes.Callback.GetRequestContent(fileName, Scheme, schemeData);
            if (stream == null)
            {
                return null;
            }
            return stream.Stream;
        }

        public ECustomScheme Scheme { get; private set; }
        public string Id { get; private set; }

        /// <summary>
        /// Encode scheme data into GUID for workaround schememe data length limitation.
        /// </summary>
        private class _SchemeDataEncoder
        {
            private Dictionary<string, string> _GUID2SchemeData = new Dictionary<string, string>();

            /// <summary>
            /// The search is linear and ignores case, so data that differs only in case shares one
            /// key. Repeated data reuses its key rather than adding an entry.
            /// </summary>
            public string Encode(string schemeData)
            {
                // try find existing data
                foreach (var item in _GUID2SchemeData)
                {
                    if (string.Equals(schemeData, item.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        return item.Key;
                    }
                }

                Guid guid = Guid.NewGuid();
                string result = guid.ToString("N").ToLower();
                _GUID2SchemeData.Add(result, schemeData);
                return result;
            }

            public string Decode(string encoded)
            {
                try
                {
                    // The key is lowercased to match the lowercase keys from Encode. A missing key
                    // or a null argument throws, and the throw is turned into an empty string.
                    return _GUID2SchemeData[encoded.ToLower()];
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        private _SchemeDataEncoder _schemeDataEncoder = new _SchemeDataEncoder();
    }
}
