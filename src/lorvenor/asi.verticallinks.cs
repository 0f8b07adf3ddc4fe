/*
 * Two vertical link components, one reporting type-2 connections and one type-3, each keep their
 * state in a sequential datas record D. D is mirrored into an unmanaged block that dllinit___
 * allocates and validatedata___ copies in either direction. The host sets geometry, state and
 * intensity through numbered setproperties___ calls, and a change of state sets the low four
 * pleaseredraw___ bits. The drawing passes then clear bits 0, 1 and 3 as they run. draw___ strokes
 * the bare link and visudraw___ recolours it by state. visudrawdyn___ builds a chevron once on a
 * draw2d object, then spins and flips it by the sign of intensity___ using elapsed TickCount time.
 */
namespace lorvenor
{
	public partial class asi
	{
			/// <summary>
			/// Link whose visudraw___ also shows a short-circuit flash in orange and a stepping
			/// chevron, and whose animated chevron spins at a rate proportional to intensity___.
			/// </summary>
			internal class asi_linkvelec : lorvenor.asi.asiobj
			{
				/// <summary>
				/// Unmanaged copy of D, set only by dllinit___, so validatedata___ depends on
				/// dllinit___ having run first.
				/// </summary>
				private System.IntPtr acodata;
                /// <summary>
                /// Field order here is the layout of the unmanaged block, so adding, removing or
                /// reordering fields changes what validatedata___ reads and writes.
                /// </summary>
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
                    /// <summary>
                    /// Count of remaining repaints drawn in the short-circuit colour; visudraw___
                    /// decrements it once per call.
                    /// </summary>
                    public int shortcircuit___;
                    public lorvenor.asi.gdiobj p_static___;
                    public lorvenor.asi.gdiobj p_true___;
                    public lorvenor.asi.gdiobj p_false___;
                    public float intensity___;
                    /// <summary>
                    /// Offset of the intensity chevron from mid-height; visudraw___ steps it by one
                    /// per call within -5..4 or -4..5.
                    /// </summary>
                    public int showintensitypos___;
                    /// <summary>
                    /// Redraw flags: bit 0 is cleared by draw___, bit 1 by visudraw___, and bit 3
                    /// by visudrawdyn___, which also clears the draw2d object when it sees that
                    /// bit.
                    /// </summary>
                    public int pleaseredraw___;
                    public int lastetat___;
                    public int lasttick___;
                    /// <summary>
                    /// Either 0 or 180; it records which way the dynamic chevron was last flipped,
                    /// so the flip and the position shift happen only when the sign of intensity
                    /// changes.
                    /// </summary>
                    public float lastangle___;
                };
                private datas D = new datas();

