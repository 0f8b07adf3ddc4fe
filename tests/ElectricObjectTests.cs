/*
 * Checks that each electric part placed in a design opens, draws inside its box, and hands the
 * engine its kind and points in both rotations. It also checks that a motor's model sets how many
 * terminals it reports, and that a contact links the terminals its written state joins. The last
 * two tests check that wire colours and engine answers show in the run layers. The records helper
 * parses the init packet left in lorvenor.asi.toyengine_e once gotorunmode has run. The shapes
 * helper turns a layer's mesh back into absolute drawing units so points can be compared with each
 * part's box and connection points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace asi.Tests
{
	public class ElectricObjectTests
	{
		// The element records of the electric init packet: kind, object index, points (x, y, ...), parameters.
		static List<(uint kind, uint obj, int[] pts, double[] prm)> records(byte[] b)
		{
			// The record count sits at byte 16 and records start at byte 20. Each record has a
			// 20-byte header with kind at +4, object at +8 and point count at +16, then 2·n int32
			// coordinates, a uint32 parameter count and that many doubles. One point with no
			// parameters takes 20 + 8 + 4 = 32 bytes.
			var r = new List<(uint, uint, int[], double[])>();
			int at = 20;
			for (uint k = BitConverter.ToUInt32(b, 16); k > 0; k--)
			{
				uint kind = BitConverter.ToUInt32(b, at + 4), obj = BitConverter.ToUInt32(b, at + 8);
				int[] pts = new int[2 * BitConverter.ToUInt32(b, at + 16)];
				at += 20;
				for (int i = 0; i < pts.Length; i++, at += 4) pts[i] = BitConverter.ToInt32(b, at);
				double[] prm = new double[BitConverter.ToUInt32(b, at)];
				at += 4;
				for (int i = 0; i < prm.Length; i++, at += 8) prm[i] = BitConverter.ToDouble(b, at);
				r.Add((kind, obj, pts, prm));
			}
			// Landing exactly on the buffer's end proves the counts and the record layout agree,
			// with no bytes left over.
			Assert.Equal(b.Length, at);
			return r;
		}

		// What a layer cooked, in absolute drawing units (y down), and its text labels.
		static List<Vector2[]> shapes(draw2d d, out List<string> texts)
		{
			// Mesh points are relative to the parent's local position. Adding it, dividing by
			// screencoef and negating y gives drawing units with y pointing down.
			Vector3 o = d.transform.parent.localPosition;
			// Labels come from the layer's children in child order, one TextMeshPro each.
			texts = Enumerable.Range(0, d.transform.childCount).Select(i => d.transform.GetChild(i).gameObject.GetComponent<TextMeshPro>().text).ToList();
			return d.GetComponent<MeshFilter>().mesh.geometries.SelectMany(g => g.Contours).Select(c => c.Select(p =>
				new Vector2((o.x + p.x) / draw2d.screencoef.x, -(o.y + p.y) / draw2d.screencoef.y)).ToArray()).ToList();
		}

		static (byte, byte, byte) rgb(Color c)
		{
			// Converting to Color32 quantises each channel to a byte, so colours can be compared
			// exactly as 0–255 triples.
			Color32 k = c;
			return (k.r, k.g, k.b);
		}

		[Fact]
		public void EachElectricObjectOpensDrawsAndGivesTheEngineItsTypeAndPoints()
		{
			// A code of 0 marks static.aco, which gives the engine no record. The w and h values
			// are the unrotated box in drawing units, and pts are connection points local to that
			// box.
			var parts = new (string aco, uint code, uint kind, int w, int h, int[] pts, string label)[]
			{
				("alim0v.aco", 0x80000000, 0, 20, 30, new[] { 10, 30 }, "0V"),
				("alim24v.aco", 0x80000001, 0, 20, 30, new[] { 10, 30 }, "24V"),
				("aliml1.aco", 0x80000004, 1, 20, 30, new[] { 10, 30 }, "L1"),
				("aliml2.aco", 0x80000005, 1, 20, 30, new[] { 10, 30 }, "L2"),
				("aliml3.aco", 0x80000006, 1, 20, 30, new[] { 10, 30 }, "L3"),
				("ehlink.aco", 0x8000000A, 3, 50, 10, new[] { 0, 0, 50, 0 }, null),
				("mot.aco", 0x80000010, 8, 60, 60, new[] { 10, 0, 30, 0, 50, 0 }, "M"),
				("static.aco", 0, 0, 100, 50, new int[0], null),
			};
			lorvenor.asi a = null;
			// The design is rebuilt and reopened for rotation 0 and then rotation 1. The variable
			// a keeps the last one for the frame check after the loop.
			for (int rot = 0; rot < 2; rot++)
			{
				// Opening moves the row at grid y 5 to y 0.
				lorvenor.asi d = new lorvenor.asi();
				for (int i = 0; i < parts.Length; i++)
					Designs.add(d, parts[i].aco, 12 * i, 5, rot);
				a = Designs.open(d).main.asi;
				Assert.Equal(typeof(lorvenor.asi).Assembly.GetType("asi_dummy"), a.asiobjs[7].GetType());
				Assert.True(a.gotorunmode());
				// The packet is read while running, before gotorunmode is stopped.
				var recs = records(lorvenor.asi.toyengine_e);
				a.gotostopmode();
				// Seven records: one for each part whose code is not 0.
				Assert.Equal(7, recs.Count);
				for (int i = 0; i < parts.Length; i++)
				{
					var p = parts[i];
					object v = null;
					Assert.Equal(0, a.asiobjs[i].getproperties___(0x66778899, ref v));
					Assert.Equal(p.code != 0 ? 1 : 0, a.asiobjs[i].getproperties___(0x55667788, ref v));
					// A quarter turn maps local (u, v) to (h - v, u) and swaps the box's sides.
					int x0 = 120 * i, y0 = 0, bw = rot == 0 ? p.w : p.h, bh = rot == 0 ? p.h : p.w;
					int[] at = new int[p.pts.Length];
					for (int k = 0; k < at.Length; k += 2)
					{
						at[k] = x0 + (rot == 0 ? p.pts[k] : p.h - p.pts[k + 1]);
						at[k + 1] = y0 + (rot == 0 ? p.pts[k + 1] : p.pts[k]);
					}
					if (p.code != 0)
					{
						var r = recs.Single(q => q.obj == i);
						Assert.Equal(p.code, (uint)v);
						Assert.Equal(p.kind, r.kind);
						// The engine gets grid units, which is the drawing position
						// integer-divided by 10. The alim point (10, 30) at part 0 becomes (1, 3).
						Assert.Equal(at.Select(c => c / 10), r.pts);
					}
					var drawn = shapes(a.asiobjs[i].d2ddrawstatic, out List<string> texts);
					Assert.NotEmpty(drawn);
					// The 0.6 margin tolerates rounding and line width on the box edges.
					Assert.All(drawn.SelectMany(c => c), q => Assert.True(q.x > x0 - 0.6 && q.x < x0 + bw + 0.6 && q.y > y0 - 0.6 && q.y < y0 + bh + 0.6, p.aco + " draws " + q.x + "," + q.y));
					for (int k = 0; k < at.Length; k += 2)
						Assert.Contains(drawn, c => Math.Abs(c[^1].x - at[k]) + Math.Abs(c[^1].y - at[k + 1]) < 0.01 || Math.Abs(c[0].x - at[k]) + Math.Abs(c[0].y - at[k + 1]) < 0.01);
					if (p.label != null) Assert.Contains(p.label, texts);
				}
			}
			// The turned frame fills its 50 x 100 box (Rectangle_ keeps the far edges one unit in).
			var frame = shapes(a.asiobjs[7].d2ddrawstatic, out _).SelectMany(c => c).ToList();
			// For part 7, x0 = 120·7 = 840, so the x span 841–890 lies inside its turned 50-wide
			// box.
			Assert.Equal((841f, 890f, 0f, 99f), (frame.Min(q => q.x), frame.Max(q => q.x), frame.Min(q => q.y), frame.Max(q => q.y)));
		}

		[Theory]
		[InlineData(0, 3)]
		[InlineData(1, 2)]
		[InlineData(2, 6)]
		public void MotorModelGivesTheEngineItsTerminals(int model, int n)
		{
			lorvenor.asi a = new lorvenor.asi();
			Designs.add(a, "mot.aco");
			// The model sits in the object's private D field and is written by reflection. This
			// has to happen before gotorunmode, which builds the packet.
			object d = a.asiobjs[0].GetType().GetField("D", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(a.asiobjs[0]);
			d.GetType().GetField("model___").SetValue(d, model);
			a.gotorunmode();
			var r = Assert.Single(records(lorvenor.asi.toyengine_e));
			Assert.Equal((8u, n), (r.kind, r.pts.Length / 2));
			// The first parameter echoes the model that was set.
			Assert.Equal(new double[] { model, 1500, 100 }, r.prm);
			uint w = 0, h = 0;
			// The height is in drawing units, and h / 10 gives the bottom edge in grid units for
			// the terminal check.
			a.GetObjectSize(0, ref w, ref h);
			// Each terminal on its own grid point, on the top edge or (second row) the bottom one.
			Assert.Equal(n, r.pts.Chunk(2).Select(c => (c[0], c[1])).Distinct().Count());
			Assert.All(r.pts.Chunk(2), c => Assert.Contains(c[1], new[] { 0, (int)h / 10 }));
		}

		// The state the host writes asks for a redraw at once; 43 is a changeover like 12, and a
		// three-position changeover in position 1 joins its common 0 with 2 from either end.
		[Theory]
		[InlineData(43, 0u, 2u), InlineData(13, 0u, 2u), InlineData(13, 2u, 0u)]
		public void AContactTakesTheStateWrittenAndLinksTheTerminalsItJoins(int model, uint from, uint to)
		{
			lorvenor.asi a = new lorvenor.asi();
			lorvenor.asi.asiobj o = a.asiobjs[Designs.add(a, "contact.aco")];
			object d = o.GetType().GetField("D", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
			d.GetType().GetField("model___").SetValue(d, model);
			o.setproperties___(0x4FFFFFFF, 0);
			o.setproperties___(0x50000000, 1);
			object redraw = null;
			o.getproperties___(0x4FFFFFFF, ref redraw);
			Assert.Equal(15, (int)redraw);
			uint[] list = new uint[4];
			// The return value is the number of linked terminals, and only list[0] is checked.
			Assert.Equal(1, o.getlinkedconnexion___(from, ref list));
			Assert.Equal(to, list[0]);
		}

		[Fact]
		public void AVerticalWireShowsItsStateInItsCustomColour()
		{
			lorvenor.asi d = new lorvenor.asi();
			Designs.add(d, "evlink.aco");
			// Properties 10 and 12 are set on the design before opening, so they are carried into
			// the opened copy a.
			d.asiobjs[0].setproperties___(10, 1);
			d.asiobjs[0].setproperties___(12, 0x00FF00);
			lorvenor.asi a = Designs.open(d).main.asi;
			a.gotorunmode();
			a.asiobjs[0].setproperties___(0x50000000, 1);
			// One loop pass redraws the run layers with the new state.
			a.loop(0, 0, false, false);
			Assert.All(a.asiobjs[0].d2dvisudrawstatic.GetComponent<MeshFilter>().mesh.geometries, g => Assert.Equal(((byte)0, byte.MaxValue, (byte)0), rgb(g.Color)));
		}

		[Fact]
		public void EngineAnswersShowInTheRunLayers()
		{
			lorvenor.asi d = new lorvenor.asi();
			Designs.add(d, "alim24v.aco", 0, 0);
			Designs.add(d, "ehlink.aco", 10, 0);
			Designs.add(d, "mot.aco", 20, 0);
			lorvenor.asi a = Designs.open(d).main.asi;
			a.gotorunmode();
			// The outgoing packet is cleared, and a canned answer is placed at read position 0 for
			// run to consume.
			lorvenor.asi.toyengine_e = null;
			lorvenor.asi.fromyengine_e = Designs.answer(0, (0, new[] { 1, 2.0, 24 }), (1, new[] { 2.0, 24, 24 }), (2, new[] { 150, 2.0 }));
			lorvenor.asi.fromyenginepos_e = 0;
			Assert.True(a.run());
			a.loop(0, 0, false, false);
			var red = (byte.MaxValue, (byte)0, (byte)0);
			for (int i = 0; i < 3; i++)
				Assert.All(a.asiobjs[i].d2dvisudrawstatic.GetComponent<MeshFilter>().mesh.geometries, g => Assert.Equal(red, rgb(g.Color)));
			shapes(a.asiobjs[0].d2dvisudrawstatic, out List<string> texts);
			Assert.Contains("2A", texts);
			shapes(a.asiobjs[2].d2dvisudrawstatic, out texts);
			Assert.Equal(new[] { "n=1500", "I=2A" }, texts);
			// The rotor bar, across the circle.
			var bar = Assert.Single(shapes(a.asiobjs[2].d2dvisudrawdynamic, out _));
			// The bar's end-to-end length is 40 drawing units, compared to 0 decimal places.
			Assert.Equal(40, Math.Sqrt(Math.Pow(bar[0].x - bar[^1].x, 2) + Math.Pow(bar[0].y - bar[^1].y, 2)), 0);
			// An over-current makes the supply flash orange, then it is back to its state colour.
			System.Threading.Thread.Sleep(60);
			// Meanwhile the motor only leaks: it shows n=0 and stands, in blue.
			lorvenor.asi.fromyengine_e = Designs.answer(0, (0, new[] { 1, 1e8, 24 }), (2, new[] { 1e-12, 1e-10 }));
			lorvenor.asi.fromyenginepos_e = 0;
			Assert.True(a.run());
			a.loop(0, 0, false, false);
			// The first loop after the second answer shows orange (255, 128, 0), and the next loop
			// shows red again.
			Assert.All(a.asiobjs[0].d2dvisudrawstatic.GetComponent<MeshFilter>().mesh.geometries, g => Assert.Equal(((byte)255, (byte)128, (byte)0), rgb(g.Color)));
			a.loop(0, 0, false, false);
			Assert.All(a.asiobjs[0].d2dvisudrawstatic.GetComponent<MeshFilter>().mesh.geometries, g => Assert.Equal(red, rgb(g.Color)));
			shapes(a.asiobjs[2].d2dvisudrawstatic, out texts);
			// Only the last two labels are compared.
			Assert.Equal(new[] { "n=0", "I=0A" }, texts.TakeLast(2));
			Assert.All(a.asiobjs[2].d2dvisudrawstatic.GetComponent<MeshFilter>().mesh.geometries, g => Assert.Equal(((byte)0, (byte)0, byte.MaxValue), rgb(g.Color)));
		}
	}
}
