/*
 * Drives the cloud-backed file dialog. OnEnable requests the user's listing, Update builds the
 * tree from cloud.dis once it arrives, and OK and cancel act on the TreeViewControl's mode. Mode 0
 * opens or saves the selection and returns to the main canvas. Mode 1 renames and mode 2 deletes;
 * both patch cloud.dis locally and clear populated so the tree is rebuilt. Each completed action
 * sets mode back to 0 and clears the selection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.GraphicsBuffer;

public class filebrowser2 :MonoBehaviour
{
	public TreeViewControl m_myTreeView;
	public GameObject maincanvas;
	public GameObject filebrowsercanvas;
	public cloud cloud;
	bool populated;
	public Button m_cancel;
	public Button m_ok;
	public InputField saveif;
	public bool thisissave;
	public byte[] tobesaved;
	public RectTransform placeholder;
	public void OnEnable()
	{
		// Clearing populated makes Update rebuild the tree once cloud.dis holds the listing.
		cloud.getdirectory(mainasi.userid);
		populated = false;
		m_ok.interactable = false;
		// The filename field is shown only when saving.
		saveif.gameObject.SetActive(thisissave);
	}

	public void oncancel()
	{
		// In mode 0 cancel closes the dialog, but in rename or delete mode it only backs out to
		// mode 0.
		if(m_myTreeView.mode==0)
		{
			mainasi2.enablemorebuttons();
			maincanvas.SetActive(true);
			filebrowsercanvas.SetActive(false);
			tobesaved= null;
		}
		if(m_myTreeView.mode==1)
		{
			m_myTreeView.mode=0;
			m_ok.interactable = false;
			m_myTreeView.SelectedItem=null;
		}
		if (m_myTreeView.mode == 2)
		{
			m_myTreeView.mode = 0;
			m_ok.interactable = false;
			m_myTreeView.SelectedItem = null;
		}
	}

	public void onok()
	{
		if (m_myTreeView.mode == 0)
		{
			if (thisissave)
			{
				if (m_myTreeView.SelectedItem != null)
				{
					// The target path is the name cloud gives for the control's Id, then a slash,
					// then the typed file name. The data is compressed before upload.
					string filename = cloud.getnamefromid(m_myTreeView.Id) + "/" + m_myTreeView.fb2.saveif.text;
					cloud.save(mainasi.userid, filename, CompressString.StringCompressor.Compress(tobesaved), 0);
				}
				mainasi2.enablemorebuttons();
				maincanvas.SetActive(true);
				filebrowsercanvas.SetActive(false);
			}
            else
			{
					if (m_myTreeView.SelectedItem != null)
					{
						// Records the selected entry's full name as the open file before asking
						// cloud to load it.
						for (int i = 0; i < cloud.dis.Count; i++)
						{
							if (cloud.dis[i].id == m_myTreeView.SelectedItem.Id)
							{
								mainasi2.fullcurrentopenfile = cloud.dis[i].fullname;
								break;
							}
						}
						cloud.load(mainasi.userid, m_myTreeView.SelectedItem.Id);
					}
					mainasi2.enablemorebuttons();
					maincanvas.SetActive(true);
				filebrowsercanvas.SetActive(false);
				tobesaved = null;
			}

		}
		if (m_myTreeView.mode == 1)
		{
			 cloud.rename(mainasi.userid,m_myTreeView.SelectedItem.Id, m_myTreeView.filename);
			for (int i = 0; i < cloud.dis.Count; i++)
			{
				if (cloud.dis[i].id == m_myTreeView.SelectedItem.Id)
				{
					cloud.diritem d=cloud.dis[i];
					// Keeps the directory prefix. For example, fullname "a/b/old" with shortname
					// "old" keeps "a/b/" and becomes "a/b/new".
					d.fullname =d.fullname.Substring(0,d.fullname.Length-d.shortname.Length) + m_myTreeView.filename;
					d.shortname = m_myTreeView.filename;
					cloud.dis[i] = d;
					break;
				}
			}
			// Makes Update rebuild the tree so it shows the new name.
			populated = false;
			m_ok.interactable = false;
			m_myTreeView.mode =0;
			m_myTreeView.SelectedItem = null;
		}
		if (m_myTreeView.mode == 2)
		{
			cloud.delete(mainasi.userid,m_myTreeView.SelectedItem.Id);
			for (int i = 0; i < cloud.dis.Count; i++)
			{
				if (cloud.dis[i].id == m_myTreeView.SelectedItem.Id)
				{
					cloud.dis.RemoveAt(i);
					break;
				}
			}
			// Makes Update rebuild the tree without the removed entry.
			populated = false;
			m_myTreeView.mode =0;
			m_ok.interactable = false;
			m_myTreeView.SelectedItem = null;
		}
	}

	void Start()
    {
        // Get the TreeView component
        m_myTreeView = gameObject.GetComponent<TreeViewControl>();
		m_myTreeView.saveif = saveif;
		m_myTreeView.Width = Screen.width;
		m_myTreeView.Height = Screen.height;
        //Make sure it's not null
        if (null == m_myTreeView)
        {
            Debug.LogError("Use the tree view menu to add the control");

            return;
        }

        updatesize();
    }

    
    public static void Handler(object sender, EventArgs args)
    {
        Debug.Log(string.Format("{0} detected: {1}", args.GetType().Name, (sender as TreeViewItem).Header));
    }

    private static void AddHandlerEvent(out EventHandler handler)
    {
        handler = new EventHandler(Handler);
    }

    private static void AddEvents(TreeViewItem item)
    {
        AddHandlerEvent(out item.Click);
        AddHandlerEvent(out item.Selected);
        AddHandlerEvent(out item.Unselected);
    }
	public void updatesize()
	{
		
		Rect safeArea = Screen.safeArea;
		placeholder.offsetMin = new Vector2(safeArea.x, safeArea.y);
		if(safeArea.x==0f&&safeArea.y==0f)
		{
			placeholder.offsetMax = new Vector2(0, 0);
		}
		else
		{
			// The top-right corner is pulled in by the gap between the safe area's far edges and
			// the camera's.
			placeholder.offsetMax = new Vector2(-(Camera.main.pixelWidth - safeArea.width) + safeArea.x, -(Camera.main.pixelHeight - safeArea.height) + safeArea.y);
		}

		// Converts safe-area pixels into tree units through scaleX and scaleY, reserving a scaled
		// 20 pixels of width and 300 of height. Y counts down from the top edge.
		m_myTreeView.Width = (int)(safeArea.width/TreeViewControl.scaleX)-(int)(20/TreeViewControl.scaleY);
		m_myTreeView.X = (int)(safeArea.x / TreeViewControl.scaleX);
		m_myTreeView.Height = (int)(safeArea.height / TreeViewControl.scaleY) - (int)(300 / TreeViewControl.scaleY);
		m_myTreeView.Y = (int)((Camera.main.pixelHeight - safeArea.height - safeArea.y) / TreeViewControl.scaleY);
    }

	/// <summary>
	/// Divides by 1024 until the value is under 1024 or the last suffix is reached, then prints up
	/// to two decimals. For example, 1536 gives "1.5 kb" and 1024 gives "1 kb".
	/// </summary>
	static string filelentostr(double len)
	{
		String[]	suffixes = { "b", "kb", "mb", "gb", "tb" };
		int order = 0;
		while (len >= 1024 && order < suffixes.Length - 1)
		{
			order++;
			len = len / 1024;
		}
		return String.Format("{0:0.##} {1}", len, suffixes[order]);
	}

	/// <summary>
	/// Two passes: folders (stat bit 1) first, each under its parent folder (listed before it), so
	/// their tree items exist before files look up their parent.
	/// </summary>
	public void PopulateData(TreeViewControl item)
    {
        item.Items = new System.Collections.Generic.List<TreeViewItem>();
        item.Header = "/";
        AddEvents(item.RootItem);

		for (int i = 0; i < cloud.dis.Count; i++)
		{
			if ((cloud.dis[i].stat & 1) != 0)
			{
				cloud.diritem d = cloud.dis[i];
				// A folder whose parent has no tree item yet falls back to the root.
				TreeViewItem parenttvi = cloud.dis.Find(p => p.id == d.parent).tvi ?? item.RootItem;
				d.tvi=parenttvi.AddItem(cloud.dis[i].id, cloud.dis[i].shortname, "", "");
				// Stores the new item in cloud.dis so that later folders and files can attach
				// under it.
				cloud.dis[i] = d;
				AddEvents(d.tvi);
			}

		}
		for (int i = 0; i < cloud.dis.Count; i++)
		{
			if ((cloud.dis[i].stat & 1)==0)
			{
				TreeViewItem parenttvi=item.RootItem;

				// A file whose parent id matches no entry stays at the root.
				for (int j = 0; j < cloud.dis.Count; j++)
				{
					if (cloud.dis[j].id == cloud.dis[i].parent)
					{
						parenttvi = cloud.dis[j].tvi;
						break;
					}
				}

				// Files carry their date and a readable size, while folders were added with empty
				// strings.
				AddEvents(parenttvi.AddItem(cloud.dis[i].id,cloud.dis[i].shortname, cloud.dis[i].creationdate, filelentostr(cloud.dis[i].len)));
			}

		}


	}

	int lasth;
	int lastw;
	void Update()
	{
		// Builds only once entries have arrived (or an empty listing has, the request over) and
		// after any rename or delete.
		if (!populated && cloud != null && (cloud.dis.Count > 0 || cloud.phase == 0))
		{
			PopulateData(m_myTreeView);
			populated = true;
		}
		// Also runs on the first frame, since lasth and lastw start at zero.
		if (lasth!= Camera.main.pixelHeight|| lastw!= Camera.main.pixelWidth)
		{
			lasth = Camera.main.pixelHeight;
			lastw= Camera.main.pixelWidth;
			updatesize();
		}
	}
}
