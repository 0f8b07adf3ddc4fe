using System;
using System.Runtime.InteropServices;

/// <summary>
/// The static drawing object of "static.aco": a plain frame of largeur___ by hauteur___. It is on
/// neither engine channel (0x55667788 and 0x66778899 are not answered), has no connection point
/// and is only placed, sized, selected and saved.
/// </summary>
internal class asi_dummy : asi_part<asi_dummy.datas>
{
    public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
    {
        D.pleaseredraw___ = (D.pleaseredraw___ & 254);
        SelectObject(staticpen);
        SelectObject(GetStockObject(NULL_BRUSH));
        Rectangle_(rotation, 0, 0, D.largeur___, D.hauteur___);
    }

    public override int setproperties___(int propertie, object value)
    {
        switch (propertie)
        {
            // Width and height are clamped to at least 10 and redraw the frame.
            case 0: D.largeur___ = (uint)Math.Max(10, (int)value); D.pleaseredraw___ |= 1; return 1;
            case 1: D.hauteur___ = (uint)Math.Max(10, (int)value); D.pleaseredraw___ |= 1; return 1;
        }
        return base.setproperties___(propertie, value);
    }

    public override nint dllinit___(lorvenor.asi asi, ref uint datasize)
    {
        D.largeur___ = 100U;
        D.hauteur___ = 50U;
        return base.dllinit___(asi, ref datasize);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal class datas : basedatas
    {
    }
}
