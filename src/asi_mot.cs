using System;
using System.Runtime.InteropServices;

/// <summary>
/// Motor (engine type 0x80000010, Y_EMOT): a circle marked "M" with its terminals on top, and for
/// model 2 a second row below. The model (property 0x50000000 read as an int) gives the terminals,
/// as the host sizes the engine record (asi.electricinit.cs): 0 and 6 have three (U, V, W, marked "3~"),
/// 1, 3, 4 and 5 two, 2 six (both ends of the three windings). The engine also gets 0x50000001,
/// taken here as the nominal speed, and 0x50000002, the winding resistance. It answers the speed
/// (j0, times 10, set on 0x50000000) and the current (j1, set on 0x50000001), both boxed floats,
/// which the run layers show: a rotor bar turning with the speed and the two values as text.
/// </summary>
internal class asi_mot : asi_part<asi_mot.datas>
{
    public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
    {
        D.pleaseredraw___ = (D.pleaseredraw___ & 254);
        SelectObject(staticpen);
        body(rotation);
        SetTextColor(staticpen.value);
        SetBkMode(0);
        lorvenor.asi.Rect rect = new lorvenor.asi.Rect();
        lorvenor.asi.SetRect(ref rect, 20, 22, 40, 34);
        DrawText_(rotation, "M", 1, ref rect, 261U);
        if (npoints() != 2)
        {
            lorvenor.asi.SetRect(ref rect, 20, 36, 40, 48);
            DrawText_(rotation, "3~", 2, ref rect, 261U);
        }
    }

    /// <summary>
    /// The circle (centre (30,35), radius 25) and a lead from each terminal to it, in the pen
    /// already selected.
    /// </summary>
    private void body(int rotation)
    {
        int[] n = new int[1];
        int[] type = new int[7];
        Decimal[] x = new Decimal[7];
        Decimal[] y = new Decimal[7];
        getconnexion___(ref n, ref type, ref x, ref y);
        SelectObject(GetStockObject(NULL_BRUSH));
        Ellipse_(rotation, 5, 10, 55, 60);
        for (int i = 0; i < n[0]; i++)
        {
            double dy = Math.Sqrt(625 - ((double)x[i] - 30) * ((double)x[i] - 30));
            MoveToEx_(rotation, x[i], y[i], null);
            LineTo_(rotation, x[i], (Decimal)Math.Round(y[i] == 0 ? 35 - dy : 35 + dy));
        }
    }

    private int npoints()
    {
        switch (D.model___)
        {
            case 1:
            case 3:
            case 4:
            case 5:
                return 2;
            case 2:
                return 6;
        }
        return 3;
    }

