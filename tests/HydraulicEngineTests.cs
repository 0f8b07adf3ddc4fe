using System;
using System.Collections.Generic;
using System.IO;
using SharpCircuit.src;
using Xunit;

namespace asi.Tests
{
	public class HydraulicEngineTests
	{
		// Pump 0 at (0,0)-(0,1); pipe 1 to the valve's P (0,5); valve 2 with A (1,5), B (2,5), T (3,5);
		// pipe 3 from A to the cap side (1,9), pipe 4 from B to the rod side (2,9) of cylinder 5; pipe 6
		// from T to tank 7 at (3,7).
		static byte[] init(int reason, bool powered, double position)
		{
			var recs = new List<byte[]>();
			recs.Add(rec(1, 0, 1, new[] { 0, 0 }));
			recs.Add(rec(0, 0, 1, new[] { 0, 0, 0, 1 }, 1.0, 0.01));
			recs.Add(rec(2, 1, 2, new[] { 0, 1, 0, 5 }));
			recs.Add(rec(2, 3, 3, new[] { 1, 5, 1, 9 }));
			recs.Add(rec(2, 4, 4, new[] { 2, 5, 2, 9 }));
			recs.Add(rec(2, 6, 5, new[] { 3, 5, 3, 7 }));
			recs.Add(rec(1, 7, 6, new[] { 3, 7 }));
			recs.Add(rec(4, 5, 7, new[] { 1, 9, 2, 9 }, 200, 50, 20, 0, 2, 0, position));
			int[] pa = powered ? new[] { 0, 5, 1, 5 } : new[] { 0, 5, 2, 5 };
			int[] bt = powered ? new[] { 2, 5, 3, 5 } : new[] { 1, 5, 3, 5 };
			recs.Add(rec(2, 2, 0x80000008u, pa));
			recs.Add(rec(2, 2, 0x80000008u, bt));
			var o = new MemoryStream();
			var w = new BinaryWriter(o);
			int size = 20;
			foreach (byte[] r in recs) size += r.Length;
			w.Write(0x1111AACCu); w.Write(size); w.Write(1); w.Write(reason); w.Write(recs.Count);
			foreach (byte[] r in recs) w.Write(r);
			return o.ToArray();
		}

		static byte[] rec(uint kind, uint obj, uint id, int[] pts, params double[] v)
		{
			var o = new MemoryStream();
			var w = new BinaryWriter(o);
			w.Write(1u); w.Write(kind); w.Write(obj); w.Write(id); w.Write(pts.Length / 2);
			foreach (int p in pts) w.Write(p);
			w.Write(v.Length);
			foreach (double d in v) w.Write(d);
			return o.ToArray();
		}

		static readonly byte[] runcmd = { 0x11, 0xAB, 0x11, 0x11, 16, 0, 0, 0, 2, 0, 0, 0, 0, 0, 0, 0 };

		// Serves one request; returns the messages the engine put in fromyengine as (command, body).
		static List<(uint, byte[])> serve(byte[] q)
		{
			lorvenor.asi.toyengine = q;
			Program.serve();
			Assert.Null(lorvenor.asi.toyengine);
			return take();
		}

		static void ack((uint, byte[]) m)
		{
			Assert.Equal(0x2222AACCu, m.Item1);
			Assert.Equal(new byte[8], m.Item2);
		}

		static List<(uint, byte[])> take()
		{
			var m = new List<(uint, byte[])>();
			byte[] b = lorvenor.asi.fromyengine;
			for (int p = lorvenor.asi.fromyenginepos; b != null && p < b.Length;)
			{
				int len = BitConverter.ToInt32(b, p + 4);
				m.Add((BitConverter.ToUInt32(b, p), b[(p + 8)..(p + len)]));
				p += len;
			}
			lorvenor.asi.fromyengine = null;
			lorvenor.asi.fromyenginepos = 0;
			return m;
		}

		// One run: es, and per object index its values.
		static (double, Dictionary<uint, double[]>) step()
		{
			var m = serve(runcmd);
			Assert.Single(m);
			Assert.Equal(0x2222AB11u, m[0].Item1);
			byte[] b = m[0].Item2;
			Assert.Equal(0u, BitConverter.ToUInt32(b, 4));
			var v = new Dictionary<uint, double[]>();
			int n = BitConverter.ToInt32(b, 20), p = 24;
			for (int r = 0; r < n; r++)
			{
				int k = BitConverter.ToInt32(b, p + 8);
				double[] d = new double[k];
				for (int i = 0; i < k; i++) d[i] = BitConverter.ToDouble(b, p + 12 + 8 * i);
				v[BitConverter.ToUInt32(b, p + 4)] = d;
				p += 12 + 8 * k;
			}
			Assert.Equal(b.Length, p);
			return (BitConverter.ToDouble(b, 8), v);
		}

