// Stand-in for Unity UI Extensions' HorizontalScrollSnap (not that library), with the project's paginator additions: keeps the page
// objects under its screens container, the paginator items under Pagination, and the current page; page changes raise
// OnSelectionPageChangedEvent. Nothing scrolls or is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        [Serializable] public class SelectionPageChangedEvent : UnityEvent<int> { }

        // Parent of the pages; when unset, a child named "Content" (made if missing).
        public Transform ScreensContainer;
        public GameObject Pagination;
        public SelectionPageChangedEvent OnSelectionPageChangedEvent = new SelectionPageChangedEvent();

        int currentPage;

        Transform Container
        {
            get
            {
                if (ScreensContainer == null)
                {
                    ScreensContainer = transform.Find("Content");
                    if (ScreensContainer == null)
                    {
                        var go = new GameObject("Content");
                        go.transform.SetParent(transform, false);
                        ScreensContainer = go.transform;
                    }
                }
                return ScreensContainer;
            }
        }

        GameObject[] ChildObjects
        {
            get
            {
                Transform c = Container;
                var list = new GameObject[c.childCount];
                for (int i = 0; i < list.Length; i++) list[i] = c.GetChild(i).gameObject;
                return list;
            }
        }

        int PageCount { get { return Container.childCount; } }

        public void AddChild(GameObject GO, bool WorldPositionStays)
        {
            GO.transform.SetParent(Container, WorldPositionStays);
            UpdatePaginator();
        }

        public void RemoveAllChildren(out GameObject[] ChildrenRemoved)
        {
            ChildrenRemoved = ChildObjects;
            foreach (GameObject go in ChildrenRemoved) go.transform.SetParent(null);
            currentPage = 0;
        }

        // Adds one paginator item: a copy of Pagination's first child, or a new object when it has none.
        public void AddPaginatorItem()
        {
            if (Pagination == null) return;
            Transform p = Pagination.transform;
            GameObject item = p.childCount > 0 ? Instantiate(p.GetChild(0).gameObject, p) : new GameObject("PaginatorItem");
            item.transform.SetParent(p, false);
            UpdatePaginator();
        }

        public void RemoveAllPaginatorItems(out GameObject[] ItemsRemoved)
        {
            if (Pagination == null) { ItemsRemoved = new GameObject[0]; return; }
            Transform p = Pagination.transform;
            ItemsRemoved = new GameObject[p.childCount];
            for (int i = 0; i < ItemsRemoved.Length; i++) ItemsRemoved[i] = p.GetChild(i).gameObject;
            foreach (GameObject go in ItemsRemoved) go.transform.SetParent(null);
        }

        // Lays the pages out again and goes to the first page.
        public void InitLayout()
        {
            currentPage = 0;
            UpdatePaginator();
        }

        public void NextScreen()
        {
            if (currentPage < PageCount - 1) SetPage(currentPage + 1);
        }

        public void PreviousScreen()
        {
            if (currentPage > 0) SetPage(currentPage - 1);
        }

        void SetPage(int page)
        {
            currentPage = page;
            UpdatePaginator();
            OnSelectionPageChangedEvent.Invoke(page);
        }

        void UpdatePaginator()
        {
            if (Pagination == null) return;
            Transform p = Pagination.transform;
            for (int i = 0; i < p.childCount; i++)
            {
                Toggle t = p.GetChild(i).GetComponent<Toggle>();
                if (t != null) t.isOn = i == currentPage;
            }
        }
    }
}
