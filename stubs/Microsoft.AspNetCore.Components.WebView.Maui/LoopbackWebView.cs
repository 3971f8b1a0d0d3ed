// Stand-in for the Windows part of BlazorWebView (its WebView2 handler and web view manager), which
// is Windows-only: the served Components.WebView WebViewManager renders the root components with
// the app's services, and a Kestrel server on 127.0.0.1 bridges it to a real browser - HTTP for the
// files, one WebSocket for the messages that WebView2 would carry.
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

internal sealed class LoopbackWebView : WebViewManager
{
    private const string SocketPath = "/_bwv";
    private const string HostMessage = "__host:";

    /// <summary>How long a closed page may take to come back (a reload, a navigation) before the browser counts as gone.</summary>
    private static readonly TimeSpan GoneAfter = TimeSpan.FromSeconds(10);

    private static readonly string Shim = ReadShim();

    private readonly WebApplication _server;
    private readonly Action<Action> _post;
    private readonly object _gate = new();
    private Page? _page;
    private int _pages;     // counts page connections and closes, so a later page cancels a pending "gone"
    private bool _stopped;

    private LoopbackWebView(WebApplication server, IServiceProvider services, Uri baseUri, IFileProvider files,
        string hostPage, string userDataFolder, Action<Action> post)
        : base(services, Dispatcher.CreateDefault(), baseUri, files, new JSComponentConfigurationStore(), hostPage)
    {
        _server = server;
        _post = post;
        BaseUri = baseUri;
        Core = new CoreWebView2(this, userDataFolder);
    }

    public Uri BaseUri { get; }

    public CoreWebView2 Core { get; }

