using System;
using System.Collections.Generic;

namespace SharpCircuit
{
	/// <summary>
	/// A network of ICircuitElement solved by modified nodal analysis. Unknowns are the node
	/// voltages (node 0 is ground and is left out) followed by one current per voltage source; an
	/// index below nodeCount is a node, nodeCount + n is voltage source n. Connect joins leads into
	/// one node; doTick solves one time step, solving again while a non-linear element changes state.
	/// </summary>
	public class Circuit
	{
		public class Lead
		{
			public readonly ICircuitElement elem;
			public readonly int ndx;
			public Lead(ICircuitElement e, int i) { elem = e; ndx = i; }
		}

		// Conductance from every node to ground, so that a node nothing drives sits at 0.
		public const double GMIN = 1e-12;
		public double timeStep = 0.05;
		public double time;
		public bool converged;
		public int matrixSize;
		public List<ICircuitElement> elements = new List<ICircuitElement>();
		Dictionary<(ICircuitElement, int), (ICircuitElement, int)> joined = new Dictionary<(ICircuitElement, int), (ICircuitElement, int)>();
		bool analyzed;
		int nodeCount;
		double[,] A;
		double[] b;

		public T Create<T>() where T : ICircuitElement, new()
		{
			T e = new T();
			elements.Add(e);
			analyzed = false;
			return e;
		}

		(ICircuitElement, int) find((ICircuitElement, int) k)
		{
			while (joined.TryGetValue(k, out var p)) k = p;
			return k;
		}

		public void Connect(Lead a, Lead b)
		{
			var ra = find((a.elem, a.ndx));
			var rb = find((b.elem, b.ndx));
			if (ra != rb) joined[ra] = rb;
			analyzed = false;
		}

		void analyze()
		{
			var node = new Dictionary<(ICircuitElement, int), int>();
			foreach (ICircuitElement e in elements)
				for (int i = 0; i < e.getLeadCount(); i++)
					if (e.leadIsGround(i)) node[find((e, i))] = 0;
			nodeCount = 1;
			foreach (ICircuitElement e in elements)
			{
				for (int i = 0; i < e.getLeadCount(); i++)
				{
					var r = find((e, i));
					if (!node.TryGetValue(r, out int n)) node[r] = n = nodeCount++;
					e.setLeadNode(i, n);
				}
			}
			int vs = 0;
			foreach (ICircuitElement e in elements)
				for (int j = 0; j < e.getVoltageSourceCount(); j++)
					e.setVoltageSource(j, vs++);
			matrixSize = nodeCount - 1 + vs;
			A = new double[matrixSize, matrixSize];
			b = new double[matrixSize];
			analyzed = true;
		}

		public int vsRow(int vs) { return nodeCount + vs; }
		public void stampMatrix(int r, int c, double v) { if (r > 0 && c > 0) A[r - 1, c - 1] += v; }
		public void stampRightSide(int r, double v) { if (r > 0) b[r - 1] += v; }
		public void stampResistor(int n1, int n2, double r) { stampConductance(n1, n2, 1 / r); }

		public void stampConductance(int n1, int n2, double g)
		{
			stampMatrix(n1, n1, g);
			stampMatrix(n2, n2, g);
			stampMatrix(n1, n2, -g);
			stampMatrix(n2, n1, -g);
		}

		/// <summary>Current i flows from n1 through the element to n2.</summary>
		public void stampCurrentSource(int n1, int n2, double i)
		{
			stampRightSide(n1, -i);
			stampRightSide(n2, i);
		}

		/// <summary>V(n2) - V(n1) = v; the source's current flows from n1 through it to n2.</summary>
		public void stampVoltageSource(int n1, int n2, int vs, double v)
		{
			int r = vsRow(vs);
			stampMatrix(r, n1, -1);
			stampMatrix(r, n2, 1);
			stampRightSide(r, v);
			stampMatrix(n1, r, 1);
			stampMatrix(n2, r, -1);
		}

		public void doTick()
		{
			if (!analyzed) analyze();
			for (int iter = 0; iter < 20; iter++)
			{
				converged = true;
				Array.Clear(A);
				Array.Clear(b);
				for (int n = 1; n < nodeCount; n++) stampMatrix(n, n, GMIN);
				foreach (ICircuitElement e in elements) e.stamp(this);
				// Non-linear elements choose their state from the last solution in step and clear
				// converged when it changes; a pass that changes nothing keeps that solution.
				foreach (ICircuitElement e in elements) e.step(this);
				if (iter > 0 && converged) break;
				double[] x = solve();
				foreach (ICircuitElement e in elements)
				{
					for (int i = 0; i < e.getLeadCount(); i++)
					{
						int n = e.getLeadNode(i);
						e.setLeadVoltage(i, n == 0 ? 0 : x[n - 1]);
					}
				}
				int vs = 0;
				foreach (ICircuitElement e in elements)
					for (int j = 0; j < e.getVoltageSourceCount(); j++, vs++)
						e.setCurrent(vs, x[nodeCount - 1 + vs]);
			}
			time += timeStep;
		}

