/*
 * Declares the contract each circuit element gives a Circuit: per-step hooks (beginStep, step,
 * stamp), mapping of leads to nodes, lead voltages and current, voltage-source indices, and tests
 * for wires, ground and nonlinearity.
 */
namespace SharpCircuit
{
	public interface ICircuitElement
	{
		void beginStep(Circuit sim);
		void step(Circuit sim);
		void stamp(Circuit sim);
		void reset();
		int getLeadNode(int lead_ndx);
		void setLeadNode(int lead_ndx, int node_ndx);
		int getLeadCount();
		int getInternalLeadCount();
		double getLeadVoltage(int leadX);
		void setLeadVoltage(int leadX, double vValue);
		double getCurrent();
		void setCurrent(int voltSourceNdx, double cValue);
		double getVoltageDelta();
		int getVoltageSourceCount();
		void setVoltageSource(int leadX, int voltSourceNdx);
		bool leadsAreConnected(int leadX, int leadY);
		bool leadIsGround(int leadX);
		bool isWire();
		bool nonLinear();
	}
}
