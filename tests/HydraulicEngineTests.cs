using System;
using SharpCircuit.src;
using Xunit;

namespace asi.Tests
{
	public class HydraulicEngineTests
	{
		static int add(lorvenor.asi a, string aco, int x, int y, int rot, int width = 0)
		{
			int o = Designs.add(a, aco, x, y, rot);
			if (width > 0) a.asiobjs[o].setproperties___(0, width);
			return o;
		}

		static char[] sym(string s)
		{
			char[] c = new char[512];
			s.CopyTo(0, c, 0, s.Length);
			return c;
		}

		static int read(string s)
		{
			bool e = false;
			uint i = 0;
			return lorvenor.asi.ReadASISymbol(sym(s), ref e, ref i);
		}

		// What the player's dump shows: a pipe's state (pressure above 0.01 PU, its colour while
		// running), a cylinder's position.
		static object get(lorvenor.asi a, int o, int p)
		{
			object v = null;
			Assert.Equal(1, a.asiobjs[o].getproperties___(p, ref v));
			return v;
		}

		static int[] etat(lorvenor.asi a, params int[] o)
		{
			return Array.ConvertAll(o, p => (int)get(a, p, 0x60000000));
		}

		// Runs asi and the engine as the program's frames do until done holds; returns the
		// simulated seconds that took (whole steps, without the rounding of the summed steps).
		static double rununtil(lorvenor.asi a, Func<bool> done)
		{
			double t0 = Program.ges;
			for (int i = 0; i < 1000 && !done(); i++)
			{
				System.Threading.Thread.Sleep(10);
				a.run();
				Program.serve();
			}
			Assert.True(done());
			return Math.Round(Program.ges - t0, 6);
		}

		// Pump, tank, a 4/3 valve driven by symbol Y1 (drive 10 on both sides; the spool follows
		// Y1) and a double-acting cylinder, joined by pipes on the grid: P (21,16) down to the pump
		// (21,22), T (24,16) down to the tank (24,20), A (21,10) up to the cap side (21,6), B (24,10)
		// round to the rod side (29,6). Each spool change re-inits the engine (reason 2) with the
		// valve's passages and the cylinder where it is.
		[Fact]
		public void ValveSymbolExtendsTheCylinderToItsEndUnderPressureAndRetractsIt()
		{
			lorvenor.asi a = new lorvenor.asi();
			int v = add(a, "valvehydr.aco", 10, 10, 0), c = add(a, "cylinderhydr.aco", 20, 2, 0);
			int pump = add(a, "alimhydr.aco", 19, 18, 0);
			add(a, "exhausthydr.aco", 22, 20, 0);
			int pp = add(a, "hlinkh.aco", 20, 16, 1, 60), pt = add(a, "hlinkh.aco", 23, 16, 1, 40);
			int pa = add(a, "hlinkh.aco", 20, 6, 1, 40), pb = add(a, "hlinkh.aco", 23, 8, 1, 20);
			add(a, "hlinkh.aco", 24, 8, 0, 50);
			add(a, "hlinkh.aco", 28, 6, 1, 20);
			var vd = (asi_valvehydr.datas)a.asiobjs[v].getD();
			vd.drive1___ = vd.drive2___ = 10;
			vd.drive1elecmecsymbol___ = sym("Y1");
			vd.drive2elecmecsymbol___ = sym("Y2");
			var cd = (asi_cylhydr.datas)a.asiobjs[c].getD();
			cd.capteurminisymbol___ = sym("S0");
			cd.capteurmaxisymbol___ = sym("S1");
			// 40 l/min into a 50 mm piston over a 200 mm stroke: 0.589 s out, 0.442 s back.
			((asi_alimhydr.datas)a.asiobjs[pump].getD()).flow___ = 40;
			lorvenor.asi.WriteASISymbol(sym("Y1"), 0);
			lorvenor.asi.WriteASISymbol(sym("Y2"), 0);
			lorvenor.asi.WriteASISymbol(sym("S0"), 0);
			// The init restarts the engine's time at 0, but Program.ges, by which rununtil measures,
			// follows only at the first run: it starts at 0 here, not where an earlier test left it.
			Program.ges = 0;
			a.gotorunmode();
			// The first pass writes the retracted sensor.
			rununtil(a, () => read("S0") == 1);

			lorvenor.asi.WriteASISymbol(sym("Y1"), 1);
			Assert.InRange(rununtil(a, () => read("S1") == 1), 0.59, 0.7);
			Assert.Equal(1.0, get(a, c, 0x66000000));
			Assert.Equal(0, read("S0"));
			// At the stop the pressure side rises to the pump's 1 PU (node value 1000).
			rununtil(a, () => cd.visuetat1___ == 1);
			Assert.Equal((1, 1, 0), (vd.visuetat1___, vd.visuetat3___, vd.visuetat4___));
			Assert.Equal(new[] { 1, 1, 0, 0 }, etat(a, pp, pa, pb, pt));

			lorvenor.asi.WriteASISymbol(sym("Y1"), 0);
			lorvenor.asi.WriteASISymbol(sym("Y2"), 1);
			Assert.InRange(rununtil(a, () => read("S0") == 1), 0.44, 0.55);
			Assert.Equal((0.0, 0), ((double)get(a, c, 0x66000000), read("S1")));
			rununtil(a, () => cd.visuetat2___ == 1);
			Assert.Equal((1, 0, 1), (vd.visuetat1___, vd.visuetat3___, vd.visuetat4___));
			Assert.Equal(new[] { 1, 0, 1, 0 }, etat(a, pp, pa, pb, pt));
			lorvenor.asi.toyengine = null;
		}
	}
}
