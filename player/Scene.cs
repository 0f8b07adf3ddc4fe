using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UIE = UnityEngine.UIElements;

namespace player
{
	/// <summary>
	/// What the program's scene holds, built and wired as the scene would be (missing art is a
	/// blank texture of a size the code can divide), then started; and its frames, run in real time.
	/// </summary>
	public class Scene
	{
		public mainasi2 main;
		public showFPS fps;
		public draw2d axes;
		public draw2d selection;
		public asiproperties AP;
		public filebrowser2 fb2;
		public cloud files;
		public GameObject maincanvas;
		public GameObject filebrowsercanvas;

		readonly Stopwatch clock = Stopwatch.StartNew();
		double last;

		/// <summary>
		/// A fresh scene: the stand-in's objects and the program's statics as at start. endpoint is
		/// the file server's address; without one the file browser reaches no server.
		/// </summary>
		public static Scene Build(string endpoint)
		{
			StandInPlayer.Reset();
			mainasi.zoom = 1f;
			mainasi.orgpos = new Vector2(0, 0);
			displayhelper.selrect = new Rect(0, 0, 0, 0);
			asiproperties.overproperties = false;
			cloud.endpoint = endpoint ?? "";

			Scene s = new Scene();
			// Everything hangs under one root that is activated last, so that every field is set
			// before the first Awake, as when a scene loads.
			GameObject root = new GameObject("scene");
			root.SetActive(false);
			Transform r = root.transform;

			GameObject textmodel = new GameObject("textmodel");
			textmodel.SetActive(false);
			textmodel.AddComponent<TMPro.TextMeshPro>();

			s.axes = layer("axes", r, textmodel, typeof(Spline));
			s.selection = layer("selection", r, textmodel, typeof(displayhelper));
			Transform drawing = node("drawing", r).transform;
			s.files = node("cloud", r, typeof(cloud)).GetComponent<cloud>();

			s.maincanvas = node("maincanvas", r, typeof(mainasi), typeof(mainasi2), typeof(showFPS));
			Transform mc = s.maincanvas.transform;
			s.main = s.maincanvas.GetComponent<mainasi2>();
			s.fps = s.maincanvas.GetComponent<showFPS>();
			s.fps.fpsText = node("fps", mc, typeof(Text)).GetComponent<Text>();
			mainasi2 m = s.main;
			m.morebuttons = new Button[] { button("open", mc, m.onopen), button("save", mc, m.onsave), button("run", mc, m.onrun), button("stop", mc, m.onstop) };
			s.AP = properties(mc);

			s.filebrowsercanvas = node("filebrowsercanvas", r, typeof(filebrowser2), typeof(TreeViewControl));
			s.filebrowsercanvas.SetActive(false);
			Transform fc = s.filebrowsercanvas.transform;
			filebrowser2 fb = s.fb2 = s.filebrowsercanvas.GetComponent<filebrowser2>();
			fb.m_myTreeView = s.filebrowsercanvas.GetComponent<TreeViewControl>();
			fb.maincanvas = s.maincanvas;
			fb.filebrowsercanvas = s.filebrowsercanvas;
			fb.cloud = s.files;
			fb.m_ok = button("ok", fc, fb.onok);
			fb.m_cancel = button("cancel", fc, fb.oncancel);
			fb.saveif = node("saveif", fc, typeof(InputField)).GetComponent<InputField>();
			fb.placeholder = (RectTransform)node("placeholder", fc).transform;

			GameObject tk = node("uitoolkitbrowser", r, typeof(UIE.UIDocument), typeof(filebrowser));
			filebrowser f = tk.GetComponent<filebrowser>();
			f.uiDocument = tk.GetComponent<UIE.UIDocument>();
			f.maincanvas = s.maincanvas;
			f.filebrowsercanvas = s.filebrowsercanvas;
			f.vta = new UIE.VisualTreeAsset(() => holder(new UIE.TreeView { name = "Treeview" }, new UIE.Button { name = "cancel" }, new UIE.Button { name = "ok" }));
			typeof(filebrowser).GetField("m_EntryTemplate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(f,
				new UIE.VisualTreeAsset(() => holder(new UIE.Label { name = "name" }, new UIE.Label { name = "date" }, new UIE.Label { name = "len" })));

			m.AP = s.AP;
			m.highlightmaterial = new Material { name = "highlight" };
			m.regularmaterial = new Material { name = "regular" };
			m.cloud = s.files;
			m.fb2 = fb;
			m.maincanvas = s.maincanvas;
			m.filebrowsercanvas = s.filebrowsercanvas;
			m.textmodel = textmodel;
			m.drawing = drawing;

			root.SetActive(true);
			return s;
		}