		static Dictionary<uint, double[]> rununtil(double position, out int steps)
		{
			var v = step().Item2;
			for (steps = 1; v[5][0] != position && steps < 400; steps++) v = step().Item2;
			return step().Item2;
		}

		[Fact]
		public void CylinderExtendsToItsStopWherePressureRisesToThePumpMaximumAndRetractsOnTheOtherPosition()
		{
			// The ack stays unread, so the first run answer is appended behind it.
			lorvenor.asi.fromyengine = null;
			lorvenor.asi.toyengine = init(0, false, 0);
			Program.serve();
			var m = serve(runcmd);
			Assert.Equal(2, m.Count);
			ack(m[0]);
			var (es, v) = step();
			Assert.Equal(0.1, es, 9);
			// Retracted and pushed in: held, the rod side at the pump's maximum, no flow.
			Assert.Equal(new[] { 0.0, 0.0 }, v[5]);
			Assert.InRange(v[4][1], 0.99, 1.01);
			Assert.InRange(v[1][0], -1e-5, 1e-5);

			m = serve(init(2, true, 0));
			ack(m[0]);
			v = step().Item2;
			// 0.01 m3/min into a 50 mm piston over a 200 mm stroke: 0.4244 strokes per second.
			Assert.Equal(0.4244, v[5][1], 3);
			Assert.InRange(v[1][0], 0.0099, 0.0101);
			Assert.InRange(v[4][0], -0.0085, -0.0083);
			v = rununtil(1, out int steps);
			Assert.InRange(steps, 46, 49);
			Assert.Equal(new[] { 1.0, 0.0 }, v[5]);
			foreach (uint pipe in new uint[] { 1, 3 })
			{
				Assert.InRange(v[pipe][1], 0.99, 1.01);
				Assert.InRange(v[pipe][2], 0.99, 1.01);
				Assert.InRange(v[pipe][0], -1e-5, 1e-5);
			}
			Assert.InRange(v[4][1], -0.01, 0.01);

			// Back to the other position: the re-init carries the reached position, the rod retracts.
			serve(init(2, false, 1));
			v = step().Item2;
			Assert.Equal(-0.4244 / 0.84, v[5][1], 3);
			v = rununtil(0, out steps);
			Assert.Equal(new[] { 0.0, 0.0 }, v[5]);
			Assert.InRange(v[4][1], 0.99, 1.01);
			Assert.InRange(v[3][1], -0.01, 0.01);
		}

		static uint cmd(byte[] q) { return BitConverter.ToUInt32(q, 0); }

		[Fact]
		public void ClientRunsPipesThroughInitRunAndReinit()
		{
			lorvenor.asi a = new lorvenor.asi();
			string p = Path.GetTempFileName();
			System.IO.File.WriteAllText(p, "//ASIITEM:BEGINOBJECT___0\n//ASIITEM___0:ACO=vlinkh.aco\n//ASIITEM:ENDOBJECT___0\n");
			byte[] none = null;
			uint[] num = new uint[128];
			uint n = 0;
			Assert.True(a.AddObject(p, ref none, ref num, ref n, false, false));
			Assert.True(a.AddObject(p, ref none, ref num, ref n, false, false));
			a.SetObjectPos(1, 0, 1, 0);
			a.gotorunmode();
			Assert.Equal(0x1111AACCu, cmd(lorvenor.asi.toyengine));
			Assert.Equal(2, BitConverter.ToInt32(lorvenor.asi.toyengine, 16));
			var sent = new List<(uint, int)>();
			for (int i = 0; i < 6; i++)
			{
				if (i == 3) a.ydynmodifrequired = 1;
				Program.serve();
				System.Threading.Thread.Sleep(60);
				a.run();
				byte[] q = lorvenor.asi.toyengine;
				sent.Add((cmd(q), BitConverter.ToInt32(q, 12)));
			}
			// The ack is taken (a run follows), each answer too (the next run follows), and a
			// pending modification turns the next request into an init with reason 2.
			Assert.Equal(new[] { (0x1111AB11u, 0), (0x1111AB11u, 0), (0x1111AB11u, 0), (0x1111AACCu, 2), (0x1111AB11u, 0), (0x1111AB11u, 0) }, sent);
			lorvenor.asi.toyengine = null;
		}
	}
}
