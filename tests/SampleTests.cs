using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using player;
using UnityEngine;
using Xunit;

namespace asi.Tests
{
	/// <summary>
	/// The designs of samples/, opened as the program opens a stored file: each object drawn in its
	/// own layer at its place, and its connection points meeting as the sample's circuit needs.
	/// </summary>
	public class SampleTests
	{
		public static string sample(string name)
		{
			var d = new DirectoryInfo(AppContext.BaseDirectory);
			while (!System.IO.File.Exists(Path.Combine(d.FullName, "asi.sln")))
				d = d.Parent;
			return Path.Combine(d.FullName, "samples", name);
		}

		static readonly MethodInfo matrixpoints = typeof(lorvenor.asi).GetMethod("getmatrixconnexions", BindingFlags.NonPublic | BindingFlags.Instance);

		// The grid points the engine's init gives object i, with their technology.
		static (int t, int x, int y)[] points(lorvenor.asi a, int i)
		{
			object[] p = { (uint)i, 0u, new decimal[256], new decimal[256], new int[256] };
			matrixpoints.Invoke(a, p);
			return Enumerable.Range(0, (int)(uint)p[1]).Select(k => (((int[])p[4])[k], (int)((decimal[])p[2])[k], (int)((decimal[])p[3])[k])).ToArray();
		}

		// Class, symbol (for the valve: its drive kinds, side 1/side 2, then the symbol its side 1
		// follows, if any) and, for a contact, its model.
		static string part(lorvenor.asi.asiobj o)
		{
			object v = null;
			string s = o.GetType().Name;
			if (o is asi_valvehydr h)
				return s + ":" + h.D.drive1___ + "/" + h.D.drive2___ + (h.D.drive1elecmecsymbol___[0] != 0 ? ":" + lorvenor.asi.asiobj.tostr(h.D.drive1elecmecsymbol___) : "");
			if (o.getproperties___(0x500, ref v) == 1 && v is char[] c)
				s += ":" + lorvenor.asi.asiobj.tostr(c);
			if (o is asi_contact && o.getproperties___(0x50000000, ref v) == 1)
				s += ":" + v;
			return s;
		}

