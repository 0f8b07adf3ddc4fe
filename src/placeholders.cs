// TEMPORARY: placeholders so src/ builds while the real classes are written. Each class is removed
// from here when its real file lands; this file is deleted at the end.
internal class asi_alim24v : lorvenor.asi.asiobj {}
internal class asi_alim0v : lorvenor.asi.asiobj {}
internal class asi_aliml1 : lorvenor.asi.asiobj {}
internal class asi_aliml2 : lorvenor.asi.asiobj {}
internal class asi_aliml3 : lorvenor.asi.asiobj {}
internal class asi_linkhelec : lorvenor.asi.asiobj {}
internal class asi_mot : lorvenor.asi.asiobj {}
internal class asi_dummy : lorvenor.asi.asiobj {}
internal class asi_alimhydr : lorvenor.asi.asiobj { public class datas { public double flow___, pression___; public int pleaseredraw___; } }
internal class asi_alimexhydr : lorvenor.asi.asiobj {}
internal class asi_linkhhydr : lorvenor.asi.asiobj {}
internal class asi_cylhydr : lorvenor.asi.asiobj { public class datas { public uint model___, amor___, tige___; public int btige___, pleaseredraw___; } public datas D = new datas(); }
public class TreeViewItem { public int Id; public string Header; public System.EventHandler Click, Selected, Unselected; public TreeViewItem AddItem(int id, string name, string date, string len) { return null; } }
public class TreeViewControl : UnityEngine.MonoBehaviour { public int mode, Id, Width, Height, X, Y; public static float scaleX = 1, scaleY = 1; public TreeViewItem SelectedItem, RootItem; public filebrowser2 fb2; public UnityEngine.UI.InputField saveif; public string filename, Header; public System.Collections.Generic.List<TreeViewItem> Items; }
public class mainasi2 : UnityEngine.MonoBehaviour { public static string fullcurrentopenfile; public static void enablemorebuttons() {} public static void disablemorebuttons() {} }
public static class asilanguage { public static void init() {} public static string gettranslation(string s) { return s; } }
namespace CompressString { public static class StringCompressor { public static byte[] Compress(byte[] b) { return b; } } }
partial class asi_valvehydr
{
  void runvalve2con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve,ref int internaletat,double openprc) {}
  void runvalve3con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {}
  void runvalve4con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {}
  void runvalve5con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {}
  void runvalve6con___(int iEllapsed,ref double[] matrixin,ref double[] matrixout,ref int[] matrixwrite,int valve) {}
}
