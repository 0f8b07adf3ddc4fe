using System;
using System.Runtime.InteropServices;

/// <summary>
/// What the static frame, the supplies, the horizontal link and the motor share of the contract every object honours:
/// the data block D, marshalled by dllinit___/validatedata___, and properties
/// 0..9 and 0x4FFFFFFF. Each part's datas derives from basedatas, whose fields come first in its
/// block; a part sets its defaults in dllinit___ before calling this one.
/// </summary>
internal abstract class asi_part<T> : lorvenor.asi.asiobj where T : asi_part<T>.basedatas, new()
{
    protected T D = new T();
    private nint acodata;

    /// <summary>
    /// Property 3 is the number of connection points.
    /// </summary>
    public override int getproperties___(int propertie, ref object value)
    {
        switch (propertie)
        {
            case 0: value = D.largeur___; return 1;
            case 1: value = D.hauteur___; return 1;
            case 2: value = D.selectionne___; return 1;
            case 3:
                int[] n = new int[1], type = new int[7];
                Decimal[] x = new Decimal[7], y = new Decimal[7];
                getconnexion___(ref n, ref type, ref x, ref y);
                value = n[0];
                return 1;
            case 4: value = D.rotation___; return 1;
            case 5: value = D.posx___; return 1;
            case 6: value = D.posy___; return 1;
            case 7: value = D.ref___; return 1;
            case 8: value = D.desi___; return 1;
            case 9: value = D.fourni___; return 1;
            case 0x4FFFFFFF: value = D.pleaseredraw___; return 1;
        }
        return 0;
    }

    /// <summary>
    /// The size is refused (fixed) unless the part sets it itself.
    /// </summary>
    public override int setproperties___(int propertie, object value)
    {
        switch (propertie)
        {
            case 2: D.selectionne___ = (uint)(int)value; return 1;
            case 4: D.rotation___ = (int)value; return 1;
            case 5: D.posx___ = (int)value; return 1;
            case 6: D.posy___ = (int)value; return 1;
            case 7: D.ref___ = (char[])value; return 1;
            case 8: D.desi___ = (char[])value; return 1;
            case 9: D.fourni___ = (char[])value; return 1;
            case 0x4FFFFFFF: D.pleaseredraw___ = (int)value; return 1;
        }
        return 0;
    }

    /// <summary>
    /// A new state repaints every layer, as the links do.
    /// </summary>
    protected void newstate(int etat, ref int lastetat)
    {
        if (etat != lastetat)
        {
            D.pleaseredraw___ |= 15;
            lastetat = etat;
        }
    }

    /// <summary>
    /// A value shown in the run layer (rounded to digits) that changes repaints that layer.
    /// </summary>
    protected void newshown(float value, int digits, ref float shown)
    {
        if ((float)Math.Round(value, digits) != shown)
        {
            shown = (float)Math.Round(value, digits);
            D.pleaseredraw___ |= 2;
        }
    }

    public override void init___()
    {
        D.pleaseredraw___ |= 1;
    }

    public override nint dllinit___(lorvenor.asi asi, ref uint datasize)
    {
        gasi = asi;
        D.pleaseredraw___ |= 1;
        D.desi___ = new char[512];
        D.ref___ = new char[512];
        D.fourni___ = new char[512];
        datasize = (uint)Marshal.SizeOf<T>(D);
        nint structure = Marshal.AllocHGlobal((int)datasize);
        Marshal.StructureToPtr<T>(D, structure, false);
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
            Marshal.StructureToPtr<T>(D, acodata, false);
        }
        else
        {
            Marshal.PtrToStructure<T>(acodata, D);
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal class basedatas
    {
        // Keep all fields public !!!
        public int posx___;
        public int posy___;
        public int rotation___;
        public uint largeur___;
        public uint hauteur___;
        public uint selectionne___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] desi___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] ref___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] fourni___;
        public int pleaseredraw___;
    }
}
