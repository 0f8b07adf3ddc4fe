using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using System.Linq;

public class DirectoryOrFile
{
    public string name { get; set; }
    public string date { get; set; }
    public string len { get; set; }
}

public class Directory : DirectoryOrFile
{
    public List<File> files;
    public Directory(string s, List<File> f)
    {
        name = s;
        files = f;
    }
}

public class File : DirectoryOrFile
{
    public File(string sname, string sdate, string slen)
    {
        name = sname;
        date = sdate;
        len = slen;
    }
}


public class fbcontroller
{
    /// <summary>
    /// Fixed directories and files shown by the UI Toolkit browser; the sizes and dates are display
    /// strings, not parsed.
    /// </summary>
    protected static readonly List<Directory> directories = new List<Directory>
    {
        new Directory("Sample",new List<File> {new File("pneumatic","23/05/2022 16:00:15","12ko"),new File("hydraulic","23/05/2022 16:00:15","12.5ko"),new File("electric","23/05/2021 12:00:15","2Mo")}),
        new Directory("My files",new List<File> {new File("C'est vraiment un nom très lmong pour un fichier, vraiment reop long","23/05/2022 16:00:15","21ko"),new File("Test2","23/05/2022 16:00:15","22ko"),new File("공압실습장비_실배선_test2","23/05/2022 16:00:15","1go"),
        new File("C'est vraiment un nom très lmong pour un fichier, vraiment reop long","23/05/2022 16:00:15","21ko"),new File("Test2","23/05/2022 16:00:15","22ko"),new File("공압실습장비_실배선_test2","23/05/2022 16:00:15","1go"),
        new File("C'est vraiment un nom très lmong pour un fichier, vraiment reop long","23/05/2022 16:00:15","21ko"),new File("Test2","23/05/2022 16:00:15","22ko"),new File("공압실습장비_실배선_test2","23/05/2022 16:00:15","1go"),
        new File("C'est vraiment un nom très lmong pour un fichier, vraiment reop long","23/05/2022 16:00:15","21ko"),new File("Test2","23/05/2022 16:00:15","22ko"),new File("공압실습장비_실배선_test2","23/05/2022 16:00:15","1go"),
        new File("C'est vraiment un nom très lmong pour un fichier, vraiment reop long","23/05/2022 16:00:15","21ko"),new File("Test2","23/05/2022 16:00:15","22ko"),new File("공압실습장비_실배선_test2","23/05/2022 16:00:15","1go"),
        new File("C'est vraiment un nom très lmong pour un fichier, vraiment reop long","23/05/2022 16:00:15","21ko"),new File("Test2","23/05/2022 16:00:15","22ko"),new File("공압실습장비_실배선_test2","23/05/2022 16:00:15","1go"),
        new File("C'est vraiment un nom très lmong pour un fichier, vraiment reop long","23/05/2022 16:00:15","21ko"),new File("Test2","23/05/2022 16:00:15","22ko"),new File("공압실습장비_실배선_test2","23/05/2022 16:00:15","1go"),
        new File("C'est vraiment un nom très lmong pour un fichier, vraiment reop long","23/05/2022 16:00:15","21ko"),new File("Test2","23/05/2022 16:00:15","22ko"),new File("공압실습장비_실배선_test2","23/05/2022 16:00:15","1go"),
        new File("C'est vraiment un nom très lmong pour un fichier, vraiment reop long","23/05/2022 16:00:15","21ko"),new File("Test2","23/05/2022 16:00:15","22ko"),new File("공압실습장비_실배선_test2","23/05/2022 16:00:15","1go"),
        new File("C'est vraiment un nom très lmong pour un fichier, vraiment reop long","23/05/2022 16:00:15","21ko"),new File("Test2","23/05/2022 16:00:15","22ko"),new File("공압실습장비_실배선_test2","23/05/2022 16:00:15","1go"),})
        };

    VisualTreeAsset m_EntryTemplate;

