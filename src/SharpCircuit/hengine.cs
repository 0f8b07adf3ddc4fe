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
		static eengine electric = new eengine();

		public static void serve()
		{
			byte[] q = lorvenor.asi.toyengine, f = lorvenor.asi.toyenginefast_e, e = lorvenor.asi.toyengine_e;
			lorvenor.asi.toyengine = lorvenor.asi.toyenginefast_e = lorvenor.asi.toyengine_e = null;
			reply(hydraulic.request(q), ref lorvenor.asi.fromyengine, ref lorvenor.asi.fromyenginepos);
			// The fast events first, so that a run in the same frame steps with them.
			reply(electric.request(f, e), ref lorvenor.asi.fromyengine_e, ref lorvenor.asi.fromyenginepos_e);
		}

		static void reply(byte[] a, ref byte[] to, ref int pos)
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

	/// <summary>One record of an init: its kind, object index and id, its points and its parameters.</summary>
	internal class yrecord
	{
		public uint kind, obj, id;
		public (int x, int y)[] pt;
		public double[] v;
	}

	/// <summary>
	/// What both channels share: the requests of a buffer, the init's acknowledgement and records,
	/// grid points as nodes (points at the same place are one node), the run answer's frame. A
	/// channel builds its circuit from the records, steps it and says what to answer.
	/// </summary>
	internal abstract class ychannel<R> where R : yrecord, new()
	{
		protected Circuit sim;
		protected double t;
		Dictionary<long, Circuit.Lead> at = new Dictionary<long, Circuit.Lead>();

		/// <summary>Builds the circuit (sim, new and empty) from the records of an init.</summary>
		protected abstract void build(int reason, List<R> records);
		/// <summary>Steps the circuit by HSTEP.</summary>
		protected abstract void step();
		/// <summary>The records of the run answer: unic id, object index, values.</summary>
		protected abstract IEnumerable<(uint id, uint obj, double[] v)> answers();
		/// <summary>A request other than init, run and uninit.</summary>
		protected virtual void packet(uint cmd, byte[] q, int p, uint len) {}

		/// <summary>Serves the requests of the buffers (null: none) in turn; returns the answers.</summary>
		public byte[] request(params byte[][] qs)
		{
			MemoryStream o = new MemoryStream();
			BinaryWriter w = new BinaryWriter(o);
			foreach (byte[] q in qs)
			{
				if (q == null) continue;
				uint len;
				for (int p = 0; p + 8 <= q.Length && (len = BitConverter.ToUInt32(q, p + 4)) >= 8 && len <= q.Length - p; p += (int)len)
				{
					uint cmd = BitConverter.ToUInt32(q, p);
					if (cmd == 0x1111AACC)
					{
						init(q, p);
						w.Write(0x2222AACCu); w.Write(16u); w.Write(0u); w.Write(0u);
					}
					else if (cmd == 0x1111AB11)
						run(w);
					else if (cmd == 0x1111BBFF)
						sim = null;
					else
						packet(cmd, q, p, len);
				}
			}
			return o.ToArray();
		}

		void init(byte[] q, int p)
		{
			int reason = BitConverter.ToInt32(q, p + 12), n = BitConverter.ToInt32(q, p + 16);
			if (reason == 0) t = 0;
			sim = new Circuit();
			at.Clear();
			var records = new List<R>();
			for (int i = 0, o = p + 20; i < n; i++)
			{
				R r = new R { kind = BitConverter.ToUInt32(q, o + 4), obj = BitConverter.ToUInt32(q, o + 8), id = BitConverter.ToUInt32(q, o + 12) };
				int np = BitConverter.ToInt32(q, o + 16);
				r.pt = new (int, int)[np];
				for (int k = 0; k < np; k++) r.pt[k] = (BitConverter.ToInt32(q, o + 20 + 8 * k), BitConverter.ToInt32(q, o + 24 + 8 * k));
				r.v = new double[BitConverter.ToInt32(q, o + 20 + 8 * np)];
				for (int k = 0; k < r.v.Length; k++) r.v[k] = BitConverter.ToDouble(q, o + 24 + 8 * np + 8 * k);
				o += 24 + 8 * np + 8 * r.v.Length;
				records.Add(r);
			}
			build(reason, records);
		}

		void run(BinaryWriter a)
		{
			t += HSTEP;
			Program.ges = t;
			var rs = new List<(uint id, uint obj, double[] v)>();
			if (sim != null)
			{
				step();
				rs.AddRange(answers());
			}
			MemoryStream o = new MemoryStream();
			BinaryWriter w = new BinaryWriter(o);
			w.Write(0u);
			w.Write(0u);
			w.Write(t);
			w.Write(sim == null ? 0 : sim.matrixSize);
			w.Write(rs.Count);
			foreach (var r in rs)
			{
				w.Write(r.id); w.Write(r.obj); w.Write(r.v.Length);
				foreach (double d in r.v) w.Write(d);
			}
			a.Write(0x2222AB11u);
			a.Write((uint)o.Length + 8);
			a.Write(o.ToArray());
		}

		static long key((int x, int y) pt) { return ((long)pt.x << 32) | (uint)pt.y; }

		protected void attach(Circuit.Lead l, (int x, int y) pt)
		{
			if (at.TryGetValue(key(pt), out Circuit.Lead n)) sim.Connect(n, l);
			else at[key(pt)] = l;
		}

		/// <summary>The voltage (pressure) of the node at a grid point; 0 where nothing is.</summary>
		protected double volt((int x, int y) pt)
		{
			return at.TryGetValue(key(pt), out Circuit.Lead n) ? n.elem.getLeadVoltage(n.ndx) : 0;
		}

		/// <summary>A new element, its leadIn at point a and its leadOut at point b where the record has them.</summary>
		protected T element<T>((int x, int y)[] pt, int a, int b) where T : CircuitElement, new()
		{
			T e = sim.Create<T>();
			if (a < pt.Length) attach(e.leadIn, pt[a]);
			if (b < pt.Length) attach(e.leadOut, pt[b]);
			return e;
		}
	}

	/// <summary>
	/// The hydraulic channel: an init builds the circuit from the records
	/// (reservoir = ground, pump = hsource with a relief valve at its maximum pressure, pipes and valve
	/// passages = wires and resistors, cylinder = hcylinder), each run command steps it by HSTEP and
	/// answers each pipe's flow and end pressures and each cylinder's position and speed.
	/// </summary>
	internal class hengine : ychannel<yrecord>
	{
		const uint Y_HSOURCE = 0, Y_HRESERVOIR = 1, Y_HWIRE = 2, Y_HRESISTOR = 3, Y_HDACYLINDER = 4;
		List<(uint obj, uint id, Wire w)> pipes = new List<(uint, uint, Wire)>();
		List<(uint obj, uint id, hcylinder c)> cyls = new List<(uint, uint, hcylinder)>();
		Dictionary<uint, hsource> pumps = new Dictionary<uint, hsource>();

		Ground ground((int, int) pt)
		{
			Ground g = sim.Create<Ground>();
			attach(g.leadIn, pt);
			return g;
		}

		protected override void build(int reason, List<yrecord> records)
		{
			Dictionary<uint, hsource> old = pumps;
			pipes.Clear(); cyls.Clear();
			pumps = new Dictionary<uint, hsource>();
			foreach (yrecord r in records)
			{
				switch (r.kind)
				{
					case Y_HRESERVOIR:
						ground(r.pt[0]);
						break;
					case Y_HSOURCE:
						{
							// Record point 0 is the pump's own reservoir node, point 1 its outlet.
							Ground g = ground(r.pt[0]);
							hsource s = new hsource(sim, r.v[1], r.v[0], g, r.obj);
							attach(s.leadin(), r.pt[0]);
							attach(s.leadout(), r.pt[1]);
							hrelief rv = sim.Create<hrelief>();
							rv.threshold = r.v[0];
							attach(rv.leadIn, r.pt[1]);
							sim.Connect(rv.leadOut, g.leadIn);
							if (reason == 2 && old.TryGetValue(r.obj, out hsource was)) s.setpersistentdata(was.getpersistentdata());
							pumps[r.obj] = s;
						}
						break;
					case Y_HWIRE:
						{
							Wire w = element<Wire>(r.pt, 0, 1);
							// Valve passages (bit 31) are no object of their own: nothing to answer.
							if ((r.id & 0x80000000) == 0) pipes.Add((r.obj, r.id, w));
						}
						break;
					case Y_HRESISTOR:
						element<Resistor>(r.pt, 0, 1).resistance = r.v[0];
						break;
					case Y_HDACYLINDER:
						{
							// With one port (no "debitmetre") leadOut stays unattached.
							hcylinder c = element<hcylinder>(r.pt, 0, 1);
							c.set(r.v[0], r.v[1], r.v[2], r.v[3], r.pt.Length == 2, reason == 2 ? r.v[6] : r.v[5]);
							cyls.Add((r.obj, r.id, c));
						}
						break;
				}
			}
		}

		internal static double flow(double current) { return Math.Sign(current) * Math.Sqrt(Math.Abs(current)); }

		protected override void step()
		{
			sim.doTick();
			foreach (var c in cyls) c.c.move(HSTEP);
			foreach (hsource s in pumps.Values) s.Process(HSTEP);
		}

		/// <summary>Each pipe's flow and end pressures, each cylinder's position and speed.</summary>
		protected override IEnumerable<(uint id, uint obj, double[] v)> answers()
		{
			foreach (var p in pipes) yield return (p.id, p.obj, new[] { flow(p.w.current), p.w.lead_volt[0], p.w.lead_volt[1] });
			foreach (var c in cyls) yield return (c.id, c.obj, new[] { c.c.pos, c.c.speed });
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
