using System;
using System.Collections.Generic;
using System.IO;
using SharpCircuit;
using static SharpCircuit.src.hcste;

namespace SharpCircuit.src
{
	/// <summary>
	/// Hydraulic constants. Pressures are per unit (PU) of PUPA pascals; a circuit current is the
	/// signed square of a flow (hsource's convention), so a resistance R drops R * flow^2.
	/// </summary>
	public static class hcste
	{
		public const double RINF = 1e9, REPSILON = 1e-7, AEPSILON = 1e-9;
		public const double PUPA = 1e7;
		// Seconds of simulated time per run command.
		public const double HSTEP = 0.05;
		// Cylinder: pressure (PU) per unit of current while moving, return spring of a one-port one.
		public const double RCYL = 1.0, CYLSPRING = 0.02;
		// Pump relief valve: resistance once open.
		public const double RRELIEF = 1e-3;
	}

	public static class zsimsetup
	{
		public static bool usepidforh = false;
	}

	/// <summary>
	/// The engine: called once per frame after asi.run(); takes each request the client left and
	/// appends the answers behind any bytes the client has not read yet.
	/// </summary>
	public static class Program
	{
		public static double ges;
		static hengine hydraulic = new hengine();

		public static void serve()
		{
			byte[] q = lorvenor.asi.toyengine;
			if (q != null)
			{
				lorvenor.asi.toyengine = null;
				reply(hydraulic.request(q), ref lorvenor.asi.fromyengine, ref lorvenor.asi.fromyenginepos);
			}
			eengine.serve();
		}

		public static void reply(byte[] a, ref byte[] to, ref int pos)
		{
			if (a.Length == 0) return;
			if (to != null && pos < to.Length)
			{
				byte[] c = new byte[to.Length - pos + a.Length];
				Array.Copy(to, pos, c, 0, to.Length - pos);
				a.CopyTo(c, to.Length - pos);
				a = c;
			}
			to = a;
			pos = 0;
		}
	}

	/// <summary>
	/// The hydraulic channel (shared/engine-protocol.md): an init builds the circuit from the records
	/// (reservoir = ground, pump = hsource with a relief valve at its maximum pressure, pipes and valve
	/// passages = wires and resistors, cylinder = hcylinder), each run command steps it by HSTEP and
	/// answers each pipe's flow and end pressures and each cylinder's position and speed.
	/// </summary>
	internal class hengine
	{
		const uint Y_HSOURCE = 0, Y_HRESERVOIR = 1, Y_HWIRE = 2, Y_HRESISTOR = 3, Y_HDACYLINDER = 4;
		Circuit sim;
		double t;
		Dictionary<long, Circuit.Lead> at = new Dictionary<long, Circuit.Lead>();
		List<(uint obj, uint id, Wire w)> pipes = new List<(uint, uint, Wire)>();
		List<(uint obj, uint id, hcylinder c)> cyls = new List<(uint, uint, hcylinder)>();
		Dictionary<uint, hsource> pumps = new Dictionary<uint, hsource>();

		public byte[] request(byte[] q)
		{
			MemoryStream o = new MemoryStream();
			BinaryWriter w = new BinaryWriter(o);
			for (int p = 0; p + 8 <= q.Length;)
			{
				uint cmd = BitConverter.ToUInt32(q, p), len = BitConverter.ToUInt32(q, p + 4);
				if (len < 8 || len > q.Length - p) break;
				if (cmd == 0x1111AACC)
				{
					init(q, p);
					w.Write(0x2222AACCu); w.Write(16u); w.Write(0u); w.Write(0u);
				}
				else if (cmd == 0x1111AB11)
					run(w);
				else if (cmd == 0x1111BBFF)
					sim = null;
				p += (int)len;
			}
			return o.ToArray();
		}

		void attach(Circuit.Lead l, (int x, int y) pt)
		{
			long k = ((long)pt.x << 32) | (uint)pt.y;
			if (at.TryGetValue(k, out Circuit.Lead n)) sim.Connect(n, l);
			else at[k] = l;
		}

