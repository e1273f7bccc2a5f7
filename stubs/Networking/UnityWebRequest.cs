// Stand-in for UnityEngine.Networking: requests go out through the framework's HttpClient, and
// complete on the main thread at the start of a frame, as Unity's do.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>The image's size is read from its PNG or JPEG header; its pixels are not decoded.</summary>
        public Texture2D texture
        {
            // Unity decodes the image, but this stub reads only a PNG's width and height from its
            // header. A JPEG or any other data gives a 1×1 texture.
            get
            {
                int w = 1, h = 1;
                if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P')
                {
                    w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                    h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                }
                return new Texture2D(w, h);
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; }
        public DownloadHandler downloadHandler { get; internal set; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>Nothing native to release here.</summary>
        public void Dispose() { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var message = new HttpRequestMessage(HttpMethod.Get, url);
            foreach (var h in headers) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            Engine.BeginBackground();
            client.SendAsync(message).ContinueWith(t =>
            {
                byte[] body = null;
                string failure = null;
                long code = 0;
                if (t.IsFaulted) failure = t.Exception.GetBaseException().Message;
                else
                {
                    code = (long)t.Result.StatusCode;
                    body = t.Result.Content.ReadAsByteArrayAsync().Result;
                }
                Engine.EndBackground(() =>
                {
                    responseCode = code;
                    isNetworkError = failure != null;
                    isHttpError = code >= 400;
                    error = failure ?? (isHttpError ? "HTTP/1.1 " + code : null);
                    downloadHandler.data = body ?? new byte[0];
                    op.isDone = true;
                });
            });
            return op;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }
}

namespace UnityEngine
{
    public partial class Sprite
    {
        /// <summary>
        /// The rect and pivot are ignored here, unlike Unity's Sprite.Create, which cuts the sprite
        /// from that rectangle and sets its pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
        public Texture2D texture { get; private set; }
    }
}
