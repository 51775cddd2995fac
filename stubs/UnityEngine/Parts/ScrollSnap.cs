// Stand-in for UnityEngine.UI.Extensions.ScrollSnap (a paged scroller): ChangePage moves to the page at once and raises onPageChange.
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
            if (onPageChange != null) onPageChange(page);
        }
    }
}
