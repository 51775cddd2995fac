/*
 * shown is a stack of window types, newest last and without duplicates. Show moves a type to the
 * top and Pop drops the top; both go through ShowNext, which makes the top current (Main when
 * empty), and ShowCurrent then activates only that window and raises onWindowChanged. Awake finds
 * the panels by name, hides them all and points main at this instance.
 */
using System.Collections.Generic;
using UnityEngine;

// Shows one full-screen window at a time: the newest one shown. Older windows come back as newer
// ones are popped; with none left the menu (WindowType.Main) is current.
public class WindowController : PanelController
{
    /// <summary>
    /// Set by each Awake, so it holds the instance that awoke last.
    /// </summary>
    public static WindowController main;

    public WindowType currentWindow = WindowType.Main;

    public delegate void WindowChangedDelegate(WindowType type);

    public event WindowChangedDelegate onWindowChanged;

    // The object of each window below "Windows".
    private static readonly Dictionary<WindowType, string> windowNames = new Dictionary<WindowType, string>
    {
        { WindowType.LevelInfoWindow, "LevelInfoWindow" },
        { WindowType.SafeOpenWindow, "SafeOpeningWindow" }
    };

    private readonly Dictionary<WindowType, ExPanel> windows = new Dictionary<WindowType, ExPanel>();
    private readonly List<WindowType> shown = new List<WindowType>();

    void Awake()
    {
        main = this;
        UpdateWindows();
        HideAll();
    }

    protected override void UpdateWindows()
    {
        foreach (KeyValuePair<WindowType, string> window in windowNames)
        {
            // Each name must find a descendant with an ExPanel, else GetComponent is called on
            // null.
            windows[window.Key] = transform.FindDeepChild(window.Value).GetComponent<ExPanel>();
        }
    }

    public ExPanel Show(WindowType type)
    {
        // Showing a window already in the stack moves it to the top: [A, B] with Show(A) becomes
        // [B, A].
        shown.Remove(type);
        shown.Add(type);
        ShowNext();
        // type must be a key of windowNames; windows has no entry for Main.
        return windows[type];
    }

    public override void Pop()
    {
        if (shown.Count > 0)
        {
            // Pop on an empty stack still refreshes, leaving Main current.
            shown.RemoveAt(shown.Count - 1);
        }
        ShowNext();
    }

    public override void HideAll()
    {
        shown.Clear();
        // Unlike ShowCurrent, this raises no onWindowChanged.
        currentWindow = WindowType.Main;
        foreach (ExPanel window in windows.Values)
        {
            window.SetActive(false);
        }
    }

    protected override void ShowNext()
    {
        currentWindow = shown.Count > 0 ? shown[shown.Count - 1] : WindowType.Main;
        ShowCurrent();
    }

    protected override void ShowCurrent()
    {
        foreach (KeyValuePair<WindowType, ExPanel> window in windows)
        {
            window.Value.SetActive(window.Key == currentWindow);
        }
        if (onWindowChanged != null)
        {
            onWindowChanged(currentWindow);
        }
    }
}
