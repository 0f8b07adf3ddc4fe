using System;
using System.Collections.Generic;
using player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace asi.Tests
{
	/// <summary>
	/// What the tests share: designs made of library objects as the program adds them, opened in
	/// the player's scene, the engine's answers handed in, and the clicks a user gives.
	/// </summary>
	internal static class Designs
	{
		/// <summary>
		/// A temporary file holding the saved text of one object of the library, as AddObject reads it,
		/// with the lines more before its end.
		/// </summary>
		public static string oneobject(string aco, string more = "")
		{
			string p = System.IO.Path.GetTempFileName();
			System.IO.File.WriteAllText(p, "//ASIITEM:BEGINOBJECT___0\n//ASIITEM___0:ACO=" + aco + "\n" + more + "//ASIITEM:ENDOBJECT___0\n");
			return p;
		}

		/// <summary>
		/// Adds the library object aco to a at grid (x, y), turned rot quarter turns; gives its index.
		/// </summary>
		public static int add(lorvenor.asi a, string aco, int x = 0, int y = 0, int rot = 0, string more = "")
		{
			string p = oneobject(aco, more);
			byte[] none = null;
			uint[] num = new uint[128];
			uint n = 0;
			Assert.True(a.AddObject(p, ref none, ref num, ref n, false, false));
			System.IO.File.Delete(p);
			int o = a.GetObjectNumber() - 1;
			a.SetObjectPos((uint)o, x, y, rot);
			return o;
		}

		/// <summary>
		/// The design as the file browser stores a save.
		/// </summary>
		public static byte[] stored(lorvenor.asi a) => CompressString.StringCompressor.Compress(a.save());

		/// <summary>
		/// The player's scene started, the design opened by mainasi2 and its first frame drawn.
		/// Opening moves a design so its lowest x and y are 0, into a new diagram: s.main.asi.
		/// </summary>
		public static Scene open(lorvenor.asi a, string endpoint = null)
		{
			Scene s = Scene.Build(endpoint);
			s.Frame(2);
			Assert.True(s.main.open(stored(a)));
			s.Frame();
			return s;
		}

		/// <summary>
		/// A run answer (0x2222AB11) as the engine appends it, 50 ms on: the change flag (1 asks for a
		/// re-init), then each object's values.
		/// </summary>
		public static byte[] answer(int changed, params (int obj, double[] v)[] recs)
		{
			List<byte> b = new List<byte>();
			b.AddRange(BitConverter.GetBytes(0x2222AB11u));
			b.AddRange(BitConverter.GetBytes(0));
			b.AddRange(BitConverter.GetBytes(0));
			b.AddRange(BitConverter.GetBytes(changed));
			b.AddRange(BitConverter.GetBytes(0.05));
			b.AddRange(BitConverter.GetBytes(0));
			b.AddRange(BitConverter.GetBytes(recs.Length));
			foreach (var r in recs)
			{
				b.AddRange(BitConverter.GetBytes(0));
				b.AddRange(BitConverter.GetBytes(r.obj));
				b.AddRange(BitConverter.GetBytes(r.v.Length));
				foreach (double d in r.v) b.AddRange(BitConverter.GetBytes(d));
			}
			byte[] a = b.ToArray();
			BitConverter.GetBytes(a.Length).CopyTo(a, 4);
			return a;
		}

		// At zoom 1 and orgpos 0 a drawing unit is a pixel from the centre of the 1920x1080 screen.
		public static void at(float u, float v) => Input.mousePosition = new Vector3(960 + u, 540 - v, 0);

		public static void button(Scene s, int b, bool down)
		{
			Input.SetMouseButton(b, down);
			s.Frame();
		}

		public static void click(Scene s, float u, float v)
		{
			at(u, v);
			button(s, 0, true);
			button(s, 0, false);
		}

		public static void click(string name) => Scene.Find(name).GetComponent<Button>().onClick.Invoke();
	}
}