		Ground ground((int, int) pt)
		{
			Ground g = sim.Create<Ground>();
			attach(g.leadIn, pt);
			return g;
		}

		void init(byte[] q, int p)
		{
			int reason = BitConverter.ToInt32(q, p + 12), n = BitConverter.ToInt32(q, p + 16);
			Dictionary<uint, hsource> old = pumps;
			if (reason == 0) t = 0;
			sim = new Circuit();
			sim.timeStep = HSTEP;
			at.Clear(); pipes.Clear(); cyls.Clear();
			pumps = new Dictionary<uint, hsource>();
			int o = p + 20;
			for (int r = 0; r < n; r++)
			{
				uint kind = BitConverter.ToUInt32(q, o + 4), obj = BitConverter.ToUInt32(q, o + 8), id = BitConverter.ToUInt32(q, o + 12);
				int np = BitConverter.ToInt32(q, o + 16);
				var pt = new (int, int)[np];
				for (int i = 0; i < np; i++) pt[i] = (BitConverter.ToInt32(q, o + 20 + 8 * i), BitConverter.ToInt32(q, o + 24 + 8 * i));
				int m = BitConverter.ToInt32(q, o + 20 + 8 * np);
				double[] v = new double[m];
				for (int i = 0; i < m; i++) v[i] = BitConverter.ToDouble(q, o + 24 + 8 * np + 8 * i);
				o += 24 + 8 * np + 8 * m;
				switch (kind)
				{
					case Y_HRESERVOIR:
						ground(pt[0]);
						break;
					case Y_HSOURCE:
						{
							// Record point 0 is the pump's own reservoir node, point 1 its outlet.
							Ground g = ground(pt[0]);
							hsource s = new hsource(sim, v[1], v[0], g, obj);
							attach(s.leadin(), pt[0]);
							attach(s.leadout(), pt[1]);
							hrelief rv = sim.Create<hrelief>();
							rv.threshold = v[0];
							attach(rv.leadIn, pt[1]);
							sim.Connect(rv.leadOut, g.leadIn);
							if (reason == 2 && old.TryGetValue(obj, out hsource was)) s.setpersistentdata(was.getpersistentdata());
							pumps[obj] = s;
						}
						break;
					case Y_HWIRE:
						{
							Wire w = sim.Create<Wire>();
							attach(w.leadIn, pt[0]);
							attach(w.leadOut, pt[1]);
							// Valve passages (bit 31) are no object of their own: nothing to answer.
							if ((id & 0x80000000) == 0) pipes.Add((obj, id, w));
						}
						break;
					case Y_HRESISTOR:
						{
							Resistor rs = sim.Create<Resistor>();
							rs.resistance = v[0];
							attach(rs.leadIn, pt[0]);
							attach(rs.leadOut, pt[1]);
						}
						break;
					case Y_HDACYLINDER:
						{
							hcylinder c = sim.Create<hcylinder>();
							c.set(v[0], v[1], v[2], v[3], np == 2, reason == 2 ? v[6] : v[5]);
							attach(c.leadIn, pt[0]);
							if (np == 2) attach(c.leadOut, pt[1]);
							cyls.Add((obj, id, c));
						}
						break;
				}
			}
		}

		internal static double flow(double current) { return Math.Sign(current) * Math.Sqrt(Math.Abs(current)); }

