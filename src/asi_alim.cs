using System;
using System.Runtime.InteropServices;

/// <summary>
/// Power supply terminal: a label above a small circle whose lead goes down to the one electric
/// connection point at (10,30). The five supplies of the table differ only by the type code the
/// engine reads on the electric channel (0x55667788) and by their label, so this class carries all
/// the code and each supply class only hands those two values to its constructor.
/// </summary>
internal abstract class asi_alim : asi_part<asi_alim.datas>
{
    private readonly uint typecode;
    private readonly string label;

    protected asi_alim(uint typecode, string label)
    {
        this.typecode = typecode;
        this.label = label;
    }

    public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
    {
        D.pleaseredraw___ = (D.pleaseredraw___ & 254);
        SelectObject(staticpen);
        SetTextColor(staticpen.value);
        SetBkMode(0);
        lorvenor.asi.Rect rect = new lorvenor.asi.Rect();
        lorvenor.asi.SetRect(ref rect, 0, 0, 20, 10);
        DrawText_(rotation, label, label.Length, ref rect, 261U);
        terminal(rotation);
    }

    /// <summary>
    /// The circle and its lead, in the pen already selected; the run layer repaints them in the
    /// state colour.
    /// </summary>
    private void terminal(int rotation)
    {
        SelectObject(GetStockObject(NULL_BRUSH));
        Ellipse_(rotation, 5, 10, 15, 20);
        MoveToEx_(rotation, 10, 20, null);
        LineTo_(rotation, 10, 30);
    }

    /// <summary>
    /// Red while a current flows out of (or into) the supply, blue while none does, grey before the
    /// engine's first answer. An over-current (0x103 set) makes it flash orange for a few redraws,
    /// as the wire does with its shortcircuit___ count. The current is written beside the circle.
    /// </summary>
    public override void visudraw___(lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
    {
        D.pleaseredraw___ &= 0xFD;
        lorvenor.asi.gdiobj pen = D.etat___ == -1 ? unknowpen : (D.etat___ == 0 ? falsepen : truepen);
        if (D.shortcircuit___ > 0)
        {
            D.shortcircuit___--;
            // Bit 1 stays set until the count runs out, so the flash goes on by itself.
            D.pleaseredraw___ |= 2;
            if ((D.shortcircuit___ & 1) != 0)
                pen = new lorvenor.asi.gdiobj(1, new UnityEngine.Color32(0xFF, 0x80, 0x00, 0xFF));
        }
        SelectObject(pen);
        terminal(rotation);
        if (D.etat___ == -1)
            return;
        string str = string.Format("{0:0.###}A", D.intensity___);
        SetTextColor(pen.value);
        SetBkMode(0);
        lorvenor.asi.Rect rect = new lorvenor.asi.Rect();
        lorvenor.asi.SetRect(ref rect, 18, 10, 18, 20);
        DrawText_(rotation, str, str.Length, ref rect, 260U);
    }

    public override void getconnexion___(ref int[] nconnexion, ref int[] connexiontype, ref Decimal[] connexionsx, ref Decimal[] connexionsy)
    {
        // The host's arrays hold a single entry for a supply.
        nconnexion[0] = 1;
        connexiontype[0] = 2;
        connexionsx[0] = 10;
        connexionsy[0] = 30;
    }

    public override int getproperties___(int propertie, ref object value)
    {
        switch (propertie)
        {
            case 0x102: value = D.intensity___; return 1;
            case 0x103: value = D.shortcircuit___; return 1;
            case 0x55667788: value = typecode; return 1;
        }
        return base.getproperties___(propertie, ref value);
    }

    public override int setproperties___(int propertie, object value)
    {
        switch (propertie)
        {
            // The engine's current (answer j1, through writeintensity, a boxed float); the state is
            // whether one flows.
            case 0x102:
                D.intensity___ = (float)value;
                D.etat___ = Math.Abs(D.intensity___) >= 0.001f ? 1 : 0;
                newstate(D.etat___, ref D.lastetat___);
                newshown(D.intensity___, 3, ref D.shownintensity___);
                return 1;
            // writeintensity sends 1 for a current of 1e7 or more, else 0: 1 starts the flash,
            // 0 lets a running flash end.
            case 0x103:
                if ((int)value != 0)
                {
                    D.shortcircuit___ = 6;
                    D.pleaseredraw___ |= 2;
                }
                return 1;
        }
        return base.setproperties___(propertie, value);
    }

    public override void init___()
    {
        base.init___();
        D.etat___ = -1;
        D.lastetat___ = -1;
        D.shortcircuit___ = 0;
        D.intensity___ = 0f;
        D.shownintensity___ = 0f;
    }

    public override nint dllinit___(lorvenor.asi asi, ref uint datasize)
    {
        D.largeur___ = 20U;
        D.hauteur___ = 30U;
        D.etat___ = -1;
        D.lastetat___ = -1;
        return base.dllinit___(asi, ref datasize);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal class datas : basedatas
    {
        public float intensity___;
        public float shownintensity___;
        public int etat___;
        public int lastetat___;
        public int shortcircuit___;
    }
}

/// <summary>0 V DC supply: Y_EDCV 0.0 in the engine's init (asi.electricinit.cs).</summary>
internal class asi_alim0v : asi_alim { public asi_alim0v() : base(0x80000000u, "0V") { } }
/// <summary>24 V DC supply: Y_EDCV 24.0.</summary>
internal class asi_alim24v : asi_alim { public asi_alim24v() : base(0x80000001u, "24V") { } }
/// <summary>220 V AC phases L1, L2, L3: Y_EACV with phase 0, 120 and 240.</summary>
internal class asi_aliml1 : asi_alim { public asi_aliml1() : base(0x80000004u, "L1") { } }
internal class asi_aliml2 : asi_alim { public asi_aliml2() : base(0x80000005u, "L2") { } }
internal class asi_aliml3 : asi_alim { public asi_aliml3() : base(0x80000006u, "L3") { } }