    /// <summary>
    /// Starts the server on <paramref name="url"/> (port 0: any free port) serving the files under
    /// <paramref name="webRoot"/> and the app's static web assets (the build's
    /// <c>{appName}.staticwebassets.runtime.json</c>: wwwroot, _framework/blazor.webview.js, _content/...).
    /// <paramref name="post"/> runs the browser's events on the app's UI thread.
    /// </summary>
    public static async Task<LoopbackWebView> StartAsync(IServiceProvider services, string url, string appName,
        string webRoot, string hostPage, string userDataFolder, Action<Action> post)
    {
        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions
        {
            ApplicationName = appName,
            ContentRootPath = AppContext.BaseDirectory,
            WebRootPath = webRoot,
        });
        builder.WebHost.UseKestrelCore().UseStaticWebAssets().UseUrls(url);
        var server = builder.Build();
        LoopbackWebView? view = null;
        server.UseWebSockets();
        server.Run(context => view?.ServeAsync(context) ?? Task.FromResult(context.Response.StatusCode = 503));
        await server.StartAsync();
        view = new LoopbackWebView(server, services, new Uri(server.Urls.First().TrimEnd('/') + "/"),
            server.Environment.WebRootFileProvider, hostPage, userDataFolder, post);
        return view;
    }

    /// <summary>Asks the open page to load again.</summary>
    public void Reload() => (_page ?? throw new InvalidOperationException("No page is open to reload.")).Send(HostMessage + "reload");

    protected override void NavigateCore(Uri absoluteUri) => _page?.Send(HostMessage + "navigate:" + absoluteUri);

    protected override void SendMessage(string message) => _page?.Send(message);

    protected override async ValueTask DisposeAsyncCore()
    {
        // The components are disposed first, while the page can still answer the JS calls some make
        // on disposal; a page that is gone answers none, so that wait is cut short.
        try
        {
            await base.DisposeAsyncCore().AsTask().WaitAsync(TimeSpan.FromSeconds(2));
        }
        catch (TimeoutException)
        {
        }
        lock (_gate)
        {
            _stopped = true;
            _page?.Close();
        }
        using (var stopping = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
        {
            await _server.StopAsync(stopping.Token);
        }
        await _server.DisposeAsync();
    }

    private Task ServeAsync(HttpContext context)
        => context.Request.Path == SocketPath ? RunPageAsync(context) : ServeFileAsync(context);

    /// <summary>
    /// Serves a file the way WebView2's resource requests are served; a navigation to an app path
    /// (no file extension, e.g. /till) gets the host page. The host page gets the shim.
    /// </summary>
    private async Task ServeFileAsync(HttpContext context)
    {
        var request = context.Request;
        var url = new Uri(BaseUri, request.Path.Value!.TrimStart('/') + request.QueryString).ToString();
        bool navigation = !Path.HasExtension(request.Path.Value);
        if (!TryGetResponseContent(url, navigation, out int status, out _, out var content, out var headers))
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }
        await using (content)
        {
            context.Response.StatusCode = status;
            bool html = headers.TryGetValue("Content-Type", out var type) && type.StartsWith("text/html", StringComparison.OrdinalIgnoreCase);
            foreach (var (name, value) in headers)
            {
                if (!(html && name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)))
                {
                    context.Response.Headers[name] = value;
                }
            }
            if (!html)
            {
                await content.CopyToAsync(context.Response.Body);
                return;
            }
            var page = await new StreamReader(content).ReadToEndAsync();
            var shim = "<script>" + Shim.Replace("__acceleratorKeys__", Core.Settings.AreBrowserAcceleratorKeysEnabled ? "true" : "false") + "</script>";
            int head = page.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
            await context.Response.WriteAsync(head < 0 ? shim + page : page.Insert(head, shim));
        }
    }

    /// <summary>
    /// One page's connection: its messages go to the web view manager, ours to it. A newer page
    /// takes over from an older one, as a WebView2 shows one page at a time.
    /// </summary>
    private async Task RunPageAsync(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        var socket = await context.WebSockets.AcceptWebSocketAsync();
        var source = Uri.TryCreate(context.Request.Query["page"], UriKind.Absolute, out var href) && BaseUri.IsBaseOf(href) ? href : BaseUri;
        var page = new Page(socket);
        Page? older;
        lock (_gate)
        {
            if (_stopped)
            {
                return;
            }
            older = _page;
            _page = page;
            _pages++;
        }
        older?.Close();
        var writing = page.WriteAllAsync();
        try
        {
            var buffer = new byte[16 * 1024];
            var message = new MemoryStream();
            while (true)
            {
                var part = await socket.ReceiveAsync(buffer, context.RequestAborted);
                if (part.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                message.Write(buffer, 0, part.Count);
                if (!part.EndOfMessage)
                {
                    continue;
                }
                var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                message.SetLength(0);
                if (text == HostMessage + "loaded")
                {
                    _post(Core.OnNavigationCompleted);
                }
                else if (_page == page)
                {
                    MessageReceived(source, text);
                }
            }
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException)
        {
            // The browser or the page went away without closing; handled as a close.
        }
        page.Close();
        await writing;
        int closed;
        lock (_gate)
        {
            if (_page != page || _stopped)
            {
                return;
            }
            _page = null;
            closed = ++_pages;
        }
        await Task.Delay(GoneAfter);
        lock (_gate)
        {
            if (_pages != closed || _stopped)
            {
                return;
            }
        }
        // The exit code of a browser seen only through its page is not known.
        _post(() => Core.OnProcessFailed(CoreWebView2ProcessFailedKind.BrowserProcessExited, CoreWebView2ProcessFailedReason.Unexpected, -1));
    }

    private static string ReadShim()
    {
        using var stream = typeof(LoopbackWebView).Assembly.GetManifestResourceStream("LoopbackShim.js")!;
        return new StreamReader(stream).ReadToEnd();
    }

    /// <summary>A page's WebSocket; messages to it are queued and sent in order.</summary>
    private sealed class Page(WebSocket socket)
    {
        private readonly Channel<string> _outgoing = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });

        public void Send(string message) => _outgoing.Writer.TryWrite(message);

        public void Close() => _outgoing.Writer.TryComplete();

        public async Task WriteAllAsync()
        {
            try
            {
                await foreach (var message in _outgoing.Reader.ReadAllAsync())
                {
                    await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                }
            }
            catch (WebSocketException)
            {
                // The page is gone; what was left for it is dropped.
            }
        }
    }
}