		void run(BinaryWriter a)
		{
			t += HSTEP;
			Program.ges = t;
			if (sim != null)
			{
				sim.doTick();
				foreach (var c in cyls) c.c.move(HSTEP);
				foreach (hsource s in pumps.Values) s.Process(HSTEP);
			}
			MemoryStream o = new MemoryStream();
			BinaryWriter w = new BinaryWriter(o);
			w.Write(0u);
			w.Write(0u);
			w.Write(t);
			w.Write(sim == null ? 0 : sim.matrixSize);
			w.Write(sim == null ? 0 : pipes.Count + cyls.Count);
			if (sim != null)
			{
				foreach (var p in pipes)
				{
					w.Write(p.id); w.Write(p.obj); w.Write(3);
					w.Write(flow(p.w.current)); w.Write(p.w.lead_volt[0]); w.Write(p.w.lead_volt[1]);
				}
				foreach (var c in cyls)
				{
					w.Write(c.id); w.Write(c.obj); w.Write(2);
					w.Write(c.c.pos); w.Write(c.c.speed);
				}
			}
			a.Write(0x2222AB11u);
			a.Write((uint)o.Length + 8);
			a.Write(o.ToArray());
		}
	}

	/// <summary>
	/// Double-acting cylinder: lead 0 the cap side, lead 1 the rod side (unused with one port). Its
	/// unknown is the cap-side current w; the rod side passes ratio^2 * w the other way, ratio being
	/// rod-side area over piston area. Moving: p0 - ratio * p1 - RCYL * w = load (PU on the piston);
	/// held at an end stop from a flow into it until the pressures pull it away: w = 0.
	/// </summary>
	internal class hcylinder : CircuitElement
	{
		public double stroke, area, ratio, load, pos, speed;
		// 1 held at the extended stop, -1 at the retracted one, 0 free.
		public int stop;

		public hcylinder() : base(2) {}

		public void set(double strokemm, double pistonmm, double rodmm, double loadn, bool twoports, double position)
		{
			stroke = Math.Max(strokemm, 1) / 1000;
			area = Math.PI * Math.Pow(Math.Max(pistonmm, 1) / 2000, 2);
			ratio = twoports ? Math.Max(0, 1 - Math.Pow(rodmm / Math.Max(pistonmm, 1), 2)) : 0;
			load = loadn / (area * PUPA) + (twoports ? 0 : CYLSPRING);
			pos = Math.Min(1, Math.Max(0, double.IsNaN(position) ? 0 : position));
		}

		public override int getVoltageSourceCount() { return 1; }
		public override bool nonLinear() { return true; }

		public override void step(Circuit sim)
		{
			int s = stop;
			if (s == 0 && (pos >= 1 && current > 0 || pos <= 0 && current < 0)) s = Math.Sign(current);
			else if (s != 0 && Math.Sign(lead_volt[0] - ratio * lead_volt[1] - load) == -s) s = 0;
			if (s != stop) { stop = s; sim.converged = false; }
			int r = sim.vsRow(voltSource);
			sim.stampMatrix(lead_node[0], r, 1);
			sim.stampMatrix(lead_node[1], r, -ratio * ratio);
			if (stop != 0) { sim.stampMatrix(r, r, 1); return; }
			sim.stampMatrix(r, lead_node[0], 1);
			sim.stampMatrix(r, lead_node[1], -ratio);
			sim.stampMatrix(r, r, -RCYL);
			sim.stampRightSide(r, load);
		}

		/// <summary>Flow (circuit flow unit per minute, the pump's flow / 1000 m3) over area, in strokes per second.</summary>
		public void move(double dt)
		{
			speed = stop != 0 ? 0 : hengine.flow(current) / 60 / area / stroke;
			pos = Math.Min(1, Math.Max(0, pos + speed * dt));
		}
	}

	/// <summary>Opens from lead 0 to lead 1 above threshold (PU), like a pump's relief valve.</summary>
	internal class hrelief : CircuitElement
	{
		public double threshold;
		bool open;

		public hrelief() : base(2) {}
		public override bool nonLinear() { return true; }

		public override void step(Circuit sim)
		{
			bool o = getVoltageDelta() > threshold;
			if (o != open) { open = o; sim.converged = false; }
			if (!open) return;
			sim.stampConductance(lead_node[0], lead_node[1], 1 / RRELIEF);
			sim.stampCurrentSource(lead_node[1], lead_node[0], threshold / RRELIEF);
		}
	}
}
