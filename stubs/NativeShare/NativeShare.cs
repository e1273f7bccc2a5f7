// Stand-in for the NativeShare plugin (global namespace): prints what the share sheet would send.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    readonly List<string> files = new List<string>();
    string subject = "", text = "";

    public NativeShare AddFile(string filePath, string mime = null) { files.Add(filePath); return this; }
    public NativeShare SetSubject(string value) { subject = value; return this; }
    public NativeShare SetText(string value) { text = value; return this; }
    public void Share() => EngineHost.Print($"share: subject \"{subject}\", text \"{text}\", files [{string.Join(", ", files)}]");
}
