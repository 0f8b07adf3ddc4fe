// TEMPORARY: placeholders so src/ builds while the real classes are written. Each class is removed
// from here when its real file lands; this file is deleted at the end.
namespace SharpCircuit
{
	public class Circuit { public class Lead {} public T Create<T>() where T : new() { return new T(); } public void Connect(Lead a, Lead b) {} }
	public class Resistor { public Circuit.Lead leadIn, leadOut; public double resistance; public void setname(string s) {} public double getCurrent() { return 0; } public double getpression(int i) { return 0; } public int getpersistendaralength() { return 0; } public double[] getpersistentdata() { return new double[0]; } public void setpersistentdata(double[] d) {} }
	public class CurrentSource { public Circuit.Lead leadIn, leadOut; public double sourceCurrent; public double[] lead_volt = new double[2]; public void setname(string s) {} public int getpersistendaralength() { return 0; } public double[] getpersistentdata() { return new double[0]; } public void setpersistentdata(double[] d) {} }
	public class Ground { public Circuit.Lead leadIn; }
}
namespace SharpCircuit.src
{
	public static class hcste { public const double RINF = 1e12, REPSILON = 1e-6, AEPSILON = 1e-9; }
	public static class zsimsetup { public static bool usepidforh = false; }
	public static class Program { public static double ges; public static void serve() {} }
}
