using System.Runtime.InteropServices;

/// <summary>
/// Horizontal electrical link, the twin of asi_linkvelec (asi.verticallinks.cs) turned a quarter: a line of
/// width largeur___ from (0,0) to (largeur___,0), with two connection points at its ends, coloured
/// by etat___, with animated arrows that show the sign of intensity___ and an orange flash while
/// shortcircuit___ is counting down. Its block is the shared one of asi_part plus the run state.
/// </summary>
internal class asi_linkhelec : asi_part<asi_linkhelec.datas>
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class datas : basedatas
	{
		public int etat___;
		public int shortcircuit___;
		public float intensity___;
		public int showintensitypos___;
		public int lastetat___;
		public int lasttick___;
		public float lastangle___;
	};

	public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
	{
		D.pleaseredraw___ &= 0xFE;
		SelectObject(staticpen);
		MoveToEx_(rotation, 0, 0);
		LineTo_(rotation, D.largeur___, 0);
	}
	/// <summary>
	/// The cached arrow sits at mid width and points along +x (from point 0 to point 1); it spins
	/// about the line (the X axis) and is flipped about Y, moved back by largeur___, when the
	/// current changes sign.
	/// </summary>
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
		// Negative current selects orientation 0, and the arrow spins as fast as the current flows.
		if (System.Math.Abs(i) >= 0.001)
			asi_linkhhydr.arrow(d2d, rotation, D.largeur___, ref D.lastangle___, i <= -0.001, 0.2f * dt * i * 1000);
		else d2d.gameObject.SetActive(false);
	}
	/// <summary>
	/// Static repaint in the state colour, or in orange while a short circuit is counting down; the
	/// chevron steps along the line by showintensitypos___ on each call.
	/// </summary>
	public override void visudraw___(lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
	{
		lorvenor.asi.gdiobj pen = null;
		D.pleaseredraw___ &= 0xFD;
		if (D.shortcircuit___ > 0)
		{
			D.shortcircuit___--;
			pen = new lorvenor.asi.gdiobj(1, (new UnityEngine.Color32(0xFF, 0x80, 0x00, 0xFF)));
			SelectObject(pen);
			MoveToEx_(rotation, 0, 0);
			LineTo_(rotation, D.largeur___, 0);
		}
		else
		{
			if (D.etat___ == -1) SelectObject(unknowpen);
			else if (D.etat___ == 0) SelectObject(falsepen);
			else SelectObject(truepen);
			// Positive flow draws the chevron pointing along +x, negative flow the mirrored one.
			int s = D.intensity___ >= 0.01 ? -5 : (D.intensity___ <= -0.01 ? 5 : 0);
			if (s != 0)
			{
				MoveToEx_(rotation, D.largeur___ / 2 + D.showintensitypos___, 0);
				LineTo_(rotation, D.largeur___ / 2 + s + D.showintensitypos___, -5);

				MoveToEx_(rotation, D.largeur___ / 2 + D.showintensitypos___, 0);
				LineTo_(rotation, D.largeur___ / 2 + s + D.showintensitypos___, 5);

				D.showintensitypos___ -= s / 5;
				if (s < 0 && D.showintensitypos___ >= 5) D.showintensitypos___ = -5;
				if (s > 0 && D.showintensitypos___ <= -5) D.showintensitypos___ = 5;
			}
			MoveToEx_(rotation, 0, 0);
			LineTo_(rotation, D.largeur___, 0);
		}
		if (pen != null) SelectObject(unknowpen);
	}
	/// <summary>
	/// Two type-2 connection points, at the left and right ends of the line.
	/// </summary>
	public override void getconnexion___(ref int[] nconnexion, ref int[] connexiontype, ref decimal[] connexionsx, ref decimal[] connexionsy)
	{
		nconnexion[0] = 2;
		connexiontype[0] = 2;
		connexionsx[0] = 0;
		connexionsy[0] = 0;
		connexiontype[1] = 2;
		connexionsx[1] = D.largeur___;
		connexionsy[1] = 0;
	}
	public override int getproperties___(int propertie, ref object value)
	{
		switch (propertie)
		{
			case 0x55667788: value = 0x8000000Au; return 1;
			case 0x102: value = D.intensity___; return 1;
			case 0x103: value = D.shortcircuit___; return 1;
		}
		return base.getproperties___(propertie, ref value);
	}
	public override int setproperties___(int propertie, object value)
	{
		switch (propertie)
		{
			// Width is clamped to at least 10; height is fixed for this horizontal link.
			case 0: D.largeur___ = (uint)(int)value; if ((int)D.largeur___ < 10) D.largeur___ = 10; return 1;
			case 0x103: D.shortcircuit___ = (int)value; return 1;
			case 0x102: D.intensity___ = (float)value; return 1;
			// A change of state sets all four redraw bits; repeating the same state requests nothing.
			case 0x50000000:
				D.etat___ = (int)value;
				newstate(D.etat___, ref D.lastetat___);
				return 1;
		}
		return base.setproperties___(propertie, value);
	}
	public override void init___()
	{
		base.init___();
		D.showintensitypos___ = 0;
		D.shortcircuit___ = 0;
		D.lastangle___ = 180.0f;
	}
	public override System.IntPtr dllinit___(lorvenor.asi asi, ref uint datasize)
	{
		D.largeur___ = 50;
		D.hauteur___ = 10;
		D.etat___ = -1;
		return base.dllinit___(asi, ref datasize);
	}
}
