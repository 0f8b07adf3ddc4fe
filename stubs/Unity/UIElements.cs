// Plain stand-in of the Unity engine API for running these scripts without Unity (it renders nothing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        readonly List<VisualElement> children = new List<VisualElement>();

        public string name { get; set; }
        public object userData { get; set; }
        VisualElement parent;
        public int childCount => children.Count;
        public VisualElement this[int index] => children[index];
        public IEnumerable<VisualElement> Children() => children.ToArray();

        public void Add(VisualElement child)
        {
            child.parent?.children.Remove(child);
            child.parent = this;
            children.Add(child);
        }

        public void Clear()
        {
            foreach (var c in children) c.parent = null;
            children.Clear();
        }

        public bool enabledSelf { get; private set; } = true;
        internal bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        public void SetEnabled(bool value) => enabledSelf = value;
    }

    public static class UQueryExtensions
    {
        /// <summary>First element of type T named name (any name when null), depth first, the element itself included.</summary>
        public static T Q<T>(this VisualElement e, string name = null) where T : VisualElement
        {
            if (e is T t && (name == null || e.name == name)) return t;
            foreach (var c in e.Children())
            {
                var found = c.Q<T>(name);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement { }

    public class Clickable
    {
        public event Action clicked;
        internal void Invoke() => clicked?.Invoke();
    }

    public class Button : TextElement
    {
        public Clickable clickable { get; } = new Clickable();
        /// <summary>For the driver: a click, which does nothing while the button is disabled (SetEnabled(false)).</summary>
        public void Click() { if (enabledInHierarchy) clickable.Invoke(); }
    }

    public class TemplateContainer : VisualElement { }

    /// <summary>Built from code: Instantiate() returns a new TemplateContainer holding what build() returns.</summary>
    public class VisualTreeAsset : ScriptableObject
    {
        readonly Func<VisualElement> build;
        public VisualTreeAsset(Func<VisualElement> build) { this.build = build; }
        public TemplateContainer Instantiate()
        {
            var c = new TemplateContainer();
            var e = build?.Invoke();
            if (e != null) c.Add(e);
            return c;
        }
    }

    public class UIDocument : MonoBehaviour
    {
        VisualTreeAsset asset;
        public VisualElement rootVisualElement { get; } = new TemplateContainer();
        /// <summary>Setting it fills rootVisualElement with the asset's Instantiate().</summary>
        public VisualTreeAsset visualTreeAsset
        {
            get => asset;
            set
            {
                asset = value;
                rootVisualElement.Clear();
                if (value != null) rootVisualElement.Add(value.Instantiate());
            }
        }
    }

    public readonly struct TreeViewItemData<T>
    {
        /// <summary>The id is not kept: nothing here looks an item up by it.</summary>
        public TreeViewItemData(int id, T data, List<TreeViewItemData<T>> children = null)
        {
            this.data = data;
            this.children = children ?? new List<TreeViewItemData<T>>();
        }
        public T data { get; }
        public IEnumerable<TreeViewItemData<T>> children { get; }
    }

    /// <summary>
    /// Keeps one made (makeItem) and bound (bindItem) element per visible row as its children, in row
    /// order: a root item, then its children when it is expanded. Items start collapsed.
    /// </summary>
    public class TreeView : VisualElement
    {
        sealed class Node
        {
            public object data;
            public bool expanded;
            public List<Node> children;
        }

        List<Node> rootNodes = new List<Node>();
        readonly List<Node> rows = new List<Node>();

        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }
        public float fixedItemHeight { get; set; } = 22f;
        public event Action<IEnumerable<object>> onSelectionChange;
#pragma warning disable CS0067 // raised by a real tree on double click; nothing raises it here
        public event Action<IEnumerable<object>> onItemsChosen;
#pragma warning restore CS0067

        public void SetRootItems<T>(IList<TreeViewItemData<T>> rootItems)
        {
            rootNodes = rootItems.Select(Convert).ToList();
            Rebuild();
        }
        static Node Convert<T>(TreeViewItemData<T> item) => new Node
        {
            data = item.data,
            children = (item.children ?? Enumerable.Empty<TreeViewItemData<T>>()).Select(Convert).ToList(),
        };

        public void ExpandAll()
        {
            void Expand(List<Node> nodes) { foreach (var n in nodes) { n.expanded = true; Expand(n.children); } }
            Expand(rootNodes);
            Rebuild();
        }

        public T GetItemDataForIndex<T>(int index) => (T)rows[index].data;

        /// <summary>For the driver: selects a row (-1: none) and raises onSelectionChange with its data.</summary>
        public void SetSelection(int index)
        {
            onSelectionChange?.Invoke(index < 0 ? new object[0] : new[] { rows[index].data });
        }

        // Remakes and rebinds the rows.
        void Rebuild()
        {
            rows.Clear();
            void Flatten(List<Node> nodes) { foreach (var n in nodes) { rows.Add(n); if (n.expanded) Flatten(n.children); } }
            Flatten(rootNodes);
            Clear();
            for (int i = 0; i < rows.Count; i++)
            {
                var e = makeItem != null ? makeItem() : new Label();
                bindItem?.Invoke(e, i);
                Add(e);
            }
        }
    }
}
