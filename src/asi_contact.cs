/*
 * Draws, wires and animates a family of contact-like schematic symbols, with the variant chosen by
 * the integer model___ (property 0x55667788 accepts 0 to 43). All state lives in one instance of
 * the nested datas class. dllinit___ mirrors it into an unmanaged block, and validatedata___
 * copies it in either direction. The host changes value___ through setproperties___, mouseevent___
 * and animate___; draw___ and visudraw___ then render it, and visudraw___ picks a pen per segment
 * from the _etat arrays. getconnexion___ numbers the terminals and getlinkedconnexion___ joins
 * them by that same numbering for the current value___. The arrays stay null until dllinit___
 * allocates them.
 */
using lorvenor;
using static lorvenor.asi;
using Rect = lorvenor.asi.Rect;
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;
internal class asi_contact: lorvenor.asi.asiobj
{
	/// <summary>
	/// Counter for animate___: it wraps to 0 on every 100th call, and that is when value___ flips.
	/// </summary>
	int gcount___=0;

	int GG = 0;
	/// <summary>
	/// Each per-contact state array holds MAXCONTACT*4 = 128 ints. That bounds the contact index n
	/// used by visudraw___ and the slot index that setproperties___ derives from a property id.
	/// </summary>
	const int MAXCONTACT=32;
	/// <summary>
	/// Unmanaged block of Marshal.SizeOf(D) bytes, allocated by dllinit___. validatedata___ copies
	/// D to and from it, so dllinit___ must have run first.
	/// </summary>
	IntPtr acodata;
	const int NMODELS=44;
	int lastmodel;
	/// <summary>
	/// Sequential layout with Pack 8 fixes the order and alignment of the fields in the unmanaged
	/// copy. Reordering, adding or resizing a field changes datasize and the byte offset of every
	/// field after it. Being a class, the single shared instance D is what StructureToPtr and
	/// PtrToStructure read and fill.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	private class datas
	{
		public int posx___=0;
		public int posy___=0;
		public int rotation___=0;
		public UInt32 largeur___=0;
		public UInt32 hauteur___=0;
		public UInt32 selectionne___=0;

		/// <summary>
		/// Element 0 decides whether a symbol is set: draw___, mouseevent___ and setproperties___
		/// test symbol___[0] against 0 before drawing the label or touching the variable it names.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
		public char[] symbol___ = null;
		/// <summary>
		/// Code groups models by these numbers regardless of this list. Models 28 to 32 use a
		/// three-terminal box. Models 12, 13, 24, 25 and 43 have three terminals per contact, and
		/// all others have two; getconnexion___ gives the positions.
		/// </summary>
		public int model___=0;				// 0: simple, NO	1: simple, NF	2: double, NOF	3: double, NFO	4: pushbutton, NO	5: pushbutton, NF	12: inverter, NO	13: inverter, NF	6: toggle_on	7: toggle_off
		public UInt32 instance___=0;
		/// <summary>
		/// Current position. It is 0 or 1 for most models, and 0, 1 or 2 for models 13 and 25,
		/// which mouseevent___ cycles through three states. draw___, visudraw___ and
		/// getlinkedconnexion___ all branch on it.
		/// </summary>
		public int value___=0;
		public UInt32 num___=0;
		public int dummy1___=0;
		public int dummy2___=0;
		/// <summary>
		/// Set to 1 only when quickvarread succeeds in setproperties___ with id 0x50000000 and
		/// value -1; init___ clears it.
		/// </summary>
		public int quickread___=0;
		/// <summary>
		/// Number of stacked contacts, set to 1 by dllinit___. Every per-contact loop runs
		/// Math.Max(1, ncontact___) times, so 0 behaves like 1, and each further contact is drawn
		/// 20 units lower.
		/// </summary>
		public UInt32 ncontact___=0;
		/// <summary>
		/// Per-contact states indexed by contact number; visudraw___ picks truepen where an entry
		/// equals 1 and falsepen otherwise. setproperties___ fills _etat1___, _etat2___ and
		/// _etat3___ from one interleaved id range.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst =MAXCONTACT*4)]
		public int[] _etat1___ = null;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst =MAXCONTACT*4)]
		public int[] _etat2___ = null;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst =MAXCONTACT*4)]
		public int[] _etat3___ = null;
		/// <summary>
		/// dllinit___ sets 0.1. Property 0x50000002 returns it narrowed to float.
		/// </summary>
		public double tempo___ =0;
		public UInt32 valtempo___=0;
		public int tempolancee___ =0;
		public int tempofinie___ =0;
		/// <summary>
		/// Last value___ that was acted on. A new value___ raises redraw bits 1+2+4+8 only when it
		/// differs from this. init___ resets it to initialstate___.
		/// </summary>
		public int lastvalue___ =0;
		public UInt32 valtempo2___=0;
		public int tempolancee2___ =0;
		public int tempofinie2___ =0;
		public int lastvalue2___ =0;
		public int sens___ =0;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
		public char[] desi___ = null;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
		public char[] ref___ = null;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
		public char[] fourni___ = null;

		/// <summary>
		/// Starting position: init___ copies it into value___, lastvalue___ and lastvalue2___.
		/// dllinit___ sets it to 0, and property 0x50000003 reads it.
		/// </summary>
		public int initialstate___=0;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAXCONTACT*4)]
		public int[] _etat4___ =null;
		/// <summary>
		/// Zeroed by dllinit___ and read through property 256; no code here writes it otherwise.
		/// </summary>
		public float resistance___ =0;
		/// <summary>
		/// Read and written through property 258. getlinkedconnexion___ sets it to 0 whenever it
		/// reports a terminal as not linked.
		/// </summary>
		public float intensity___ =0;

		/// <summary>
		/// Cleared by dllinit___ and init___. Writing property 259 sets it to 1 whatever value is
		/// passed.
		/// </summary>
		public int shortcircuit___=0;
		/// <summary>
		/// Written only through property 1026.
		/// </summary>
		public int pagenum___=0;

		/// <summary>
		/// Set to 1 as a side effect of reading property 0x50000000; init___ clears it.
		/// </summary>
		public int yengine___=0;

		/// <summary>
		/// Redraw flags. A change of value___ ORs in 15 (bits 0 to 3), and init___ and dllinit___
		/// OR in 1. draw___ masks it with 254. Property 0x4FFFFFFF reads and writes it whole.
		/// </summary>
		public int pleaseredraw___=0;
	}
	/// <summary>
	/// The one state record of this symbol. Every override reads or writes it, and validatedata___
	/// marshals it.
	/// </summary>
	datas D = new datas();

	/// <summary>
	/// Draws the static look of the symbol with staticpen. Every coordinate goes with rotation to
	/// the underscore-suffixed drawing calls, so each shape is written once for the unrotated
	/// symbol. In that frame the terminals sit on x=0 and x=70, as getconnexion___ lists them.
	/// </summary>
	public override void draw___(gdiobj staticpen, gdiobj mobilpen, gdiobj connexionpen, int rotation)
	{
		// AND with 254 clears bit 0, the bit init___ and dllinit___ raise, and also every bit from
		// 8 up. Bits 1 to 7 survive, so a value of 15 becomes 14.
		D.pleaseredraw___ &= 254;

		uint i = 0;
		resetminmax();
		SelectObject(staticpen);
		SetTextColor(RGB(0, 0, 0));
		// The text label is drawn only when ref___ is empty and symbol___ is not, each tested on
		// element 0.
		if((D.ref___[0]==0)&&(D.symbol___[0]!=0))
		{
			Rect rect2 = new Rect();
			gasi.SetTextColor(staticpen.value);
			SetBkMode(0);
			rect2.left=0;
			rect2.right=0;
			rect2.top=0;
			rect2.bottom= 0;
			// The first call gets an all-zero rectangle by ref. Its right and bottom are read back
			// as w and h, which place the tick mark and the label in the switch below.
			DrawText_(rotation, tostr(D.symbol___), D.symbol___.Length, ref rect2, 1318u);
			int w=rect2.right;
			int h=rect2.bottom;
			// Only the low two bits of rotation select the layout, so 4 acts like 0. Cases 0 and 2
			// are identical and offset by the text height h; cases 1 and 3 offset by w and differ
			// only in whether -w goes to bottom or top.
			switch(rotation&3)
			{
				case 0:
				// With h=12 the tick runs from y=-25 up to y=-35, and the label rectangle spans
				// y=-22 to 0 between x=25 and x=45.
				MoveToEx_(rotation, 35, -h-13,null);
				LineTo_(rotation, 35, -h-23);
				rect2.left=25;
				rect2.right=45;
				rect2.top=-h-10;
				rect2.bottom=0;
				DrawText_(rotation, tostr(D.symbol___), D.symbol___.Length, ref rect2, 293u);
				break;
				case 1:
				MoveToEx_(rotation, 35, -w-3,null);
				LineTo_(rotation, 35, -w-13);
				rect2.left=25;
				rect2.right=45;
				rect2.top=0;
				rect2.bottom=-w;
				DrawText_(rotation, tostr(D.symbol___), D.symbol___.Length, ref rect2, 294u);
				break;
				case 2:
				MoveToEx_(rotation, 35, -h-13,null);
				LineTo_(rotation, 35, -h-23);
				rect2.left=25;
				rect2.right=45;
				rect2.top=-h-10;
				rect2.bottom=0;
				DrawText_(rotation, tostr(D.symbol___), D.symbol___.Length, ref rect2, 293u);
				break;
				case 3:
				MoveToEx_(rotation, 35, -w-3,null);
				LineTo_(rotation, 35, -w-13);
				rect2.left=25;
				rect2.right=45;
				rect2.top=-w;
				rect2.bottom=0;
				DrawText_(rotation, tostr(D.symbol___), D.symbol___.Length, ref rect2, 294u);
				break;
			}
		}


		// One pass per contact: t counts contacts and i grows by 20 per pass as the vertical
		// offset added to per-contact y coordinates. With ncontact___ 3, i takes 0, 20 and 40.
		// With 0 the loop still runs once, at i=0.
		for(uint t=0;t<Math.Max(1,D.ncontact___);i+=20,t++)
		{

		switch(D.model___)
		{
			// Models 28 to 32 draw a box with three leads at fixed coordinates that ignore i. The
			// blade joins (30,30) to (45,30) when value___ is nonzero and tilts to (40,25) when it
			// is zero. The common mark above is followed by a per-model mark inside the box.
			case 28:
			case 29:
			case 30:
			case 31:
			case 32:
			{
				// Three x,y rows, reused for each filled triangle that model 32 draws.
				decimal[,] points=new decimal[3, 2];
				SelectObject(GetStockObject(NULL_BRUSH));
				Rectangle_(rotation, 10, 0, 60, 60);
				MoveToEx_(rotation, 0, 30, null);
				LineTo_(rotation, 10, 30);
				MoveToEx_(rotation, 45, 30, null);
				LineTo_(rotation, 70, 30);
				MoveToEx_(rotation, 20, 70, null);
				LineTo_(rotation, 20, 30);
				LineTo_(rotation, 30, 30);
				if(D.value___!=0)
				{
					MoveToEx_(rotation, 30, 30, null);
					LineTo_(rotation, 45, 30);
				}
				else
				{
					MoveToEx_(rotation, 30, 30, null);
					LineTo_(rotation, 40, 25);
				}
				MoveToEx_(rotation, 24, 18, null);
				LineTo_(rotation, 17, 11);
				LineTo_(rotation, 24, 4);
				LineTo_(rotation, 31, 11);
				LineTo_(rotation, 24, 18);
				MoveToEx_(rotation, 22, 16, null);
				LineTo_(rotation, 22, 6);
				MoveToEx_(rotation, 26, 16, null);
				LineTo_(rotation, 26, 6);
				// Each of models 29 to 32 adds its own figure in the lower right of the box. Model
				// 28 draws only the common parts.
				if(D.model___==29)
				{
					MoveToEx_(rotation, 40, 45, null);
					LineTo_(rotation, 45, 45);
					MoveToEx_(rotation, 45, 35, null);
					LineTo_(rotation, 45, 55);
					MoveToEx_(rotation, 50, 45, null);
					LineTo_(rotation, 55, 45);
					MoveToEx_(rotation, 50, 35, null);
					LineTo_(rotation, 50, 55);
				}
				if(D.model___==30)
				{
					MoveToEx_(rotation, 35, 55, null);
					LineTo_(rotation, 35, 44);
					MoveToEx_(rotation, 45, 55, null);
					LineTo_(rotation, 45, 44);
					MoveToEx_(rotation, 55, 55, null);
					LineTo_(rotation, 55, 45);
					SetArcDirection_(rotation, 1);
					Arc_(rotation, 46, 55, 35, 40, 46, 45, 35, 45);
					Arc_(rotation, 56, 55, 45, 40, 56, 45, 45, 45);
				}
				if(D.model___==31)
				{
					MoveToEx_(rotation, 35, 40, null);
					LineTo_(rotation, 35, 55);
					LineTo_(rotation, 55, 55);
					LineTo_(rotation, 55, 40);
					MoveToEx_(rotation, 35, 50, null);
					LineTo_(rotation, 55, 50);
				}
				if(D.model___==32)
				{
					MoveToEx_(rotation, 55, 50, null);
					LineTo_(rotation, 40, 50);
					MoveToEx_(rotation, 50, 55, null);
					LineTo_(rotation, 50, 45);
					LineTo_(rotation, 45, 50);
					LineTo_(rotation, 50, 55);
					MoveToEx_(rotation, 45, 45, null);
					LineTo_(rotation, 45, 55);
					MoveToEx_(rotation, 30, 45, null);
					LineTo_(rotation, 30, 55);
					MoveToEx_(rotation, 22, 57, null);
					LineTo_(rotation, 30, 52);
					MoveToEx_(rotation, 22, 43, null);
					LineTo_(rotation, 30, 48);
					MoveToEx_(rotation, 24, 41, null);
					LineTo_(rotation, 25, 45);
					LineTo_(rotation, 21, 45);
					// BLACK_BRUSH fills the four small triangles. NULL_BRUSH is selected again
					// between them so the strokes that follow, and later shapes, stay unfilled.
					SelectObject(GetStockObject(BLACK_BRUSH));
					points[0, 0]=31; points[0, 1]=40;
					points[1, 0]=31; points[1, 1]=43;
					points[2, 0]=34; points[2, 1]=43;
					Polygon_(rotation, points, 3);
					points[0, 0]=34; points[0, 1]=44;
					points[1, 0]=34; points[1, 1]=47;
					points[2, 0]=37; points[2, 1]=47;
					Polygon_(rotation, points, 3);
					SelectObject(GetStockObject(NULL_BRUSH));
					MoveToEx_(rotation, 32, 42, null);
					LineTo_(rotation, 35, 39);
					MoveToEx_(rotation, 35, 46, null);
					LineTo_(rotation, 38, 43);
					SelectObject(GetStockObject(BLACK_BRUSH));
					points[0, 0]=42; points[0, 1]=43;
					points[1, 0]=42; points[1, 1]=40;
					points[2, 0]=45; points[2, 1]=40;
					Polygon_(rotation, points, 3);
					points[0, 0]=45; points[0, 1]=39;
					points[1, 0]=45; points[1, 1]=36;
					points[2, 0]=48; points[2, 1]=36;
					Polygon_(rotation, points, 3);
					SelectObject(GetStockObject(NULL_BRUSH));
					MoveToEx_(rotation, 43, 41, null);
					LineTo_(rotation, 46, 44);
					MoveToEx_(rotation, 46, 37, null);
					LineTo_(rotation, 49, 40);
				}
				break;
			}
			// Three-terminal contact with fixed labels "11", "12" and "14" that are not shifted
			// per contact. With value___ 0 the blade runs straight to (44,30+i) plus a short dash.
			// With 2 it drops to (40,40+i), and any other nonzero value raises it to (40,20+i).
			case 13:
			{
				Rect rect3 = new Rect();
				SetBkMode(0);
				SetRect(ref rect3, 10, 30, 20, 40);
				DrawRText_(rotation, "11", 2, ref rect3, 261u);
				SetRect(ref rect3, 55, 40, 65, 60);
				DrawRText_(rotation, "14", 2, ref rect3, 261u);
				SetRect(ref rect3, 55, 20, 65, 30);
				DrawRText_(rotation, "12", 2, ref rect3, 261u);
				MoveToEx_(rotation, 29, 10+i, null);
				LineTo_(rotation, 29, 8+i);
				LineTo_(rotation, 39, 8+i);
				LineTo_(rotation, 39, 6+i);
				MoveToEx_(rotation, 30, 14+i, null);
				LineTo_(rotation, 32, 13+i);
				MoveToEx_(rotation, 34, 12+i, null);
				LineTo_(rotation, 38, 11+i);
				MoveToEx_(rotation, 30, 14+i, null);
				LineTo_(rotation, 38, 14+i);
				MoveToEx_(rotation, 30, 14+i, null);
				LineTo_(rotation, 32, 15+i);
				MoveToEx_(rotation, 34, 16+i, null);
				LineTo_(rotation, 38, 17+i);
				MoveToEx_(rotation, 34, 8+i, null);
				LineTo_(rotation, 34, 11+i);
				MoveToEx_(rotation, 34, 14+i, null);
				LineTo_(rotation, 34, 17+i);
				MoveToEx_(rotation, 34, 20+i, null);
				LineTo_(rotation, 34, 23+i);
				SelectObject(GetStockObject(NULL_BRUSH));
				Ellipse_(rotation, 38, 18+i, 42, 22+i);
				Ellipse_(rotation, 38, 38+i, 42, 42+i);
				if(D.value___==0)
				{
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					MoveToEx_(rotation, 26, 30+i, null);
					LineTo_(rotation, 44, 30+i);
					MoveToEx_(rotation, 40, 40+i, null);
					LineTo_(rotation, 70, 40+i);
					MoveToEx_(rotation, 40, 20+i, null);
					LineTo_(rotation, 70, 20+i);
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
				}
				else
				{
					if(D.value___==2)
					{
						MoveToEx_(rotation, 0, 30+i, null);
						LineTo_(rotation, 25, 30+i);
						LineTo_(rotation, 40, 40+i);
						LineTo_(rotation, 70, 40+i);
						MoveToEx_(rotation, 40, 20+i, null);
						LineTo_(rotation, 70, 20+i);
						MoveToEx_(rotation, 34, 26+i, null);
						LineTo_(rotation, 34, 29+i);
						MoveToEx_(rotation, 34, 32+i, null);
						LineTo_(rotation, 34, 35+i);
					}
					else
					{
						MoveToEx_(rotation, 0, 30+i, null);
						LineTo_(rotation, 25, 30+i);
						LineTo_(rotation, 40, 20+i);
						LineTo_(rotation, 70, 20+i);
							MoveToEx_(rotation, 40, 40+i, null);
						LineTo_(rotation, 70, 40+i);
					}
				}
				break;

			}
			// Models 12 and 43 share labels, circles and blade. Only the mark above the blade
			// differs: 43 draws a three-segment outline, and 12 draws that with its last stroke
			// going up plus slanted strokes. A zero value___ keeps the blade on y=30, and nonzero
			// lifts it to the terminal at y=20.
			case 12:
			case 43:
			{
				{
					Rect rect3 = new Rect();
					SetBkMode(0);
					SetRect(ref rect3, 10, 30, 20, 40);
					DrawRText_(rotation, "11", 2, ref rect3, 261u);
					SetRect(ref rect3, 55, 30, 65, 40);
					DrawRText_(rotation, "14", 2, ref rect3, 261u);
					SetRect(ref rect3, 55, 20, 65, 30);
					DrawRText_(rotation, "12", 2, ref rect3, 261u);
				}
				if(D.model___==43)
				{
				MoveToEx_(rotation, 29, 10+i, null);
				LineTo_(rotation, 29, 8+i);
				LineTo_(rotation, 39, 8+i);
				LineTo_(rotation, 39, 10+i);
				}
				if(D.model___==12)
				{
				MoveToEx_(rotation, 29, 10+i, null);
				LineTo_(rotation, 29, 8+i);
				LineTo_(rotation, 39, 8+i);
				LineTo_(rotation, 39, 6+i);
				MoveToEx_(rotation, 30, 14+i, null);
				LineTo_(rotation, 38, 10+i);
				MoveToEx_(rotation, 30, 14+i, null);
				LineTo_(rotation, 32, 15+i);
				MoveToEx_(rotation, 34, 16+i, null);
				LineTo_(rotation, 38, 17+i);
				}
				MoveToEx_(rotation, 34, 8+i, null);
				LineTo_(rotation, 34, 11+i);
				MoveToEx_(rotation, 34, 14+i, null);
				LineTo_(rotation, 34, 17+i);
				MoveToEx_(rotation, 34, 20+i, null);
				LineTo_(rotation, 34, 23+i);
				SelectObject(GetStockObject(NULL_BRUSH));
				Ellipse_(rotation, 42, 28+i, 46, 32+i);
				Ellipse_(rotation, 38, 18+i, 42, 22+i);
				if(D.value___==0)
				{
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					MoveToEx_(rotation, 26, 30+i, null);
					LineTo_(rotation, 44, 30+i);
					MoveToEx_(rotation, 45, 30+i, null);
					LineTo_(rotation, 70, 30+i);
					MoveToEx_(rotation, 40, 20+i, null);
					LineTo_(rotation, 70, 20+i);
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
				}
				else
				{
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					LineTo_(rotation, 40, 20+i);
					LineTo_(rotation, 70, 20+i);
					MoveToEx_(rotation, 45, 30+i, null);
					LineTo_(rotation, 70, 30+i);
				}
				break;
			}
			// Mirror image of model 12. The blade starts at the right terminal (70,30+i) and the
			// other two terminals sit on x=0, as getconnexion___ places them for model 24.
			case 24:
			{
				MoveToEx_(rotation, 29, 10+i, null);
				LineTo_(rotation, 29, 8+i);
				LineTo_(rotation, 39, 8+i);
				LineTo_(rotation, 39, 6+i);
				MoveToEx_(rotation, 30, 14+i, null);
				LineTo_(rotation, 38, 10+i);
				MoveToEx_(rotation, 30, 14+i, null);
				LineTo_(rotation, 32, 15+i);
				MoveToEx_(rotation, 34, 16+i, null);
				LineTo_(rotation, 38, 17+i);
				MoveToEx_(rotation, 34, 8+i, null);
				LineTo_(rotation, 34, 11+i);
				MoveToEx_(rotation, 34, 14+i, null);
				LineTo_(rotation, 34, 17+i);
				MoveToEx_(rotation, 34, 20+i, null);
				LineTo_(rotation, 34, 23+i);
				SelectObject(GetStockObject(NULL_BRUSH));
				Ellipse_(rotation, 28, 28+i, 24, 32+i);
				Ellipse_(rotation, 32, 18+i, 28, 22+i);
				if(D.value___==0)
				{
					MoveToEx_(rotation, 70, 30+i, null);
					LineTo_(rotation, 45, 30+i);
					MoveToEx_(rotation, 44, 30+i, null);
					LineTo_(rotation, 26, 30+i);
					MoveToEx_(rotation, 25, 30+i, null);
					LineTo_(rotation, 0, 30+i);
					MoveToEx_(rotation, 30, 20+i, null);
					LineTo_(rotation, 0, 20+i);
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
				}
				else
				{
					MoveToEx_(rotation, 70, 30+i, null);
					LineTo_(rotation, 45, 30+i);
					LineTo_(rotation, 30, 20+i);
					LineTo_(rotation, 0, 20+i);
					MoveToEx_(rotation, 25, 30+i, null);
					LineTo_(rotation, 0, 30+i);
				}
				break;
			}
			// Mirror image of model 13, with the two left terminals at y=20+i and y=40+i. Value 2
			// sends the blade to the lower one, and any other nonzero value to the upper one.
			case 25:
			{
				MoveToEx_(rotation, 29, 10+i, null);
				LineTo_(rotation, 29, 8+i);
				LineTo_(rotation, 39, 8+i);
				LineTo_(rotation, 39, 6+i);
				MoveToEx_(rotation, 30, 14+i, null);
				LineTo_(rotation, 32, 13+i);
				MoveToEx_(rotation, 34, 12+i, null);
				LineTo_(rotation, 38, 11+i);
				MoveToEx_(rotation, 30, 14+i, null);
				LineTo_(rotation, 38, 14+i);
				MoveToEx_(rotation, 30, 14+i, null);
				LineTo_(rotation, 32, 15+i);
				MoveToEx_(rotation, 34, 16+i, null);
				LineTo_(rotation, 38, 17+i);
				MoveToEx_(rotation, 34, 8+i, null);
				LineTo_(rotation, 34, 11+i);
				MoveToEx_(rotation, 34, 14+i, null);
				LineTo_(rotation, 34, 17+i);
				MoveToEx_(rotation, 34, 20+i, null);
				LineTo_(rotation, 34, 23+i);
				SelectObject(GetStockObject(NULL_BRUSH));
				Ellipse_(rotation, 32, 18+i, 28, 22+i);
				Ellipse_(rotation, 32, 38+i, 28, 42+i);
				if(D.value___==0)
				{
					MoveToEx_(rotation, 70, 30+i, null);
					LineTo_(rotation, 45, 30+i);
					MoveToEx_(rotation, 44, 30+i, null);
					LineTo_(rotation, 26, 30+i);
					MoveToEx_(rotation, 30, 40+i, null);
					LineTo_(rotation, 0, 40+i);
					MoveToEx_(rotation, 30, 20+i, null);
					LineTo_(rotation, 0, 20+i);
					MoveToEx_(rotation, 36, 26+i, null);
					LineTo_(rotation, 36, 29+i);
				}
				else
				{
					if(D.value___!=2)
					{
					MoveToEx_(rotation, 70, 30+i, null);
					LineTo_(rotation, 45, 30+i);
					LineTo_(rotation, 30, 20+i);
					LineTo_(rotation, 0, 20+i);
					MoveToEx_(rotation, 30, 40+i, null);
					LineTo_(rotation, 0, 40+i);
					}
					else
					{
					MoveToEx_(rotation, 70, 30+i, null);
					LineTo_(rotation, 45, 30+i);
					LineTo_(rotation, 30, 40+i);
					LineTo_(rotation, 0, 40+i);
					MoveToEx_(rotation, 30, 20+i, null);
					LineTo_(rotation, 0, 20+i);
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					MoveToEx_(rotation, 34, 32+i, null);
					LineTo_(rotation, 34, 35+i);
					}
				}
				break;
			}
			// Two-terminal contacts whose blade lies flat along y=30+i when value___ is nonzero
			// and rises toward (40,20+i) when it is zero. getlinkedconnexion___ joins their
			// terminals only in the nonzero case. The per-model decorations below test model___
			// again inside this case.
			case 0:
			case 2:
			case 4:
			case 6:
			case 8:
			case 10:
			case 14:
			case 16:
			case 17:
			case 19:
			case 20:
			case 21:
			case 22:
			case 26:
			case 33:
			case 35:
			case 37:
			case 39:
			case 41:
			{
				Rect rect3 = new Rect();
				SetBkMode(0);
				// With several contacts each gets its own pair of numbers: contact t is labelled
				// t*2+2 on the left and t*2+1 on the right, so t=1 shows "4" and "3". A single
				// contact uses the fixed pair "14" and "13".
				if(D.ncontact___>1)
				{
				string label = (t*2+2).ToString();
				SetRect(ref rect3, 10, 30+i, 20, 40+i);
				DrawRText_(rotation, label, label.Length, ref rect3, 261u);
				label=(t*2+1).ToString();
				SetRect(ref rect3, 55, 30+i, 65, 40+i);
				DrawRText_(rotation, label, label.Length, ref rect3, 261u);
				}
				else
				{
				SetRect(ref rect3, 10, 30, 20, 40);
				DrawRText_(rotation, "14", 2, ref rect3, 261u);
				SetRect(ref rect3, 55, 30, 65, 40);
				DrawRText_(rotation, "13", 2, ref rect3, 261u);
				}
				// Models 14 and 22 add a small circle at the right end of the blade.
				if((D.model___==14)||(D.model___==22))
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					Ellipse_(rotation, 42, 28+i, 46, 32+i);
				}
				if(D.value___!=0)
				{
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					if(D.model___==0)
					{
						Ellipse_(rotation, 24, 29+i, 26, 31+i);
					}
					// Model 16 continues the stroke from (25,30+i) on to (48,28+i) and adds a
					// small circle, in place of the separate flat segment.
					if(D.model___==16)
					{
						LineTo_(rotation, 48, 28+i);
						Ellipse_(rotation, 45, 29+i, 43, 31+i);
					}
					else
					{
						MoveToEx_(rotation, 26, 30+i, null);
						LineTo_(rotation, 44, 30+i);
					}
					if(D.model___==0)
					{
						Ellipse_(rotation, 44, 29+i, 46, 31+i);
					}
					MoveToEx_(rotation, 45, 30+i, null);
					LineTo_(rotation, 70, 30+i);
					if(D.model___ == 19)
					{
						SelectObject(GetStockObject(NULL_BRUSH));
						Rectangle_(rotation, 28, 25+i, 42, 35+i);
					}
					if(D.model___==17)
					{
						MoveToEx_(rotation, 25, 30+i, null);
						LineTo_(rotation, 35, 25+i);
						LineTo_(rotation, 35, 30+i);
					}
				}
				else
				{
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					if(D.model___==0)
					{
						Ellipse_(rotation, 24, 29+i, 26, 31+i);
					}
					if(D.model___==16)
					{
						LineTo_(rotation, 42, 18+i);
						Ellipse_(rotation, 45, 29+i, 43, 31+i);
					}
					else
					if(D.model___==19)
					{
						LineTo_(rotation, 39, 20+i);
					}
					else
					{
						LineTo_(rotation, 40, 20+i);
					}
					if(D.model___==0)
					{
						Ellipse_(rotation, 44, 29+i, 46, 31+i);
					}
					MoveToEx_(rotation, 45, 30+i, null);
					LineTo_(rotation, 70, 30+i);
					if(D.model___ == 17)
					{
						MoveToEx_(rotation, 25, 30+i, null);
						LineTo_(rotation, 28, 23+i);
						LineTo_(rotation, 33, 25+i);
					}
					if(D.model___==19)
					{
						decimal[,] points=new decimal[4, 2];
						SelectObject(GetStockObject(NULL_BRUSH));
						points[0, 0]=25; points[0, 1]=26+i;
						points[1, 0]=35; points[1, 1]=18+i;
						points[2, 0]=39; points[2, 1]=25+i;
						points[3, 0]=29; points[3, 1]=33+i;
						Polygon_(rotation, points, 4);
					}
				}
				if((D.model___ == 19)				// onduleur
				||(D.model___ == 20)				// LDR photo-resistance
				||(D.model___==26))					// lampe incadescente
				{
					MoveToEx_(rotation, 45, 26+i, null);
					LineTo_(rotation, 45, 35+i);
				}
				if(D.model___ == 26)				// ampoule incandescente
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					Ellipse_(rotation, 41, 28, 45, 32);
				}

				if(D.model___==21)					// thermistance
				{
					MoveToEx_(rotation, 40, 25+i, null);
					LineTo_(rotation, 50, 35+i);
					MoveToEx_(rotation, 50, 25+i, null);
					LineTo_(rotation, 40, 35+i);
				}
				// Blocks guarded by i==0 draw their operator mark only on the first contact. Later
				// contacts are tied to it by the dashed link drawn in the i>0 block.
				if((D.model___==33)&&(i==0))					// diode
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					Rectangle_(rotation, 27, 0, 41, 14);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					if(D.value___!=0)
					{
						MoveToEx_(rotation, 34, 26+i, null);
						LineTo_(rotation, 34, 29+i);
					}
				}
				if((D.model___==39)&&(i==0))				// fusible
				{
					MoveToEx_(rotation, 27, 3, null);
					LineTo_(rotation, 41, 3);
					MoveToEx_(rotation, 27, 11, null);
					LineTo_(rotation, 41, 11);
					MoveToEx_(rotation, 44, 7, null);
					LineTo_(rotation, 38, -2);
					MoveToEx_(rotation, 44, 7, null);
					LineTo_(rotation, 38, +16);
				}
				if((D.model___==35)&&(i==0))					// contact NO
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					Ellipse_(rotation, 30, 6, 38, 14);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					if(D.value___ != 0)
					{
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					}
				}
				if((D.model___==37)&&(i==0))					// disjoncteur thermique
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					MoveToEx_(rotation, 28, 14, null);
					LineTo_(rotation, 40, 14);
					SetArcDirection_(rotation, 0);
					Arc_(rotation, 28, 10, 40, 16, 28, 14, 40, 14);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					if(D.value___ != 0)
					{
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					}
				}
				if((D.model___==41)&&(i==0))					// inductance
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					RoundRect_(rotation, 24, 0, 44, 15, 20, 10);
					MoveToEx_(rotation, 14, 4, null);
					LineTo_(rotation, 31, 4);
					LineTo_(rotation, 39, 8);
					MoveToEx_(rotation, 54, 10, null);
					LineTo_(rotation, 37, 10);
					LineTo_(rotation, 29, 6);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					if(D.value___ != 0)
					{
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					}
				}
				if((D.model___==2)&&(i==0))					// relais
				{
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 27, 7+i);
					LineTo_(rotation, 34, 0+i);
					LineTo_(rotation, 41, 7+i);
					LineTo_(rotation, 34, 14+i);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					MoveToEx_(rotation, 32, 12+i, null);
					LineTo_(rotation, 32, 2+i);
					MoveToEx_(rotation, 36, 12+i, null);
					LineTo_(rotation, 36, 2+i);
					if(D.value___!=0)
					{
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					}
				}
				// Every contact after the first gets three 4-unit dashes on x=34 joining it to the
				// one above. For value___ 0 they start at 24+i, otherwise at 30+i. With i=20 and
				// value 0 the dashes are 44 to 40, 36 to 32 and 28 to 24.
				if(i>0)
				{
					if(D.value___==0)
					{
					MoveToEx_(rotation, 34, 24+i, null);
					LineTo_(rotation, 34, 24+i-4);
					MoveToEx_(rotation, 34, 24+i-8, null);
					LineTo_(rotation, 34, 24+i-12);
					MoveToEx_(rotation, 34, 24+i-16, null);
					LineTo_(rotation, 34, 24+i-20);
					}
					else
					{
					MoveToEx_(rotation, 34, 30+i, null);
					LineTo_(rotation, 34, 30+i-4);
					MoveToEx_(rotation, 34, 30+i-8, null);
					LineTo_(rotation, 34, 30+i-12);
					MoveToEx_(rotation, 34, 30+i-16, null);
					LineTo_(rotation, 34, 30+i-20);
					}
				}
				// The pushbutton mark sits 4 units lower when value___ is nonzero, with its stem
				// dashes shifted to match.
				if((D.model___==4)&&(i==0))					// pushbutton
				{
					if(D.value___!=0)
					{
						MoveToEx_(rotation, 29, 22+i, null);
						LineTo_(rotation, 29, 18+i);
						LineTo_(rotation, 39, 18+i);
						LineTo_(rotation, 39, 22+i);
						MoveToEx_(rotation, 34, 20+i, null);
						LineTo_(rotation, 34, 23+i);
						MoveToEx_(rotation, 34, 26+i, null);
						LineTo_(rotation, 34, 29+i);
					}
					else
					{
						MoveToEx_(rotation, 29, 18+i, null);
						LineTo_(rotation, 29, 14+i);
						LineTo_(rotation, 39, 14+i);
						LineTo_(rotation, 39, 18+i);
						MoveToEx_(rotation, 34, 14+i, null);
						LineTo_(rotation, 34, 17+i);
						MoveToEx_(rotation, 34, 20+i, null);
						LineTo_(rotation, 34, 23+i);
					}
				}
				if((D.model___==22)&&(i==0))					// inverter
				{
					MoveToEx_(rotation, 29, 10+i, null);
					LineTo_(rotation, 29, 8+i);
					LineTo_(rotation, 39, 8+i);
					LineTo_(rotation, 39, 6+i);
					MoveToEx_(rotation, 30, 14+i, null);
					LineTo_(rotation, 38, 10+i);
					MoveToEx_(rotation, 30, 14+i, null);
					LineTo_(rotation, 32, 15+i);
					MoveToEx_(rotation, 34, 16+i, null);
					LineTo_(rotation, 38, 17+i);
					MoveToEx_(rotation, 34, 8+i, null);
					LineTo_(rotation, 34, 11+i);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					if(D.value___!=0)
					{
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					}
				}
				SelectObject(GetStockObject(NULL_BRUSH));
				if((D.model___ == 14)					// transformer            21/05
				||(D.model___==19)					// onduleur
				||(D.model___==20)					// LDR photo-resistance
				||(D.model___==26))					// lampe incadescente
				{
					if(i==0)
					{
						if(D.value___!=0)
						{
							MoveToEx_(rotation, 29, 18+i, null);
							LineTo_(rotation, 39, 18+i);
							MoveToEx_(rotation, 34, 20+i, null);
							LineTo_(rotation, 34, 23+i);
							MoveToEx_(rotation, 34, 26+i, null);
							LineTo_(rotation, 34, 29+i);
						}
						else
						{
							MoveToEx_(rotation, 29, 14+i, null);
							LineTo_(rotation, 39, 14+i);
							MoveToEx_(rotation, 34, 14+i, null);
							LineTo_(rotation, 34, 17+i);
							MoveToEx_(rotation, 34, 20+i, null);
							LineTo_(rotation, 34, 23+i);
						}
					}
				}
				// Models 6, 8 and 10 draw two vertical strokes at x=32 and x=36. Models 6 and 10
				// add the lower arc, and 8 and 10 the upper one. Every part starts 4 units higher
				// when value___ is zero: strokes from 14 instead of 18.
				if((D.model___==6)||(D.model___==8)||(D.model___==10))
				{
					if(i==0)
					{
						if(D.value___!=0)
						{
							MoveToEx_(rotation, 32, 18, null);
							LineTo_(rotation, 32, 30);
							MoveToEx_(rotation, 36, 18, null);
							LineTo_(rotation, 36, 30);
							if((D.model___==6)||(D.model___==10))
							{
								SetArcDirection_(rotation, 1);
								Arc_(rotation, 26, 17, 43, 30, 43, 23, 26, 23);
							}
							if((D.model___==8)||(D.model___==10))
							{
								SetArcDirection_(rotation, 1);
								Arc_(rotation, 26, 5, 43, 18, 26, 11, 43, 11);
							}
						}
						else
						{
							MoveToEx_(rotation, 32, 14, null);
							LineTo_(rotation, 32, 25);
							MoveToEx_(rotation, 36, 14, null);
							LineTo_(rotation, 36, 23);
							if((D.model___==6)||(D.model___==10))
							{
								SetArcDirection_(rotation, 1);
								Arc_(rotation, 26, 13, 43, 26, 43, 19, 26, 19);
							}
							if((D.model___==8)||(D.model___==10))
							{
								SetArcDirection_(rotation, 1);
								Arc_(rotation, 26, 1, 43, 14, 26, 7, 43, 7);
							}
						}
					}
				}
				break;
			}
			// Counterpart group: the blade reaches (47,42+i) beside the right post for value___ 0
			// and dips to (45,45+i) for nonzero values. getlinkedconnexion___ joins these
			// terminals only when value___ is 0.
			case 1:
			case 3:
			case 5:
			case 7:
			case 9:
			case 11:
			case 15:
			case 18:
			case 23:
			case 27:
			case 34:
			case 36:
			case 38:
			case 40:
			case 42:
			{
				// Models 23 and 27 get no number labels. The others use the t*2+2 and t*2+1 pair,
				// or the fixed "22" and "21" for a single contact.
				if((D.model___!=23)&&(D.model___!=27))
				{
				Rect rect3 = new Rect();
				SetBkMode(0);
				if(D.ncontact___>1)
				{
				string label = (t*2+2).ToString();
				SetRect(ref rect3, 10, 30+i, 20, 40+i);
				DrawRText_(rotation, label, label.Length, ref rect3, 261u);
				label=(t*2+1).ToString();
				SetRect(ref rect3, 55, 30+i, 65, 40+i);
				DrawRText_(rotation, label, label.Length, ref rect3, 261u);
				}
				else
				{
				SetRect(ref rect3, 10, 30, 20, 40);
				DrawRText_(rotation, "22", 2, ref rect3, 261u);
				SetRect(ref rect3, 55, 30, 65, 40);
				DrawRText_(rotation, "21", 2, ref rect3, 261u);
				}
				}
				if(D.value___==0)
				{
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					LineTo_(rotation, 47, 42+i);
					MoveToEx_(rotation, 45, 42+i, null);
					LineTo_(rotation, 45, 30+i);
					LineTo_(rotation, 70, 30+i);
					if(D.model___==18)
					{
						MoveToEx_(rotation, 25, 30+i, null);
						LineTo_(rotation, 40, 28+i);
						LineTo_(rotation, 37, 36+i);
					}
				}
				else
				{
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					LineTo_(rotation, 45, 45+i);
					MoveToEx_(rotation, 45, 42+i, null);
					LineTo_(rotation, 45, 30+i);
					LineTo_(rotation, 70, 30+i);
					if(D.model___==18)
					{
						MoveToEx_(rotation, 25, 30+i, null);
						LineTo_(rotation, 40, 32+i);
						LineTo_(rotation, 35, 38+i);
					}
				}
				// Models 15, 23 and 27 draw a white-filled circle at the right post, covering what
				// was drawn under it.
				if((D.model___==15)||(D.model___==23)||(D.model___==27))
				{
					SelectObject(GetStockObject(WHITE_BRUSH));
					Ellipse_(rotation, 45, 28+i, 50, 32+i);
				}
				if((D.model___==42)&&(i==0))
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					RoundRect_(rotation, 24, 0, 44, 15, 20, 10);
					MoveToEx_(rotation, 14, 4, null);
					LineTo_(rotation, 31, 4);
					LineTo_(rotation, 39, 8);
					MoveToEx_(rotation, 54, 10, null);
					LineTo_(rotation, 37, 10);
					LineTo_(rotation, 29, 6);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					if(D.value___ != 0)
					{
					MoveToEx_(rotation, 34, 32+i, null);
					LineTo_(rotation, 34, 35+i);
					}
				}
				if((D.model___==3)&&(i==0))
				{
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 27, 7+i);
					LineTo_(rotation, 34, 0+i);
					LineTo_(rotation, 41, 7+i);
					LineTo_(rotation, 34, 14+i);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					MoveToEx_(rotation, 32, 12+i, null);
					LineTo_(rotation, 32, 2+i);
					MoveToEx_(rotation, 36, 12+i, null);
					LineTo_(rotation, 36, 2+i);
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					if(D.value___!=0)
					{
					MoveToEx_(rotation, 34, 32+i, null);
					LineTo_(rotation, 34, 35+i);
					}
				}
				if((D.model___==34)&&(i==0))
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					Rectangle_(rotation, 27, 0, 41, 14);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					if(D.value___!=0)
					{
					MoveToEx_(rotation, 34, 32+i, null);
					LineTo_(rotation, 34, 35+i);
					}
				}
				if((D.model___==36)&&(i==0))
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					Ellipse_(rotation, 30, 6, 38, 14);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					if(D.value___!=0)
					{
					MoveToEx_(rotation, 34, 32+i, null);
					LineTo_(rotation, 34, 35+i);
					}
				}
				if((D.model___==40)&&(i==0))
				{
					MoveToEx_(rotation, 27, 3, null);
					LineTo_(rotation, 41, 3);
					MoveToEx_(rotation, 27, 11, null);
					LineTo_(rotation, 41, 11);
					MoveToEx_(rotation, 44, 7, null);
					LineTo_(rotation, 38, -2);
					MoveToEx_(rotation, 44, 7, null);
					LineTo_(rotation, 38, +16);
				}
				if((D.model___==38)&&(i==0))
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					MoveToEx_(rotation, 28, 14, null);
					LineTo_(rotation, 40, 14);
					SetArcDirection_(rotation, 0);
					Arc_(rotation, 28, 10, 40, 16, 28, 14, 40, 14);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					if(D.value___!=0)
					{
					MoveToEx_(rotation, 34, 32+i, null);
					LineTo_(rotation, 34, 35+i);
					}
				}
				// Same dashed link as in the other group, starting lower: 35+i for value___ 0,
				// 37+i otherwise. With i=20 and value 0 the dashes are 55 to 51, 47 to 43 and 39
				// to 35.
				if(i>0)
				{
					if(D.value___==0)
					{
					MoveToEx_(rotation, 34, 35+i, null);
					LineTo_(rotation, 34, 35+i-4);
					MoveToEx_(rotation, 34, 35+i-8, null);
					LineTo_(rotation, 34, 35+i-12);
					MoveToEx_(rotation, 34, 35+i-16, null);
					LineTo_(rotation, 34, 35+i-20);
					}
					else
					{
					MoveToEx_(rotation, 34, 37+i, null);
					LineTo_(rotation, 34, 37+i-4);
					MoveToEx_(rotation, 34, 37+i-8, null);
					LineTo_(rotation, 34, 37+i-12);
					MoveToEx_(rotation, 34, 37+i-16, null);
					LineTo_(rotation, 34, 37+i-20);
					}
				}
				if((D.model___==5)&&(i==0))
				{
					if(D.value___!=0)
					{
						MoveToEx_(rotation, 29, 22+i, null);
						LineTo_(rotation, 29, 18+i);
						LineTo_(rotation, 39, 18+i);
						LineTo_(rotation, 39, 22+i);
						MoveToEx_(rotation, 34, 18+i, null);
						LineTo_(rotation, 34, 17+i);
						MoveToEx_(rotation, 34, 20+i, null);
						LineTo_(rotation, 34, 23+i);
						MoveToEx_(rotation, 34, 26+i, null);
						LineTo_(rotation, 34, 29+i);
						MoveToEx_(rotation, 34, 32+i, null);
						LineTo_(rotation, 34, 35+i);
					}
					else
					{
						MoveToEx_(rotation, 29, 18+i, null);
						LineTo_(rotation, 29, 14+i);
						LineTo_(rotation, 39, 14+i);
						LineTo_(rotation, 39, 18+i);
						MoveToEx_(rotation, 34, 14+i, null);
						LineTo_(rotation, 34, 17+i);
						MoveToEx_(rotation, 34, 20+i, null);
						LineTo_(rotation, 34, 23+i);
						MoveToEx_(rotation, 34, 26+i, null);
						LineTo_(rotation, 34, 29+i);
					}
				}
				// Model 23 draws its mark and a full dashed stem down to 35, whatever value___
				// holds.
				if((D.model___==23)&&(i==0))
				{
					MoveToEx_(rotation, 29, 10+i, null);
					LineTo_(rotation, 29, 8+i);
					LineTo_(rotation, 39, 8+i);
					LineTo_(rotation, 39, 6+i);
					MoveToEx_(rotation, 30, 14+i, null);
					LineTo_(rotation, 38, 10+i);
					MoveToEx_(rotation, 30, 14+i, null);
					LineTo_(rotation, 32, 15+i);
					MoveToEx_(rotation, 34, 16+i, null);
					LineTo_(rotation, 38, 17+i);
					MoveToEx_(rotation, 34, 8+i, null);
					LineTo_(rotation, 34, 11+i);
					MoveToEx_(rotation, 34, 14+i, null);
					LineTo_(rotation, 34, 17+i);
					MoveToEx_(rotation, 34, 20+i, null);
					LineTo_(rotation, 34, 23+i);
					MoveToEx_(rotation, 34, 26+i, null);
					LineTo_(rotation, 34, 29+i);
					MoveToEx_(rotation, 34, 32+i, null);
					LineTo_(rotation, 34, 35+i);
				}
				// Model 27 moves its two horizontal strokes down by 10 when value___ is nonzero,
				// and keeps the stroke at y=15 fixed.
				if((D.model___==27)&&(i==0))
				{
					if(D.value___!=0)
					{
						MoveToEx_(rotation, 20, 10, null);
						LineTo_(rotation, 34, 10);
						LineTo_(rotation, 34, 40);
						MoveToEx_(rotation, 20, 20, null);
						LineTo_(rotation, 34, 20);
					}
					else
					{
						MoveToEx_(rotation, 20, 0, null);
						LineTo_(rotation, 34, 0);
						LineTo_(rotation, 34, 40);
						MoveToEx_(rotation, 20, 10, null);
						LineTo_(rotation, 34, 10);
					}
					MoveToEx_(rotation, 10, 15, null);
					LineTo_(rotation, 24, 15);
				}
				// Model 27 closes the chain under the last contact only. Since i/20 equals t, the
				// test matches t == ncontact___-1. The first test catches ncontact___ 0, where the
				// unsigned subtraction would wrap to a huge number.
				if(D.model___==27)
				{
					if((D.ncontact___==0)||(i/20==D.ncontact___-1))
					{
						MoveToEx_(rotation, 34, 40+i, null);
						LineTo_(rotation, 34, 44+i);
						MoveToEx_(rotation, 34, 48+i, null);
						LineTo_(rotation, 34, 52+i);
						MoveToEx_(rotation, 10, i+50, null);
						LineTo_(rotation, 20, i+50);
						LineTo_(rotation, 20, i+60);
						LineTo_(rotation, 48, i+60);
						LineTo_(rotation, 48, i+50);
						LineTo_(rotation, 58, i+50);
					}
				}
				if((D.model___==15)&&(i==0))
				{
					if(D.value___!=0)
					{
						MoveToEx_(rotation, 29, 18+i, null);
						LineTo_(rotation, 39, 18+i);
						MoveToEx_(rotation, 34, 18+i, null);
						LineTo_(rotation, 34, 17+i);
						MoveToEx_(rotation, 34, 20+i, null);
						LineTo_(rotation, 34, 23+i);
						MoveToEx_(rotation, 34, 26+i, null);
						LineTo_(rotation, 34, 29+i);
						MoveToEx_(rotation, 34, 32+i, null);
						LineTo_(rotation, 34, 35+i);
					}
					else
					{
						MoveToEx_(rotation, 29, 14+i, null);
						LineTo_(rotation, 39, 14+i);
						MoveToEx_(rotation, 34, 14+i, null);
						LineTo_(rotation, 34, 17+i);
						MoveToEx_(rotation, 34, 20+i, null);
						LineTo_(rotation, 34, 23+i);
						MoveToEx_(rotation, 34, 26+i, null);
						LineTo_(rotation, 34, 29+i);
					}
				}
				// Same as the 6, 8 and 10 mark, but the strokes reach down to 33 to 38 to meet the
				// lower blade of this group.
				if((D.model___==7)||(D.model___==9)||(D.model___==11))
				{
					if(i==0)
					{
						if(D.value___!=0)
						{
							MoveToEx_(rotation, 32, 18, null);
							LineTo_(rotation, 32, 35);
							MoveToEx_(rotation, 36, 18, null);
							LineTo_(rotation, 36, 38);
							if((D.model___==7)||(D.model___==11))
							{
								SetArcDirection_(rotation, 1);
								Arc_(rotation, 26, 17, 43, 30, 43, 23, 26, 23);
							}
							if((D.model___==9)||(D.model___==11))
							{
								SetArcDirection_(rotation, 1);
								Arc_(rotation, 26, 5, 43, 18, 26, 11, 43, 11);
							}
						}
						else
						{
							MoveToEx_(rotation, 32, 14, null);
							LineTo_(rotation, 32, 33);
							MoveToEx_(rotation, 36, 14, null);
							LineTo_(rotation, 36, 36);
							if((D.model___==7)||(D.model___==11))
							{
								SetArcDirection_(rotation, 1);
								Arc_(rotation, 26, 13, 43, 26, 43, 19, 26, 19);
							}
							if((D.model___==9)||(D.model___==11))
							{
								SetArcDirection_(rotation, 1);
								Arc_(rotation, 26, 1, 43, 14, 26, 7, 43, 7);
							}
						}
					}
				}
				break;
			}
		}
		}

	}

	/// <summary>
	/// Redraws the live parts of the symbol, picking a pen per segment. A segment uses truepen
	/// where its _etat entry for contact n equals 1, and falsepen otherwise. Loop and offsets match
	/// draw___, with n indexing the 128-entry arrays. ncontact___ must therefore stay at or below
	/// 128, and dllinit___ must have allocated the arrays.
	/// </summary>
	public override void visudraw___(gdiobj truepen, gdiobj falsepen, gdiobj unknowpen, int rotation)
	{
		uint i=0;
		for(uint n=0; n < Math.Max(1,D.ncontact___);i+=20,n++)
		{
		switch(D.model___)
		{
			// The box outline is drawn before any pen is chosen. _etat1___ colours the left lead,
			// _etat2___ the right lead, and _etat3___ the bottom lead together with the blade.
			case 28:
			case 29:
			case 30:
			case 31:
			case 32:
			{
				SelectObject(GetStockObject(NULL_BRUSH));
				Rectangle_(rotation, 10, 0, 60, 60);
				if(D._etat1___[n]==1)SelectObject(truepen);
				else				SelectObject(falsepen);
				MoveToEx_(rotation, 0, 30, null);
				LineTo_(rotation, 10, 30);
				if(D._etat2___[n]==1)SelectObject(truepen);
				else				SelectObject(falsepen);
				MoveToEx_(rotation, 45, 30, null);
				LineTo_(rotation, 70, 30);
				if(D._etat3___[n]==1)SelectObject(truepen);
				else				SelectObject(falsepen);
				MoveToEx_(rotation, 20, 70, null);
				LineTo_(rotation, 20, 30);
				LineTo_(rotation, 30, 30);
				if(D.value___!=0)
				{
					MoveToEx_(rotation, 30, 30, null);
					LineTo_(rotation, 45, 30);
				}
				else
				{
					MoveToEx_(rotation, 30, 30, null);
					LineTo_(rotation, 40, 25);
				}
				break;
			}
			// _etat1___ colours the input lead and blade. _etat2___ colours the lower right
			// terminal at y=40+i and _etat3___ the upper one at y=20+i, each with its circle. The
			// terminal the blade touches takes the blade's pen, and the other keeps its own.
			case 13:
			{
				if(D.value___==0)
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					MoveToEx_(rotation, 26, 30+i, null);
					LineTo_(rotation, 44, 30+i);
					if(D._etat2___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 40, 40+i, null);
					LineTo_(rotation, 70, 40+i);
					Ellipse_(rotation, 38, 38+i, 42, 42+i);
					if(D._etat3___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 40, 20+i, null);
					LineTo_(rotation, 70, 20+i);
					Ellipse_(rotation, 38, 18+i, 42, 22+i);
				}
				else
				{
				if(D.value___!=2)
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					LineTo_(rotation, 40, 20+i);
					LineTo_(rotation, 70, 20+i);
					Ellipse_(rotation, 38, 18+i, 42, 22+i);
					if(D._etat2___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 40, 40+i, null);
					LineTo_(rotation, 70, 40+i);
					Ellipse_(rotation, 38, 38+i, 42, 42+i);
				}
				else
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					LineTo_(rotation, 40, 40+i);
					LineTo_(rotation, 70, 40+i);
					Ellipse_(rotation, 38, 38+i, 42, 42+i);
				if(D._etat3___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 40, 20+i, null);
					LineTo_(rotation, 70, 20+i);
					Ellipse_(rotation, 38, 18+i, 42, 22+i);
				}
				}
				break;
			}
			// Mirror of model 13: the same three-pen scheme with the terminals on the left at
			// y=20+i and y=40+i.
			case 25:
			{
				if(D.value___==0)
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 70, 30+i, null);
					LineTo_(rotation, 45, 30+i);
					MoveToEx_(rotation, 44, 30+i, null);
					LineTo_(rotation, 26, 30+i);
					if(D._etat2___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 30, 40+i, null);
					LineTo_(rotation, 0, 40+i);
					Ellipse_(rotation, 32, 38+i, 28, 42+i);
					if(D._etat3___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 30, 20+i, null);
					LineTo_(rotation, 0, 20+i);
					Ellipse_(rotation, 32, 18+i, 28, 22+i);
				}
				else
				{
				if(D.value___!=2)
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 70, 30+i, null);
					LineTo_(rotation, 45, 30+i);
					LineTo_(rotation, 30, 20+i);
					LineTo_(rotation, 0, 20+i);
					Ellipse_(rotation, 32, 18+i, 28, 22+i);
					if(D._etat2___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 30, 40+i, null);
					LineTo_(rotation, 0, 40+i);
					Ellipse_(rotation, 32, 38+i, 28, 42+i);
				}
				else
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 70, 30+i, null);
					LineTo_(rotation, 45, 30+i);
					LineTo_(rotation, 30, 40+i);
					LineTo_(rotation, 0, 40+i);
					Ellipse_(rotation, 32, 38+i, 28, 42+i);
					if(D._etat3___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 30, 20+i, null);
					LineTo_(rotation, 0, 20+i);
					Ellipse_(rotation, 32, 18+i, 28, 22+i);
				}
				}
				break;
			}
			// For value___ 0, _etat2___ colours the right terminal at y=30+i and _etat3___ the one
			// at y=20+i. When nonzero, the y=20 lead is part of the blade path and uses _etat1___,
			// and _etat3___ is not read.
			case 12:
			case 43:
			{
				if(D.value___==0)
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					MoveToEx_(rotation, 26, 30+i, null);
					LineTo_(rotation, 44, 30+i);
					if(D._etat2___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 45, 30+i, null);
					LineTo_(rotation, 70, 30+i);
					Ellipse_(rotation, 42, 28+i, 46, 32+i);
					if(D._etat3___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					Ellipse_(rotation, 38, 18+i, 42, 22+i);
					MoveToEx_(rotation, 40, 20+i, null);
					LineTo_(rotation, 70, 20+i);
				}
				else
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					LineTo_(rotation, 40, 20+i);
					LineTo_(rotation, 70, 20+i);
					Ellipse_(rotation, 38, 18+i, 42, 22+i);
					if(D._etat2___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					Ellipse_(rotation, 42, 28+i, 46, 32+i);
					MoveToEx_(rotation, 45, 30+i, null);
					LineTo_(rotation, 70, 30+i);
				}
				break;
			}
			// Mirror of models 12 and 43, with the blade from the right and the two terminals on
			// the left.
			case 24:
			{
				if(D.value___==0)
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 70, 30+i, null);
					LineTo_(rotation, 45, 30+i);
					MoveToEx_(rotation, 44, 30+i, null);
					LineTo_(rotation, 26, 30+i);
					if(D._etat2___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 25, 30+i, null);
					LineTo_(rotation, 0, 30+i);
					Ellipse_(rotation, 28, 28+i, 24, 32+i);
					if(D._etat3___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					Ellipse_(rotation, 32, 18+i, 28, 22+i);
					MoveToEx_(rotation, 30, 20+i, null);
					LineTo_(rotation, 0, 20+i);
				}
				else
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 70, 30+i, null);
					LineTo_(rotation, 45, 30+i);
					LineTo_(rotation, 30, 20+i);
					LineTo_(rotation, 0, 20+i);
					Ellipse_(rotation, 32, 18+i, 28, 22+i);
					if(D._etat2___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					Ellipse_(rotation, 28, 28+i, 24, 32+i);
					MoveToEx_(rotation, 25, 30+i, null);
					LineTo_(rotation, 0, 30+i);
				}
				break;
			}

			// When value___ is nonzero the whole path, from terminal to terminal, is coloured by
			// _etat1___. When it is zero the left lead and raised blade use _etat1___, and the
			// right lead uses _etat2___.
			case 0:
			case 2:
			case 4:
			case 6:
			case 8:
			case 10:
			case 14:
			case 16:
			case 17:
			case 19:
			case 20:
			case 21:
			case 22:
			case 26:
			case 33:
			case 35:
			case 37:
			case 39:
			case 41:
			{
				if(D.value___!=0)
				{
				if(D._etat1___[n]==1)SelectObject(truepen);
				else				SelectObject(falsepen);
				if((D.model___==14)||(D.model___==22))
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					Ellipse_(rotation, 42, 28+i, 46, 32+i);
				}
				MoveToEx_(rotation, 0, 30+i, null);
				LineTo_(rotation, 25, 30+i);
				if(D.model___==16)
				{
					LineTo_(rotation, 48, 28+i);
					Ellipse_(rotation, 45, 29+i, 43, 31+i);
				}
				else
				{
					MoveToEx_(rotation, 26, 30+i, null);
					LineTo_(rotation, 44, 30+i);
				}
				MoveToEx_(rotation, 45, 30+i, null);
				LineTo_(rotation, 70, 30+i);
				}
				else
				{
				if(D._etat1___[n]==1)SelectObject(truepen);
				else				SelectObject(falsepen);
				MoveToEx_(rotation, 0, 30+i, null);
				LineTo_(rotation, 25, 30+i);
				if(D.model___==16)
				{
					LineTo_(rotation, 42, 18+i);
					Ellipse_(rotation, 45, 29+i, 43, 31+i);
				}
				else if(D.model___==19)
				{
					LineTo_(rotation, 39, 20+i);
				}
				else
				{
					LineTo_(rotation, 40, 20+i);
				}
				if(D._etat2___[n]==1)SelectObject(truepen);
				else				SelectObject(falsepen);
				if((D.model___==14)||(D.model___==22))
				{
					SelectObject(GetStockObject(NULL_BRUSH));
					Ellipse_(rotation, 42, 28+i, 46, 32+i);
				}
				MoveToEx_(rotation, 45, 30+i, null);
				LineTo_(rotation, 70, 30+i);
				}
				break;
			}
			// The inverse of the group above. With value___ 0 the whole path uses _etat1___; with
			// a nonzero value the left side and blade use _etat1___ and the right post and lead
			// use _etat2___.
			case 1:
			case 3:
			case 5:
			case 7:
			case 9:
			case 11:
			case 15:
			case 18:
			case 23:
			case 27:
			case 34:
			case 36:
			case 38:
			case 40:
			case 42:
			{
				if(D.value___==0)
				{
					if(D._etat1___[n]==1)
					SelectObject(truepen);
				else
					SelectObject(falsepen);
				MoveToEx_(rotation, 0, 30+i, null);
				LineTo_(rotation, 25, 30+i);
				LineTo_(rotation, 47, 42+i);
				MoveToEx_(rotation, 45, 42+i, null);
				LineTo_(rotation, 45, 30+i);
				LineTo_(rotation, 70, 30+i);
				if((D.model___==15)||(D.model___==23)||(D.model___==27))
				{
					SelectObject(GetStockObject(WHITE_BRUSH));
					Ellipse_(rotation, 45, 28+i, 50, 32+i);
				}
				}
				else
				{
					if(D._etat1___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 0, 30+i, null);
					LineTo_(rotation, 25, 30+i);
					LineTo_(rotation, 45, 45+i);
					if(D._etat2___[n]==1)
						SelectObject(truepen);
					else
						SelectObject(falsepen);
					MoveToEx_(rotation, 45, 42+i, null);
					LineTo_(rotation, 45, 30+i);
					LineTo_(rotation, 70, 30+i);
					if((D.model___==15)||(D.model___==23)||(D.model___==27))
					{
						SelectObject(GetStockObject(WHITE_BRUSH));
						Ellipse_(rotation, 45, 28+i, 50, 32+i);
					}
				}
				break;
			}
		}
		}
	}

	/// <summary>
	/// Each 100th call flips value___: 0 becomes 1 and any nonzero value, 2 included, becomes 0. It
	/// raises no redraw bit and leaves lastvalue___ alone.
	/// </summary>
	public override void animate___()
	{
		if(++gcount___==100)
		{
			gcount___=0;
			D.value___=D.value___==0?1:0;
		}
	}
	/// <summary>
	/// Given a terminal index num, numbered as in getconnexion___, writes the joined terminal into
	/// list[0] and returns how many it wrote, 1 or 0. Every path returning 0 also sets intensity___
	/// to 0. Only list[0] is written, so list needs at least one element.
	/// </summary>
	public override int getlinkedconnexion___(uint num, ref uint[] list)
	{
		{
			// Model 32 joins models 28 to 31 in this group.
			if(D.model___>=28 && D.model___<=31 || D.model___==32)
			{
				// For the box models a zero value___ isolates everything. Otherwise terminal 1 at
				// (70,30) and terminal 2 at (20,70) are joined, and terminal 0 never is.
				if(D.value___==0)
				{
					D.intensity___=0f;
					return 0;
				}
				switch(num)
				{
					case 1:
						list[0]=2;
						break;
					case 2:
						list[0]=1;
						break;
					default:
						D.intensity___=0f;
						return 0;
				}
			}
			else
			if((D.model___<12) || (D.model___>13 && D.model___<24) || (D.model___>25 && D.model___!=43))
			{
				// The listed odd-group models conduct only when value___ is 0. Every other model
				// here conducts only when it is nonzero, matching the blade positions draw___
				// shows.
				switch(D.model___)
				{
					case 1:
					case 3:
					case 5:
					case 7:
					case 9:
					case 11:
					case 15:
					case 18:
					case 23:
					case 27:
					case 34:
					case 36:
					case 38:
					case 40:
					case 42:
					{
						if(D.value___!=0)
						{
							D.intensity___=0f;
							return 0;
						}
						// XOR with 1 pairs the terminals two by two, 0 with 1, 2 with 3 and so on.
						// That matches the two points getconnexion___ lists per contact: num 5
						// gives 4, both belonging to contact t=2.
						list[0]=num^1;
						break;
					}
					default:
					{
						if(D.value___==0)
						{
							D.intensity___=0f;
							return 0;
						}
						list[0]=num^1;
						break;
					}
				}
			}
			else
			{
				// Terminal 0 is the common one. Value 0 joins it to terminal 1 and a nonzero value
				// to terminal 2, and each side link answers only in its own state. Any num above 2
				// falls out of the switch to the return 0 below.
				if((D.model___==12) || (D.model___==43) || (D.model___==24))
				{
					switch(num)
					{
						case 0:
						{
							if(D.value___==0)
								list[0]=1;
							else
								list[0]=2;
						
                                                        return 1;
						}
						// no break
						case 1:
						{
							if(D.value___==0)
							{
								list[0]=0;
								return 1;
							}
							else	
							{
								D.intensity___=0f;
								return 0;
							}
						}
						// no break
						case 2:
						{
							if(D.value___!=0)
							{
								list[0]=0;
								return 1;
							}
							else
							{
								D.intensity___=0f;
								return 0;
							}
						}
					}
				}
				else if((D.model___==13) || (D.model___==25))
				{
					// A zero value___ isolates all terminals. Value 1 joins terminal 0 with 2, and
					// value 2 joins 0 with 1, matching the upper and lower blade positions that
					// draw___ uses for model 13.
					if(D.value___==0)
					{
						D.intensity___=0f;
						return 0;
					}
					switch(num)
					{
						case 0:
						{
							if(D.value___==1)
								list[0]=2;
							else
								list[0]=1;
							return 1;
						}
						// no break
						case 1:
						{
							if(D.value___==2)
							{
								list[0]=0;
								return 1;
							}
							else	
							{
								D.intensity___=0f;
								return 0;
							}
						}
						// no break
						case 2:
						{
							if(D.value___==1)
							{
								list[0]=0;
								return 1;
							}
							else
							{
								D.intensity___=0f;
								return 0;
							}
						}
					}
				}
				// Reached for a terminal index the switches above do not handle.
				D.intensity___=0;
				return 0;
			}
		}
		// Reached only from the first two branches, after list[0] has been written.
		return 1;
	}
	/// <summary>
	/// Writes the terminal points of the unrotated symbol into three parallel arrays and their
	/// count into nconnexion[0]. The index order is the terminal numbering getlinkedconnexion___
	/// relies on. Every point gets type 2. The arrays must hold up to three entries per contact.
	/// Model 0 with ncontact___ 2 gives (0,30), (70,30), (0,50), (70,50) and a count of 4.
	/// </summary>
	public override void getconnexion___(ref int[] nconnexion,ref int[] connexiontype,ref Decimal[] connexionsx,ref Decimal[] connexionsy)
	{
		int conn=0;
		// Box models always list exactly three points, whatever ncontact___ holds.
		if(D.model___==28 || D.model___==29 || D.model___==30 || D.model___==31 || D.model___==32)
		{
			connexiontype[conn]=2
;			connexionsx[conn]=0;
			connexionsy[conn++]=30;
			connexiontype[conn]=2
;			connexionsx[conn]=70;
			connexionsy[conn++]=30;
			connexiontype[conn]=2
;			connexionsx[conn]=20;
			connexionsy[conn++]=70;
		}
		else
		{
		for(uint t=0; t < Math.Max(1,D.ncontact___);t++)
		{
		// Models 24 and 25 list the right terminal first, then two on the left. For model 25 at
		// t=0 that is (70,30), (0,40), (0,20); model 24 puts its second point at (0,30).
		if(D.model___==24 || D.model___==25)
		{
		connexiontype[conn]=2
;			connexionsx[conn]=70;
			connexionsy[conn++]=30+t*20;
			connexiontype[conn]=2
;			connexionsx[conn]=0;
			if(D.model___==25)
				connexionsy[conn++]=40+t*20;
			else
				connexionsy[conn++]=30+t*20;
		connexiontype[conn]=2
;			connexionsx[conn]=0;
			connexionsy[conn++]=20+t*20;
		}
		else
		{
			connexiontype[conn]=2
;			connexionsx[conn]=0;
			connexionsy[conn++]=30+t*20;
			connexiontype[conn]=2
;			connexionsx[conn]=70;
			// Model 13 puts its second terminal 10 lower, at y=40+20t, matching the lower blade
			// position.
			if(D.model___==13)
				connexionsy[conn++]=40+t*20;
			else
				connexionsy[conn++]=30+t*20;
		// Models 12, 43 and 13 add a third point at (70,20+20t), so they list three points per
		// contact; the others list two.
		if((D.model___==12)||(D.model___==43)||(D.model___==13))
		{
		connexiontype[conn]=2
;			connexionsx[conn]=70;
			connexionsy[conn++]=20+t*20;
		}
		}
		}
		}
		nconnexion[0]=conn;
	}

	/// <summary>
	/// Maps a property id to a boxed value and returns 1, or 0 for an id it does not know. Boxed
	/// types differ by id (int, uint, float or char[]), so the caller's unboxing cast must match
	/// exactly. The char[] cases hand out the field's own array, so changes through it reach D.
	/// </summary>
	public override int getproperties___(int propertie, ref object value)
	{
		switch(propertie)
		{
			case 0x4FFFFFFF:
				value = D.pleaseredraw___;
				return 1;
			case 0x55667788:
				// Models 0 to 43 get one fixed uint constant back; any other model gets
				// 0xffffffff. Both return 1.
				if(D.model___>=0 && D.model___<=43)
				{
					value = 0x8000000Bu;
					return 1;
				}
				value = 0xffffffff;
				return 1;
			// change the flag and get local data
			case 0x50000000:
				// Reading this id has a side effect: yengine___ becomes 1 until init___ clears it.
				D.yengine___=1;
				value = D.model___;
				return 1;
			case 0x50000001:
				/* value of contact num */
				value = D.ncontact___;
				return 1;
			case 0x50000002:
				/* animation speed */
				value = (float)D.tempo___;
				return 1;
			case 0x50000003:
				value = D.initialstate___;
				return 1;

			// local data
			case 0:
				value = D.largeur___;
				return 1;
			case 1:
				value = D.hauteur___;
				return 1;
			case 2:
				value = D.selectionne___;
				return 1;
			case 3:
				// Always a boxed int 0; setproperties___ refuses this id.
				value = 0;
				return 1;
			case 4:
				value = D.rotation___;
				return 1;
			case 5:
				value = D.posx___;
				return 1;
			case 6:
				value = D.posy___;
				return 1;
			case 7:
				value = D.ref___;
				return 1;
			case 8:
				value = D.desi___;
				return 1;
			case 9:
				value = D.fourni___;
				return 1;
            		case 256:
				value = D.resistance___;
				return 1;
			case 259:
				value = D.shortcircuit___;
				return 1;
			// used by usercontrol
			case 1024:
				// Models 0 and 1 pack a fixed code in the low bits with ncontact___ shifted into
				// the upper 16 bits. Model 0 with ncontact___ 2 gives 123 | 131072 = 131195. Other
				// models return 0 for this id.
				if(D.model___ == 0)
				{
					value = 123u | (D.ncontact___ << 16);
					return 1;
				}
				if(D.model___ == 1)
				{
					value = 124u | (D.ncontact___ << 16);
					return 1;
				}
				return 0;
			case 1025:
				// Ids 1025 and 1280 both return symbol___.
				value = D.symbol___;
				return 1;

			case 258:
				value = D.intensity___;
				return 1;		

			// symbol string
			case 1280:
				value = D.symbol___;
				return 1;
		}
		return 0;					// not handled
	}

	/// <summary>
	/// Stores a boxed value into D and returns 1, or returns 0 for an unknown or read-only id. The
	/// unboxing casts need the exact boxed type: (int)value throws on a boxed uint or long.
	/// </summary>
	public override int setproperties___(int propertie, object value)
	{
		// Ids from 0x50000001 to 0x50000001+383 address the state arrays, interleaved three ways.
		// The offset modulo 3 picks _etat1___, _etat2___ or _etat3___, and the offset divided by 3
		// picks the contact. Offset 7 writes _etat2___[2]; offset 383 writes _etat3___[127], the
		// last slot. Every case returns, so these ids never reach the switch below.
		// getproperties___ reads ncontact___ for 0x50000001.
		if(propertie>=0x50000001 && propertie<0x50000001+MAXCONTACT*4*3)
		switch((propertie-0x50000001)%3)
		{
			case 0:
				D._etat1___[(propertie-0x50000001)/3]=(int)value;
				return 1;
			case 1:
				D._etat2___[(propertie-0x50000001)/3]=(int)value;
				return 1;
			case 2:
				D._etat3___[(propertie-0x50000001)/3]=(int)value;
				return 1;
		}

		switch(propertie)
		{
			case 0x4FFFFFFF:
				// Replaces every flag bit at once, unlike the |= updates elsewhere.
				D.pleaseredraw___=(int)value;
				return 1;
			// read-only
			case 0:
				return 0;
			case 1:
				return 0;

			// local data
			case 2:
				// Unboxed as int and then converted, so a boxed int is required and a negative one
				// wraps to a large unsigned value.
				D.selectionne___= (uint)((int)value);
				return 1;
			case 3:
				return 0;
			case 4:
				D.rotation___= (int)value;
				return 1;
			case 5:
				D.posx___= (int)value;
				return 1;
			case 6:
				D.posy___= (int)value;
				return 1;
			case 7:
				// Stores the caller's array in place of the field's. The marshalled copy in
				// validatedata___ then uses that array.
				D.ref___= (char[])value;
				return 1;
			case 8:
				D.desi___= (char[])value;
				return 1;
			case 9:
				D.fourni___= (char[])value;
				return 1;
			case 258:
				D.intensity___ = (float)value;
				return 1;
			case 259:
				// Any value marks the short circuit; only init___ and dllinit___ clear it again.
				D.shortcircuit___ = 1;
				return 1;
			case 1026:
				D.pagenum___=(int)value;
				return 1;

			case 1280:
				D.symbol___=(char[])value;
				return 1;
			case 0x50000000:
				if((int)value==-1)		// does not change the value
				{
					int vquick=0;
					// With -1 the value comes from the variable named by symbol___, through
					// quickvarread. If that call returns false, value___, quickread___ and the
					// flags keep their old values.
					if(quickvarread(D.symbol___, ref vquick))
					{
						D.quickread___=1;
						D.value___=vquick;
						if(D.lastvalue___!=D.value___) D.pleaseredraw___ |=1+2+4+8;
						D.lastvalue___=D.value___;
					}
				}
				else
				{
					if(D.symbol___[0]>0)
					{
						int var=0;
						quickvarread(D.symbol___,ref var);
					}
					// Any other int is stored directly. Redraw bits 1+2+4+8 are raised, and a
					// Unity log line is written, only when the value differs from lastvalue___.
					D.value___=(int)value;
					if(D.lastvalue___!=D.value___)
					{
						D.pleaseredraw___ |=1+2+4+8;
						Debug.Log("setproperties contact: 0x50000000 <-"+value);
					}
					D.lastvalue___=D.value___;
				}
				return 1;
		}
		return 0;					// not handled
	}

	/// <summary>
	/// Reports at most one clickable zone. For the listed models it is the square from (25,10) to
	/// (45,30) in unrotated coordinates, turned by rotaterect_ for rotation, with id 1. Other
	/// models report a count of 0 and leave rect and id untouched.
	/// </summary>
	public override void getactionzones___(int rotation, ref Decimal[] nactionzones,ref int[] rect,ref int[] id)
	{
		uint t=0;
		switch(D.model___)
		{
			case 4:			// pushbutton no
			case 5:			// pushbutton nf
			case 12:
			case 13:		// inverseur
			case 14:
			case 15:		// decor mousse
			case 19:
			case 20:
			case 22:
			case 23:
			case 24:
			case 25:		// inverseur
			case 26:
			case 27:		// decor rock
			case 37:		// disjoncteur thermi
			case 38:		// inter thermiqu
			case 39:
			case 40:
			case 43:		// inverseur
			{
				rect[0]=25; 
				rect[1]=10;
				rect[2]=25+20;
				rect[3]=10+20;
				t=1;
				rotaterect_(rotation, ref rect[0], ref rect[1], ref rect[2], ref rect[3]);
				id[0]=1;
			}
			break;
		}

		// The zone count is written as a Decimal, 0 or 1.
		nactionzones[0]=t;
	}

	/// <summary>
	/// Resets runtime state before a run. value___ and both last values start at initialstate___.
	/// The timing flags, quickread___, yengine___ and shortcircuit___ return to 0, and bit 0 of
	/// pleaseredraw___ is raised.
	/// </summary>
	public override void init___()
	{
		D.pleaseredraw___ |=1;
		D.yengine___=0;
		D.shortcircuit___=0;
		D.value___=D.initialstate___;
		D.lastvalue___=D.initialstate___;
		D.lastvalue2___=D.initialstate___;
		D.quickread___=0;
		D.tempofinie___=0;
		D.tempolancee___=0;
		D.tempofinie2___=0;
		D.tempolancee2___=0;
		// Models 8 to 11 start with tempofinie2___ and tempolancee2___ at 1 instead of 0.
		if((D.model___==8)||(D.model___==9)||(D.model___==10)||(D.model___==11))
		{
			D.tempofinie2___=1;
			D.tempolancee2___=1;
		}
		// Only the box models get 70 for both fields, which covers their bottom terminal at
		// (20,70); all others get 70 and 40.
		if(D.model___ == 28 || D.model___ == 29 || D.model___ == 30 || D.model___ == 31 || D.model___== 32)
		{
			D.largeur___=70;
			D.hauteur___=70;
		}
		else
		{
			D.largeur___=70;
			D.hauteur___=40;
		}
	
	}

	/// <summary>
	/// Handles host events 1, 2 and 3. Each path computes a new value___, writes it to the variable
	/// named by symbol___ when that is set, then calls yfastevent___. A return of 1 from it
	/// restores the value saved on entry. Models outside each event's list are left untouched.
	/// </summary>
	public override void mouseevent___(int _event, int zone)
	{
		// Saved before any change so that a veto from yfastevent___ can put the old value back.
		int save_virt = D.value___;
		switch (_event)
		{
			case 1:
				if((D.model___==4)					// pushbutton simple  
				||(D.model___==5)					// pushbutton simple  
				||(D.model___==12)					// transformer
				||(D.model___==13)					// inverters
				||(D.model___==14)					// transformer
				||(D.model___==15)					// decor mousse
				||(D.model___==19)					// onduleur 18/05
				||(D.model___==20)					// LDR photo-resistance 18/05
				||(D.model___==22)					// inverter 18/05
				||(D.model___==23)					// decor black
				||(D.model___==24)					// inverter 18/05
				||(D.model___==25)					// inverters
				||(D.model___==26)					// lampe incadescente 18/05
				||(D.model___==27)					// decor rock
				||(D.model___==37)					// disjoncteur thermique
				||(D.model___==38)					// interup thermique
				||(D.model___==43))					// inverter 18/05
				{
					// Models 4, 5 and 43 pass the outer test but not this one, so event 1 sets
					// them to 0. Models 13 and 25 cycle 0 to 1 to 2 to 0, leaving any other value
					// unchanged, and the rest toggle between 0 and 1.
					if((D.model___==12)				// transformer
					||(D.model___==13)				// inverters
					||(D.model___==14)				// transformer
					||(D.model___==15)				// decor mousse
					||(D.model___==19)				// onduleur 18/05 
					||(D.model___==20)				// LDR photo-resistance 18/05 
					||(D.model___==22)				// inverter 18/05 
					||(D.model___==23)				// decor black
					||(D.model___==24)				// inverter 18/05 
					||(D.model___==25)				// inverters 
					||(D.model___==26)				// lampe incadescente 18/05 
					||(D.model___==27)				// decor rock
					||(D.model___==37)				// disjoncteur thermique 13/06
					||(D.model___==38))				// interupteur thermique 13/06
					{
						if((D.model___==13)||(D.model___==25))
						switch(D.value___)
						{
							case 0:
								D.value___=1;
								break;
							case 1:
								D.value___=2;
								break;
							case 2:
								D.value___=0;
								break;
						}
						else
						D.value___ = D.value___==0?1:0;
					}
					else
					{
					D.value___=0;
					}
					if(D.symbol___[0]!=0)
					quickvarwrite(D.symbol___, D.value___);
					if(yfastevent___(gasi, 0, D.value___)==1)
					{
						D.value___ = save_virt;
					}
					// The comparison runs after the veto, so a vetoed or unchanged value raises no
					// redraw bits.
					if(D.lastvalue___!=D.value___)
					{
						D.lastvalue___=D.value___;
						D.pleaseredraw___ |=1+2+4+8;
					}
				}
				break;
			case 2:
				// Event 2 forces models 4, 5 and 43 to 1, whatever they held.
				if((D.model___==4)					// pushbutton simple
				||(D.model___==5)					// pushbutton simple
				||(D.model___==43))					// inverseur 	
				{
					D.value___=1;
					if(D.symbol___[0]!=0)
					quickvarwrite(D.symbol___, D.value___);
					if(yfastevent___(gasi, 0, D.value___)==1)
					{
						D.value___ = save_virt;
					}
					if(D.lastvalue___!=D.value___)
					{
						D.lastvalue___=D.value___;
						D.pleaseredraw___ |=1+2+4+8;
					}

				}
				break;
			case 3:
				if((D.model___==4)					// pushbutton simple 
				||(D.model___==5)					// pushbutton simple 
				||(D.model___==13)					// inverseur
				||(D.model___==25)					// inverseur
				||(D.model___==43))					// inverseur 
				{
					// Event 3 runs the three-state cycle backwards for 13 and 25, 0 to 2 to 1 to
					// 0. Models 4, 5 and 43 toggle between 0 and 1.
					if((D.model___==13)||(D.model___==25))
					switch(D.value___)
					{
						case 1:
							D.value___=0;
							break;
						case 2:
							D.value___=1;
							break;
						case 0:
							D.value___=2;
							break;
					}
					else
					D.value___= D.value___==0?1:0;
					if(D.symbol___[0]!=0)
					quickvarwrite(D.symbol___, D.value___);
					if(yfastevent___(gasi, 0, D.value___)==1)
					{
						D.value___ = save_virt;
					}
					if(D.lastvalue___!=D.value___)
					{
						D.lastvalue___=D.value___;
						D.pleaseredraw___ |=1+2+4+8;
					}

				}
				break;
		}
	}

	/// <summary>
	/// Binds the host object to gasi and sets default values. It then sizes and allocates the
	/// unmanaged mirror of D with Marshal.AllocHGlobal, copies D into it and allocates the managed
	/// arrays. The pointer is kept in acodata for validatedata___ and also returned, with its byte
	/// count in datasize.
	/// </summary>
	public override IntPtr dllinit___(asi asi,ref uint datasize)
	{
    	D.pleaseredraw___ |=1;
		gasi=asi;
		D.shortcircuit___=0;
		D.largeur___=70;
		D.hauteur___=40;
		D.ncontact___=1;
		D.tempo___=0.1;
		D.tempofinie___=0;
		D.tempolancee___=0;
		D.valtempo___=0;
		D.tempofinie2___=0;
		D.tempolancee2___=0;
		D.valtempo2___=0;
		D.sens___=0;
		D.initialstate___=0;
		D.resistance___=0;
		// Marshal.SizeOf works from the layout attributes, so the count includes every fixed-size
		// inline array even while the fields are still null.
		datasize=(uint)(Marshal.SizeOf(D));
		IntPtr acodatatemp=Marshal.AllocHGlobal(Convert.ToInt32(datasize));
		Marshal.StructureToPtr(D,acodatatemp,false);
		// The arrays get exactly the lengths their SizeConst declares, which the index ranges in
		// visudraw___ and setproperties___ depend on.
		D.symbol___=new char[512];
		D._etat1___=new int[MAXCONTACT*4];
		D._etat2___=new int[MAXCONTACT*4];
		D._etat3___=new int[MAXCONTACT*4];
		D.desi___=new char[512];
		D.ref___=new char[512];
		D.fourni___=new char[512];
		D._etat4___= new int[MAXCONTACT*4];
		acodata=acodatatemp;
		return acodatatemp;
	}

	/// <summary>
	/// With read true, D is written into the unmanaged block; with false, the block is read back
	/// into D, overwriting its fields. Both directions need the acodata pointer set by dllinit___.
	/// </summary>
	public override void validatedata___(bool read)
	{
		if(read)
		Marshal.StructureToPtr(D,acodata,false);
		else
		Marshal.PtrToStructure(acodata,D);
	}
}