                public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
				{
                    // The int mask 0xFE clears bit 0 and also every bit above the low byte.
                    D.pleaseredraw___ &= 0xFE;
                    SelectObject(staticpen);
					MoveToEx_(rotation, 0,0);
					LineTo_(rotation, 0, D.hauteur___);
				}
                public override void visudrawdyn___(draw2d d2d, lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
                {
                    // Bit 3 is set by a state change in setproperties___, so the chevron is
                    // rebuilt in the new state's pen.
                    if ((D.pleaseredraw___ & 8) != 0) 
                    {
                        D.pleaseredraw___ &= 0xF7;
                        d2d.clear();
                    }
                    // The chevron geometry is recorded only once per draw2d object; later calls
                    // only move, rotate or hide it.
                    if (!d2d.created) 
                    {
                        d2d.init();
                        // Any state other than 1, including unknown (-1), builds the chevron in
                        // falsepen.
                        if (D.etat___ != 1) SelectObject(falsepen); else SelectObject(truepen);
						// With hauteur___ at least 10, the unsigned hauteur___ / 2 - 5 stays at
						// zero or above; the two arms rise 5 units on each side of the mid-height
						// point.
						MoveToEx_(rotation, 0, D.hauteur___ / 2);
						LineTo_(rotation, -5, D.hauteur___ / 2 - 5);

						MoveToEx_(rotation, 0, D.hauteur___ / 2);
						LineTo_(rotation, 5, D.hauteur___ / 2 - 5);
                        d2d.cook();
                    }
                    int t = System.Environment.TickCount;
					// In the default unchecked context this difference stays correct across
					// TickCount wraparound; while lasttick___ is still zero, dt is the whole
					// TickCount value.
					int dt = t - D.lasttick___;
					D.lasttick___ = t;
					float i = D.intensity___;
					// Intensities within ±0.001 hide the object; negative values give lastangle___
					// 0 and positive values give 180.
					if (i <= -0.001)
					{
						// Moving from the 180 orientation back to 0 shifts the object down by one
						// link height in screen units, matching the 180° turn about X applied
						// below.
						if (D.lastangle___ == 180.0f) 
							d2d.transform.localPosition = new UnityEngine.Vector3 (d2d.transform.localPosition.x, d2d.transform.localPosition.y - D.hauteur___ * draw2d.screencoef.y, d2d.transform.localPosition.z);
						// Spin is 0.2 * dt * i * 1000 degrees about Y; for example dt = 20 ms and
						// i = -0.01 gives -40 degrees for this call.
						d2d.transform.Rotate (new UnityEngine.Vector3 (D.lastangle___ == 180 ? 180 : 0, 0.2f * dt * i * 1000, 0));
						D.lastangle___ = 0;
						d2d.gameObject.SetActive (true);
					}
					else if (i >= 0.001)
					{
						// The first positive intensity after a negative one moves the object up by
						// one link height and turns it 180° about X; init___ starts at 180, so a
						// positive value needs no flip at first.
						if (D.lastangle___ == 0.0f)
							d2d.transform.localPosition = new UnityEngine.Vector3 (d2d.transform.localPosition.x, d2d.transform.localPosition.y + D.hauteur___ * draw2d.screencoef.y, d2d.transform.localPosition.z);
						d2d.transform.Rotate (new UnityEngine.Vector3 (D.lastangle___ == 0 ? 180 : 0, 0.2f * dt * i * 1000, 0));
						D.lastangle___ = 180;
						d2d.gameObject.SetActive (true);
					}
					else d2d.gameObject.SetActive (false);
                } 
                public override void visudraw___(lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
				{
                    // pen stays null unless the short-circuit branch builds one, and the final
                    // line uses that to reselect unknowpen afterwards.
                    asi.gdiobj pen = null;
                    D.pleaseredraw___ &= 0xFD;
                    // While the counter is positive, the whole link is drawn in an orange pen
                    // instead of the state colour, and the intensity chevron is skipped.
                    if (D.shortcircuit___ > 0)
					{
						D.shortcircuit___--;
						pen = new asi.gdiobj(1,(new UnityEngine.Color32(0xFF, 0x80, 0x00, 0xFF)));
                        SelectObject(pen);
                        MoveToEx_(rotation, 0, 0);
                        LineTo_(rotation, 0, D.hauteur___);
                    }
					else 
					{
 						// Only -1 is treated as unknown and only 0 as false; every other value
 						// uses the true branch.
 						if(D.etat___==-1)
						{
							SelectObject(unknowpen);
						}
						else if(D.etat___==0)
						{
							// Custom colours apply only when they are enabled and non-zero, so a
							// custom colour of 0 falls back to the host's pen. The pen is made in
							// the current colour on each repaint.
							if ((D.usecustomcolor___ != 0)&&(D.c_false___!=0))
                            {
                                // The uint holds red in its low byte, then green, then blue; for
                                // example c_false___ = 0x00FF0000 gives Color32(0x00, 0x00, 0xFF,
                                // 0xFF).
                                SetBkMode(0);
                                SelectObject(D.p_false___ = new asi.gdiobj(1, new UnityEngine.Color32((byte)D.c_false___, (byte)(D.c_false___ >> 8), (byte)(D.c_false___ >> 16), 0xFF)));
                            }
                            else SelectObject(falsepen);
						}
						else
						{
                            // Same rule as the false branch: a custom true colour of 0 falls back
                            // to truepen.
                            if ((D.usecustomcolor___ != 0) && (D.c_true___!=0))
                            {
                                SetBkMode(0);
                                SelectObject(D.p_true___ = new asi.gdiobj(1, new UnityEngine.Color32((byte)D.c_true___, (byte)(D.c_true___ >> 8), (byte)(D.c_true___ >> 16), 0xFF)));
                            }
                            else SelectObject(truepen);
                        }
						// This threshold (0.01) is wider than the one visudrawdyn___ uses (0.001),
						// so very small intensities animate the dynamic chevron without drawing
						// this one.
						if(D.intensity___>=0.01)
						{
                            // The arms go 5 units upward from hauteur___ / 2 +
                            // showintensitypos___, and the offset then advances; for example 4
                            // becomes 5, which wraps to -5.
                            MoveToEx_(rotation, 0, D.hauteur___ / 2 + D.showintensitypos___);
                            LineTo_(rotation, -5, D.hauteur___ / 2 - 5 + D.showintensitypos___);

                            MoveToEx_(rotation, 0, D.hauteur___ / 2 + D.showintensitypos___);
                            LineTo_(rotation, 5, D.hauteur___ / 2 - 5 + D.showintensitypos___);

							D.showintensitypos___++;
							if(D.showintensitypos___>=5)D.showintensitypos___=-5;
						}
						// Negative intensity draws the chevron with its arms pointing down and
						// walks the offset the other way, 5 down to -4, wrapping 4 - 1 - ... - -5
						// back to 5.
						if(D.intensity___<=-0.01)
						{
                            MoveToEx_(rotation, 0, D.hauteur___ / 2 + D.showintensitypos___);
                            LineTo_(rotation, -5, D.hauteur___ / 2 + 5 + D.showintensitypos___);

                            MoveToEx_(rotation, 0, D.hauteur___ / 2 + D.showintensitypos___);
                            LineTo_(rotation, 5, D.hauteur___ / 2 + 5 + D.showintensitypos___);

							D.showintensitypos___--;
							if(D.showintensitypos___<=-5)D.showintensitypos___=5;
						}
                        // The link body is stroked after any chevron, in the pen chosen above.
                        MoveToEx_(rotation, 0, 0);
                        LineTo_(rotation, 0, D.hauteur___);
					}
					if(pen!=null) SelectObject(unknowpen);
				}
                public override void animate___()
				{
				
				}
                public override void getconnexion___(ref int[] nconnexion, ref int[] connexiontype, ref decimal[] connexionsx, ref decimal[] connexionsy)
				{
					// Index 1 is written, so every array passed in needs at least two elements;
					// the ends sit at (0,0) and (0,hauteur___).
					nconnexion[0]=2;
					connexiontype[0]=2;
					connexionsx[0]=0;
                    connexionsy[0]=0;
					connexiontype[1]=2;
					connexionsx[1]=0;
                    connexionsy[1]=(decimal)D.hauteur___;
                }
                public override int getproperties___(int propertie, ref object value)
				{
					// Returns 1 with value boxed in the field's own type (uint, int or float) for
					// a known id; unknown ids return 0 and leave value untouched.
					switch(propertie)
					{
						// Lets the host read the redraw flags; setproperties___ accepts the same
						// id to overwrite them.
						case 0x4FFFFFFF: value = D.pleaseredraw___; return 1;
						case 0x55667788: value = 0x8000000Au; return 1;//droits
						case 0: value = D.largeur___;		return 1;
						case 1: value = D.hauteur___;		return 1;
						case 2: value = D.selectionne___;	return 1;
						case 3: value = 2;		return 1;//nb connexions
						case 4: value = D.rotation___;	return 1;
						case 5: value = D.posx___;		return 1;
						case 6: value = D.posy___;		return 1;

						case 10: value = D.usecustomcolor___;	return 1;
						case 11: value = D.c_static___;		return 1;
						case 12: value = D.c_true___;			    return 1;
						case 13: value = D.c_false___;			    return 1;
						case 14: value = D.l_style___;			return 1;
						// Intensity is boxed as float, and setproperties___ expects a boxed float
						// back under the same id.
						case 0x102: value = D.intensity___;	return 1;
						case 0x103: value = D.shortcircuit___;	return 1;

						case 0x3E8: value = 0x000004D2;			    return 1;
						case 0x3E9: value = 2;return 1;// VERSION
					}
					return 0;
				}
                public override int setproperties___(int propertie, object value)
				{
					switch(propertie)
					{
						// Each (int) or (float) cast is an unboxing, so the boxed value must be
						// exactly that type or an InvalidCastException is thrown.
						case 0x4FFFFFFF: D.pleaseredraw___=(int)value; return 1;
						// Ids 0 and 3 (width and connection count) are refused with 0, so those
						// stay at their dllinit___ values.
						case 0: return 0;
						// Negative input wraps to a large uint, but the int comparison still
						// catches it; for example -3 becomes 0xFFFFFFFD, reads as -3, and is
						// clamped to 10.
						case 1: D.hauteur___=(uint)(int)value; if((int)D.hauteur___<10)D.hauteur___=10;		return 1;
						case 2: D.selectionne___=(uint)(int)value; return 1;
						case 3: return 0;
						case 4: D.rotation___=(int)value; return 1;
						case 5: D.posx___=(int)value; return 1;
						case 6: D.posy___=(int)value; return 1;
						case 10: D.usecustomcolor___=(int)value; return 1;
						case 11: D.c_static___=(uint)(int)value; return 1;
						case 12: D.c_true___=(uint)(int)value; return 1;
						case 13: D.c_false___=(uint)(int)value; return 1;
						case 14: D.l_style___=(int)value; return 1;
						case 0x103: D.shortcircuit___=(int)value;return 1;
						case 0x102: D.intensity___=(float)value;return 1;
						// Setting the same state again changes nothing else; a new state sets bits
						// 0 to 3 so every drawing pass, including the dynamic rebuild, runs again.
						case 0x50000000:
						{
							D.etat___ = (int)value;
							if(D.etat___!=D.lastetat___)
							{
								D.pleaseredraw___|=15;
								D.lastetat___=D.etat___;
							}
							return 1;
						};
					}
					return 0;
				}
                public override void getactionzones___(int rotation, ref decimal[] nactionzones, ref int[] rect, ref int[] id)
				{
					// No clickable zones are reported, which matches the empty mouseevent___.
					nactionzones[0]=0;
				}
                public override void init___()
				{
					// Bit 0 asks for the static draw___ pass; the counters and lastangle___ are
					// reset so the animations start from a known point.
					D.pleaseredraw___|=1;
                    D.showintensitypos___=0;
					D.shortcircuit___=0;
					D.lastangle___=180.0f;
				}
                public override void mouseevent___(int _event, int zone)
                {
                }
                /// <summary>
                /// Fills D with defaults (10 by 50, unknown state, custom colours off), sizes its
                /// marshalled form, allocates an unmanaged block of that size, copies D into it,
                /// keeps the pointer in acodata and returns it with datasize.
                /// </summary>
                public override System.IntPtr dllinit___(lorvenor.asi asi,ref uint datasize)
				{
					gasi =asi;
					D.largeur___=10;
					D.hauteur___=50;
                    D.shortcircuit___=0;
					D.etat___=-1;
					D.selectionne___=0;
					D.usecustomcolor___=0;
					D.c_static___=lorvenor.asi.RGB(0,0,0);
					D.c_true___=lorvenor.asi.RGB(255,0,0);
					D.c_false___=lorvenor.asi.RGB(0,0,255);
					D.l_style___=0;
					D.p_false___=null;
					D.p_true___=null;
					D.p_static___=null;
                    datasize=(uint)System.Runtime.InteropServices.Marshal.SizeOf<datas>(D);
                    System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)datasize);
                    // The false argument means no earlier contents of the freshly allocated block
                    // are freed before the copy.
                    System.Runtime.InteropServices.Marshal.StructureToPtr<datas>(D, ptr, false);
                    acodata = ptr;
					return ptr;
				}
                /// <summary>
                /// Cached custom pens are dropped after a load; visudraw___ rebuilds them from the
                /// colour values when they are needed.
                /// </summary>
                public override void afterloadinit___()
                {
                    D.pleaseredraw___ |= 1;
                    D.p_false___ = null;
                    D.p_static___ = null;
                    D.p_true___ = null;
                }
                /// <summary>
                /// read == true pushes D into the unmanaged block, and false pulls the block back
                /// into D, overwriting every field including the animation counters.
                /// </summary>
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

