using System;
using System.Collections.Generic;
using SharpCircuit;
using static SharpCircuit.src.hcste;

namespace SharpCircuit.src
{
	/// <summary>
	/// The electric channel: an init builds the circuit from the records
	/// (supplies = voltage sources to ground, wires, coil and motor windings = resistors, contacts =
	/// switches), fast events set the pushbuttons, each run command steps it by HSTEP and answers
	/// every object's currents, point voltages and states in the order asi.enginerecords.cs reads them.
	/// </summary>
	internal class eengine : ychannel<eengine.epart>
	{
		const uint Y_EDCV = 0, Y_EACV = 1, Y_EWIRE = 3, Y_ECOIL = 4, Y_ECONTACT = 5, Y_EMOT = 8;
		// A coil pulls in at SEUIL volts across it (asi_coil.cs); a winding without a resistance of
		// its own has ROHM ohms (asi_coil's resistance___). A motor's speed settles in about TAU
		// seconds at its nominal speed for VDC (2 terminals) or VAC (3 phases) volts.
		const double SEUIL = 6, ROHM = 100, TAU = 0.2, VDC = 24, VAC = 220;
		// Contact models that conduct at rest (asi_contact.getlinkedconnexion___).
		static readonly int[] NC = { 1, 3, 5, 7, 9, 11, 15, 18, 23, 27, 34, 36, 38, 40, 42 };

		/// <summary>
		/// A state that follows on, after tempo seconds for an on-delay or an off-delay (coil models
		/// 3-5, contact models 6-11); ton and toff are the times spent on and off.
		/// </summary>
		internal class etimer
		{
			public bool on, ondelay, offdelay;
			public int state;
			public double tempo, ton, toff;

			public bool set(bool o)
			{
				if (o != on) { on = o; ton = toff = 0; }
				int s = on ? (state != 0 || !ondelay || ton >= tempo - 1e-6 ? 1 : 0) : (state != 0 && offdelay && toff < tempo - 1e-6 ? 1 : 0);
				bool c = s != state;
				state = s;
				return c;
			}

			public void advance(double dt) { if (on) ton += dt; else toff += dt; }
		}

		/// <summary>One record of the init and what the circuit made of it.</summary>
		internal class epart : yrecord
		{
			public CircuitElement[] e;
			// Contact: the terminals each switch joins and in which state (-1: any but 0).
			public (int a, int b, int when)[] path;
			public epart coil;
			public etimer tm = new etimer();
			// Contact: the state asked by the fast events; motor: speed and current.
			public int ev;
			public double speed, current;
		}

		List<epart> parts = new List<epart>();
		Dictionary<uint, Queue<int>> events = new Dictionary<uint, Queue<int>>();

		protected override void packet(uint cmd, byte[] q, int p, uint len)
		{
			// Only property 0 (a contact's asked state) is for the engine; the over-current notice
			// (property 2) names no object it could act on: its target is the client's hydraulic id
			// counter, not the id of the object that sent it.
			if (cmd != 0x1111AB12 || len < 28 || BitConverter.ToUInt32(q, p + 16) != 0) return;
			uint id = BitConverter.ToUInt32(q, p + 12) & 0x7FFFFFFF;
			if (!events.ContainsKey(id)) events[id] = new Queue<int>();
			events[id].Enqueue((int)BitConverter.ToDouble(q, p + 20));
		}

		T element<T>(epart r, int k, int a, int b) where T : CircuitElement, new()
		{
			T e = element<T>(r.pt, a, b);
			r.e[k] = e;
			return e;
		}

		/// <summary>The terminal pairs of a contact model that may conduct (asi_contact.getlinkedconnexion___).</summary>
		static (int, int, int)[] paths(int model, int pairs)
		{
			if (model >= 28 && model <= 32) return new[] { (1, 2, -1) };
			// Changeovers: 0 is the common; 13 and 25 join 0 with 2 in state 1 and with 1 in state 2.
			if (model == 12 || model == 24 || model == 43) return new[] { (0, 1, 0), (0, 2, -1) };
			if (model == 13 || model == 25) return new[] { (0, 1, 2), (0, 2, 1) };
			var p = new (int, int, int)[pairs];
			for (int c = 0; c < pairs; c++) p[c] = (2 * c, 2 * c + 1, Array.IndexOf(NC, model) >= 0 ? 0 : -1);
			return p;
		}

		static bool conducts(int when, int state) { return when < 0 ? state != 0 : state == when; }

