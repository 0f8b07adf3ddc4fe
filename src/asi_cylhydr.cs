using System;
using System.Runtime.InteropServices;

/// <summary>
/// Hydraulic cylinder: a 100 x 30 body with its ports below, port 0 on the cap (extend) side and,
/// for a double-acting model, port 1 on the rod side; the piston travels 80 units and the rod
/// sticks out by up to 90. The engine (Y_HDACYLINDER, asi.hydraulicinit.cs) gets its seven values from
/// 0x66000001..7 and answers the rod position (0x66000000, 0..1 of the stroke) and speed
/// (0x66000001, stroke fractions per second). It also runs locally: run___ writes the end sensor
/// and position symbols, so valves and contacts that read them follow the rod.
/// </summary>
internal class asi_cylhydr : lorvenor.asi.asiobj
{
    public asi_cylhydr.datas D = new asi_cylhydr.datas();
    private nint acodata;
    private int confchanged;
    // Model 0: double-acting, two ports. Model 1: single-acting with spring return, port 0 only.
    private const int NMODELS = 2;

    private int ports()
    {
        return D.model___ == 0 ? 2 : 1;
    }

    private int pistonx()
    {
        return 10 + (int)Math.Round(D.position___ * 80);
    }

    public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
    {
        D.pleaseredraw___ &= 0xFE;
        SelectObject(staticpen);
        SelectObject(GetStockObject(NULL_BRUSH));
        Rectangle_(rotation, 0, 0, 100, 30);
        drawports(rotation, staticpen, staticpen);
        drawrod(rotation);
        int xp = pistonx();
        // The spring of the single-acting model fills the rod-side chamber in a zigzag.
        if (ports() == 1)
        {
            MoveToEx_(rotation, xp + 3, 15);
            for (int k = 1; k < 8; k++)
                LineTo_(rotation, xp + 3 + k * (96 - xp) / 8, (k & 1) != 0 ? 3 : 27);
            LineTo_(rotation, 99, 15);
        }
        if (D.hidedetails___ == 0)
        {
            string t = (tostr(D.desi___) + string.Format(" Ø{0}/{1} - {2}", D.pidia___, D.tidia___, D.storke___)).Trim();
            SetBkMode(0);
            SetTextColor(staticpen.value);
            lorvenor.asi.Rect rect = new lorvenor.asi.Rect();
            lorvenor.asi.SetRect(ref rect, 0, -14, 100, -2);
            DrawText_(rotation, t, t.Length, ref rect, 261U);
        }
    }

