using UnityEngine;
using UnityEngine.UIElements;


/// <summary>
/// Sets up the UI Toolkit file browser once the scene starts.
/// </summary>
public class filebrowser : MonoBehaviour
{
    [SerializeField]
    private VisualTreeAsset m_EntryTemplate = default;

    public GameObject maincanvas;
    public GameObject filebrowsercanvas;
    fbcontroller Controller;
    public UIDocument uiDocument;
    public VisualTreeAsset vta;
	void OnEnable()
	{
	}

	void OnDisable()
	{
	}

	// Start is called before the first frame update
	void Start()
    {
        // The asset is assigned before rootVisualElement is used so the queried buttons and tree
        // exist.
        uiDocument.visualTreeAsset = vta;
        Controller = new fbcontroller();
        Controller.Initialize(uiDocument.rootVisualElement, m_EntryTemplate,maincanvas,filebrowsercanvas);
    }

        // Update is called once per frame
    void Update()
    {
        
    }
}