		/// <summary>
		/// parts: the objects other than wires and pipes; nets: which of their points ("part.point")
		/// the wires and pipes join. Contact model 4 is a pushbutton, 0 a relay contact following the
		/// coil of its symbol; valve drive 17 is a lever, 10 follows a symbol, 1 a spring; valve ports
		/// are P, T, A, B; cylinder ports cap side, rod side.
		/// </summary>
		[Theory]
		[InlineData("relay.asi", "asi_alim24v asi_alim0v asi_contact:S1:4 asi_contact:K1:0 asi_coil:K1", "0.0 2.0 3.0|1.0 4.1|2.1 3.1 4.0")]
		[InlineData("hydraulic.asi", "asi_alimhydr asi_alimexhydr asi_valvehydr:17/17 asi_cylhydr", "0.0 2.0|1.0 2.1|2.2 3.0|2.3 3.1")]
		[InlineData("relayvalve.asi", "asi_alim24v asi_alim0v asi_contact:S1:4 asi_contact:K1:0 asi_coil:K1 asi_alimhydr asi_alimexhydr asi_valvehydr:10/1:K1 asi_cylhydr",
			"0.0 2.0 3.0|1.0 4.1|2.1 3.1 4.0|5.0 7.0|6.0 7.1|7.2 8.0|7.3 8.1")]
		public void OpeningASampleDrawsEachObjectAtItsPlaceWithItsPointsJoined(string file, string parts, string nets)
		{
			Scene s = Scene.Build(null);
			s.Frame(2);
			Assert.True(mainasi2.current.open(System.IO.File.ReadAllBytes(sample(file))));
			s.Frame();
			lorvenor.asi a = mainasi2.current.asi;
			var all = Enumerable.Range(0, a.GetObjectNumber()).Select(i => points(a, i)).ToArray();
			var root = new Dictionary<(int, int, int), (int, int, int)>();
			(int, int, int) find((int, int, int) p) => root.TryGetValue(p, out var r) && r != p ? find(r) : p;
			var named = new List<string>();
			var at = new List<string>();
			for (int i = 0; i < all.Length; i++)
			{
				lorvenor.asi.asiobj o = a.asiobjs[i];
				Assert.Same(o.linkedo, o.d2ddrawstatic.transform.parent.gameObject);
				// Drawn at its place: each of its points is a corner of what its static layer holds.
				Transform g = o.linkedo.transform;
				var drawn = o.d2ddrawstatic.GetComponent<MeshFilter>().mesh.geometries.SelectMany(c => c.Contours).SelectMany(c => c)
					.Select(v => new Vector2((g.localPosition.x + g.localScale.x * v.x) / (10 * draw2d.screencoef.x), -(g.localPosition.y + g.localScale.y * v.y) / (10 * draw2d.screencoef.y))).ToList();
				foreach (var p in all[i])
				{
					Assert.Contains(drawn, v => Math.Abs(v.x - p.x) + Math.Abs(v.y - p.y) < 0.06);
					// Every point meets a point of another object.
					Assert.Contains(Enumerable.Range(0, all.Length), j => j != i && all[j].Contains(p));
				}
				if (o.GetType().Name.StartsWith("asi_link"))
					root[find(all[i][0])] = find(all[i][1]);
				else
				{
					at.AddRange(all[i].Select((p, k) => named.Count + "." + k));
					named.Add(part(o));
				}
			}
			Assert.Equal(parts, string.Join(" ", named));
			var byname = all.Where((p, i) => !a.asiobjs[i].GetType().Name.StartsWith("asi_link")).SelectMany(p => p).ToArray();
			Assert.Equal(nets, string.Join("|", at.Select((n, k) => (n, net: find(byname[k]))).GroupBy(q => q.net).Select(q => string.Join(" ", q.Select(e => e.n)))));
		}

		/// <summary>
		/// The hydraulic sample is worked by hand: in run mode a press on its valve's left lever
		/// (drawing units 40, 130 as opened) moves the spool to side 1 and the cylinder out to its end;
		/// a press on the right lever (210, 130) brings it back.
		/// </summary>
		static Scene running(string name)
		{
			Scene s = Scene.Build(null);
			s.Frame(2);
			Assert.True(s.main.open(System.IO.File.ReadAllBytes(sample(name))));
			Designs.click("run");
			s.Frame(10);
			return s;
		}

		[Fact]
		public void InRunModeAPressOnALeverOfTheHydraulicSampleMovesItsCylinderOutAndBack()
		{
			Scene s = running("hydraulic.asi");
			lorvenor.asi.asiobj cyl = s.main.asi.asiobjs[3];
			double pos()
			{
				object v = null;
				cyl.getproperties___(0x66000000, ref v);
				return (double)v;
			}
			Assert.Equal(0.0, pos());
			foreach (var (u, end) in new[] { (40, 1.0), (210, 0.0) })
			{
				Designs.click(s, u, 130);
				for (int i = 0; i < 600 && pos() != end; i++)
					s.Frame();
				Assert.Equal(end, pos());
			}
		}

		// The valve selected by a press on its body, a press held on its left lever while the cursor
		// goes 10 units on moves nothing: the drag threshold counts from the lever, so a drag only
		// starts there.
		[Fact]
		public void InRunModeAPressHeldOnALeverDragsNothing()
		{
			Scene s = running("hydraulic.asi");
			Designs.click(s, 120, 130);
			Designs.at(40, 130);
			Designs.button(s, 0, true);
			s.Frame();
			Designs.at(50, 130);
			s.Frame();
			Designs.button(s, 0, false);
			int x = 0, y = 0, r = 0;
			s.main.asi.GetObjectPos(2, ref x, ref y, ref r);
			Assert.Equal((0, 10), (x, y));
		}
	}
}