    /// <summary>
    /// Red while the motor turns, blue while it stands, grey before the engine's first answer; the
    /// speed and the current are written beside the circle.
    /// </summary>
    public override void visudraw___(lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
    {
        D.pleaseredraw___ &= 0xFD;
        lorvenor.asi.gdiobj pen = D.etat___ == -1 ? unknowpen : (D.etat___ == 0 ? falsepen : truepen);
        SelectObject(pen);
        body(rotation);
        if (D.etat___ == -1)
            return;
        SetTextColor(pen.value);
        SetBkMode(0);
        lorvenor.asi.Rect rect = new lorvenor.asi.Rect();
        string str = string.Format("n={0:0.#}", D.speed___);
        lorvenor.asi.SetRect(ref rect, 58, 20, 58, 30);
        DrawText_(rotation, str, str.Length, ref rect, 260U);
        str = string.Format("I={0:0.###}A", D.intensity___);
        lorvenor.asi.SetRect(ref rect, 58, 40, 58, 50);
        DrawText_(rotation, str, str.Length, ref rect, 260U);
    }

    /// <summary>
    /// Every frame while running: a bar across the rotor, turned by one degree per second for each
    /// unit of speed___, rebuilt only while it turns or after a change of state (bit 3).
    /// </summary>
    public override void visudrawdyn___(draw2d d2d, lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
    {
        int t = Environment.TickCount;
        int dt = t - D.lasttick___;
        D.lasttick___ = t;
        if ((D.pleaseredraw___ & 8) != 0)
        {
            D.pleaseredraw___ &= 0xF7;
            d2d.clear();
        }
        if (d2d.created && D.speed___ == 0f)
            return;
        if (dt > 0 && dt < 1000)
            D.angle___ = (D.angle___ + 0.001f * dt * D.speed___) % 360f;
        d2d.init();
        SelectObject(D.etat___ == 1 ? truepen : (D.etat___ == 0 ? falsepen : unknowpen));
        double a = D.angle___ * Math.PI / 180, c = 20 * Math.Cos(a), s = 20 * Math.Sin(a);
        MoveToEx_(rotation, (Decimal)Math.Round(30 - c), (Decimal)Math.Round(35 + s), null);
        LineTo_(rotation, (Decimal)Math.Round(30 + c), (Decimal)Math.Round(35 - s));
        d2d.cook();
    }

    public override void getconnexion___(ref int[] nconnexion, ref int[] connexiontype, ref Decimal[] connexionsx, ref Decimal[] connexionsy)
    {
        // At most 6 points: the host's answer arrays hold 7.
        int n = npoints();
        for (int i = 0; i < n; i++)
        {
            connexiontype[i] = 2;
            connexionsx[i] = n == 2 ? new Decimal(20 + 20 * i) : new Decimal(10 + 20 * (i % 3));
            connexionsy[i] = i < 3 ? 0 : 70;
        }
        nconnexion[0] = n;
    }

    public override int getproperties___(int propertie, ref object value)
    {
        switch (propertie)
        {
            case 0x55667788: value = 0x80000010u; return 1;
            case 0x50000000: value = D.model___; return 1;
            case 0x50000001: value = D.nomspeed___; return 1;
            case 0x50000002: value = D.resistance___; return 1;
        }
        return base.getproperties___(propertie, ref value);
    }

    public override int setproperties___(int propertie, object value)
    {
        switch (propertie)
        {
            // The engine's speed (answer j0 times 10); the state is turning or standing, as the
            // speed shows.
            case 0x50000000:
                D.speed___ = (float)value;
                newshown(D.speed___, 1, ref D.shownspeed___);
                D.etat___ = D.shownspeed___ != 0f ? 1 : 0;
                newstate(D.etat___, ref D.lastetat___);
                return 1;
            // The engine's current (answer j1).
            case 0x50000001:
                D.intensity___ = (float)value;
                newshown(D.intensity___, 3, ref D.shownintensity___);
                return 1;
        }
        return base.setproperties___(propertie, value);
    }

    /// <summary>
    /// Sizes the motor by model (70 high when it has the second row of terminals) and resets the
    /// run state.
    /// </summary>
    public override void init___()
    {
        base.init___();
        D.largeur___ = 60U;
        D.hauteur___ = npoints() == 6 ? 70U : 60U;
        D.etat___ = -1;
        D.lastetat___ = -1;
        D.speed___ = 0f;
        D.shownspeed___ = 0f;
        D.intensity___ = 0f;
        D.shownintensity___ = 0f;
        D.angle___ = 0f;
    }

    public override nint dllinit___(lorvenor.asi asi, ref uint datasize)
    {
        D.model___ = 0;
        D.nomspeed___ = 1500.0;
        D.resistance___ = 100.0;
        init___();
        return base.dllinit___(asi, ref datasize);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal class datas : basedatas
    {
        public int model___;
        public double nomspeed___;
        public double resistance___;
        public float speed___;
        public float shownspeed___;
        public float intensity___;
        public float shownintensity___;
        public float angle___;
        public int etat___;
        public int lastetat___;
        public int lasttick___;
    }
}
