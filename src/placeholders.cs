// TEMPORARY: placeholders so src/ builds while the real classes are written. Each class is removed
// from here when its real file lands; this file is deleted at the end.
internal class asi_alimhydr : lorvenor.asi.asiobj { public class datas { public double flow___, pression___; public int pleaseredraw___; } }
internal class asi_alimexhydr : lorvenor.asi.asiobj {}
internal class asi_linkhhydr : lorvenor.asi.asiobj {}
internal class asi_cylhydr : lorvenor.asi.asiobj { public class datas { public uint model___, amor___, tige___; public int btige___, pleaseredraw___; } public datas D = new datas(); }
public class TreeViewItem { public int Id; public string Header; public System.EventHandler Click, Selected, Unselected; public TreeViewItem AddItem(int id, string name, string date, string len) { return null; } }
public class TreeViewControl : UnityEngine.MonoBehaviour { public int mode, Id, Width, Height, X, Y; public static float scaleX = 1, scaleY = 1; public TreeViewItem SelectedItem, RootItem; public filebrowser2 fb2; public UnityEngine.UI.InputField saveif; public string filename, Header; public System.Collections.Generic.List<TreeViewItem> Items; }
public class mainasi2 : UnityEngine.MonoBehaviour { public static string fullcurrentopenfile; public static void enablemorebuttons() {} public static void disablemorebuttons() {} }
public static class asilanguage { public static void init() {} public static string gettranslation(string s) { return s; } }
namespace CompressString { public static class StringCompressor { public static byte[] Compress(byte[] b) { return b; } } }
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
partial class asi_valvehydr
{
  void runvalve2con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve,ref int internaletat,double openprc) {}
  void runvalve3con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {}
  void runvalve4con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {}
  void runvalve5con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {}
  void runvalve6con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {}
}
