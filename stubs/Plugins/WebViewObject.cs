// Stand-in for the WebViewObject asset-store plugin (a native web view over the app).
// No page is drawn: Init, LoadURL, SetVisibility and SetMargins are remembered, printed, and shown in the host's dump.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    Action<string> callback;    // gets the page's messages; no page sends any here
    public string Url { get; private set; }
    public bool Visible { get; private set; }
    public int Left { get; private set; }
    public int Top { get; private set; }
    public int Right { get; private set; }
    public int Bottom { get; private set; }

    public void Init(Action<string> cb = null)
    {
        callback = cb;
    }

    public void LoadURL(string url)
    {
        Url = url;
        Console.WriteLine("WebView LoadURL " + url);
    }

    public void SetVisibility(bool v)
    {
        Visible = v;
        Console.WriteLine("WebView " + (v ? "shown" : "hidden"));
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
        Left = left; Top = top; Right = right; Bottom = bottom;
        Console.WriteLine(string.Format("WebView margins {0},{1},{2},{3}", left, top, right, bottom));
    }

    public override string Describe()
    {
        return string.Format("WebView {0} {1} margins {2},{3},{4},{5}", Url ?? "none", Visible ? "shown" : "hidden", Left, Top, Right, Bottom);
    }
}
