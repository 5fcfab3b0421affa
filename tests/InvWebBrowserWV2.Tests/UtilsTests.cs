/*
 * Checks the extension methods that turn WebView2 error statuses into a numeric code and into the
 * host's ErrorCodes.
 */
using Autodesk.Inventor.WebBrowser;
using Microsoft.Web.WebView2.Core;
using Xunit;

namespace Autodesk.Inventor.WebBrowserWV2.Tests;

public class UtilsTests
{
    [Fact]
    public void WebErrorStatusMapsToHttpCodeAndErrorCode()
    {
        Assert.Equal(522, CoreWebView2WebErrorStatus.Timeout.CoreWebView2WebErrorStatusToHttpsErrorCode());
        Assert.Equal(599, CoreWebView2WebErrorStatus.ConnectionReset.CoreWebView2WebErrorStatusToHttpsErrorCode());
        // HostNameNotResolved maps to 1000, outside the three-digit HTTP range.
        Assert.Equal(1000, CoreWebView2WebErrorStatus.HostNameNotResolved.CoreWebView2WebErrorStatusToHttpsErrorCode());

        Assert.Equal(ErrorCodes.TIMED_OUT, CoreWebView2WebErrorStatus.Timeout.CoreWebView2WebErrorStatusToErrorCode());
        // CannotConnect and ServerUnreachable both map to CONNECTION_FAILED, so this mapping
        // cannot be inverted.
        Assert.Equal(ErrorCodes.CONNECTION_FAILED, CoreWebView2WebErrorStatus.CannotConnect.CoreWebView2WebErrorStatusToErrorCode());
        Assert.Equal(ErrorCodes.CONNECTION_FAILED, CoreWebView2WebErrorStatus.ServerUnreachable.CoreWebView2WebErrorStatusToErrorCode());
        // A value with no named status falls back to UNKNOWN.
        Assert.Equal(ErrorCodes.UNKNOWN, ((CoreWebView2WebErrorStatus)999).CoreWebView2WebErrorStatusToErrorCode());
    }
}
