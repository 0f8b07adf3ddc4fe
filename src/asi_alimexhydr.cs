/*
 * Draws a hydraulic tank for the host and answers its property queries, keeping its state in a
 * managed datas instance mirrored to an unmanaged block. dllinit___ sets the 40 by 30 size,
 * allocates that block sized from datas, copies D into it and returns the pointer; validatedata___
 * later copies in either direction. Both draw paths share drawtank and differ only in the pen,
 * each clearing its own bit of pleaseredraw___, while init___, dllinit___ and afterloadinit___ set
 * bit 0 again.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Hydraulic tank (exhaust): an open tank with the return line dipping into it from its one
/// type-3 connection at the top. The engine makes that connection a reservoir node (asi.hydraulicinit.cs).
/// </summary>
internal class asi_alimexhydr : lorvenor.asi.asiobj
{
    private asi_alimexhydr.datas D = new asi_alimexhydr.datas();
    private nint acodata;

    public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
    {
        // Masking with 0xFE clears bit 0, the static-drawing request that init___ and the loaders
        // set; it also clears every bit above 7.
        D.pleaseredraw___ &= 0xFE;
        SelectObject(staticpen);
        drawtank(rotation);
    }

    /// <summary>
    /// The tank is the zero-pressure side, so it is drawn in the false colour while running.
    /// </summary>
    public override void visudraw___(lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
    {
        D.pleaseredraw___ &= 0xFD;
        SelectObject(falsepen);
        drawtank(rotation);
    }

    private void drawtank(int rotation)
    {
        // The return line runs from the connection at (20,0) down to y 20, inside the walls drawn
        // next, which start at y 10 and leave the top open.
        MoveToEx_(rotation, 20, 0);
        LineTo_(rotation, 20, 20);
        MoveToEx_(rotation, 0, 10);
        LineTo_(rotation, 0, 30);
        LineTo_(rotation, 40, 30);
        LineTo_(rotation, 40, 10);
    }

    public override void getconnexion___(ref int[] nconnexion, ref int[] connexiontype, ref decimal[] connexionsx, ref decimal[] connexionsy)
    {
        nconnexion[0] = 1;
        connexiontype[0] = 3;
        connexionsx[0] = 20;
        connexionsy[0] = 0;
    }

    public override int getproperties___(int propertie, ref object value)
    {
        switch (propertie)
        {
            case 0x4FFFFFFF: value = D.pleaseredraw___; return 1;
            case 0x66778899: value = 0x80000001u; return 1;
            case 0: value = D.largeur___; return 1;
            case 1: value = D.hauteur___; return 1;
            case 2: value = D.selectionne___; return 1;
            case 3: value = 1; return 1;//nb connexions
            case 4: value = D.rotation___; return 1;
            case 5: value = D.posx___; return 1;
            case 6: value = D.posy___; return 1;
        }
        return 0;
    }

    public override int setproperties___(int propertie, object value)
    {
        switch (propertie)
        {
            case 0x4FFFFFFF: D.pleaseredraw___ = (int)value; return 1;
            // Size and connection count are fixed, so writes to 0, 1 and 3 are refused with 0.
            case 0: return 0;
            case 1: return 0;
            // The value arrives as a boxed int, and unboxing it straight to uint would throw,
            // hence the two casts.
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

    public override nint dllinit___(lorvenor.asi asi, ref uint datasize)
    {
        gasi = asi;
        D.pleaseredraw___ |= 1;
        D.largeur___ = 40U;
        D.hauteur___ = 30U;
        // Marshal.SizeOf follows the Sequential, Pack 8 layout, so the block's size depends on the
        // field order of datas.
        datasize = (uint)Marshal.SizeOf<datas>(D);
        nint structure = Marshal.AllocHGlobal((int)datasize);
        Marshal.StructureToPtr<asi_alimexhydr.datas>(D, structure, false);
        acodata = structure;
        return structure;
    }

    public override void afterloadinit___()
    {
        D.pleaseredraw___ |= 1;
    }

    public override void validatedata___(bool read)
    {
        // With read true, D is written out to the block; with read false, D is reloaded from it.
        if (read)
        {
            Marshal.StructureToPtr<asi_alimexhydr.datas>(D, acodata, false);
        }
        else
        {
            Marshal.PtrToStructure<asi_alimexhydr.datas>(acodata, D);
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private class datas
    {
        // Keep all fields public !!!
        public int posx___;
        public int posy___;
        public int rotation___;
        public uint largeur___;
        public uint hauteur___;
        public uint selectionne___;
        public int pleaseredraw___;
    }
}
