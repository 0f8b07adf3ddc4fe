// Stand-in of a third-party asset (a tree view widget) that filebrowser2 uses for its file tree; it
// draws nothing. It uses filebrowser2 and Unity's UI, so it is compiled with src/ (see src/asi.csproj).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the file tree: a folder or a file. filebrowser2 adds folders without date and length.
/// </summary>
public class TreeViewItem
{
	public int Id;
	public string Header, Date, Len;
	public EventHandler Click, Selected, Unselected;
	public TreeViewItem Parent;
	public TreeViewControl ParentControl;
	List<TreeViewItem> items = new List<TreeViewItem>();

	/// <summary>The root's items are the control's Items, so a new Items list empties the tree.</summary>
	public List<TreeViewItem> Items { get { return Parent == null ? ParentControl.Items : items; } }
	public bool IsFolder { get { return Len == ""; } }

	public TreeViewItem AddItem(int id, string name, string date, string len)
	{
		TreeViewItem i = new TreeViewItem { Id = id, Header = name, Date = date, Len = len, Parent = this, ParentControl = ParentControl };
		Items.Add(i);
		return i;
	}
}

/// <summary>
/// The tree of the file browser (filebrowser2 fills it from cloud.dis). It draws nothing: a user acts
/// on it through select, renamemode and deletemode, and dump lists it. Mode 0 picks, mode 1 renames
/// the selected item to filename, mode 2 deletes it; filebrowser2.onok carries the mode out.
/// </summary>
public class TreeViewControl : MonoBehaviour
{
	public int mode, Id = -1, Width, Height, X, Y;
	public static float scaleX = 1, scaleY = 1;
	public TreeViewItem SelectedItem, RootItem;
	public filebrowser2 fb2;
	public InputField saveif;
	public string filename, Header;
	public List<TreeViewItem> Items = new List<TreeViewItem>();

	void Awake()
	{
		RootItem = new TreeViewItem { Id = -1, Header = "/", ParentControl = this };
		if (fb2 == null) fb2 = GetComponent<filebrowser2>();
	}

	public TreeViewItem find(int id, List<TreeViewItem> from = null)
	{
		foreach (TreeViewItem i in from ?? Items)
		{
			if (i.Id == id) return i;
			TreeViewItem f = find(id, i.Items);
			if (f != null) return f;
		}
		return null;
	}

	/// <summary>
	/// A click on an item: Id becomes the folder to save into (the item, or the folder holding the
	/// file), a file's name goes into the save field, and OK is enabled (to open, only for a file).
	/// </summary>
	public bool select(int id)
	{
		TreeViewItem item = find(id);
		if (item == null) return false;
		if (SelectedItem != null && SelectedItem.Unselected != null) SelectedItem.Unselected(SelectedItem, EventArgs.Empty);
		SelectedItem = item;
		Id = item.IsFolder ? item.Id : item.Parent.Id;
		if (item.Selected != null) item.Selected(item, EventArgs.Empty);
		if (item.Click != null) item.Click(item, EventArgs.Empty);
		if (!item.IsFolder && saveif != null) saveif.text = item.Header;
		fb2.m_ok.interactable = fb2.thisissave || !item.IsFolder;
		return true;
	}

	/// <summary>Selects the item and waits for OK to rename it to newname (or Cancel).</summary>
	public bool renamemode(int id, string newname)
	{
		if (!select(id)) return false;
		mode = 1;
		filename = newname;
		fb2.m_ok.interactable = true;
		return true;
	}

	/// <summary>Selects the item and waits for OK to delete it (or Cancel).</summary>
	public bool deletemode(int id)
	{
		if (!select(id)) return false;
		mode = 2;
		fb2.m_ok.interactable = true;
		return true;
	}

	/// <summary>One line per item, indented by depth: name, date and length; "*" marks the selection.</summary>
	public List<string> dump()
	{
		List<string> lines = new List<string>();
		add(lines, Items, "");
		return lines;
	}

	void add(List<string> lines, List<TreeViewItem> items, string indent)
	{
		foreach (TreeViewItem i in items)
		{
			lines.Add(indent + (i == SelectedItem ? "* " : "") + i.Header + (i.IsFolder ? "/" : "  " + i.Date + "  " + i.Len));
			add(lines, i.Items, indent + "  ");
		}
	}
}
