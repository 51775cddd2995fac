/*
 * MonoBehaviour base for safe views: it holds the Safe model, caches the open button and its label
 * in Awake, and maps each safe type to an icon name, with no icon for Type.None. Subclasses that
 * override Awake need to call this version to get those references.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SafeBase : MonoBehaviour {
    [HideInInspector]
    public Safe safe;

    protected GameObject safeUnlockPopup;
    protected GameObject openBtn;
    protected Text open;

    public static readonly Dictionary<Safe.Type, string> Icons = new Dictionary<Safe.Type, string>() {
        { Safe.Type.Regular, "safe_regular" },
        { Safe.Type.Reinforced, "safe_reinforced" },
        { Safe.Type.Titanium, "safe_titanium" },
        { Safe.Type.Golden, "safe_golden" },
        { Safe.Type.Skull, "safe_skull" },
        { Safe.Type.Emerald, "safe_emerald" }
    };

    protected virtual void Awake() {
        openBtn = transform.FindDeepChild("OpenButton").gameObject;
        open = transform.FindDeepChild("Open").GetComponent<Text>();
    }

    public bool HasSafe() {
        return safe != null;
    }
}
