// Stand-in for the NativeShare plugin: Share records and logs what would go to Android's share sheet.
using System.Collections.Generic;
using UnityEngine;
using NativeShareNamespace;

namespace NativeShareNamespace {
    /// <summary>One share as it would reach the share sheet.</summary>
    public class SharedItem {
        public string title;
        public string subject;
        public string text;
        public List<string> files = new List<string>();
        public List<string> mimes = new List<string>();

        public SharedItem Copy() => new SharedItem { title = title, subject = subject, text = text, files = new List<string>(files), mimes = new List<string>(mimes) };
    }
}

/// <summary>The plugin's entry class lives in the global namespace (its helpers in NativeShareNamespace).</summary>
public class NativeShare {
    /// <summary>Every share made, in order.</summary>
    public static readonly List<SharedItem> sharedItems = new List<SharedItem>();

    static NativeShare() {
        Engine.Resetting += () => sharedItems.Clear();
    }

    readonly SharedItem item = new SharedItem();

    public NativeShare AddFile(string filePath, string mime = null) {
        if (!string.IsNullOrEmpty(filePath)) {
            item.files.Add(filePath);
            item.mimes.Add(mime);
        }
        return this;
    }

    public NativeShare SetTitle(string title) {
        item.title = title;
        return this;
    }

    public NativeShare SetSubject(string subject) {
        item.subject = subject;
        return this;
    }

    public NativeShare SetText(string text) {
        item.text = text;
        return this;
    }

    public void Share() {
        sharedItems.Add(item.Copy());
        Debug.Log("Share: " + item.text + (item.files.Count > 0 ? " with " + string.Join(", ", item.files) : ""));
    }
}
