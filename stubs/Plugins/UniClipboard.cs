// Stand-in for the UniClipboard asset-store plugin (the device clipboard): the text is kept and printed.
using System;

public static class UniClipboard
{
    static string text = string.Empty;

    public static void SetText(string str)
    {
        text = str;
        Console.WriteLine("Clipboard " + str);
    }

    public static string GetText()
    {
        return text;
    }
}
