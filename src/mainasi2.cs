using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The program's own start, on the main canvas. It holds the diagram (lorvenor.asi), gives each of
/// its objects a GameObject with four draw2d layers, hands the diagram the mouse every frame, runs
/// it while in run mode, opens what the cloud has loaded, and serves the open, save, run and stop
/// buttons.
/// </summary>
public class mainasi2 : MonoBehaviour
{
	/// <summary>
	/// Full name on the file server of the design being opened; the file browser sets it.
	/// </summary>
	public static string fullcurrentopenfile;
	/// <summary>
	/// The running instance, through which the static callers and the player reach the diagram.
	/// </summary>
	public static mainasi2 current;

	public asiproperties AP;
	public Material highlightmaterial;
	public Material regularmaterial;
	public cloud cloud;
	public filebrowser2 fb2;
	public GameObject maincanvas;
	public GameObject filebrowsercanvas;
	/// <summary>
	/// The TextMeshPro model the layers copy for their labels.
	/// </summary>
	public GameObject textmodel;
	/// <summary>
	/// Parent of the objects' GameObjects.
	/// </summary>
	public Transform drawing;
	/// <summary>
	/// Open, save, run and stop; not interactable while the properties panel or the file browser
	/// is up.
	/// </summary>
	public Button[] morebuttons;

	public lorvenor.asi asi;
	List<GameObject> objs = new List<GameObject>();

	void Awake()
	{
		current = this;
		asi = newasi();
	}

	lorvenor.asi newasi()
	{
		lorvenor.asi a = new lorvenor.asi();
		a.AP = AP;
		a.highlightmaterial = highlightmaterial;
		a.regularmaterial = regularmaterial;
		return a;
	}

	public static void enablemorebuttons()
	{
		setmorebuttons(true);
	}

	public static void disablemorebuttons()
	{
		setmorebuttons(false);
	}

	static void setmorebuttons(bool on)
	{
		if (current == null)
			return;
		foreach (Button b in current.morebuttons)
			b.interactable = on;
	}

	void Update()
	{
		// Phase 2 is the end of a load; a listing or a save never stops there. The phase is reset
		// and the bytes dropped so that they are opened once.
		if (cloud != null && cloud.phase == 2)
		{
			byte[] d = cloud.data;
			cloud.phase = 0;
			cloud.data = null;
			open(d);
		}
		// The diagram takes the mouse in unzoomed drawing units: a point at (u,v) is shown at
		// world (orgpos.x + zoom*u*screencoef.x, orgpos.y - zoom*v*screencoef.y). Until a layer
		// has measured the screen there is no unit to convert to.
		if (draw2d.screencoef.x != 0)
		{
			Vector2 w = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			int x = (int)Math.Round((w.x - mainasi.orgpos.x) / (mainasi.zoom * draw2d.screencoef.x));
			int y = (int)Math.Round(-(w.y - mainasi.orgpos.y) / (mainasi.zoom * draw2d.screencoef.y));
			asi.loop(x, y, Input.GetMouseButton(0), Input.GetMouseButton(1));
		}
		if (asi.runing)
		{
			asi.run();
			SharpCircuit.src.Program.serve();
		}
	}

	/// <summary>
	/// Opens a design as the file browser stores it (packed by its save) into a new diagram, since
	/// the diagram has no working clear. Bytes that are not a design leave the current diagram as
	/// it was and give false.
	/// </summary>
	public bool open(byte[] stored)
	{
		lorvenor.asi a = newasi();
		string err = null;
		try
		{
			byte[] b = CompressString.StringCompressor.Decompress(stored);
			a.startup(null, ref b);
			if (a.GetObjectNumber() == 0)
				err = "no object";
		}
		catch (Exception e)
		{
			err = e.Message;
		}
		if (err != null)
		{
			Debug.LogError("open: not a design (" + err + ")");
			return false;
		}
		if (asi.runing)
			asi.gotostopmode();
		AP.gameObject.SetActive(false);
		asi = a;
		foreach (GameObject g in objs)
			Destroy(g);
		objs.Clear();
		for (int i = 0; i < asi.asiobjs.Count; i++)
		{
			lorvenor.asi.asiobj o = asi.asiobjs[i];
			GameObject g = new GameObject("asiobj" + i);
			g.transform.SetParent(drawing);
			// mainasi scales these only when the zoom changes; asi.loop places them every frame.
			g.transform.localScale = new Vector3(mainasi.zoom, mainasi.zoom, mainasi.zoom);
			asiobj c = g.AddComponent<asiobj>();
			c.refasiobj = o;
			// Child 0 is the static layer, whose material shows the selection.
			c.d2ddrawstatic = o.d2ddrawstatic = layer(g, "static");
			c.d2ddrawdynamic = o.d2ddrawdynamic = layer(g, "dynamic");
			c.d2dvisudrawstatic = o.d2dvisudrawstatic = layer(g, "runstatic");
			c.d2dvisudrawdynamic = o.d2dvisudrawdynamic = layer(g, "rundynamic");
			o.linkedo = g;
			objs.Add(g);
		}
		return true;
	}

	draw2d layer(GameObject parent, string name)
	{
		GameObject g = new GameObject(name);
		g.transform.SetParent(parent.transform);
		g.AddComponent<MeshFilter>();
		g.AddComponent<MeshRenderer>().material = regularmaterial;
		draw2d d = g.AddComponent<draw2d>();
		d.textmodel = textmodel;
		return d;
	}

	public void onopen()
	{
		showbrowser(false, null);
	}

	public void onsave()
	{
		showbrowser(true, asi.save());
	}

	public void onrun()
	{
		if (!asi.runing)
			asi.gotorunmode();
	}

	/// <summary>
	/// While stopped the diagram draws no run layer, so what the run left there is cleared. The
	/// links turn and move their arrow's layer while running, and start each run with it as drawn.
	/// </summary>
	public void onstop()
	{
		if (!asi.runing)
			return;
		asi.gotostopmode();
		foreach (GameObject g in objs)
		{
			asiobj c = g.GetComponent<asiobj>();
			c.d2dvisudrawstatic.clear();
			c.d2dvisudrawdynamic.clear();
			c.d2dvisudrawdynamic.transform.localPosition = new Vector3(0, 0, 0);
			c.d2dvisudrawdynamic.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// The browser asks for the listing as it shows (filebrowser2.OnEnable), so whether it saves
	/// and what are set first; it brings the main canvas back and the buttons with it when it
	/// closes. The buttons are disabled last because hiding the properties panel enables them.
	/// </summary>
	void showbrowser(bool save, byte[] b)
	{
		fb2.thisissave = save;
		fb2.tobesaved = b;
		maincanvas.SetActive(false);
		filebrowsercanvas.SetActive(true);
		disablemorebuttons();
	}
}
