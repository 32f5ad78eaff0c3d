// Stand-in for the NativeShare plug-in (the device's share sheet): Share logs what would be shared and answers Shared on the main loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NativeShare
{
    public enum SharingResult { Shared, Saved, Copy, SaveImage, Cancelled, Failed, CommunicationError }

    /// <summary>The share sheet: set what to share, then Share().</summary>
    public class ShareSheet
    {
        string subject = "", text = "", title = "";
        readonly List<string> files = new List<string>();
        Action<SharingResult> callback;

        public ShareSheet SetSubject(string subject) { this.subject = subject ?? ""; return this; }
        public ShareSheet SetText(string text) { this.text = text ?? ""; return this; }
        public ShareSheet SetTitle(string title) { this.title = title ?? ""; return this; }
        public ShareSheet AddFile(string filePath, string mime = null) { if (!string.IsNullOrEmpty(filePath)) files.Add(filePath); return this; }
        public ShareSheet AddFile(Texture2D texture, string createdFileName = "Image.png") { if (texture != null) files.Add(createdFileName); return this; }
        public ShareSheet SetCallback(Action<SharingResult> callback) { this.callback = callback; return this; }

        public void Share()
        {
            ServiceLog.Write("share", "subject=\"" + subject + "\" text=\"" + text + "\"" + (title.Length > 0 ? " title=\"" + title + "\"" : "") + (files.Count > 0 ? " files=" + string.Join(",", files) : ""));
            var cb = callback;
            if (cb != null) EngineLoop.Post(() => cb(SharingResult.Shared));
        }
    }
}
