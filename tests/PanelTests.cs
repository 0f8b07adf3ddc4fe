using System;
using System.Linq;
using player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace asi.Tests
{
	/// <summary>
	/// The properties panel as the program opens it: a click on one object of a design opened by
	/// mainasi2, rows built in the player's scene, text typed into a row's field by its name.
	/// </summary>
	public class PanelTests
	{
		/// <summary>
		/// Pump at grid (0,0) (drawing units 0..40), cylinder at (10,0), valve at (30,0).
		/// </summary>
		static lorvenor.asi design()
		{
			lorvenor.asi a = new lorvenor.asi();
			Designs.add(a, "alimhydr.aco", 0, 0);
			Designs.add(a, "cylinderhydr.aco", 10, 0);
			Designs.add(a, "valvehydr.aco", 30, 0);
			return a;
		}

		/// <summary>
		/// The scene with the design open and the object under drawing units (u,v) clicked.
		/// </summary>
		static Scene clicked(float u, float v)
		{
			Scene s = Designs.open(design());
			Designs.click(s, u, v);
			return s;
		}

		// As the player's "type NAME TEXT" line does it, then its frame.
		static InputField type(Scene s, string name, string text)
		{
			InputField f = Scene.Find(name).GetComponent<InputField>();
			f.text = text;
			s.Frame();
			return f;
		}

		static string[] rows(Scene s) => Program.dump(s).Split('\n').Where(l => l.StartsWith("  row ")).Select(l => l.Substring(6)).ToArray();

		static bool buttons() => Scene.Find("run").GetComponent<Button>().interactable;

		/// <summary>
		/// Pressure and flow of the Y_HSOURCE record (kind 0) of a hydraulic init packet.
		/// </summary>
		static (int reason, double pressure, double flow) source(byte[] p)
		{
			Assert.Equal(0x1111AACCu, BitConverter.ToUInt32(p, 0));
			for (int r = 0, at = 20; r < BitConverter.ToInt32(p, 16); r++)
			{
				int n = BitConverter.ToInt32(p, at + 16), q = at + 24 + 8 * n;
				if (BitConverter.ToUInt32(p, at + 4) == 0)
					return (BitConverter.ToInt32(p, 12), BitConverter.ToDouble(p, q), BitConverter.ToDouble(p, q + 8));
				at = q + 8 * BitConverter.ToInt32(p, q - 4);
			}
			throw new Exception("no Y_HSOURCE record");
		}

		[Fact]
		public void ANewMaximumPressureValidatedIsWhatTheRunSendsTheEngine()
		{
			Scene s = clicked(20, 20);
			asi_alimhydr pump = (asi_alimhydr)s.main.asi.asiobjs[0];
			Assert.Equal(new[] { "[Physical properties]", "Flow (l/min) = 10.0", "Max pressure ([PU]) = 1.0" }, rows(s));
			Assert.False(buttons());
			Assert.False(Scene.Find("validatebutton").activeSelf);
			type(s, "pression___", "250");
			Assert.Equal(250.0, pump.D.pression___);
			Assert.True(Scene.Find("validatebutton").activeInHierarchy);
			Assert.True(Scene.Find("cancelbutton").activeInHierarchy);
			Designs.click("validatebutton");
			Assert.False(s.AP.gameObject.activeSelf);
			Assert.True(buttons());
			Designs.click("run");
			Assert.Equal((0, 250.0, 0.01), source(lorvenor.asi.toyengine));
			s.Frame(3);

			// While running, Validate asks the engine to take the change (a re-init on the next pass); a
			// valve's first pass may already have asked for one.
			Designs.click(s, 20, 20);
			type(s, "pression___", "300");
			s.main.asi.ydynmodifrequired = s.main.asi.ydynmodifrequired_e = 0;
			Designs.click("validatebutton");
			Assert.Equal(300.0, pump.D.pression___);
			Assert.Equal(1, s.main.asi.ydynmodifrequired);
			Assert.Equal(1, s.main.asi.ydynmodifrequired_e);
		}

		[Theory]
		[InlineData("5000", 1000.0)]
		[InlineData("0", 0.01)]
		[InlineData("", 1.0)]
		public void AnEntryOutOfRangeIsClampedToTheRowsBoundsAndAnEmptyOneChangesNothing(string entry, double value)
		{
			Scene s = clicked(20, 20);
			Assert.Equal(entry == "" ? "" : value.ToString(), type(s, "pression___", entry).text);
			Assert.Equal(value, ((asi_alimhydr)s.main.asi.asiobjs[0]).D.pression___);
		}

		[Fact]
		public void CancelWritesBackWhatTheCylindersRowsSlidersTogglesAndDropdownsChanged()
		{
			Scene s = clicked(150, 20);
			asi_cylhydr c = (asi_cylhydr)s.main.asi.asiobjs[1];
			Assert.Equal(15, rows(s).Length);
			type(s, "storke___", "320");
			type(s, "desi___", "C1");
			// The slider's text is rewritten on the next frame, before which the user does nothing else.
			Scene.Find("pidia___").transform.parent.gameObject.GetComponentsInChildren<Slider>()[0].value = 80.7f;
			s.Frame();
			Scene.Find("Toggle").GetComponent<Toggle>().isOn = true;
			s.AP.typepistondd.value = 3;
			s.AP.typeroddd.value = 2;
			s.AP.typeendroddd.value = 1;
			// Another model, then the first one again.
			s.AP.modeldropdown.value = 1;
			s.AP.modeldropdown.value = 0;
			Assert.Equal(0u, c.D.model___);
			s.Frame();
			Assert.Equal((320.0, 80.0, 1, "C1", 3u, 2u, 1), (c.D.storke___, c.D.pidia___, c.D.hidedetails___, asiproperties.cstos(c.D.desi___), c.D.amor___, c.D.tige___, c.D.btige___));
			Assert.Contains("Piston diameter (mm) = 80", rows(s));
			Designs.click("cancelbutton");
			Assert.Equal((200.0, 50.0, 0, "", 0u, 0u, 0), (c.D.storke___, c.D.pidia___, c.D.hidedetails___, asiproperties.cstos(c.D.desi___), c.D.amor___, c.D.tige___, c.D.btige___));
			Assert.False(s.AP.gameObject.activeSelf);
			Assert.True(buttons());
		}

		[Fact]
		public void TheValvesModelPositionAndDriveDropdownsSetItsFields()
		{
			Scene s = clicked(400, 30);
			asi_valvehydr v = (asi_valvehydr)s.main.asi.asiobjs[2];
			// Dropdown position 0 is model 2, which starts with position types 0 and 1.
			s.AP.typevalvemodeldd.value = 0;
			s.Frame();
			Assert.Equal((2u, 0u, 1u), (v.D.model___, v.D.valve1___, v.D.valve2___));
			Assert.Equal(180u, v.D.largeur___);
			s.AP.typevalvedd[1].value = 5;
			s.AP.typevalvedrvdd[3].value = 7;
			Assert.Equal((5u, 7u), (v.D.valve2___, v.D.driveb2___));
			Assert.True(Scene.Find("validatebutton").activeInHierarchy);
			Assert.Empty(StandInPlayer.exceptions);
		}
	}
}