    /// <summary>
    /// Rebuilt on every read. Ids come from one counter shared by files and directories, so every
    /// id is unique across the tree; each directory takes the id after its last file.
    /// </summary>
    protected static IList<TreeViewItemData<DirectoryOrFile>> treeRoots
    {

        get
        {

            int subItemId = 0;
            var rootItems = new List<TreeViewItemData<DirectoryOrFile>>(directories.Count);
            foreach (var root in directories)
            {
                var children = new List<TreeViewItemData<DirectoryOrFile>>(root.files.Count);
                foreach (var child in root.files)
                {
                    // Files get their ids before their directory, e.g. the first directory with
                    // three files gives ids 0,1,2 to the files and 3 to the directory.
                    children.Add(new TreeViewItemData<DirectoryOrFile>(subItemId++, child));
                }
                rootItems.Add(new TreeViewItemData<DirectoryOrFile>(subItemId++, root, children));
            }
            return rootItems;

        }
    }

    public void Initialize(VisualElement root, VisualTreeAsset ElementTemplate,GameObject mainc,GameObject fbc)
    {
       maincanvas = mainc;
        filebrowsercanvas = fbc;

        // Store a reference to the template for the TreeView items
        m_EntryTemplate = ElementTemplate;
        // A controller is responsible for placing specific views within the template.
        // Since TreeView is relying on a typical ListView, we'll add a controller for it.
       m_Tree = root.Q<TreeView>("Treeview");

        m_cancel = root.Q<Button>("cancel");
        m_cancel.clickable.clicked += oncancel;

        m_ok = root.Q<Button>("ok");
        m_ok.clickable.clicked += onok;

        // The tree must be filled before ExpandAll, or there is nothing to expand.
        FillTree();

        // Expand the whole tree to make all of its data visible.
        m_Tree.ExpandAll();




        m_Tree.onSelectionChange+=OnSelected;
        m_Tree.onItemsChosen+=OnSelected;

        // OK stays disabled until a file is picked.
        curitem = null;
        
        m_ok.SetEnabled(false);
    }

    TreeView m_Tree;

    void FillTree()
    {
        m_Tree.makeItem = () =>
        {
            // Instantiate the UXML template for the entry
            var newListEntry = m_EntryTemplate.Instantiate();

            // Instantiate a controller for the data
            var newListEntryLogic = new fbentrycontroller();

            // Assign the controller script to the visual element (it will eventually run its Bind function)
            newListEntry.userData = newListEntryLogic;

            // Initialize the controller script
            newListEntryLogic.SetVisualElement(newListEntry);

            // Return the root of the instantiated visual tree
            return newListEntry;
        };
        

        // Set a delegate to bind the data.

        m_Tree.bindItem = (VisualElement item, int index) =>
        {
            // A new data object is made on each bind; the item is fetched once per field.
            fbitemdata data = new fbitemdata();
            data.m_TheName = m_Tree.GetItemDataForIndex<DirectoryOrFile>(index).name;
            data.m_Date = m_Tree.GetItemDataForIndex<DirectoryOrFile>(index).date;
            data.m_Len = m_Tree.GetItemDataForIndex<DirectoryOrFile>(index).len;
            (item.userData as fbentrycontroller).SetData(data);
        };

        m_Tree.fixedItemHeight = 30f;

        // Run the initialization step for the TreeView - it must hold the data.
        // This is the same step as with any other collection view control!
        m_Tree.SetRootItems(treeRoots);


    }


    void OnSelected(IEnumerable<object> selectedItems)
    {
        // Only a File enables OK; picking a directory or clearing the selection clears the choice.
        if(selectedItems.FirstOrDefault()?.GetType()==typeof(File))
        {
            curitem = selectedItems.ToArray()[0];
            m_ok.SetEnabled(true);
        }
        else
        {
            curitem = null;
            m_ok.SetEnabled(false);
        }
    }

    Button m_cancel;
    Button m_ok;
    public GameObject maincanvas;
    public GameObject filebrowsercanvas;



    /// <summary>
    /// Both buttons just swap back to the main canvas; the chosen item is not used here.
    /// </summary>
    public void oncancel()
    {
        maincanvas.SetActive(true);
        filebrowsercanvas.SetActive(false);
    }

    public void onok()
    {
        maincanvas.SetActive(true);
        filebrowsercanvas.SetActive(false);

    }

    object curitem;
}
