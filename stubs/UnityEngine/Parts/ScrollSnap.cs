// Stand-in for UnityEngine.UI.Extensions.ScrollSnap (a paged scroller): ChangePage scrolls its ScrollRect to the page at once
// (a page each child of the content) and raises onPageChange.
namespace UnityEngine.UI.Extensions
{
    public class ScrollSnap : MonoBehaviour
    {
        public delegate void PageSnapChange(int page);
        public event PageSnapChange onPageChange;
        public int currentPage;
        public bool isDragEnabled = true;

        public void ChangePage(int page)
        {
            currentPage = page;
            ScrollRect scroll = GetComponent<ScrollRect>();
            int pages = scroll.content.childCount;
            scroll.horizontalNormalizedPosition = pages > 1 ? page / (float)(pages - 1) : 0f;
            if (onPageChange != null) onPageChange(page);
        }
    }
}