    /// <summary>
    /// While running, each port stub is lit when its pressure reaches 800 (as the valves light
    /// theirs), and piston and rod are in the true colour while the rod moves.
    /// </summary>
    public override void visudraw___(lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
    {
        D.pleaseredraw___ &= 0xFD;
        drawports(rotation, D.visuetat1___ != 0 ? truepen : falsepen, D.visuetat2___ != 0 ? truepen : falsepen);
        SelectObject(D.speed___ != 0 ? truepen : falsepen);
        drawrod(rotation);
    }

    private void drawports(int rotation, lorvenor.asi.gdiobj pen1, lorvenor.asi.gdiobj pen2)
    {
        SelectObject(pen1);
        MoveToEx_(rotation, 10, 30);
        LineTo_(rotation, 10, 40);
        if (ports() == 2)
        {
            SelectObject(pen2);
            MoveToEx_(rotation, 90, 30);
            LineTo_(rotation, 90, 40);
        }
    }

    private void drawrod(int rotation)
    {
        int xp = pistonx();
        SelectObject(GetStockObject(NULL_BRUSH));
        Rectangle_(rotation, xp - 2, 1, xp + 3, 30);
        MoveToEx_(rotation, xp + 3, 12);
        LineTo_(rotation, xp + 100, 12);
        LineTo_(rotation, xp + 100, 18);
        LineTo_(rotation, xp + 3, 18);
        // Rod end 1 carries an eye.
        if (D.btige___ == 1)
            Ellipse_(rotation, xp + 100, 10, xp + 110, 20);
    }

    /// <summary>
    /// Writes the sensor symbols from the rod position: mini is 1 at the retracted end, maxi 1 at
    /// the extended end, and the position symbol holds the position in percent. Each is written
    /// only when its value changes (init___ forces the first write); quickvarwrite itself skips an
    /// empty symbol. Ports read at 800 or more light their stubs.
    /// </summary>
    public override void run___(int iEllapsed, ref double[] matrixin, ref double[] matrixout, ref int[] matrixwrite)
    {
        int v1 = matrixin[0] >= 800 ? 1 : 0;
        int v2 = (ports() == 2 && matrixin[1] >= 800) ? 1 : 0;
        if (v1 != D.visuetat1___ || v2 != D.visuetat2___)
        {
            D.visuetat1___ = v1;
            D.visuetat2___ = v2;
            D.pleaseredraw___ |= 2;
        }
        int mini = D.position___ <= 0.001 ? 1 : 0;
        int maxi = D.position___ >= 0.999 ? 1 : 0;
        int pos = (int)Math.Round(D.position___ * 100);
        if (mini != D.lastmini___)
        {
            quickvarwrite(D.capteurminisymbol___, mini);
            D.lastmini___ = mini;
        }
        if (maxi != D.lastmaxi___)
        {
            quickvarwrite(D.capteurmaxisymbol___, maxi);
            D.lastmaxi___ = maxi;
        }
        if (pos != D.lastpos___)
        {
            quickvarwrite(D.possymbol___, pos);
            D.lastpos___ = pos;
        }
    }

    public override void getconnexion___(ref int[] nconnexion, ref int[] connexiontype, ref decimal[] connexionsx, ref decimal[] connexionsy)
    {
        nconnexion[0] = ports();
        connexiontype[0] = 3;
        connexionsx[0] = 10;
        connexionsy[0] = 40;
        if (ports() == 2)
        {
            connexiontype[1] = 3;
            connexionsx[1] = 90;
            connexionsy[1] = 40;
        }
    }

    /// <summary>
    /// The rod end is the mechanical contact zone that roller-driven valves probe
    /// (ismecconnexiontrue___); property 100 gives them the direction of travel.
    /// </summary>
    public override void getmecconnexion___(ref int nconnexion, ref lorvenor.asi.Rect[] rectconnn)
    {
        int xe = pistonx() + 100;
        rectconnn[0] = new lorvenor.asi.Rect(xe - 5, 10, xe + 5, 20);
        nconnexion = 1;
    }

    /// <summary>
    /// Get 0x66000001 is the stroke while set 0x66000001 is the engine's rod speed, two different
    /// fields, as the coil does with 0x50000000.
    /// </summary>
    public override int getproperties___(int propertie, ref object value)
    {
        switch (propertie)
        {
            case 0x4FFFFFFF: value = D.pleaseredraw___; return 1;
            case 0x66778899: value = 0xC0000004u; return 1;
            case 0: value = D.largeur___; return 1;
            case 1: value = D.hauteur___; return 1;
            case 2: value = D.selectionne___; return 1;
            case 3: value = ports(); return 1;//nb connexions
            case 4: value = D.rotation___; return 1;
            case 5: value = D.posx___; return 1;
            case 6: value = D.posy___; return 1;
            case 7: value = D.ref___; return 1;
            case 8: value = D.desi___; return 1;
            case 9: value = D.fourni___; return 1;
            case 100: value = Math.Sign(D.speed___); return 1;
            case 0x66000000: value = D.position___; return 1;
            case 0x66000001: value = D.storke___; return 1;
            case 0x66000002: value = D.pidia___; return 1;
            case 0x66000003: value = D.tidia___; return 1;
            case 0x66000004: value = D.load___; return 1;
            case 0x66000005: value = ports(); return 1;
            case 0x66000006: value = Math.Min(100.0, Math.Max(0.0, D.initialpos___)) / 100; return 1;
            case 0x66000007: value = D.position___; return 1;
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
            case 7: D.ref___ = (char[])value; return 1;
            case 8: D.desi___ = (char[])value; return 1;
            case 9: D.fourni___ = (char[])value; return 1;
            // Rod position from the engine; both drawing layers follow once the piston has moved
            // by a drawing unit.
            case 0x66000000:
                D.position___ = Math.Min(1.0, Math.Max(0.0, (float)value));
                if (pistonx() != D.lastdrawpos___)
                {
                    D.lastdrawpos___ = pistonx();
                    D.pleaseredraw___ |= 3;
                }
                return 1;
            case 0x66000001:
                if (((float)value != 0) != (D.speed___ != 0))
                    D.pleaseredraw___ |= 2;
                D.speed___ = (float)value;
                return 1;
        }
        return 0;
    }

    /// <summary>
    /// Back to the initial position, at rest, with every symbol due to be written on the first run.
    /// </summary>
    public override void init___()
    {
        D.pleaseredraw___ |= 1;
        D.position___ = Math.Min(100.0, Math.Max(0.0, D.initialpos___)) / 100;
        D.lastdrawpos___ = pistonx();
        D.speed___ = 0;
        D.visuetat1___ = 0;
        D.visuetat2___ = 0;
        D.lastmini___ = -1;
        D.lastmaxi___ = -1;
        D.lastpos___ = -1;
    }

    /// <summary>
    /// The panel's model strip has one picture per model.
    /// </summary>
    public override object getconf___(out uint model, out int nmodel)
    {
        model = D.model___;
        nmodel = NMODELS;
        return D;
    }

    /// <summary>
    /// 0xffffffff is the host's poll: bit 2 once after the model changed (its ports with it).
    /// Any other value is a model chosen in the panel.
    /// </summary>
    public override int setconf___(uint model, object P)
    {
        if (model == 0xffffffff)
        {
            int r = confchanged;
            confchanged = 0;
            return r;
        }
        if (model < NMODELS && model != D.model___)
        {
            D.model___ = model;
            D.pleaseredraw___ |= 15;
            confchanged = 2;
        }
        return 1;
    }

    public override object getD()
    {
        return D;
    }

    public override nint dllinit___(lorvenor.asi asi, ref uint datasize)
    {
        gasi = asi;
        D.pleaseredraw___ |= 1;
        D.largeur___ = 200U;
        D.hauteur___ = 40U;
        D.storke___ = 200.0;
        D.pidia___ = 50.0;
        D.tidia___ = 25.0;
        datasize = (uint)Marshal.SizeOf<datas>(D);
        nint structure = Marshal.AllocHGlobal((int)datasize);
        Marshal.StructureToPtr<asi_cylhydr.datas>(D, structure, false);
        D.capteurminisymbol___ = new char[512];
        D.capteurmaxisymbol___ = new char[512];
        D.possymbol___ = new char[512];
        D.desi___ = new char[512];
        D.ref___ = new char[512];
        D.fourni___ = new char[512];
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
            Marshal.StructureToPtr<asi_cylhydr.datas>(D, acodata, false);
        }
        else
        {
            Marshal.PtrToStructure<asi_cylhydr.datas>(acodata, D);
        }
    }

    /// <summary>
    /// Field order, types and SizeConst values set the unmanaged block that dllinit___ allocates
    /// and validatedata___ copies; the panel (asiproperties) edits these fields by name, the _uint
    /// rows (storke___, pidia___, tidia___, load___) as doubles.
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
        public uint model___;
        public uint amor___;
        public uint tige___;
        public int btige___;
        public double storke___;
        public double pidia___;
        public double tidia___;
        public double load___;
        public double initialpos___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] capteurminisymbol___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] capteurmaxisymbol___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] possymbol___;
        public int hidedetails___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] desi___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] ref___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] fourni___;
        public double position___;
        public float speed___;
        public int visuetat1___;
        public int visuetat2___;
        public int lastdrawpos___;
        public int lastmini___;
        public int lastmaxi___;
        public int lastpos___;
        public int pleaseredraw___;
    }
}
