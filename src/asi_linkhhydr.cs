/// <summary>
/// Horizontal hydraulic link, the twin of asi_linkvhydr: a line of width largeur___ from (0,0) to
/// (largeur___,0), with two type-3 connection points at its ends, coloured by etat___ (0x60000000)
/// while running, with an arrow that spins at a constant rate and points by the sign of
/// intensity___ (0x202).
/// </summary>
internal class asi_linkhhydr : lorvenor.asi.asiobj
{
    private System.IntPtr acodata;
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    class datas
    {
        public uint largeur___;
        public uint hauteur___;
        public int etat___;
        public uint selectionne___;
        public int posx___;
        public int posy___;
        public int rotation___;
        public int usecustomcolor___;
        public uint c_static___;
        public uint c_true___;
        public uint c_false___;
        public int l_style___;
        public lorvenor.asi.gdiobj p_static___;
        public lorvenor.asi.gdiobj p_true___;
        public lorvenor.asi.gdiobj p_false___;
        public float intensity___;
        public int showintensitypos___;
        public int pleaseredraw___;
        public int lastetat___;
        public int lasttick___;
        public float lastangle___;
    };
    private datas D = new datas();

    public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
    {
        D.pleaseredraw___ &= 0xFE;
        SelectObject(staticpen);
        MoveToEx_(rotation, 0, 0);
        LineTo_(rotation, D.largeur___, 0);
    }
    public override void visudraw___(lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
    {
        D.pleaseredraw___ &= 0xFD;
        if (D.etat___ == -1)
        {
            SelectObject(unknowpen);
        }
        else if (D.etat___ == 0)
        {
            SelectObject(falsepen);
        }
        else
        {
            SelectObject(truepen);
        }
        MoveToEx_(rotation, 0, 0);
        LineTo_(rotation, D.largeur___, 0);
    }
    public override void visudrawdyn___(draw2d d2d, lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
    {
        if ((D.pleaseredraw___ & 8) != 0)
        {
            D.pleaseredraw___ &= 0xF7;
            d2d.clear();
        }
        if (!d2d.created)
        {
            d2d.init();
            if (D.etat___ != 1) SelectObject(falsepen); else SelectObject(truepen);
            // The arrow head sits at mid width, pointing towards point 1.
            MoveToEx_(rotation, D.largeur___ / 2, 0);
            LineTo_(rotation, D.largeur___ / 2 - 5, -5);

            MoveToEx_(rotation, D.largeur___ / 2, 0);
            LineTo_(rotation, D.largeur___ / 2 - 5, 5);
            d2d.cook();
        }
        int t = System.Environment.TickCount;
        int dt = t - D.lasttick___;
        D.lasttick___ = t;
        float i = D.intensity___;
        // As in the vertical link, positive intensity selects orientation 0; the arrow spins at a
        // constant rate.
        if (System.Math.Abs(i) >= 0.001)
            arrow(d2d, rotation, D.largeur___, ref D.lastangle___, i >= 0.001, 0.2f * dt);
        else d2d.gameObject.SetActive(false);
    }
    /// <summary>
    /// Shows the arrow's layer in orientation 0 (forward) or 180 and spins it by spin degrees about
    /// the link; the horizontal wire shares it. A change of orientation is a half turn across the
    /// link that also moves the layer by the link's length along it (towards point 1 on going to
    /// 0, back on going to 180, the way the rotation lays the link), so the arrow stays on the link.
    /// While the link lies along X the spin is about X and the flip about Y; rotations 1 and 3 swap
    /// them.
    /// </summary>
    internal static void arrow(draw2d d2d, int rotation, uint largeur, ref float lastangle, bool forward, float spin)
    {
        float angle = forward ? 0 : 180, flip = 0;
        if (lastangle != angle)
        {
            float l = forward ? largeur : -(float)largeur;
            UnityEngine.Vector3 p = d2d.transform.localPosition;
            switch (rotation & 3)
            {
                case 0: p.x += l * draw2d.screencoef.x; break;
                case 1: p.y -= l * draw2d.screencoef.y; break;
                case 2: p.x -= l * draw2d.screencoef.x; break;
                case 3: p.y += l * draw2d.screencoef.y; break;
            }
            d2d.transform.localPosition = p;
            flip = 180;
        }
        d2d.transform.Rotate((rotation & 1) == 0 ? new UnityEngine.Vector3(spin, flip, 0) : new UnityEngine.Vector3(flip, spin, 0));
        lastangle = angle;
        d2d.gameObject.SetActive(true);
    }
    public override void getconnexion___(ref int[] nconnexion, ref int[] connexiontype, ref decimal[] connexionsx, ref decimal[] connexionsy)
    {
        nconnexion[0] = 2;
        connexiontype[0] = 3;
        connexionsx[0] = 0;
        connexionsy[0] = 0;
        connexiontype[1] = 3;
        connexionsx[1] = D.largeur___;
        connexionsy[1] = 0;
    }
    public override int getproperties___(int propertie, ref object value)
    {
        switch (propertie)
        {
            case 0x4FFFFFFF: value = D.pleaseredraw___; return 1;
            case 0x66778899: value = 0x80000002u; return 1;//droits
            case 0: value = D.largeur___; return 1;
            case 1: value = D.hauteur___; return 1;
            case 2: value = D.selectionne___; return 1;
            case 3: value = 2; return 1;//nb connexions
            case 4: value = D.rotation___; return 1;
            case 5: value = D.posx___; return 1;
            case 6: value = D.posy___; return 1;
            case 0x202: value = D.intensity___; return 1;
            case 0x60000000: value = D.etat___; return 1;
        }
        return 0;
    }
    public override int setproperties___(int propertie, object value)
    {
        switch (propertie)
        {
            case 0x4FFFFFFF: D.pleaseredraw___ = (int)value; return 1;
            // Width is clamped to at least 10, and height cannot be set.
            case 0: D.largeur___ = (uint)(int)value; if ((int)D.largeur___ < 10) D.largeur___ = 10; return 1;
            case 1: return 0;
            case 2: D.selectionne___ = (uint)(int)value; return 1;
            case 3: return 0;
            case 4: D.rotation___ = (int)value; return 1;
            case 5: D.posx___ = (int)value; return 1;
            case 6: D.posy___ = (int)value; return 1;
            case 0x202: D.intensity___ = (float)value; return 1;
            // A change of state sets all four redraw bits.
            case 0x60000000:
                {
                    D.etat___ = (int)value;
                    if (D.etat___ != D.lastetat___)
                    {
                        D.pleaseredraw___ |= 15;
                        D.lastetat___ = D.etat___;
                    }
                    return 1;
                };
        }
        return 0;
    }
    public override void init___()
    {
        D.lastangle___ = 180.0f;
        D.pleaseredraw___ |= 1;
    }
    public override System.IntPtr dllinit___(lorvenor.asi asi, ref uint datasize)
    {
        gasi = asi;
        D.largeur___ = 50;
        D.hauteur___ = 10;
        D.etat___ = -1;
        D.c_static___ = lorvenor.asi.RGB(0, 0, 0);
        D.c_true___ = lorvenor.asi.RGB(255, 0, 0);
        D.c_false___ = lorvenor.asi.RGB(0, 0, 255);
        datasize = (uint)System.Runtime.InteropServices.Marshal.SizeOf<datas>(D);
        System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)datasize);
        System.Runtime.InteropServices.Marshal.StructureToPtr<datas>(D, ptr, false);
        acodata = ptr;
        return ptr;
    }
    public override void afterloadinit___()
    {
        D.pleaseredraw___ |= 1;
    }
    public override void validatedata___(bool read)
    {
        if (read)
        {
            System.Runtime.InteropServices.Marshal.StructureToPtr<datas>(D, acodata, false);
        }
        else
        {
            System.Runtime.InteropServices.Marshal.PtrToStructure<datas>(acodata, D);
        }
    }
};