		/// <summary>
		/// The properties panel, hidden until an object is inspected, with the prefab of its rows.
		/// </summary>
		static asiproperties properties(Transform parent)
		{
			GameObject p = node("properties", parent, typeof(asiproperties));
			p.SetActive(false);
			asiproperties a = p.GetComponent<asiproperties>();
			Transform t = p.transform;
			a.validatebutton = button("validatebutton", t, a.onvalidatebutton).gameObject;
			a.cancelbutton = button("cancelbutton", t, a.OnCancel).gameObject;
			a.modeldropdown = dropdown("modeldropdown", t, a.onmodelselected);
			a.selectedimg = image("selectedimg", t);
			// One picture per model: 2 cylinders, 9 valves.
			a.texturesetupcylinder = new Texture2D(200, 100);
			a.texturesetupvalve = new Texture2D(900, 100);

			a.cylinderdlg = node("cylinderdlg", t);
			Transform c = a.cylinderdlg.transform;
			a.typepistondd = dropdown("typepistondd", c, a.onmodelselectedtypepiston);
			a.typeroddd = dropdown("typeroddd", c, a.onmodelselectedtyperod);
			a.typeendroddd = dropdown("typeendroddd", c, a.onmodelselectedtypeendrod);
			a.selectedimgtypepiston = image("selectedimgtypepiston", c);
			a.selectedimgtyperod = image("selectedimgtyperod", c);
			a.selectedimgtypeendrod = image("selectedimgtypeendrod", c);
			// One slice per choice, side by side: 7 pistons, 3 rods, 2 rod ends.
			a.typepistonbitmap = new Texture2D(700, 100);
			a.typerodbitmap = new Texture2D(300, 100);
			a.typeendrodbitmap = new Texture2D(200, 100);

			a.valvedlg = node("valvedlg", t);
			Transform v = a.valvedlg.transform;
			a.typevalvemodeldd = dropdown("typevalvemodeldd", v, a.onvalvemodedelselected);
			a.selectedimgtypevalvemodel = image("selectedimgtypevalvemodel", v);
			a.typevalvemodelbitmap = new Texture2D(900, 100);
			UnityAction<int>[] tv = { a.ontypevalve1selected, a.ontypevalve2selected, a.ontypevalve3selected, a.ontypevalve4selected };
			UnityAction<int>[] dv = { a.ondrvvalvea1selected, a.ondrvvalvea2selected, a.ondrvvalveb1selected, a.ondrvvalveb2selected };
			a.typevalvedd = new Dropdown[4];
			a.typevalvedrvdd = new Dropdown[4];
			a.selectedimgtypevalve = new RawImage[4];
			a.selectedimgtypedrvvalve = new RawImage[4];
			for (int i = 0; i < 4; i++)
			{
				a.typevalvedd[i] = dropdown("typevalvedd" + i, v, tv[i]);
				a.selectedimgtypevalve[i] = image("selectedimgtypevalve" + i, v);
				a.typevalvedrvdd[i] = dropdown("typevalvedrvdd" + i, v, dv[i]);
				a.selectedimgtypedrvvalve[i] = image("selectedimgtypedrvvalve" + i, v);
			}
			// The valve-type strips by valve model family: 8, 9, 19, 11 and 8 pictures.
			a.typevalvebitmap = new Texture2D[] { new Texture2D(800, 100), new Texture2D(900, 100), new Texture2D(1900, 100), new Texture2D(1100, 100), new Texture2D(800, 100) };
			a.typedrvvalvebitmap = new Texture2D(2000, 100);
			a.typedrvvalvepropbitmap = new Texture2D(400, 100);

			GameObject sr = node("scroll", t, typeof(ScrollRect));
			a.SR = sr.GetComponent<ScrollRect>();
			a.content = node("content", sr.transform);

			// The row prefab: its Text children are, in order, spare, the label and the heading.
			GameObject f = new GameObject("fieldmodel");
			f.SetActive(false);
			f.AddComponent<fieldoptions>();
			f.AddComponent<rowname>();
			node("InputField", f.transform, typeof(InputField));
			node("Slider", f.transform, typeof(Slider));
			node("Toggle", f.transform, typeof(Toggle));
			node("Text", f.transform, typeof(Text));
			node("Label", f.transform, typeof(Text));
			node("Heading", f.transform, typeof(Text));
			a.fieldmodel = f;
			return a;
		}

