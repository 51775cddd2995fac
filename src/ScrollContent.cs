/*
 * Shows a long list in a ScrollRect with a small pool of recycled item objects. An adapter
 * supplies the count, the ScrollRect and the filling of an item for an index. Init hooks the
 * scroll event; OnListUpdate sizes the content for the full list and creates only enough items for
 * the viewport plus one. Each scroll works out the visible index range, then rebinds and
 * repositions pooled items for newly exposed indices.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UpdateItem must fully refill the given item for its index, since one pooled item serves many
/// indices.
/// </summary>
public abstract class SmartContentAdapter : MonoBehaviour {
    public abstract int GetCount();
    public abstract void UpdateItem(int index, SmartContentItem item);
    public abstract ScrollRect GetRect();
}

/// <summary>
/// The pooled prefab must carry this component, because the pool is built from GetComponent on each
/// instance.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class SmartContentItem : MonoBehaviour {

}


/*
 * Not yet optimised for horizontal layout
 */
[RequireComponent(typeof(LayoutElement))]
public class SmartScrollContent : LooseGridLayout {

    /// <summary>
    /// Visible range from the last scroll: the lower bound is included, the upper one excluded.
    /// </summary>
    [HideInInspector]
    public int minY;
    [HideInInspector]
    public int maxY;

    [HideInInspector]
    public int minX;
    [HideInInspector]
    public int maxX;

    private ScrollRect _scrollRect;

    private LayoutElement _layoutElement;
    private SmartContentAdapter _adapter;

    private bool _isVertical = false;
    private bool _isHorizontal = false;

    private GameObject _prefabItem;
    private Transform _content;

    private List<SmartContentItem> items = new List<SmartContentItem>();
    /// <summary>
    /// Every list index maps to a pooled item by index modulo pool size, so indices a pool length
    /// apart share one object.
    /// </summary>
    private Dictionary<int, SmartContentItem> itemMap = new Dictionary<int, SmartContentItem>();

    /// <summary>
    /// Pool size: viewport cells plus one, capped at the list count.
    /// </summary>
    private int minimum;

    /// <summary>
    /// Range from the previous scroll; -1 means none yet, so the next scroll binds the whole
    /// visible range.
    /// </summary>
    private int prevMin = -1;
    private int prevMax = -1;

    void Awake()
    {
        this._layoutElement = GetComponent<LayoutElement>();
        // The parent's anchoredPosition is read later as the scroll offset.
        _content = transform.parent;
    }

    public void Init(SmartContentAdapter adapter, GameObject prefab)
    {
        _adapter = adapter;
        _prefabItem = prefab;
        _scrollRect = adapter.GetRect();

        if (_scrollRect != null)
        {
            _scrollRect.onValueChanged.AddListener(OnScroll);

            _isHorizontal = _scrollRect.horizontal;
            _isVertical = _scrollRect.vertical;
        }
        else
        {
            Debug.LogError("JScrollContent => No ScrollRect component found");
        }
    }

    public void OnListUpdate()
    {
        // Resetting first destroys the old pool and forgets the previous range before rebuilding.
        Reset();
        var count = _adapter.GetCount();

        // Adjust size of the content box
        if (_isVertical)
        {
            // Content spans the whole list, e.g. 50 items of 100 with spacing 10 give 5500, so the
            // ScrollRect scrolls that far while only the pool exists.
            _layoutElement.minHeight = count * (cellSize.y + spacing.y);
        }

        if (_isHorizontal)
        {
            _layoutElement.minWidth = count * (cellSize.x + spacing.x);
        }

        CreateItems();
    }

    public void Reset()
    {
        prevMin = -1;
        prevMax = -1;
        itemMap.Clear();
        foreach (var child in items)
        {
            Destroy(child.gameObject);
        }
        items.Clear();
    }

