using System;
using System.Collections.Generic;
using Xunit;

namespace asi.Tests
{
	public class ValveTests
	{
		static asi_valvehydr added(lorvenor.asi a)
		{
			return (asi_valvehydr)a.asiobjs[Designs.add(a, "valvehydr.aco")];
		}

		// One pass as asi.run does it: connection points, then run___ on 128-entry arrays. Returns
		// the reported passages as "port>peer" over the four hydraulic ports.
		static string pass(asi_valvehydr v, params double[] inputs)
		{
			int[] n = new int[1];
			int[] type = new int[128];
			decimal[] x = new decimal[128], y = new decimal[128];
			v.getconnexion___(ref n, ref type, ref x, ref y);
			double[] pin = new double[128], pout = new double[128];
			int[] write = new int[128];
			inputs.CopyTo(pin, 0);
			v.run___(1, ref pin, ref pout, ref write);
			List<string> r = new List<string>();
			for (int k = 0; k < 4; k++)
				if (write[k] == 2)
					r.Add(k + ">" + pout[k]);
			return string.Join(" ", r);
		}

		// Ports P0 T1 A2 B3, coil terminals of side 1 at 4-5 and of side 2 at 6-7.
		[Theory]
		[InlineData(0, 0, 0, 0, "0>1")]
		[InlineData(24, 0, 0, 0, "0>2 3>1")]
		[InlineData(0, 0, 0, 24, "0>3 2>1")]
		public void FourThreeValveWithTwoCoilsReportsThePassagesOfItsPosition(double a1, double b1, double a2, double b2, string expected)
		{
			asi_valvehydr v = added(new lorvenor.asi());
			v.D.valve3___ = 3;
			v.init___();
			Assert.Equal(expected, pass(v, 0, 0, 0, 0, a1, b1, a2, b2));
		}

		[Fact]
		public void SpringReturnValveGoesBackWhenItsSymbolDrops()
		{
			asi_valvehydr v = added(new lorvenor.asi());
			char[] sym = new char[512];
			"VALVETEST_Y1".CopyTo(0, sym, 0, 12);
			v.D.model___ = 3;
			v.D.drive1___ = 4;
			v.D.drive2___ = 1;
			v.D.drive1elecmecsymbol___ = sym;
			v.init___();
			Assert.Equal("0>3 2>1", pass(v));
			lorvenor.asi.WriteASISymbol(sym, 1);
			Assert.Equal("0>2 3>1", pass(v));
			lorvenor.asi.WriteASISymbol(sym, 0);
			Assert.Equal("0>3 2>1", pass(v));
		}

		[Fact]
		public void PushButtonHoldsTheSpoolOnlyWhilePressed()
		{
			asi_valvehydr v = added(new lorvenor.asi());
			v.D.drive1___ = 2;
			v.init___();
			decimal[] nz = new decimal[1];
			int[] rect = new int[512], id = new int[128];
			v.getactionzones___(0, ref nz, ref rect, ref id);
			Assert.Equal(1m, nz[0]);
			v.mouseevent___(2, id[0]);
			Assert.Equal("0>2 3>1", pass(v));
			Assert.Equal("0>2 3>1", pass(v));
			v.mouseevent___(1, id[0]);
			Assert.Equal("", pass(v));
		}

		// Run start sends the hydraulic init: a proportional 4/3 valve gives one resistor per
		// passage of its side positions (tags 0 and 2; the closed centre, tag 1, none), each with the
		// resistance of its own position; a proportional 3/3 valve, for which the writer sends
		// nothing, must not be counted in the init's size either, or the size check fails and no
		// init is sent at all.
		[Fact]
		public void RunStartSendsTheProportionalValveResistorsOfEachPosition()
		{
			lorvenor.asi a = new lorvenor.asi();
			asi_valvehydr v = added(a);
			v.D.proportionnal___ = 1;
			v.D.opening___ = 0.3;
			added(a).D.model___ = 1;
			((asi_valvehydr)a.asiobjs[1]).D.proportionnal___ = 1;
			Assert.True(a.gotorunmode());
			byte[] b = lorvenor.asi.toyengine;
			Assert.NotNull(b);
			List<string> recs = new List<string>();
			for (int o = 20; o < b.Length;)
			{
				int np = BitConverter.ToInt32(b, o + 16);
				int o2 = o + 20 + np * 8;
				int nparams = BitConverter.ToInt32(b, o2);
				Assert.Equal(3u, BitConverter.ToUInt32(b, o + 4));
				recs.Add(BitConverter.ToDouble(b, o2 + 12) + ":" + Math.Round(BitConverter.ToDouble(b, o2 + 4), 3));
				o = o2 + 4 + nparams * 8;
			}
			Assert.Equal(new[] { "0:10000000", "2:70", "0:10000000", "2:70" }, recs);
		}
	}
}