		static GameObject node(string name, Transform parent, params Type[] components)
		{
			GameObject g = new GameObject(name);
			g.transform.SetParent(parent);
			foreach (Type c in components)
				g.AddComponent(c);
			return g;
		}

		static draw2d layer(string name, Transform parent, GameObject textmodel, Type script)
		{
			GameObject g = node(name, parent, typeof(MeshFilter), typeof(MeshRenderer), typeof(draw2d), script);
			draw2d d = g.GetComponent<draw2d>();
			d.textmodel = textmodel;
			return d;
		}

		static Button button(string name, Transform parent, UnityAction onclick)
		{
			Button b = node(name, parent, typeof(Button)).GetComponent<Button>();
			b.onClick.AddListener(onclick);
			return b;
		}

		static Dropdown dropdown(string name, Transform parent, UnityAction<int> onchange)
		{
			Dropdown d = node(name, parent, typeof(Dropdown)).GetComponent<Dropdown>();
			d.onValueChanged.AddListener(onchange);
			return d;
		}

		static RawImage image(string name, Transform parent)
		{
			return node(name, parent, typeof(RawImage)).GetComponent<RawImage>();
		}

		static UIE.VisualElement holder(params UIE.VisualElement[] children)
		{
			UIE.VisualElement e = new UIE.VisualElement();
			foreach (UIE.VisualElement c in children)
				e.Add(c);
			return e;
		}

		/// <summary>
		/// Not part of the scene: names a panel row's text field after the data field the row edits
		/// (its varname in asiproperties.thefields, e.g. pression___), so that a script can type
		/// into it. The panel sets the row's label after showing it, hence Start.
		/// </summary>
		public class rowname : MonoBehaviour
		{
			void Start()
			{
				string label = GetComponentsInChildren<Text>(true)[1].text;
				foreach (asiproperties._afield f in asiproperties.thefields)
					if (f.varname != null && asilanguage.gettranslation(f.enlabel) == label)
						GetComponentsInChildren<InputField>(true)[0].name = f.varname;
			}
		}

		/// <summary>
		/// n frames, each starting no sooner than 1/60 s after the one before, as a player paces
		/// them.
		/// </summary>
		public void Frame(int n = 1)
		{
			for (int i = 0; i < n; i++)
			{
				double wait = last + 1000.0 / 60 - clock.Elapsed.TotalMilliseconds;
				if (wait > 0)
					Thread.Sleep((int)Math.Ceiling(wait));
				double now = clock.Elapsed.TotalMilliseconds;
				StandInPlayer.Frame((float)((now - last) / 1000));
				last = now;
			}
		}

		/// <summary>
		/// The live GameObject of that name, an active one first.
		/// </summary>
		public static GameObject Find(string name)
		{
			GameObject found = null;
			foreach (GameObject g in StandInPlayer.AllGameObjects())
				if (g.name == name && (found == null || (g.activeInHierarchy && !found.activeInHierarchy)))
					found = g;
			return found;
		}
	}
}