    // Set positions of all items
    private void CreateItems()
    {
        // Calculate how many items to load (based on scroll area size) and instantiate possible amount of items
        if (_isVertical)
        {
            // With a 450 high viewport, cell 100 and spacing 10, ceil(4.09) + 1 = 6 items, so a
            // partly shown row still has an object; if both axes scroll, the horizontal count wins
            // because it runs last.
            minimum = Mathf.CeilToInt(_scrollRect.GetComponent<RectTransform>().rect.height / (cellSize.y + spacing.y)) + 1;
        }
        if (_isHorizontal)
        {
            minimum = Mathf.CeilToInt(_scrollRect.GetComponent<RectTransform>().rect.width / (cellSize.x + spacing.x)) + 1;
        }

        // Can't have more items than in the list
        minimum = Mathf.Min(minimum, _adapter.GetCount());

        for (int i = 0; i < minimum; i++)
        {
            var go = Instantiate(_prefabItem, transform, false);
            items.Add(go.GetComponent<SmartContentItem>());
        }

        for (int i = 0; i < _adapter.GetCount(); i++)
        {
            // With a pool of 6, indices 0, 6 and 12 all share items[0].
            itemMap[i] = items[i % items.Count];
        }

        // Only the first pool-size indices are bound at first, matching a scroll offset of zero.
        for (int i = 0; i < minimum; i++)
        {
            UpdateItem(i);
        }
    }

    // Gets called when scroll postition has changed
    public void OnScroll(Vector2 pos)
    {
        // With an empty list or no pool there is nothing to bind.
        if (_adapter.GetCount() == 0 || items.Count == 0) {
            return;
        }
        int min = 0;
        int max = 0;

        // Calculate what items could be visible after current scroll position
        if (_isVertical)
        {
            float y = _content.GetComponent<RectTransform>().anchoredPosition.y;
            // First visible row from the offset, using the item's own sizeDelta rather than
            // cellSize; offset 330 with item 100 and spacing 10 gives 3, so the range is 3 to 9
            // for a pool of 6.
            var firstY = Mathf.FloorToInt(y / (items[0].GetComponent<RectTransform>().sizeDelta.y + spacing.y));

            minY = Mathf.Max(firstY, 0);
            maxY = Mathf.Min(_adapter.GetCount(), firstY + minimum);

            min = minY;
            max = maxY;
        }

        if (_isHorizontal)
        {
            var x = _content.GetComponent<RectTransform>().anchoredPosition.x;
            var firstX = Mathf.FloorToInt(x / (items[0].GetComponent<RectTransform>().sizeDelta.x + spacing.x));

            minX = Mathf.Max(firstX, 0);
            maxX = Mathf.Min(_adapter.GetCount(), firstX + minimum);

            min = minX;
            max = maxX;
        }

        min = Mathf.Min(min, _adapter.GetCount());
        max = Mathf.Max(max, 0);

        int start = min;
        int end = max;

        // Adjust visible items based on previous positions
        if (prevMin >= 0 && prevMax <= _adapter.GetCount()) {
            // With a previous range, only newly exposed indices are bound: going from 3..9 to
            // 5..11 binds 9 and 10, while scrolling back binds from the new min up to prevMin.
            int deltaX = min - prevMin;
            int deltaY = max - prevMax;

            // Scroll down
            if (deltaY > 0) {
                start = prevMax;
                end = Mathf.Min(prevMax + deltaY, _adapter.GetCount());
            } else if (deltaX < 0) {
                start = Mathf.Max(prevMin + deltaX, 0);
                end = prevMin;
            }
        }

        // Update visible items
        if (prevMin != start && prevMax != end) {
            // Binding runs only when start differs from prevMin and end differs from prevMax, so
            // an unchanged range binds nothing.
            for (int i = start; i < end; i++)
            {
                UpdateItem(i);
            }
        }

        prevMin = min;
        prevMax = max;
    }

    /// <summary>
    /// Has the adapter fill the shared item for index, then moves it to that index's grid cell with
    /// the inherited layout math.
    /// </summary>
    private void UpdateItem(int index) {
        var item = itemMap[index];
        _adapter.UpdateItem(index, item);
        UpdateChild(item.transform, index);
    }
}
