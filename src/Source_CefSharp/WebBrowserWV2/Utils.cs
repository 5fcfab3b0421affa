/*
 * Extension methods that turn a WebView2 navigation error status into this program's own codes.
 * One picks a numeric HTTP-style code with a switch, and the other looks up an ErrorCodes value in
 * a static table that is only read here. Neither method keeps or changes any other state.
 */
using System.Collections.Generic;
using Microsoft.Web.WebView2.Core;
using Autodesk.Inventor.WebBrowser;

namespace Autodesk.Inventor.WebBrowserWV2;

internal static class Utils
    {
        /// <summary>
        /// Only four statuses get their own number: Timeout gives 522, and ConnectionAborted,
        /// ConnectionReset and CannotConnect all give 599.
        /// </summary>
        public static int CoreWebView2WebErrorStatusToHttpsErrorCode(this CoreWebView2WebErrorStatus status)
        {
            switch (status)
            {
                case CoreWebView2WebErrorStatus.Timeout:
                    return 522;
                case CoreWebView2WebErrorStatus.ConnectionAborted:
                case CoreWebView2WebErrorStatus.ConnectionReset:
                case CoreWebView2WebErrorStatus.CannotConnect:
                    return 599;
                default:
                    break;
            }
            // Every status the switch does not match ends here, so HostNameNotResolved, Unknown
            // and certificate errors all yield 1000.
            return 1000;
        }

        public static ErrorCodes CoreWebView2WebErrorStatusToErrorCode(this CoreWebView2WebErrorStatus status)
        {
            ErrorCodes result = ErrorCodes.UNKNOWN;
            // The bool from TryGetValue is not checked. For a status in the table, the result is
            // its entry, so CertificateExpired gives SSL_DATE_INVALID.
            _StatusCodeToErrorCode.TryGetValue(status, out result);
            return result;
        }

        /// <summary>
        /// The table is built once when the type is initialized. ServerUnreachable and
        /// CannotConnect both map to CONNECTION_FAILED, so the mapping cannot be reversed without
        /// losing which status occurred.
        /// </summary>
        static private Dictionary<CoreWebView2WebErrorStatus, ErrorCodes> _StatusCodeToErrorCode = new Dictionary<CoreWebView2WebErrorStatus, ErrorCodes>
        {
            { CoreWebView2WebErrorStatus.Unknown, ErrorCodes.UNKNOWN },
            { CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect, ErrorCodes.SSL_COMMON_NAME_MISMATCH },
            { CoreWebView2WebErrorStatus.CertificateExpired, ErrorCodes.SSL_DATE_INVALID },
            { CoreWebView2WebErrorStatus.ClientCertificateContainsErrors, ErrorCodes.BAD_SSL_CLIENT_AUTH_CERT },
            { CoreWebView2WebErrorStatus.CertificateRevoked, ErrorCodes.SSL_CERT_REVOKED },
            { CoreWebView2WebErrorStatus.CertificateIsInvalid, ErrorCodes.CERT_INVALID },
            { CoreWebView2WebErrorStatus.ServerUnreachable, ErrorCodes.CONNECTION_FAILED },
            { CoreWebView2WebErrorStatus.Timeout, ErrorCodes.TIMED_OUT },
            { CoreWebView2WebErrorStatus.ErrorHttpInvalidServerResponse, ErrorCodes.INVALID_RESPONSE },
            { CoreWebView2WebErrorStatus.ConnectionAborted, ErrorCodes.CONNECTION_ABORTED },
            { CoreWebView2WebErrorStatus.ConnectionReset, ErrorCodes.CONNECTION_RESET },
            { CoreWebView2WebErrorStatus.Disconnected, ErrorCodes.CONNECTION_CLOSED },
            { CoreWebView2WebErrorStatus.CannotConnect, ErrorCodes.CONNECTION_FAILED },
            { CoreWebView2WebErrorStatus.HostNameNotResolved, ErrorCodes.NAME_RESOLUTION_FAILED },
            { CoreWebView2WebErrorStatus.OperationCanceled, ErrorCodes.USER_CANCELED },
            { CoreWebView2WebErrorStatus.RedirectFailed, ErrorCodes.REDIRECT_FAILED },
            { CoreWebView2WebErrorStatus.UnexpectedError, ErrorCodes.UNEXPECTED },
            { CoreWebView2WebErrorStatus.ValidAuthenticationCredentialsRequired, ErrorCodes.AUTHENTICATION_FAILED },
            { CoreWebView2WebErrorStatus.ValidProxyAuthenticationRequired, ErrorCodes.APP_FWK_PROXY_AUTH_ON_REDIRECT }
        };
    }