            /// <summary>
            /// Variant whose connections report type 3, whose state id is 0x60000000 and whose
            /// intensity id is 0x202; it has no short-circuit colour and no custom-colour pens.
            /// </summary>
            internal class asi_linkvhydr : lorvenor.asi.asiobj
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
                    /// <summary>
                    /// Either 0 or 180, as in the other link, but here positive intensity selects 0
                    /// and negative selects 180.
                    /// </summary>
                    public float lastangle___;
                };
                private datas D = new datas();

                public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
                {
                    D.pleaseredraw___ &= 0xFE;
                    SelectObject(staticpen);
					MoveToEx_(rotation, 0,0);
					LineTo_(rotation, 0, D.hauteur___);
                }
                /// <summary>
                /// State alone picks the pen; custom colours and intensity are not consulted in
                /// this pass.
                /// </summary>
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
                    LineTo_(rotation, 0, D.hauteur___);
                }
                public override void visudrawdyn___(draw2d d2d, lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
                {
                    // Bit 3 comes from a state change, so the chevron is rebuilt in the pen for
                    // the new state.
                    if ((D.pleaseredraw___ & 8) != 0) 
                    {
                        D.pleaseredraw___ &= 0xF7;
                        d2d.clear();
                    }
                    if (!d2d.created) 
                    {
                        d2d.init();
                        if (D.etat___ != 1) SelectObject(falsepen); else SelectObject(truepen);
						MoveToEx_(rotation, 0, D.hauteur___ / 2);
						LineTo_(rotation, -5, D.hauteur___ / 2 - 5);

						MoveToEx_(rotation, 0, D.hauteur___ / 2);
						LineTo_(rotation, 5, D.hauteur___ / 2 - 5);
                        d2d.cook();
                    }
                    int t = System.Environment.TickCount;
					int dt = t - D.lasttick___;
					D.lasttick___ = t;
					float i = D.intensity___;
					// Positive and negative handling is swapped relative to the other link, and
					// the spin rate ignores the size of intensity.
					if (i >= 0.001)
					{
						if (D.lastangle___ == 180.0f) 
							d2d.transform.localPosition = new UnityEngine.Vector3 (d2d.transform.localPosition.x, d2d.transform.localPosition.y - D.hauteur___ * draw2d.screencoef.y, d2d.transform.localPosition.z);
						// Spin is a fixed 0.2 * dt degrees about Y; for example dt = 20 ms gives 4
						// degrees per call, and direction comes only from the X flip.
						d2d.transform.Rotate (new UnityEngine.Vector3 (D.lastangle___ == 180 ? 180 : 0, 0.2f * dt, 0));
						D.lastangle___ = 0;
						d2d.gameObject.SetActive (true);
					}
					else if (i <= -0.001)
					{
						if (D.lastangle___ == 0.0f)
							d2d.transform.localPosition = new UnityEngine.Vector3 (d2d.transform.localPosition.x, d2d.transform.localPosition.y + D.hauteur___ * draw2d.screencoef.y, d2d.transform.localPosition.z);
						d2d.transform.Rotate (new UnityEngine.Vector3 (D.lastangle___ == 0 ? 180 : 0, 0.2f * dt, 0));
						D.lastangle___ = 180;
						d2d.gameObject.SetActive (true);
					}
					else d2d.gameObject.SetActive (false);
                } 
                public override void animate___()
                {

                }
                public override void getconnexion___(ref int[] nconnexion, ref int[] connexiontype, ref decimal[] connexionsx, ref decimal[] connexionsy)
                {
                    // Two connections of type 3, at (0,0) and (0,hauteur___); the arrays must hold
                    // at least two elements.
                    nconnexion[0] = 2;
                    connexiontype[0] = 3;
                    connexionsx[0] = 0;
                    connexionsy[0] = 0;
                    connexiontype[1] = 3;
                    connexionsx[1] = 0;
                    connexionsy[1] = (decimal)D.hauteur___;
                }
				public override int getproperties___(int propertie, ref object value)
                {
                    // Unknown ids, including the short-circuit id the other link accepts, return 0
                    // and leave value untouched.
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
                        case 10: value = D.usecustomcolor___; return 1;
                        case 11: value = D.c_static___; return 1;
                        case 12: value = D.c_true___; return 1;
                        case 13: value = D.c_false___; return 1;
                        case 14: value = D.l_style___; return 1;
                        case 0x202: value = D.intensity___; return 1;

                        case 0x3E8: value = 0x000004D2; return 1;
                        case 0x3E9: value = 3; return 1;// VERSION
                    }
                    return 0;
                }
                public override int setproperties___(int propertie, object value)
                {
                    switch (propertie)
                    {
                        // Unboxing casts here require the exact boxed type: int for most ids,
                        // float for 0x202.
                        case 0x4FFFFFFF: D.pleaseredraw___ = (int)value; return 1;
                        // Width is fixed for this vertical link, and height is clamped to at least 10.
                        case 0: return 0;
                        case 1: D.hauteur___ = (uint)(int)value; if ((int)D.hauteur___ < 10) D.hauteur___ = 10; return 1;
                        case 2: D.selectionne___ = (uint)(int)value; return 1;
                        case 3: return 0;
                        case 4: D.rotation___ = (int)value; return 1;
                        case 5: D.posx___ = (int)value; return 1;
                        case 6: D.posy___ = (int)value; return 1;

                        case 10: D.usecustomcolor___ = (int)value; return 1;
                        case 11: D.c_static___ = (uint)(int)value; return 1;
                        case 12: D.c_true___ = (uint)(int)value; return 1;
                        case 13: D.c_false___ = (uint)(int)value; return 1;
                        case 14: D.l_style___ = (int)value; return 1;
                        case 0x202: D.intensity___ = (float)value; return 1;
                        // A repeated state is ignored; a new one sets bits 0 to 3 so every drawing
                        // pass runs again.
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
                public override void getactionzones___(int rotation, ref decimal[] nactionzones, ref int[] rect, ref int[] id)
                {
                    nactionzones[0] = 0;
                }
                public override void init___()
                {
					// Starting at 180 means the first positive intensity flips the chevron and the
					// first negative one does not.
					D.lastangle___=180.0f;
                    D.pleaseredraw___ |= 1;
                }
                public override void mouseevent___(int _event, int zone)
                {
                }
                /// <summary>
                /// Defaults here are 50 wide by 10 high; l_style___ and the animation fields keep
                /// their field defaults before D is copied into the new unmanaged block.
                /// </summary>
                public override System.IntPtr dllinit___(lorvenor.asi asi,ref uint datasize)
                {
                    gasi = asi;
                    D.largeur___ = 50;
                    D.hauteur___ = 10;
                    D.etat___ = -1;
                    D.selectionne___ = 0;
                    D.usecustomcolor___ = 0;
                    D.c_static___ = lorvenor.asi.RGB(0, 0, 0);
                    D.c_true___ = lorvenor.asi.RGB(255, 0, 0);
                    D.c_false___ = lorvenor.asi.RGB(0, 0, 255);
                    D.p_false___ = null;
                    D.p_true___ = null;
                    D.p_static___ = null;
                    datasize = (uint)System.Runtime.InteropServices.Marshal.SizeOf<datas>(D);
                    System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)datasize);
                    System.Runtime.InteropServices.Marshal.StructureToPtr<datas>(D, ptr, false);
                    acodata = ptr;
                    return ptr;
                }
				/// <summary>
				/// Clears the cached pens after a load and requests the static pass through bit 0.
				/// </summary>
				public override void afterloadinit___()
                {
                    D.pleaseredraw___ |= 1;
                    D.p_false___ = null;
                    D.p_static___ = null;
                    D.p_true___ = null;
                }
                /// <summary>
                /// acodata is set only by dllinit___; read copies D out to it, and otherwise the
                /// block is copied back into D.
                /// </summary>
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
	};
}
