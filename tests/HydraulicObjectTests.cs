using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace asi.Tests
{
	public class HydraulicObjectTests
	{
		// What a layer cooked, in drawing units (y down): each shape's points and colour.
		static List<(Vector2[] p, Color c)> shapes(draw2d d)
		{
			return d.GetComponent<MeshFilter>().mesh.geometries.Select(g => (g.Contours.SelectMany(v => v).Select(v => new Vector2(v.x / draw2d.screencoef.x, -v.y / draw2d.screencoef.y)).ToArray(), g.Color)).ToList();
		}

		static string box(IEnumerable<Vector2> p)
		{
			return $"{(int)Math.Round(p.Min(v => v.x))},{(int)Math.Round(p.Min(v => v.y))},{(int)Math.Round(p.Max(v => v.x))},{(int)Math.Round(p.Max(v => v.y))}";
		}

		static int symbol(string s)
		{
			bool exist = false;
			uint pos = 0;
			int v = lorvenor.asi.ReadASISymbol(asiproperties.stocs(s, 512), ref exist, ref pos);
			Assert.True(exist, s);
			return v;
		}

		[Theory]
		[InlineData("alimhydr.aco", "asi_alimhydr", 0x80000000u, "20,40", "0,0,40,40")]
		[InlineData("exhausthydr.aco", "asi_alimexhydr", 0x80000001u, "20,0", "0,0,40,30")]
		[InlineData("hlinkh.aco", "asi_linkhhydr", 0x80000002u, "0,0 50,0", "0,0,50,0")]
		[InlineData("cylinderhydr.aco", "asi_cylhydr", 0xC0000004u, "10,40 90,40", "0,0,110,40")]
		public void EachHydraulicObjectOpensWithItsPointsCodeAndDrawing(string aco, string cls, uint code, string points, string drawn)
		{
			lorvenor.asi a = new lorvenor.asi();
			Designs.add(a, aco);
			a = Designs.open(a).main.asi;
			lorvenor.asi.asiobj o = a.asiobjs[0];
			Assert.Equal(cls, o.GetType().Name);
			object v = null;
			Assert.Equal(1, o.getproperties___(0x66778899, ref v));
			Assert.Equal(code, (uint)v);
			int[] n = new int[1], t = new int[2];
			decimal[] x = new decimal[2], y = new decimal[2];
			o.getconnexion___(ref n, ref t, ref x, ref y);
			Assert.Equal(points, string.Join(" ", Enumerable.Range(0, n[0]).Select(i => $"{x[i]},{y[i]}")));
			Assert.All(t.Take(n[0]), k => Assert.Equal(3, k));
			Assert.Equal(drawn, box(shapes(o.d2ddrawstatic).SelectMany(s => s.p)));
			// Saving marshals the object's data block.
			Assert.NotEmpty(a.save());
		}

		// The engine's init record of kind k for object obj in an init packet: its point count and
		// parameters.
		static (int n, double[] p) record(byte[] b, int obj, int k)
		{
			Assert.Equal(0x1111AACCu, BitConverter.ToUInt32(b, 0));
			int at = 20;
			for (int r = 0; r < BitConverter.ToInt32(b, 16); r++)
			{
				int n = BitConverter.ToInt32(b, at + 16), m = BitConverter.ToInt32(b, at + 20 + 8 * n);
				double[] p = Enumerable.Range(0, m).Select(i => BitConverter.ToDouble(b, at + 24 + 8 * n + 8 * i)).ToArray();
				if (BitConverter.ToInt32(b, at + 4) == k && BitConverter.ToInt32(b, at + 8) == obj) return (n, p);
				at += 24 + 8 * n + 8 * m;
			}
			throw new Exception("no record for object " + obj);
		}

		[Theory]
		[InlineData(0u, 2)]
		[InlineData(1u, 1)]
		public void CylinderRodAndSensorsFollowTheEngineAnswer(uint model, int ports)
		{
			// The pipe's point 0 on the cylinder's port 0.
			lorvenor.asi a = new lorvenor.asi();
			Designs.add(a, "cylinderhydr.aco");
			Designs.add(a, "hlinkh.aco", 1, 4);
			Designs.add(a, "alimhydr.aco");
			a = Designs.open(a).main.asi;
			lorvenor.asi.asiobj cyl = a.asiobjs[0], pipe = a.asiobjs[1];
			// The panel: symbols written into getD() by name, the model from the model strip.
			object d = cyl.getD();
			foreach (string f in new[] { "capteurminisymbol___", "capteurmaxisymbol___", "possymbol___" })
				d.GetType().GetField(f).SetValue(d, asiproperties.stocs("HYDR" + f, 512));
			d.GetType().GetField("storke___").SetValue(d, 300.0);
			d.GetType().GetField("initialpos___").SetValue(d, 25.0);
			// Model 0 is the default: choosing it again changes nothing.
			cyl.setconf___(model, d);
			Assert.Equal(model == 0 ? 0 : 2, cyl.setconf___(0xffffffff, d));
			Assert.Equal(0, cyl.setconf___(0xffffffff, d));

			a.gotorunmode();
			(int n, double[] p) = record(lorvenor.asi.toyengine, 0, 4);
			Assert.Equal(ports, n);
			Assert.Equal(new[] { 300.0, 50, 25, 0, ports, 0.25, 0.25 }, p);
			// The pump's source: max pressure (0x500), then flow (0x400) in m3/min.
			Assert.Equal(new[] { 1.0, 0.01 }, record(lorvenor.asi.toyengine, 2, 0).p);

			// The engine takes the init and answers: rod at the extended end and moving, port 0
			// pressurised through the pipe, and a change that asks for a re-init.
			lorvenor.asi.toyengine = null;
			lorvenor.asi.fromyengine = Designs.answer(1, (0, new[] { 1.0, 0.5 }), (1, new[] { 0.01, 0.9, 0.9 }));
			Assert.True(a.run());
			Assert.Equal((0, 1, 100), (symbol("HYDRcapteurminisymbol___"), symbol("HYDRcapteurmaxisymbol___"), symbol("HYDRpossymbol___")));
			Assert.Equal(2, BitConverter.ToInt32(lorvenor.asi.toyengine, 12));
			Assert.Equal(1.0, record(lorvenor.asi.toyengine, 0, 4).p[6]);

			// The run drawing: the rod end at 90 + 100, rod and port 0 lit, the pipe lit.
			a.loop(0, 0, false, false);
			var run = shapes(cyl.d2dvisudrawstatic);
			Assert.Equal(190, Math.Round(run.SelectMany(s => s.p).Max(v => v.x)));
			Assert.Contains(run, s => s.c.r == 1 && s.p.All(v => Math.Round(v.x) == 10 && v.y >= 30));
			Assert.Contains(run, s => s.c.r == 1 && Math.Round(s.p.Max(v => v.x)) == 190);
			Assert.All(shapes(pipe.d2dvisudrawstatic), s => Assert.Equal(1, s.c.r));
			// The pipe's arrow shows, turned about Y and moved back by the pipe's width.
			Assert.True(pipe.d2dvisudrawdynamic.gameObject.activeSelf);
			Assert.Equal(50, Math.Round(pipe.d2dvisudrawdynamic.transform.localPosition.x / draw2d.screencoef.x));

			// Back along the stroke, as the engine's later answers hand it in.
			double[] pin = new double[128], pout = new double[128];
			int[] w = new int[128];
			foreach ((float pos, int mini, int maxi, int pc) in new[] { (0.5f, 0, 0, 50), (0f, 1, 0, 0) })
			{
				Assert.Equal(1, cyl.setproperties___(0x66000000, pos));
				cyl.run___(1, ref pin, ref pout, ref w);
				Assert.Equal((mini, maxi, pc), (symbol("HYDRcapteurminisymbol___"), symbol("HYDRcapteurmaxisymbol___"), symbol("HYDRpossymbol___")));
			}
		}

		// A pipe, or the horizontal wire that draws its arrow the same way, in each rotation.
		[Theory]
		[InlineData("hlinkh.aco", 0.01)]
		[InlineData("ehlink.aco", -0.01)]
		public void ALinksArrowSitsOnItAtEveryRunAndInEveryRotation(string aco, double flow)
		{
			lorvenor.asi d = new lorvenor.asi();
			for (int r = 0; r < 4; r++)
				Designs.add(d, aco, 10 * r, 10, r);
			player.Scene s = Designs.open(d);
			lorvenor.asi a = s.main.asi;
			for (int run = 0; run < 2; run++)
			{
				Designs.click("run");
				// Each link lit, its flow of the sign that turns the arrow half a turn across it.
				byte[] answer = Designs.answer(0, Enumerable.Range(0, 4).Select(o => (o, new[] { flow, 0.9, 0.9 })).ToArray());
				lorvenor.asi.toyengine = lorvenor.asi.toyengine_e = null;
				if (flow > 0)
					(lorvenor.asi.fromyengine, lorvenor.asi.fromyenginepos) = (answer, 0);
				else
					(lorvenor.asi.fromyengine_e, lorvenor.asi.fromyenginepos_e) = (answer, 0);
				System.Threading.Thread.Sleep(60);
				Assert.True(a.run());
				a.loop(0, 0, false, false);
				foreach (lorvenor.asi.asiobj o in a.asiobjs)
				{
					// In drawing units of the object, as the arrow's layer is turned and moved.
					Transform t = o.d2dvisudrawdynamic.transform;
					var arrow = o.d2dvisudrawdynamic.GetComponent<MeshFilter>().mesh.geometries.SelectMany(g => g.Contours).SelectMany(c => c).Select(v => t.localRotation * new Vector3(v.x, v.y, 0)).Select(v =>
						new Vector2((v.x + t.localPosition.x) / draw2d.screencoef.x, -(v.y + t.localPosition.y) / draw2d.screencoef.y)).ToList();
					var pipe = shapes(o.d2ddrawstatic).SelectMany(q => q.p).ToList();
					Assert.NotEmpty(arrow);
					Assert.All(arrow, v =>
					{
						Assert.InRange(v.x, pipe.Min(p => p.x) - 5.01, pipe.Max(p => p.x) + 5.01);
						Assert.InRange(v.y, pipe.Min(p => p.y) - 5.01, pipe.Max(p => p.y) + 5.01);
					});
				}
				Designs.click("stop");
			}
		}
	}
}
