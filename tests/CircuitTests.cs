using SharpCircuit;
using Xunit;

namespace asi.Tests
{
	public class CircuitTests
	{
		[Fact]
		public void SolvesNodeVoltagesAndCurrentsOfASmallNetwork()
		{
			// 2 A from ground into a; 10 ohm a-b; two wires b-c; 20 ohm and 20 ohm c-ground. Beside it:
			// 12 V from ground to d, 4 ohm d-ground; and a resistor connected to nothing.
			Circuit sim = new Circuit();
			Ground g = sim.Create<Ground>();
			CurrentSource s = sim.Create<CurrentSource>();
			s.sourceCurrent = 2;
			Resistor r1 = sim.Create<Resistor>(), r2 = sim.Create<Resistor>(), r3 = sim.Create<Resistor>();
			r1.resistance = 10; r2.resistance = 20; r3.resistance = 20;
			Wire w = sim.Create<Wire>(), w2 = sim.Create<Wire>();
			sim.Connect(s.leadIn, g.leadIn);
			sim.Connect(s.leadOut, r1.leadIn);
			sim.Connect(r1.leadOut, w.leadIn);
			sim.Connect(w.leadOut, r2.leadIn);
			sim.Connect(w2.leadIn, w.leadIn);
			sim.Connect(w2.leadOut, w.leadOut);
			sim.Connect(r2.leadIn, r3.leadIn);
			sim.Connect(r2.leadOut, g.leadIn);
			sim.Connect(r3.leadOut, g.leadIn);
			VoltageSource v = sim.Create<VoltageSource>();
			v.voltage = 12;
			Resistor r4 = sim.Create<Resistor>(), alone = sim.Create<Resistor>();
			r4.resistance = 4;
			sim.Connect(v.leadIn, g.leadIn);
			sim.Connect(v.leadOut, r4.leadIn);
			sim.Connect(r4.leadOut, g.leadIn);
			sim.doTick();
			// Node a sits at 2 A × (10 + 20∥20 = 10) Ω = 40 V, and b and c at 2 A × 10 Ω = 20 V.
			Assert.Equal(40, s.lead_volt[1], 6);
			Assert.Equal(20, w.lead_volt[0], 6);
			Assert.Equal(20, r2.lead_volt[0], 6);
			Assert.Equal(2, r1.getCurrent(), 6);
			// The 2 A splits evenly over the two wires in parallel, and again over r2 and r3, so
			// each carries 1 A.
			Assert.Equal(1, w.getCurrent(), 6);
			Assert.Equal(1, w2.getCurrent(), 6);
			Assert.Equal(1, r3.getCurrent(), 6);
			// The 12 V branch shares only ground with the rest, so it carries 12 V / 4 Ω = 3 A.
			Assert.Equal(3, v.getCurrent(), 6);
			// A resistor joined to nothing still solves, with no current.
			Assert.Equal(0, alone.getCurrent(), 6);
		}
	}
}
