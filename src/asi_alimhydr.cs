using System;
using System.Runtime.InteropServices;

/// <summary>
/// Hydraulic pump (supply): a circle with the delivery triangle pointing down to its one type-3
/// connection at the bottom. The engine init (asi.hydraulicinit.cs) reads pression___ as property 0x500 (max
/// pressure, per-unit) and flow___ as property 0x400 (l/min, sent /1000), and puts the pump's own
/// reservoir node one grid unit above the connection, which stays inside the circle.
/// </summary>
internal class asi_alimhydr : lorvenor.asi.asiobj
{
    public asi_alimhydr.datas D = new asi_alimhydr.datas();
    private nint acodata;

    public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
    {
        D.pleaseredraw___ &= 0xFE;
        SelectObject(staticpen);
        drawpump(rotation);
    }

    /// <summary>
    /// While running the pump delivers, so it is drawn in the true colour.
    /// </summary>
    public override void visudraw___(lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
    {
        D.pleaseredraw___ &= 0xFD;
        SelectObject(truepen);
        drawpump(rotation);
    }

    private void drawpump(int rotation)
    {
        SelectObject(GetStockObject(NULL_BRUSH));
        Ellipse_(rotation, 0, 0, 40, 40);
        decimal[,] triangle = { { 13, 28 }, { 27, 28 }, { 20, 40 } };
        Polygon_(rotation, triangle, 3);
    }

    public override void getconnexion___(ref int[] nconnexion, ref int[] connexiontype, ref decimal[] connexionsx, ref decimal[] connexionsy)
    {
        nconnexion[0] = 1;
        connexiontype[0] = 3;
        connexionsx[0] = 20;
        connexionsy[0] = 40;
    }

    public override int getproperties___(int propertie, ref object value)
    {
        switch (propertie)
        {
            case 0x4FFFFFFF: value = D.pleaseredraw___; return 1;
            case 0x66778899: value = 0x80000000u; return 1;
            case 0: value = D.largeur___; return 1;
            case 1: value = D.hauteur___; return 1;
            case 2: value = D.selectionne___; return 1;
            case 3: value = 1; return 1;//nb connexions
            case 4: value = D.rotation___; return 1;
            case 5: value = D.posx___; return 1;
            case 6: value = D.posy___; return 1;
            case 0x400: value = D.flow___; return 1;
            case 0x500: value = D.pression___; return 1;
        }
        return 0;
    }

    public override int setproperties___(int propertie, object value)
    {
        switch (propertie)
        {
            case 0x4FFFFFFF: D.pleaseredraw___ = (int)value; return 1;
            case 0: return 0;
            case 1: return 0;
            case 2: D.selectionne___ = (uint)(int)value; return 1;
            case 3: return 0;
            case 4: D.rotation___ = (int)value; return 1;
            case 5: D.posx___ = (int)value; return 1;
            case 6: D.posy___ = (int)value; return 1;
        }
        return 0;
    }

    public override void init___()
    {
        D.pleaseredraw___ |= 1;
    }

    /// <summary>
    /// The panel edits flow___ and pression___ through getD(); the pump has no model strip.
    /// </summary>
    public override object getconf___(out uint model, out int nmodel)
    {
        model = 0;
        nmodel = 0;
        return D;
    }

    public override object getD()
    {
        return D;
    }

    public override nint dllinit___(lorvenor.asi asi, ref uint datasize)
    {
        gasi = asi;
        D.pleaseredraw___ |= 1;
        D.largeur___ = 40U;
        D.hauteur___ = 40U;
        D.flow___ = 10.0;
        D.pression___ = 1.0;
        datasize = (uint)Marshal.SizeOf<datas>(D);
        nint structure = Marshal.AllocHGlobal((int)datasize);
        Marshal.StructureToPtr<asi_alimhydr.datas>(D, structure, false);
        acodata = structure;
        return structure;
    }

    public override void afterloadinit___()
    {
        D.pleaseredraw___ |= 1;
    }

    public override void validatedata___(bool read)
    {
        if (read)
        {
            Marshal.StructureToPtr<asi_alimhydr.datas>(D, acodata, false);
        }
        else
        {
            Marshal.PtrToStructure<asi_alimhydr.datas>(acodata, D);
        }
    }

    /// <summary>
    /// Field order and types set the unmanaged block that dllinit___ allocates and validatedata___
    /// copies; the panel (asiproperties) edits flow___, pression___ and pleaseredraw___ by name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public class datas
    {
        // Keep all fields public !!!
        public int posx___;
        public int posy___;
        public int rotation___;
        public uint largeur___;
        public uint hauteur___;
        public uint selectionne___;
        public double flow___;
        public double pression___;
        public int pleaseredraw___;
    }
}
