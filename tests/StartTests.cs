using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace asi.Tests
{
	/// <summary>
	/// The start as the player runs it: the scene built, mainasi2 joining the diagram to its
	/// GameObjects, frames and input through the Unity stand-in (which is global, hence one
	/// collection).
	/// </summary>
	[Collection("StandInPlayer")]
	public class StartTests
	{
		/// <summary>
		/// Coil at grid (0,0), contact at (20,0), vertical link at (10,10). Opening moves a design so
		/// its lowest x and y are 0, so these stay put.
		/// </summary>
		static lorvenor.asi design()
		{
			lorvenor.asi a = new lorvenor.asi();
			Designs.add(a, "coil.aco", 0, 0);
			Designs.add(a, "contact.aco", 20, 0);
			Designs.add(a, "evlink.aco", 10, 10);
			return a;
		}

		static Scene start() => Designs.open(design(), "http://127.0.0.1:9/");

		/// <summary>
		/// A nonzero value of property 2 is read as selected.
		/// </summary>
		static bool[] selected(Scene s) => s.main.asi.asiobjs.Select(o => { object v = 0; o.getproperties___(2, ref v); return (uint)v != 0; }).ToArray();

		static (int, int)[] places(Scene s) => Enumerable.Range(0, s.main.asi.GetObjectNumber()).Select(i => { int x = 0, y = 0, r = 0; s.main.asi.GetObjectPos(i, ref x, ref y, ref r); return (x, y); }).ToArray();

		/// <summary>
		/// Scene units: grid x * 10 * screencoef.x, with y negated, as the loop below checks.
		/// </summary>
		static Vector3 placed(Scene s, int n) => s.main.asi.asiobjs[n].linkedo.transform.localPosition;

		[Fact]
		public void StartDrawsTheAxesAndTheFrameRate()
		{
			Scene s = Scene.Build(null);
			s.Frame(3);
			Assert.Equal(2, s.axes.GetComponent<MeshFilter>().mesh.geometries.Count);
			Assert.True(int.Parse(s.fps.fpsText.text) > 0);
		}

		[Fact]
		public void ALoadedDesignIsDrawnObjectByObjectAtItsPlaceAndOtherBytesChangeNothing()
		{
			Scene s = Scene.Build("http://127.0.0.1:9/");
			s.Frame(2);
			// Stored bytes are handed over at phase 2, and two frames later loading has taken them
			// and set the phase back to 0.
			s.files.data = Designs.stored(design());
			s.files.phase = 2;
			s.Frame(2);
			lorvenor.asi a = s.main.asi;
			Assert.Equal(0, s.files.phase);
			Assert.Equal(new[] { "asi_coil", "asi_contact", "asi_linkvelec" }, a.asiobjs.Select(o => o.GetType().Name));
			Assert.Equal(new[] { (0, 0), (20, 0), (10, 10) }, places(s));
			float k = draw2d.screencoef.x;
			for (int i = 0; i < 3; i++)
			{
				lorvenor.asi.asiobj o = a.asiobjs[i];
				Assert.Same(o.linkedo, o.d2ddrawstatic.transform.parent.gameObject);
				// For example, the contact at grid (20,0) sits at x = 200 * k, and the link at
				// (10,10) sits at y = -100 * k.
				Assert.Equal(places(s)[i].Item1 * 10 * k, placed(s, i).x, 4);
				Assert.Equal(-places(s)[i].Item2 * 10 * k, placed(s, i).y, 4);
				uint w = 0, h = 0;
				a.GetObjectSize(i, ref w, ref h);
				var shapes = o.d2ddrawstatic.GetComponent<MeshFilter>().mesh.geometries;
				Assert.NotEmpty(shapes);
				foreach (Vector2 p in shapes.SelectMany(g => g.Contours).SelectMany(c => c))
				{
					// Each contour point of the static layer stays within the object's size in
					// grid units plus one unit, times k; y runs downward, so its range is
					// negative.
					Assert.InRange(p.x, -k, (w + 1) * k);
					Assert.InRange(p.y, -(h + 1) * k, k);
				}
			}
			// Neither raw bytes nor compressed bytes that are not a design open, and the diagram
			// already open stays.
			Assert.False(s.main.open(new byte[] { 1, 2, 3 }));
			Assert.False(s.main.open(CompressString.StringCompressor.Compress(new byte[] { 65, 66, 10 })));
			Assert.Same(a, s.main.asi);
		}

		[Fact]
		public void ClickShiftClickBandAndDragSelectAndMoveByWholeGridUnits()
		{
			Scene s = start();
			// Drawing units are ten per grid unit, so (35,35) falls on the coil and (235,20) on
			// the contact.
			Designs.click(s, 35, 35);
			Assert.Equal(new[] { true, false, false }, selected(s));
			Input.SetKey(KeyCode.LeftShift, true);
			Designs.click(s, 235, 20);
			Input.SetKey(KeyCode.LeftShift, false);
			Assert.Equal(new[] { true, true, false }, selected(s));

			// A band from (90,-30) to (290,160) without Shift replaces the selection with the
			// contact and the link, so the coil is dropped.
			Designs.at(90, -30);
			Designs.button(s, 0, true);
			Designs.at(100, -20);
			s.Frame();
			Designs.at(290, 160);
			s.Frame();
			Designs.button(s, 0, false);
			Assert.Equal(new[] { false, true, true }, selected(s));

			Designs.at(235, 20);
			Designs.button(s, 0, true);
			Designs.at(245, 20);
			s.Frame();
			Designs.at(270, 20);
			s.Frame();
			Designs.button(s, 0, false);
			// The cursor goes 35 drawing units, and both selected objects move 2 whole grid units
			// while the coil stays put.
			Assert.Equal(new[] { (0, 0), (22, 0), (12, 10) }, places(s));
			Assert.Equal(220 * draw2d.screencoef.x, placed(s, 1).x, 4);
		}

		[Fact]
		public void MiddleButtonPansAndTheWheelZoomsTheLayers()
		{
			Scene s = start();
			float k = draw2d.screencoef.x;
			Input.mousePosition = new Vector3(500, 500, 0);
			Designs.button(s, 2, true);
			Input.mousePosition = new Vector3(600, 450, 0);
			s.Frame();
			Designs.button(s, 2, false);
			// The middle-button drag moves the cursor by (+100,-50) pixels, which moves the origin
			// by (100k,-50k).
			Assert.Equal(100 * k, mainasi.orgpos.x, 4);
			Assert.Equal(-50 * k, mainasi.orgpos.y, 4);
			Assert.Equal(mainasi.orgpos.x + 200 * k, placed(s, 1).x, 4);
			Assert.Contains(s.axes.GetComponent<MeshFilter>().mesh.geometries, g => g.Contours[0].All(p => System.Math.Abs(p.x - mainasi.orgpos.x) < 1e-4));

			// The wheel zooms around the point under the cursor, here the contact's corner.
			Vector3 corner = placed(s, 1);
			// This converts the corner's scene position to screen pixels around the centre
			// (960,540).
			Input.mousePosition = new Vector3(960 + corner.x / k, 540 + corner.y / draw2d.screencoef.y, 0);
			Input.SetAxis("Mouse ScrollWheel", 0.5f);
			s.Frame();
			// A wheel step of 0.5 gives zoom 1.5, and the point under the cursor stays where it
			// was.
			Assert.Equal(1.5f, mainasi.zoom);
			Assert.Equal(corner.x, placed(s, 1).x, 4);
			Assert.Equal(corner.y, placed(s, 1).y, 4);
			Assert.Equal(1.5f, s.main.asi.asiobjs[1].linkedo.transform.localScale.x);
			// After the zoom, offsets from the origin are scaled, so the contact's 200 * k becomes
			// 300 * k.
			Assert.Equal(mainasi.orgpos.x + 1.5f * 200 * k, placed(s, 1).x, 4);
			Assert.Equal(mainasi.orgpos.y - 1.5f * 100 * k, placed(s, 2).y, 4);
		}

		[Fact]
		public void SaveThenReopenGivesTheSameObjectsAtTheSamePlaces()
		{
			Scene s = start();
			s.main.asi.SetObjectPos(2, 15, 12, 0);
			var before = places(s);
			Designs.click("save");
			Assert.True(s.fb2.thisissave);
			Assert.True(s.filebrowsercanvas.activeSelf);
			// Save opens the browser in save mode with Open disabled.
			Assert.False(Scene.Find("open").GetComponent<Button>().interactable);
			// What the browser's OK sends to the file server.
			byte[] stored = CompressString.StringCompressor.Compress(s.fb2.tobesaved);
			Designs.click("cancel");
			Assert.True(s.maincanvas.activeSelf);
			Assert.True(s.main.open(stored));
			s.Frame();
			Assert.Equal(new[] { "asi_coil", "asi_contact", "asi_linkvelec" }, s.main.asi.asiobjs.Select(o => o.GetType().Name));
			Assert.Equal(before, places(s));
		}

		// An object added keeps each line of its text once, its own number in place of the one it
		// was saved with.
		[Fact]
		public void AddingAnObjectKeepsEachLineOfItsText()
		{
			lorvenor.asi a = new lorvenor.asi();
			Designs.add(a, "coil.aco");
			Designs.add(a, "coil.aco", more: "//NOTE___TEXT=K1\n//KEEP\n");
			var txt = (List<string>)typeof(lorvenor.asi).GetField("txt", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(a);
			// The added coil is numbered 1, and each extra line appears once, between its ACO line
			// and its end marker.
			Assert.Equal(new[] { "//ASIITEM:BEGINOBJECT___1", "//ASIITEM___1:ACO=coil.aco", "//NOTE___TEXT=K1", "//KEEP", "//ASIITEM:ENDOBJECT___1" }, txt.Skip(3));
		}

		[Fact]
		public void RunAndStopSwitchTheDiagramsMode()
		{
			Scene s = start();
			Designs.click("run");
			s.Frame(3);
			Assert.True(s.main.asi.runing);
			Assert.NotEmpty(s.main.asi.asiobjs[2].d2dvisudrawstatic.GetComponent<MeshFilter>().mesh.geometries);
			Designs.click("stop");
			s.Frame();
			Assert.False(s.main.asi.runing);
			// Stopped, no run layer shows what the run drew: no shape, no label.
			foreach (lorvenor.asi.asiobj o in s.main.asi.asiobjs)
				foreach (draw2d d in new[] { o.d2dvisudrawstatic, o.d2dvisudrawdynamic })
				{
					// Stop clears the mesh and the label children of both run layers of every
					// object.
					Assert.Null(d.GetComponent<MeshFilter>().mesh);
					Assert.Equal(0, d.transform.childCount);
				}
		}
	}
}
