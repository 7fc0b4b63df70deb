// Stand-in of the UniWebView plug-in: no browser; it loads the page's address, prints the scripts it is asked to run,
// and turns the console's uniwebview:// lines into the page's messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class UniWebViewNativeResultPayload { }

public class UniWebViewMessage
{
    public string Path { get; private set; }
    public Dictionary<string, string> Args { get; private set; }

    public UniWebViewMessage(string rawMessage)
    {
        int colon = rawMessage.IndexOf("://");
        string rest = rawMessage.Substring(colon + 3);
        int question = rest.IndexOf('?');
        Path = Uri.UnescapeDataString(question < 0 ? rest : rest.Substring(0, question)).TrimEnd('/');
        Args = new Dictionary<string, string>();
        if (question < 0) return;
        foreach (var pair in rest.Substring(question + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            Args[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
        }
    }
}

public class UniWebView : MonoBehaviour
{
    public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
    public event PageFinishedDelegate OnPageFinished;
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
    public event MessageReceivedDelegate OnMessageReceived;

    static readonly List<UniWebView> views = new List<UniWebView>();
    string m_url;
    bool m_shown, m_loaded;

    public Rect m_frame;
    public Rect Frame { set { m_frame = value; } }

    public static void Register()
    {
        TabletConsole.commands["uniwebview"] = line =>
        {
            var message = new UniWebViewMessage(line);
            foreach (var view in views.Where(v => v != null && v.m_loaded).ToList())
                if (view.OnMessageReceived != null) view.OnMessageReceived(view, message);
        };
    }

    void Awake() { views.Add(this); }
    void OnDestroy() { views.Remove(this); }

    public void Load(string url, bool skipEncoding = false, string readAccessURL = null)
    {
        m_url = url;
        m_loaded = false;
        print("webview load: " + url);
        Loom.QueueOnMainThread(() =>
        {
            bool found = !url.StartsWith("file://") || File.Exists(url.Substring("file://".Length));
            if (this == null || !found) return;
            m_loaded = true;
            if (OnPageFinished != null) OnPageFinished(this, 200, url);
        });
    }

    public void Show() { m_shown = true; }
    public void Hide() { m_shown = false; }
    /// <summary>
    /// It does nothing here; UniWebView clears the web view's cache.
    /// </summary>
    public void CleanCache() { }
    public void SetShowToolbar(bool show, bool animated = false, bool onTop = false, bool adjustInset = false) { }

    public void EvaluateJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler = null)
    {
        print("webview js: " + jsString);
        // The handler runs at once with an empty payload, while UniWebView calls it later with the
        // script's result.
        if (completionHandler != null) completionHandler(new UniWebViewNativeResultPayload());
    }

    public void AddJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler = null)
    {
        print("webview add js: " + jsString);
        if (completionHandler != null) completionHandler(new UniWebViewNativeResultPayload());
    }

    public override string ScreenText
    {
        get { return "(web view " + (m_shown ? "shown" : "hidden") + ": " + m_url + ")"; }
    }
}
