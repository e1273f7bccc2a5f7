// Stand-in for the unity-webview plugin's WebViewObject (global namespace). Nothing is shown: a
// page is fetched over HTTP, and the page-loaded callback runs on the main thread. Of the page's
// scripts it runs the one that the game sends, Unity.call('MARKER' + document.body.innerHTML),
// by sending the marker and the page's body back through the message callback.
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using UnityEngine;
using Engine = UnityEngine.Engine;

public class WebViewObject : MonoBehaviour
{
    public delegate void Callback(string msg);

    static readonly HttpClient client = new HttpClient();
    Callback onMessage, onError, onLoaded;
    string page = "";

    public void Init(Callback cb, bool transparent, string ua, Callback err, Callback ld, bool enableWKWebView)
    {
        onMessage = cb;
        onError = err;
        onLoaded = ld;
    }

    public void LoadURL(string url)
    {
        Engine.BeginBackground();
        client.GetStringAsync(url).ContinueWith(t => Engine.EndBackground(() =>
        {
            if (t.IsFaulted) { onError?.Invoke(t.Exception.GetBaseException().Message); return; }
            page = t.Result;
            onLoaded?.Invoke(url);
        }));
    }

    public void EvaluateJS(string js)
    {
        var call = Regex.Match(js, @"^\s*Unity\.call\('([^']*)'\s*\+\s*document\.body\.innerHTML\);?\s*$");
        if (!call.Success) return;
        var doc = new HtmlAgilityPack.HtmlDocument();
        doc.LoadHtml(page);
        var body = doc.DocumentNode.SelectSingleNode("//body");
        onMessage?.Invoke(call.Groups[1].Value + (body ?? doc.DocumentNode).InnerHtml);
    }

    public void SetMargins(int left, int top, int right, int bottom) { }
    public void SetVisibility(bool v) { }
}
