using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace player
{
	/// <summary>
	/// dotnet run --project player -- [--endpoint URL] SCRIPT
	/// Builds the scene and plays SCRIPT, one plain line at a time (# starts a comment): move X Y
	/// (mouse, screen pixels), down B / up B (0 left, 1 right, 2 middle), key NAME down|up (a
	/// KeyCode name), wheel D, click NAME (a Button's GameObject), type NAME TEXT (an InputField's
	/// GameObject), open FILE (a stored design, through the program's open path), tree select PATH /
	/// tree rename PATH NAME / tree delete PATH (the user's pick of a file browser item, by its full
	/// name on the server), wait N (frames) and dump. Each line but dump and wait is followed by one
	/// frame. The program's log goes to the output as it comes.
	/// </summary>
	public static class Program
	{
		static readonly CultureInfo inv = CultureInfo.InvariantCulture;

		public static int Main(string[] args)
		{
			string endpoint = null, script = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--endpoint" && i + 1 < args.Length)
					endpoint = args[++i];
				else
					script = args[i];
			}
			if (script == null)
			{
				Console.Error.WriteLine("usage: player [--endpoint URL] SCRIPT");
				return 2;
			}
			Scene s = Scene.Build(endpoint);
			foreach (string raw in System.IO.File.ReadAllLines(script))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
				try
				{
					if (!play(s, w))
						Console.Error.WriteLine("player: cannot read line: " + line);
				}
				catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is IOException)
				{
					Console.Error.WriteLine("player: " + line + ": " + e.Message);
				}
			}
			return 0;
		}

		static float num(string s)
		{
			return float.Parse(s, inv);
		}

		static bool play(Scene s, string[] w)
		{
			switch (w[0])
			{
				case "dump":
					Console.Write(dump(s));
					return true;
				case "wait":
					s.Frame(int.Parse(w[1], inv));
					return true;
				case "move":
					Input.mousePosition = new Vector3(num(w[1]), num(w[2]), 0);
					break;
				case "down":
				case "up":
					Input.SetMouseButton(int.Parse(w[1], inv), w[0] == "down");
					break;
				case "key":
					Input.SetKey(Enum.Parse<KeyCode>(w[1]), w[2] == "down");
					break;
				case "wheel":
					Input.SetAxis("Mouse ScrollWheel", num(w[1]));
					break;
				case "click":
					GameObject b = Scene.Find(w[1]);
					Button bt = b == null ? null : b.GetComponent<Button>();
					if (bt == null || !b.activeInHierarchy || !bt.interactable)
						Console.Error.WriteLine("player: no button " + w[1] + " to click");
					else
						bt.onClick.Invoke();
					break;
				case "type":
					GameObject f = Scene.Find(w[1]);
					InputField i = f == null ? null : f.GetComponent<InputField>();
					if (i == null || !f.activeInHierarchy)
						Console.Error.WriteLine("player: no field " + w[1]);
					else
						i.text = w.Length > 2 ? w[2] : "";
					break;
				case "open":
					s.main.open(System.IO.File.ReadAllBytes(w[1]));
					break;
				case "tree":
					string[] t = w[2].Split(' ');
					int n = s.files.dis.FindIndex(d => d.fullname == t[0]), id = n < 0 ? -1 : s.files.dis[n].id;
					TreeViewControl tv = s.fb2.m_myTreeView;
					if (!(w[1] == "select" ? tv.select(id) : w[1] == "rename" ? tv.renamemode(id, t[1]) : w[1] == "delete" && tv.deletemode(id)))
						Console.Error.WriteLine("player: no tree item " + t[0] + " to " + w[1]);
					break;
				default:
					return false;
			}
			s.Frame();
			return true;
		}

		/// <summary>
		/// What the program shows: mode, view and frame rate; each object (class, grid position,
		/// rotation, selection, the values it answers) and what its layers hold; the axes and
		/// selection layers; the open panel's rows; the file browser's tree.
		/// </summary>
		public static string dump(Scene s)
		{
			StringBuilder o = new StringBuilder();
			lorvenor.asi a = s.main.asi;
			o.AppendLine(string.Format(inv, "== frame {0}: {1}, zoom {2:0.###}, orgpos ({3:0.###}, {4:0.###}), fps {5}",
				Time.frameCount, a.runing ? "running" : "stopped", mainasi.zoom, mainasi.orgpos.x, mainasi.orgpos.y, s.fps.fpsText.text));
			for (int n = 0; n < a.GetObjectNumber(); n++)
			{
				lorvenor.asi.asiobj b = a.asiobjs[n];
				int x = 0, y = 0, rot = 0;
				a.GetObjectPos(n, ref x, ref y, ref rot);
				object sel = 0;
				b.getproperties___(2, ref sel);
				o.Append(string.Format(inv, "object {0} {1} at ({2},{3}) rot {4} sel {5}", n, b.GetType().Name, x, y, rot, sel));
				foreach (int p in new int[] { 0x50000000, 0x60000000, 0x102, 0x66000000 })
				{
					object v = null;
					if (b.getproperties___(p, ref v) == 1 && v != null)
						o.Append(string.Format(inv, " 0x{0:X}={1}", p, v is IFormattable fv ? fv.ToString(null, inv) : v));
				}
				o.AppendLine();
				o.Append("  layers:");
				foreach (draw2d d in new draw2d[] { b.d2ddrawstatic, b.d2ddrawdynamic, b.d2dvisudrawstatic, b.d2dvisudrawdynamic })
					o.Append(" " + layer(d));
				o.AppendLine();
			}
			o.AppendLine("axes: " + layer(s.axes) + "; selection: " + layer(s.selection));
			if (s.AP.gameObject.activeInHierarchy)
				for (int c = 0; c < s.AP.content.transform.childCount; c++)
				{
					Transform row = s.AP.content.transform.GetChild(c);
					if (!row.gameObject.activeInHierarchy)
						continue;
					InputField i = row.gameObject.GetComponentsInChildren<InputField>() is var fs && fs.Length > 0 ? fs[0] : null;
					Toggle t = row.gameObject.GetComponentsInChildren<Toggle>() is var ts && ts.Length > 0 ? ts[0] : null;
					Text[] tt = row.gameObject.GetComponentsInChildren<Text>(true);
					o.AppendLine("  row " + (tt[1].gameObject.activeSelf ? tt[1].text : "[" + tt[2].text + "]") + (i != null ? " = " + i.text : t != null ? " = " + t.isOn : ""));
				}
			foreach (string l in s.fb2.m_myTreeView.dump())
				o.AppendLine("  tree " + l);
			return o.ToString();
		}

		/// <summary>
		/// Shape count and the bounding box of the layer's points in world units, as the layer is
		/// turned; the layers of an object sit in its GameObject, which is moved and scaled.
		/// </summary>
		static string layer(draw2d d)
		{
			if (d == null)
				return "-";
			MeshFilter mf = d.GetComponent<MeshFilter>();
			int count = mf.mesh == null ? 0 : mf.mesh.geometries.Count;
			Transform t = d.transform, p = t.parent;
			float k = 1, px = 0, py = 0;
			if (p != null && p.gameObject.GetComponent<asiobj>() != null)
			{
				k = p.localScale.x;
				px = p.localPosition.x;
				py = p.localPosition.y;
			}
			float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
			if (count > 0)
				foreach (var g in mf.mesh.geometries)
					foreach (Vector2[] c in g.Contours)
						foreach (Vector2 v in c)
						{
							Vector3 r = t.localRotation * new Vector3(v.x, v.y, 0f);
							float x = px + k * (t.localPosition.x + r.x), y = py + k * (t.localPosition.y + r.y);
							x0 = Math.Min(x0, x);
							y0 = Math.Min(y0, y);
							x1 = Math.Max(x1, x);
							y1 = Math.Max(y1, y);
						}
			int labels = 0;
			for (int i = 0; i < t.childCount; i++)
				if (t.GetChild(i).gameObject.activeSelf && t.GetChild(i).gameObject.GetComponent<TMPro.TextMeshPro>() != null)
					labels++;
			string l = labels > 0 ? " +" + labels + " labels" : "";
			if (x0 > x1)
				return count + " shapes" + l;
			return string.Format(inv, "{0} shapes ({1:0.###},{2:0.###})-({3:0.###},{4:0.###}){5}", count, x0, y0, x1, y1, l);
		}
	}
}
