// Stand-in server for the video site and the media proxy, which can't be had here. It listens on
// 127.0.0.1 and serves a folder of audio files:
//   /results?search_query=Q   a search page, in the mobile site's page structure, of the files whose names hold every word of Q;
//                             a file whose length can't be read is listed as a live stream is, with no duration overlay
//   /vi/ID/sddefault.jpg      the file's thumbnail (a blank image)
//   /proxy/ANY?v=ID           the media proxy's answer: the file's direct address
//   /watch?v=ID               the video page, which the proxy resolves (not served itself)
//   /files/ID                 the file
// ID is the file's name, escaped for URLs.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

public static class VideoSite
{
    static string folder;
    static string root;

    public static int Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory(), args.Length > 1 ? int.Parse(args[1]) : 8087).Join();
        return 0;
    }

    /// <summary>Starts serving the folder on the port, on a background thread.</summary>
    public static System.Threading.Thread Start(string servedFolder, int port)
    {
        folder = Path.GetFullPath(servedFolder);
        root = $"http://127.0.0.1:{port}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(root);
        listener.Start();
        Console.WriteLine($"video site stand-in on {root}, serving {folder}");
        var thread = new System.Threading.Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                try { Serve(context); }
                catch (Exception e) { context.Response.StatusCode = 500; Console.Error.WriteLine(e); }
                finally { context.Response.Close(); }
            }
        }) { IsBackground = true };
        thread.Start();
        return thread;
    }

    static string[] Files() => Directory.GetFiles(folder).Where(f => new[] { ".mp3", ".m4a", ".ogg", ".wav" }.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f).ToArray();

    static void Serve(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url.AbsolutePath;
        if (path == "/results")
            Send(context, "text/html", Encoding.UTF8.GetBytes(SearchPage(request.QueryString["search_query"] ?? "")));
        else if (path.StartsWith("/vi/"))
            Send(context, "image/png", BlankPng);
        else if (path.StartsWith("/proxy/"))
        {
            var id = request.Url.Query.Split("v=").Last();
            Send(context, "text/plain", Encoding.UTF8.GetBytes(root + "files/" + id));
        }
        else if (path.StartsWith("/files/"))
        {
            var file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(path.Substring(7))));
            if (!File.Exists(file)) { context.Response.StatusCode = 404; return; }
            Send(context, "application/octet-stream", File.ReadAllBytes(file));
        }
        else context.Response.StatusCode = 404;
    }

    static void Send(HttpListenerContext context, string type, byte[] body)
    {
        context.Response.ContentType = type;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
    }

    static string SearchPage(string query)
    {
        var words = query.Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
        var page = new StringBuilder("<html><body><ytm-app><div><ytm-search><ytm-section-list-renderer><lazy-list><ytm-item-section-renderer><lazy-list>");
        foreach (var file in Files().Where(f => words.All(w => Path.GetFileNameWithoutExtension(f).Contains(w, StringComparison.OrdinalIgnoreCase))))
        {
            var id = Uri.EscapeDataString(Path.GetFileName(file));
            var title = WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(file));
            page.Append("<ytm-compact-video-renderer><div>")
                .Append($"<a href=\"/watch?v={id}\"><div><div>{Length(file)}</div></div></a>")
                .Append($"<div><a href=\"/watch?v={id}\"><h4><span>{title}</span></h4></a></div>")
                .Append("</div></ytm-compact-video-renderer>");
        }
        return page.Append("</lazy-list></ytm-item-section-renderer></lazy-list></ytm-section-list-renderer></ytm-search></div></ytm-app></body></html>").ToString();
    }

    /// <summary>The file's duration overlay, or none when its length can't be read.</summary>
    static string Length(string file)
    {
        try
        {
            using (var tags = TagLib.File.Create(file))
            {
                var d = tags.Properties.Duration;
                return $"<ytm-thumbnail-overlay-time-status-renderer><span>{(int)d.TotalMinutes}:{d.Seconds:00}</span></ytm-thumbnail-overlay-time-status-renderer>";
            }
        }
        catch (Exception) { return ""; }
    }

    static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
}
