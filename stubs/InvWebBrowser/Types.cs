// Stand-in for Inventor's Autodesk.Inventor.WebBrowser assembly (the host), which no registry serves.
using System.IO;

namespace Autodesk.Inventor.WebBrowser;

public class CustomSchemeStream
{
    public CustomSchemeStream(Stream stream)
    {
        Stream = stream;
    }

    public Stream Stream { get; private set; }
}

/// <summary>
/// The host's browser control; empty here.
/// </summary>
public class InvWebBrowserUserControl
{
}

public enum ECustomScheme
{
    Local,
    Resource
}

public enum EWebBrowserImplementationType
{
    Winforms,
    WPF
}

public enum ErrorCodes
{
    UNKNOWN,
    SSL_COMMON_NAME_MISMATCH,
    SSL_DATE_INVALID,
    BAD_SSL_CLIENT_AUTH_CERT,
    SSL_CERT_REVOKED,
    CERT_INVALID,
    TIMED_OUT,
    INVALID_RESPONSE,
    CONNECTION_ABORTED,
    CONNECTION_RESET,
    CONNECTION_CLOSED,
    CONNECTION_FAILED,
    NAME_RESOLUTION_FAILED,
    USER_CANCELED,
    REDIRECT_FAILED,
    UNEXPECTED,
    AUTHENTICATION_FAILED,
    APP_FWK_PROXY_AUTH_ON_REDIRECT
}
