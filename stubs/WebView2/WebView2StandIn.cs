// Stand-in for the WebView2 browser control (Microsoft.Web.WebView2), compiled instead of the
// package where WebView2 cannot run (the real control crashes under Mono). It runs no script: it
// asks the program's own WebResourceRequested handler for the page, reports NavigationCompleted,
// records every ExecuteScriptAsync call and shows the page and the latest calls as text, so a
// person sees what the map was told. A right-click delivers a page message {type, lat, lon} to
// WebMessageReceived the way the map page's postMessage would, reading the control as a plain
// world map (left edge 180° W, top edge 90° N).
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All, Document }

    public enum CoreWebView2WebErrorStatus { Unknown, ConnectionAborted = 9 }

    public sealed class CoreWebView2Environment
    {
        private CoreWebView2Environment() { }

        public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder, string? userDataFolder)
            => Task.FromResult(new CoreWebView2Environment());

        public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers)
            => new(content, statusCode, reasonPhrase, headers);
    }

    public sealed class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
    }

    public sealed class CoreWebView2WebResourceRequest
    {
        internal CoreWebView2WebResourceRequest(string uri) => Uri = uri;
        public string Uri { get; }
    }

    public sealed class CoreWebView2WebResourceResponse
    {
        internal CoreWebView2WebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers)
            => (Content, StatusCode, ReasonPhrase, Headers) = (content, statusCode, reasonPhrase, headers);
        public Stream Content { get; }
        public int StatusCode { get; }
        public string ReasonPhrase { get; }
        public string Headers { get; }
    }

    public sealed class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceRequestedEventArgs(string uri) => Request = new CoreWebView2WebResourceRequest(uri);
        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceResponse? Response { get; set; }
    }

    public sealed class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool success) =>
            (IsSuccess, WebErrorStatus) = (success, success ? CoreWebView2WebErrorStatus.Unknown : CoreWebView2WebErrorStatus.ConnectionAborted);
        public bool IsSuccess { get; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    }

    public sealed class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string json) => WebMessageAsJson = json;
        public string WebMessageAsJson { get; }
    }

    public sealed class CoreWebView2
    {
        private readonly List<string> _filters = new();

        internal CoreWebView2(CoreWebView2Environment environment, Action changed) => (Environment, Changed) = (environment, changed);

        internal Action Changed { get; }
        /// <summary>The page the last navigation got, or null.</summary>
        internal string? Page { get; private set; }
        internal string? Source { get; private set; }

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2Settings Settings { get; } = new();
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs>? WebResourceRequested;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context) => _filters.Add(uri);

        public void Navigate(string uri)
        {
            Source = uri;
            Page = null;
            if (_filters.Contains(uri))
            {
                var args = new CoreWebView2WebResourceRequestedEventArgs(uri);
                WebResourceRequested?.Invoke(this, args);
                if (args.Response is { StatusCode: 200 } response)
                {
                    using var reader = new StreamReader(response.Content, Encoding.UTF8);
                    Page = reader.ReadToEnd();
                }
            }
            Changed();
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(Page is not null));
        }

        /// <summary>Delivers a message as the page's window.chrome.webview.postMessage(json) would.</summary>
        public void PostMessageFromPage(string json) =>
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json));
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : Control
    {
        private const int ShownCalls = 30;
        private readonly List<string> _scripts = new();

        public WebView2()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw |
                     ControlStyles.UserPaint, true);
            BackColor = Color.White;
        }

        public CoreWebView2? CoreWebView2 { get; private set; }

        /// <summary>Every script the program asked the page to run, oldest first.</summary>
        public IReadOnlyList<string> ExecutedScripts => _scripts;

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            CoreWebView2 ??= new CoreWebView2(environment, Invalidate);
            return Task.CompletedTask;
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            if (CoreWebView2 is null)
                throw new InvalidOperationException("CoreWebView2 is not initialized.");
            _scripts.Add(script);
            Invalidate();
            return Task.FromResult("null");
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right || CoreWebView2?.Page is null || Width == 0 || Height == 0) return;
            double lon = -180.0 + 360.0 * e.X / Width;
            double lat = 90.0 - 180.0 * e.Y / Height;
            CoreWebView2.PostMessageFromPage(JsonSerializer.Serialize(new { type = "contextmenu", lat, lon }));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var text = new StringBuilder();
            text.AppendLine("WebView2 stand-in: no browser here, the page's scripts are not run.");
            if (CoreWebView2?.Source is { } source)
                text.AppendLine(CoreWebView2.Page is { } page
                    ? $"Loaded {source} ({page.Length.ToString(CultureInfo.InvariantCulture)} characters)"
                    : $"Could not load {source}");
            text.AppendLine().AppendLine($"Calls ({_scripts.Count.ToString(CultureInfo.InvariantCulture)}), latest last:");
            foreach (var script in _scripts.Skip(Math.Max(0, _scripts.Count - ShownCalls)))
                text.AppendLine(script);
            TextRenderer.DrawText(e.Graphics, text.ToString(), Font, ClientRectangle, Color.Black,
                TextFormatFlags.Left | TextFormatFlags.Top | TextFormatFlags.WordBreak);
        }
    }
}