		/// <summary>Gaussian elimination with partial pivoting; an unknown without a pivot is 0.</summary>
		double[] solve()
		{
			int n = matrixSize;
			double[,] m = (double[,])A.Clone();
			double[] r = (double[])b.Clone();
			double[] x = new double[n];
			bool[] none = new bool[n];
			for (int c = 0; c < n; c++)
			{
				int p = c;
				for (int i = c + 1; i < n; i++) if (Math.Abs(m[i, c]) > Math.Abs(m[p, c])) p = i;
				if (Math.Abs(m[p, c]) < 1e-300) { none[c] = true; continue; }
				for (int j = 0; j < n; j++) (m[c, j], m[p, j]) = (m[p, j], m[c, j]);
				(r[c], r[p]) = (r[p], r[c]);
				for (int i = c + 1; i < n; i++)
				{
					double f = m[i, c] / m[c, c];
					if (f == 0) continue;
					for (int j = c; j < n; j++) m[i, j] -= f * m[c, j];
					r[i] -= f * r[c];
				}
			}
			for (int c = n - 1; c >= 0; c--)
			{
				if (none[c]) continue;
				double s = r[c];
				for (int j = c + 1; j < n; j++) s -= m[c, j] * x[j];
				x[c] = s / m[c, c];
			}
			return x;
		}
	}

	/// <summary>
	/// Common part of the elements: leads, their nodes and voltages, the element's current, a name,
	/// and persistent data (lead voltages then current) to carry a state into a rebuilt circuit.
	/// </summary>
	public abstract class CircuitElement : ICircuitElement
	{
		public string name;
		public int[] lead_node;
		public double[] lead_volt;
		public double current;
		protected int voltSource;

		protected CircuitElement(int leads)
		{
			lead_node = new int[leads];
			lead_volt = new double[leads];
		}

		public Circuit.Lead lead(int i) { return new Circuit.Lead(this, i); }
		public Circuit.Lead leadIn { get { return lead(0); } }
		public Circuit.Lead leadOut { get { return lead(1); } }
		public void setname(string s) { name = s; }

		public virtual void step(Circuit sim) {}
		public virtual void stamp(Circuit sim) {}
		public int getLeadNode(int lead_ndx) { return lead_node[lead_ndx]; }
		public void setLeadNode(int lead_ndx, int node_ndx) { lead_node[lead_ndx] = node_ndx; }
		public int getLeadCount() { return lead_node.Length; }
		public double getLeadVoltage(int leadX) { return lead_volt[leadX]; }
		public void setLeadVoltage(int leadX, double vValue) { lead_volt[leadX] = vValue; }
		public virtual double getCurrent() { return current; }
		public void setCurrent(int voltSourceNdx, double cValue) { current = cValue; }
		public double getVoltageDelta() { return lead_volt[0] - lead_volt[1]; }
		public virtual int getVoltageSourceCount() { return 0; }
		public void setVoltageSource(int leadX, int voltSourceNdx) { voltSource = voltSourceNdx; }
		public virtual bool leadIsGround(int leadX) { return false; }

		// Interface members the solver does not use (no element has internal leads).
		public void beginStep(Circuit sim) {}
		public void reset() { Array.Clear(lead_volt); current = 0; }
		public int getInternalLeadCount() { return 0; }
		public bool leadsAreConnected(int leadX, int leadY) { return false; }
		public bool isWire() { return false; }
		public bool nonLinear() { return false; }

		public int getpersistentdatalength() { return lead_volt.Length + 1; }

		public double[] getpersistentdata()
		{
			double[] d = new double[lead_volt.Length + 1];
			lead_volt.CopyTo(d, 0);
			d[lead_volt.Length] = current;
			return d;
		}

		public void setpersistentdata(double[] d)
		{
			Array.Copy(d, lead_volt, lead_volt.Length);
			current = d[lead_volt.Length];
		}
	}

	public class Resistor : CircuitElement
	{
		public double resistance = 100;
		public Resistor() : base(2) {}
		public override void stamp(Circuit sim) { sim.stampResistor(lead_node[0], lead_node[1], resistance); }
		/// <summary>From leadIn to leadOut.</summary>
		public override double getCurrent() { return getVoltageDelta() / resistance; }
		/// <summary>Pressure (the voltage, in a hydraulic network) at lead i.</summary>
		public double getpression(int i) { return lead_volt[i]; }
	}

	/// <summary>Drives sourceCurrent from leadIn through itself out of leadOut.</summary>
	public class CurrentSource : CircuitElement
	{
		public double sourceCurrent = 0.01;
		public CurrentSource() : base(2) {}
		public override void stamp(Circuit sim) { sim.stampCurrentSource(lead_node[0], lead_node[1], sourceCurrent); }
		public override double getCurrent() { return sourceCurrent; }
	}

	/// <summary>
	/// Holds leadOut at voltage above leadIn, less RINTERNAL times its current (the one flowing from
	/// leadIn to leadOut through it), so that sources and wires in parallel or in a loop share it.
	/// </summary>
	public class VoltageSource : CircuitElement
	{
		public const double RINTERNAL = 1e-9;
		public double voltage;
		public VoltageSource() : base(2) {}
		public override int getVoltageSourceCount() { return 1; }

		public override void stamp(Circuit sim)
		{
			sim.stampVoltageSource(lead_node[0], lead_node[1], voltSource, voltage);
			sim.stampMatrix(sim.vsRow(voltSource), sim.vsRow(voltSource), RINTERNAL);
		}
	}

	/// <summary>A source of 0 V, so that its current is known.</summary>
	public class Wire : VoltageSource {}

	/// <summary>A wire while closed; open, it carries no current.</summary>
	public class Switch : Wire
	{
		public bool closed;

		public override void stamp(Circuit sim)
		{
			if (closed) base.stamp(sim);
			else sim.stampMatrix(sim.vsRow(voltSource), sim.vsRow(voltSource), 1);
		}
	}

	public class Ground : CircuitElement
	{
		public Ground() : base(1) {}
		public override bool leadIsGround(int leadX) { return true; }
	}
}
