// Small working replacement of Unity UI Extensions' HorizontalScrollSnap: a paged horizontal list with a page-changed event.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions {
    /// <summary>
    /// The pages are the children of the ScrollRect's content, or of the child named "Content" when there is
    /// no ScrollRect content. Moving to a page is immediate.
    /// </summary>
    public class HorizontalScrollSnap : MonoBehaviour {
        [Serializable]
        public class SelectionPageChangedEvent : UnityEvent<int> { }

        public int StartingScreen;

        int currentPage = -1;
        SelectionPageChangedEvent pageChangedEvent = new SelectionPageChangedEvent();

        public SelectionPageChangedEvent OnSelectionPageChangedEvent { get => pageChangedEvent; set => pageChangedEvent = value; }

        Transform Content {
            get {
                var scroll = GetComponent<ScrollRect>();
                if (scroll != null && scroll.content != null) return scroll.content;
                return transform.Find("Content");
            }
        }

        int PageCount => Content != null ? Content.childCount : 0;

        /// <summary>The page shown: StartingScreen until the first move.</summary>
        public int CurrentPage => currentPage >= 0 ? currentPage : Mathf.Clamp(StartingScreen, 0, Mathf.Max(0, PageCount - 1));

        /// <summary>Moves to the page and raises OnSelectionPageChangedEvent; an index outside the pages is ignored.</summary>
        public void GoToScreen(int screenIndex) {
            if (screenIndex < 0 || screenIndex >= PageCount) return;
            currentPage = screenIndex;
            pageChangedEvent.Invoke(screenIndex);
        }

        public void NextScreen() => GoToScreen(CurrentPage + 1);

        public void PreviousScreen() => GoToScreen(CurrentPage - 1);
    }
}
