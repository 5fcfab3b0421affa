/*
 * Tests that schemes registered through WV2ServiceProvider send requests back to this class, which
 * acts as the ICustomSchemeCallback. GetRequestContent records the arguments it gets and returns
 * whatever stream the test last put in _content. Request takes a URL apart the way the scheme
 * handler does: the first host label picks the scheme by id, the rest of the host is the scheme
 * data, and the path is the file name. The second test unregisters in a finally block, so its
 * schemes are removed even when an assertion fails.
 */
using System;
using System.IO;
using Autodesk.Inventor.WebBrowser;
using Xunit;

namespace Autodesk.Inventor.WebBrowserWV2.Tests;

public class CustomSchemeTests : ICustomSchemeCallback
{
    private readonly WV2ServiceProvider _service = new();
    /// <summary>
    /// Stays null until a test sets it, so the callback then returns null; the second test relies
    /// on this.
    /// </summary>
    private CustomSchemeStream _content;
    /// <summary>
    /// Starts as a default tuple with a null File, so a null File after a request shows that the
    /// callback was never invoked.
    /// </summary>
    private (string File, ECustomScheme Scheme, string Data) _request;

    public CustomSchemeStream GetRequestContent(string fileName, ECustomScheme scheme, string schemeData)
    {
        _request = (fileName, scheme, schemeData);
        return _content;
    }

    // Takes the URL apart as WV2CustomSchemes' WebResourceRequested handler does.
    private static Stream Request(string url)
    {
        Uri uri = new Uri(url);
        // A count of 2 splits only at the first dot, so a host "a.b.c" gives "a" and "b.c"; a host
        // with no dot leaves no second element, and the next line then throws.
        string[] schemeBits = uri.Host.Split(new char[] { '.' }, 2);
        // AbsolutePath keeps the leading slash, which is why the callback sees "/index.html" for a
        // URL built from "index.html".
        return WV2CustomSchemes.Find(schemeBits[0].ToLower()).OnRequestedFilter(uri.AbsolutePath, schemeBits[1]);
    }

    [Fact]
    public void RegisteredSchemeServesCallbackContentUntilUnregistered()
    {
        Assert.True(_service.RegisterCustomSchemes(this, ECustomScheme.Local, ECustomScheme.Resource));
        WV2CustomScheme scheme = WV2CustomSchemes.Find(ECustomScheme.Resource);
        string url = scheme.BuildURL("index.html", "model-42");
        _content = new CustomSchemeStream(new MemoryStream());

        // The stream must be the very instance wrapped in _content.
        Assert.Same(_content.Stream, Request(url));
        Assert.Equal(("/index.html", ECustomScheme.Resource, "model-42"), _request);
        // Building the same file and data again gives the same URL.
        Assert.Equal(url, scheme.BuildURL("index.html", "model-42"));

        _service.UnregisterCustomSchemes();
        // Unregistering removes the scheme from both lookups, by enum and by id.
        Assert.Null(WV2CustomSchemes.Find(ECustomScheme.Resource));
        Assert.Null(WV2CustomSchemes.Find(scheme.Id));
    }

    [Fact]
    public void UnknownDataOrNoContentGivesNull()
    {
        _service.RegisterCustomSchemes(this, ECustomScheme.Local);
        WV2CustomScheme scheme = WV2CustomSchemes.Find(ECustomScheme.Local);
        try
        {
            // Data that no BuildURL call produced yields null without reaching the callback, since
            // File is still null afterwards.
            Assert.Null(scheme.OnRequestedFilter("/index.html", Guid.NewGuid().ToString("N")));
            Assert.Null(_request.File);
            // A valid URL still yields null when the callback supplies no content, yet the
            // callback did receive the data.
            Assert.Null(Request(scheme.BuildURL("index.html", "model-42")));
            Assert.Equal("model-42", _request.Data);
        }
        finally
        {
            _service.UnregisterCustomSchemes();
        }
    }
}