		protected override void build(int reason, List<epart> records)
		{
			var old = new Dictionary<uint, epart>();
			if (reason != 0) foreach (epart r in parts) old[r.obj] = r;
			parts = records;
			Ground g = sim.Create<Ground>();
			foreach (epart r in parts)
			{
				int np = r.pt.Length;
				if (old.TryGetValue(r.obj, out epart was) && was.kind == r.kind) { r.tm = was.tm; r.ev = was.ev; r.speed = was.speed; }
				else if (r.kind == Y_ECONTACT) r.ev = (int)r.v[4];
				switch (r.kind)
				{
					case Y_EDCV:
					case Y_EACV:
						r.e = new CircuitElement[1];
						VoltageSource vs = element<VoltageSource>(r, 0, 1, 0);
						vs.voltage = r.kind == Y_EDCV ? r.v[0] : 0;
						sim.Connect(vs.leadIn, g.leadIn);
						break;
					case Y_EWIRE:
						r.e = new CircuitElement[1];
						element<Wire>(r, 0, 0, 1);
						break;
					case Y_ECOIL:
						r.e = new CircuitElement[np / 2];
						for (int k = 0; k < r.e.Length; k++) element<Resistor>(r, k, 2 * k, 2 * k + 1).resistance = ROHM;
						r.tm.tempo = r.v[1];
						r.tm.ondelay = r.v[0] == 3 || r.v[0] == 5;
						r.tm.offdelay = r.v[0] == 4 || r.v[0] == 5;
						break;
					case Y_ECONTACT:
						{
							int model = (int)r.v[2];
							r.path = paths(model, Math.Min((int)r.v[1], np / 2));
							r.e = new CircuitElement[r.path.Length];
							for (int k = 0; k < r.path.Length; k++) element<Switch>(r, k, r.path[k].a, r.path[k].b);
							r.tm.tempo = r.v[3];
							r.tm.ondelay = model == 6 || model == 7 || model == 10 || model == 11;
							r.tm.offdelay = model >= 8 && model <= 11;
						}
						break;
					case Y_EMOT:
						{
							// Two terminals: one winding; three: a star of three; six: windings k to k + 3.
							r.e = new CircuitElement[np == 2 ? 1 : 3];
							Circuit.Lead star = null;
							for (int k = 0; k < r.e.Length; k++)
							{
								Resistor w = element<Resistor>(r, k, k, np == 6 ? k + 3 : np == 2 ? 1 : np);
								w.resistance = r.v[2] > 0 ? r.v[2] : ROHM;
								if (np == 3 && star != null) sim.Connect(star, w.leadOut);
								star = w.leadOut;
							}
						}
						break;
				}
			}
			foreach (epart r in parts)
				if (r.kind == Y_ECONTACT && r.v[0] >= 0) r.coil = parts.Find(c => c.kind == Y_ECOIL && c.id == (uint)r.v[0]);
		}

		/// <summary>
		/// Solves with the contacts as the coils leave them, until no coil changes state (a relay
		/// then closes its own contacts in the step it pulls in).
		/// </summary>
		protected override void step()
		{
			foreach (epart r in parts)
			{
				r.tm.advance(HSTEP);
				if (r.kind == Y_ECONTACT && events.TryGetValue(r.id, out Queue<int> e) && e.Count > 0) r.ev = e.Dequeue();
				if (r.kind == Y_EACV)
					((VoltageSource)r.e[0]).voltage = r.v[0] * Math.Sin(2 * Math.PI * r.v[1] * Program.ges + r.v[2] * Math.PI / 180);
			}
			for (int i = 0; i < 10; i++)
			{
				foreach (epart r in parts)
				{
					if (r.kind != Y_ECONTACT) continue;
					if (r.coil != null) r.tm.set(r.coil.tm.state != 0);
					for (int k = 0; k < r.e.Length; k++) ((Switch)r.e[k]).closed = conducts(r.path[k].when, state(r));
				}
				sim.doTick();
				bool changed = false;
				foreach (epart r in parts)
				{
					if (r.kind != Y_ECOIL) continue;
					bool on = Math.Abs(r.e[0].getVoltageDelta()) >= SEUIL;
					// Model 2 has two windings that drive one state.
					if (r.v[0] == 2 && r.e.Length > 1) on |= Math.Abs(r.e[1].getVoltageDelta()) >= SEUIL;
					changed |= r.tm.set(on);
				}
				if (!changed) break;
			}
			foreach (epart r in parts)
			{
				if (r.kind != Y_EMOT) continue;
				double a = 0;
				foreach (CircuitElement w in r.e) a += Math.Abs(w.getCurrent());
				r.current = r.e.Length == 1 ? a : a / 2;
				double target = r.v[1] * r.current * ((Resistor)r.e[0]).resistance / (r.e.Length == 1 ? VDC : VAC);
				r.speed += (target - r.speed) * Math.Min(1, HSTEP / TAU);
			}
		}

		static int state(epart r) { return r.coil != null ? r.tm.state : r.ev; }

		double[] values(epart r)
		{
			switch (r.kind)
			{
				case Y_EDCV:
				case Y_EACV:
					return new[] { r.id, r.e[0].getCurrent(), volt(r.pt[0]) };
				case Y_EWIRE:
					return new[] { r.e[0].getCurrent(), volt(r.pt[0]), volt(r.pt[1]) };
				case Y_ECOIL:
					{
						var a = new List<double> { r.e[0].getCurrent(), volt(r.pt[0]), volt(r.pt[1]), r.tm.state, r.tm.toff, r.tm.ton, 0 };
						for (int k = 2; k < r.pt.Length; k++) a.Add(volt(r.pt[k]));
						return a.ToArray();
					}
				case Y_ECONTACT:
					{
						int model = (int)r.v[2], s = state(r);
						if (model >= 28 && model <= 32)
							return new[] { s, Math.Abs(r.e[0].getCurrent()), volt(r.pt[0]), volt(r.pt[1]), volt(r.pt[2]) };
						if (model == 12 || model == 13 || model == 24 || model == 25 || model == 43)
							return new[] { s, Math.Abs(r.e[0].getCurrent()), volt(r.pt[0]), volt(r.pt[1]), Math.Abs(r.e[1].getCurrent()), 0, volt(r.pt[2]) };
						var a = new List<double> { r.path.Length, s };
						for (int c = 0; c < r.path.Length; c++) a.AddRange(new[] { r.e[c].getCurrent(), volt(r.pt[2 * c]), volt(r.pt[2 * c + 1]) });
						return a.ToArray();
					}
				case Y_EMOT:
					return new[] { r.speed / 10, r.current };
			}
			return new double[0];
		}

		protected override IEnumerable<(uint id, uint obj, double[] v)> answers()
		{
			foreach (epart r in parts) yield return (r.id, r.obj, values(r));
		}
	}
}
