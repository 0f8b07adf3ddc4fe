/*
 * Hit-tests and box-selects the placed objects of an asi, and declares the types those objects
 * use. GetPtObject and SelectObjects map each object the same way: its stored position is scaled
 * by 10, moved by its width or height when mirrored (the direction depends on rotation), its sides
 * are swapped at 90 and 270 degrees, and the result is zoomed. asiobj is the MonoBehaviour base
 * for placed objects. It gives virtual hooks that subclasses override, drawing calls that forward
 * to its gasi, symbol reads and writes through the static asi symbol table, and a test for
 * touching mechanical connection zones. Its gasi must be set before any forwarding call.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using Unity.VectorGraphics;
using System.Linq;
using UnityEngine;


namespace lorvenor {
public partial class asi
{
		/// <summary>
		/// Finds the object whose box, widened by 2 on each side, holds (xp, yp), stores its index
		/// in num and returns true. With num == -1 the lowest-index hit wins. Otherwise objects are
		/// skipped up to and including num, and only a hit after num is returned, so repeated calls
		/// step through overlapping objects. If num itself is not under the point, nothing is
		/// found. It returns false when no object qualifies.
		/// </summary>
		private bool GetPtObject(int xp, int yp, ref int num, double zoomlevel, ref int iOnSizer) {
			uint nobjects;

			bool findFirst = true;
			int n;

			// -1 means no previous pick, so the first hit can be returned at once.
			if (num == -1) {
				findFirst = false;
			}
		
			nobjects = (uint)GetObjectNumber();
			Vector2 pivot = new Vector2(0.0f,0.0f);

			for (n = 0;n < nobjects;n++) {
				int x=0,y=0,param=0;
				uint dx=0,dy=0;

				GetObjectSize(n,ref dx,ref dy);
				GetObjectPos(n,ref x,ref y,ref param);

				// A side of 0 becomes 20 units, and the position is moved back one step (10 units
				// after scaling), which centres the box on the stored point.
				if (dx == 0) {
					x--;
					dx = 20;
				}
				if (dy == 0) {
					y--;
					dy = 20;
				}

				long scalex, scaley;

				// The (sbyte) cast makes the masked scale field signed, and a negative value marks
				// a mirrored axis.
				scalex = (sbyte)((param >> ASI_SCALEX_POS) & ASI_SCALEX_MASK);
				scaley = (sbyte)((param >> ASI_SCALEY_POS) & ASI_SCALEY_MASK);

				// Positions are stored in steps of 10 and sizes are not, so only x
				// and y are scaled here.
				x *= 10;
				y *= 10;
				// When mirrored, the origin moves by the unrotated width along the axis that
				// rotation maps width onto. At 0 degrees x moves back, at 90 y moves back, at 180
				// x moves forward and at 270 y moves forward.
				if (scalex < 0) {
					switch ((uint)param & ASI_ROTATION_MASK) {
						case ASI_ROTATION_0:
							x -= (int)dx;
							break;
						case ASI_ROTATION_90:
							y -= (int)dx;
							break;

						case ASI_ROTATION_180:
							x += (int)dx;
							break;

						case ASI_ROTATION_270:
							y += (int)dx;
							break;
					}
				}
				if (scaley < 0) {
					switch ((uint)param & ASI_ROTATION_MASK) {
						case ASI_ROTATION_0:
							y -= (int)dy;
							break;
						case ASI_ROTATION_90:
							x += (int)dy;
							break;
						case ASI_ROTATION_180:
							y += (int)dy;
							break;

						case ASI_ROTATION_270:
							x -= (int)dy;
							break;
					}
				}
				// At 90 and 270 degrees the drawn width is the stored height, so the two sides
				// swap only after both mirror shifts have used the unrotated values.
				switch ((uint)param & ASI_ROTATION_MASK) {
					case ASI_ROTATION_90:
						uint swap;

						swap = dx;
						dx = dy;
						dy = swap;
						break;
					case ASI_ROTATION_270:
						uint swap1;

						swap1 = dx;
						dx = dy;
						dy = swap1;
						break;
				}
				// Position and size are zoomed separately and truncated to whole units.
				x = (int)(x * zoomlevel);
				y = (int)(y * zoomlevel);
				x += (int)pivot.x;
				y += (int)pivot.y;
				dx = (uint)(dx * zoomlevel);
				dy = (uint)(dy * zoomlevel);
				{
					int xl,xr1, yt, yb;

					bool invX=false, invY=false;

					xl = x;
					xr1 = x + (int)dx;
					yt = y;
					yb = y + (int)dy;
					// Mirroring can leave right before left. The edges are put in order for the
					// test, and invX and invY remember the flip so that corner numbers can be
					// mapped back later.
					if (xl > xr1) {
						int swap;
					
						swap = xr1;
						xr1 = xl;
						xl = swap;
						invX = true;
					}
					if (yt > yb) {	
						int swap;
					
						swap = yb;
						yb = yt;
						yt = swap;
						invY = true;
					}
					// The 2-unit margin lets a click just outside the edge still hit. For example,
					// a 40x20 box at (30,40) at zoom 1 accepts x 28..72 and y 38..62.
					xl -= 2;
					xr1 += 2;
					yt -= 2;
					yb += 2;
				
					// Edges count as inside. Meeting num only arms the next hit and does not
					// return it.
					if (xp >= xl && yp >= yt && xp <= xr1 && yp <= yb) {
						if (findFirst && num == n) {
							findFirst = false;
						}
						else if (findFirst == false) {
							num = n;
							// A nonzero iOnSizer on entry asks which corner was hit. The box
							// shrinks by 8, so the corner zone reaches 6 units inside the real
							// edge. On a corner it becomes 0 for top-left, 1 for top-right, 2 for
							// bottom-right or 3 for bottom-left, and -1 otherwise. An entry of 0
							// leaves it unchanged.
							if (iOnSizer != 0) {
								xl += 8;
								xr1 -= 8;
								yt += 8;
								yb -= 8;

								// For example, with the box above the inner box is 36..64 by
								// 46..54. The point (29,39) has x < 36 and y <= 46, and both are
								// on the low side, so iOnSizer becomes 0.
								if (xp < xl || xp >= xr1) {
									if (yp <= yt || yp >= yb) {
										if (xp <= xl) {
											if (yp <= yt)
												iOnSizer = 0;
											else
												iOnSizer = 3;
										}
										else {
											if (yp <= yt)
												iOnSizer = 1;
											else
												iOnSizer = 2;
										}

										// Corners were found in screen terms. A horizontal flip
										// swaps 0/1 and 2/3, a vertical flip swaps 0/3 and 1/2,
										// and both swap 0/2 and 1/3, so the number names the
										// object's own corner.
										if (invX) {
											if (invY) {
												switch (iOnSizer) {
													case 0:
														iOnSizer = 2;
														break;
													case 1:
														iOnSizer = 3;
														break;
													case 2:
														iOnSizer = 0;
														break;
													case 3:
														iOnSizer = 1;
														break;
												}
											}
											else {
												switch (iOnSizer) {
													case 0:
														iOnSizer = 1;
														break;
													case 1:
														iOnSizer = 0;
														break;
													case 2:
														iOnSizer = 3;
														break;
													case 3:
														iOnSizer = 2;
														break;
												}
											}
										}
										else if (invY) {
											switch (iOnSizer) {
												case 0:
													iOnSizer = 3;
													break;
												case 1:
													iOnSizer = 2;
													break;
												case 2:
													iOnSizer = 1;
													break;
												case 3:
													iOnSizer = 0;
													break;
											}
										}
									
									} else
										iOnSizer = -1;
								} else
									iOnSizer = -1;
							} /* End if (iOnSizer != NULL) */
							return(true);
						} /* End if (findFirst == false) */
					} /* End if (in the object) */
				} /* End block: rectangle normalization region */
			}
			return(false);
		}

		/// <summary>
		/// Calls SelectThisObject(n, 1, selectgroup) for each object whose mapped box touches or
		/// overlaps rect, and always returns true. No zero-size widening, 2-unit margin or pivot is
		/// used here, unlike GetPtObject.
		/// </summary>
		private bool SelectObjects(Rect rect,double zoomlevel,bool selectgroup) {
			int n;
			uint nobjects;
			nobjects = (uint)GetObjectNumber();
			for (n = 0;n < nobjects;n++) {
				int x=0,y=0,param=0;
				uint dx=0,dy=0;

				GetObjectSize(n,ref dx,ref dy);
				GetObjectPos(n,ref x,ref y,ref param);
				short scalex;
				scalex = (sbyte)((param >> ASI_SCALEX_POS) & ASI_SCALEX_MASK);

				sbyte scaley;
				scaley = (sbyte)((param >> ASI_SCALEY_POS) & ASI_SCALEY_MASK);
				x *= 10;
				y *= 10;
				if (scalex < 0) {
					switch ((uint)param & ASI_ROTATION_MASK) {
					case ASI_ROTATION_0:
						x-=(int)dx;
						break;
					case ASI_ROTATION_90:
						y-=(int)dx;
						break;
					case ASI_ROTATION_180:
						x+=(int)dx;
						break;
					case ASI_ROTATION_270:
						y+=(int)dx;
						break;
					}
				}

				if (scaley < 0) {
					switch ((uint)param & ASI_ROTATION_MASK) {
					case ASI_ROTATION_0:
						y-=(int)dy;
						break;
					case ASI_ROTATION_90:
						x+=(int)dy;
						break;
					case ASI_ROTATION_180:
						y+=(int)dy;
						break;
					case ASI_ROTATION_270:
						x-=(int)dy;
						break;
					}
				}
				switch ((uint)param & ASI_ROTATION_MASK) {
				case ASI_ROTATION_90:
					uint swap;

					swap = dx;
					dx = dy;
					dy = swap;
					break;
				case ASI_ROTATION_270:
					uint swap1;

					swap1 = dx;
					dx = dy;
					dy = swap1;
					break;
				}
				x = (int)(x * zoomlevel);
				y = (int)(y * zoomlevel);
				dx = (uint)(dx * zoomlevel);
				// Sides are kept at least 1 after zoom, so a tiny object still has an area that
				// can meet the selection box.
				dx = Math.Max(1,dx);
				dy = (uint)(dy * zoomlevel);
				dy = Math.Max(1,dy);

				// rect is a class, so putting its edges in order also changes the caller's Rect.
				// The check repeats on every pass but only changes it the first time.
				if (rect.right < rect.left) {
					int swap;

					swap = rect.right;
					rect.right = rect.left;
					rect.left = swap;
				}
				if (rect.bottom < rect.top) {
					int swap;

					swap = rect.bottom;
					rect.bottom = rect.top;
					rect.top = swap;
				}
				Rect test = new Rect(x,y,x+(int)dx,y+(int)dy);
				Rect inter = new Rect(0,0,0,0);
				if (test.right < test.left) {
					int swap;

					swap = test.right;
					test.right = test.left;
					test.left = swap;
				}
				if (test.bottom < test.top) {
					int swap;

					swap = test.bottom;
					test.bottom = test.top;
					test.top = swap;
				}
				// Shared edges count, so a selection box that only touches an object still selects
				// it.
				if (asiobj.IntersectRect(ref inter,ref rect,ref test)) {
					SelectThisObject((uint)n,1,selectgroup);
				}
			} /* End for */
			return(true);
		} /* End of asiwin32.cpp SelectObjects */

		/// <summary>
		/// Built from left, top, right, bottom, not position and size as UnityEngine.Rect is;
		/// inside asi this type hides that one.
		/// </summary>
		public class  Rect {
			public int left, top, right, bottom;

			public Rect(int v1, int v2, int v3, int v4) {
				left = v1;
				top = v2;
				right = v3;
				bottom = v4;
			}

			public Rect() {
				left = 0;
				right = 0;
				top = 0;
				bottom = 0;
			}
		}

		/// <summary>
		/// Shared by every asi. asisymbol is a struct, so list[i] yields a copy; changing a
		/// value means storing a new element back.
		/// </summary>
		public  static List<asisymbol> asisymbols = new List<asisymbol>();

		private static uint unic2_e = 0;

		public static float yacfreq = 5.0f;

		public static int MAXVLINKEDOBJECTS = 8;

		/// <summary>
		/// Codes for kinds of electric symbol, numbered 0 to 21. The hydraulic codes below restart
		/// at 0, so a code alone does not tell the two sets apart.
		/// </summary>
		public static uint Y_EDCV = 0;
		public static uint Y_EACV = 1;
		public static uint Y_ER = 2;
		public static uint Y_EWIRE = 3;
		public static uint Y_ECOIL = 4;
		public static uint Y_ECONTACT = 5;
		public static uint Y_EOUT = 6;
		public static uint Y_EMISCELEC = 7;
		public static uint Y_EMOT = 8;
		public static uint Y_EVALDRV = 9;
		public static uint Y_EIN = 10;
		public static uint Y_ECPT = 11;
		public static uint Y_EVALDRVANA = 12;
		public static uint Y_EDIODE = 13;
		public static uint Y_ERCODEUSE = 14;
		public static uint Y_ERCOMP4BITS = 15;
		public static uint Y_ECON = 16;
		public static uint Y_EDETECT = 17;
		public static uint Y_EFLIPFLOP = 18;
		public static uint Y_EHORLOGE = 19;
		public static uint Y_ELOGIC = 20;
		public static uint Y_ESENSOR = 21;

		// HYDRO SYMBOLS
		private static uint Y_HSOURCE = 0;
		private static uint Y_HRESERVOIR = 1;
		private static uint Y_HWIRE = 2;
		private static uint Y_HRESISTOR = 3;
		private static uint Y_HDACYLINDER = 4;
		private static uint Y_HSOURCE2 = 5;
		private static uint Y_HPRESSUREREDUCER = 6;
		private static uint Y_CHECKVALVE = 7;
		private static uint Y_MOTOR = 8;
		private static uint Y_HREGUL = 9;
		private static uint Y_HVANNE = 10;

		/// <summary>
		/// A pen (type GDIPEN, 1) or a brush (type GDIBRUSH, 2) with a packed colour value and a
		/// line style. The PS_, DT_ and AD_ constants are flag values passed along with drawing
		/// calls.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class gdiobj {
			public const int GDIPEN=1;
			public const int GDIBRUSH=2;
			public int type;
			public uint value;
			public uint style;

			public const uint PS_SOLID = 0;
			public const uint PS_DASH = 1;
			public const uint PS_DOT = 2;
			
			public const int TRANSPARENT =0;/*from Windows*/

			public const uint DT_CENTER = 1;
			public const uint DT_VCENTER = 4;
			public const uint DT_SINGLELINE = 32;
			public const uint DT_NOCLIP = 256;
			public const uint DT_CALCRECT = 1024;
			public const uint DT_RIGHT = 2;

			public const uint AD_COUNTERCLOCKWISE = 1;
			public const uint AD_CLOCKWISE = 0;
			
			/// <summary>
			/// Packs the colour as 0xAARRGGBB with alpha forced to 0xFF. For example, r=255, g=128,
			/// b=0 gives 0xFFFF8000. The Color32's own alpha is not used.
			/// </summary>
			public gdiobj(int t, Color32 c) {
				type = t;
				value = (((uint)c.r) << 16) | (((uint)c.g) << 8) | (((uint)c.b)) | (0xFFu << 24);
			}
			public gdiobj(int t, Color32 c, uint s) {
				type = t;
				value = (((uint)c.r) << 16) | (((uint)c.g) << 8) | (((uint)c.b)) | (0xFFu << 24);
				style = s;
			}
			public gdiobj(int t, uint v) {
				type = t;
				value = v;
			}
			public gdiobj(int t, uint v,uint s) {
				type = t;
				value = v;
				style = s;
			}
			/// <summary>
			/// This constructor puts red in the top byte and a in the lowest, 0xRRGGBBAA. For
			/// example, r=255, g=128, b=0 with a=0x40 gives 0xFF800040, a different layout from the
			/// other Color32 constructors.
			/// </summary>
			public gdiobj(int t,Color32 c,byte a) {
				type = t;
				value = ((uint)c.r<<24) | ((uint)c.g<<16) | ((uint)c.b<<8) | a;
			}
		}

		public class asimatrixconnexion {
			public int technologie;
			public int x1;
			public int y1;
			public int x2;
			public int y2;
			public int pleasedestroy;/*0=nop, 1== please compute remaining items before*/
		}

		public class asimatrixitem {
			public int technologie;
			public int x;
			public int y;
			public double curvalue;		// the two next lines describe the values registered at the x,y coord
			public uint nfuturevalues;
			public int lastwrite;
			public double curvalue2;
			public uint lastaccess;/* used by the algorithm, if more than 16 accesstimes then delete item */
			public double[] futurevalues = new double[64];
		}

		/// <summary>
		/// Every hook ending in ___ does nothing or returns 0/null here, and subclasses override
		/// the ones they need. The drawing methods pass the modifier on to gasi unchanged.
		/// </summary>
		public class asiobj : MonoBehaviour {

			public draw2d d2ddrawstatic = null;
			public draw2d d2ddrawdynamic = null;
			public draw2d d2dvisudrawstatic = null;
			public draw2d d2dvisudrawdynamic = null;

			public GameObject linkedo = null;

			public const int ASI_TECHNOLOGY_PNEU = 1;
			public const int ASI_TECHNOLOGY_ELEC = 2;
			public const int ASI_TECHNOLOGY_HYDR = 3;
			public const int ASI_TECHNOLOGY_MEC = 4;

			/// <summary>
			/// Per-instance stock pens and brushes, with type 1 for a pen and 2 for a brush.
			/// Colours are 0xAARRGGBB and the null ones are 0.
			/// </summary>
			public gdiobj NULL_BRUSH = new gdiobj(2,0);
			public gdiobj WHITE_BRUSH = new gdiobj(2,0xFFFFffff);
			public gdiobj BLACK_BRUSH = new gdiobj(2,0xFF000000);
			public gdiobj NULL_PEN = new gdiobj(1,0);
			public gdiobj BLACK_PEN = new gdiobj(1,0xFF000000);
			public gdiobj WHITE_PEN = new gdiobj(1,0xFFFFffff);

			private int gx;
			private int gy;

			public const int TRANSPARENT = 0;
			public const uint ASI_ROTATION_0 = 0;
			public const uint ASI_ROTATION_90 = 1;
			public const uint ASI_ROTATION_180 = 2;
			public const uint ASI_ROTATION_270 = 3;
			public const uint DT_CENTER = 1;
			public const uint DT_VCENTER = 4;
			public const uint DT_SINGLELINE = 32;
			public const uint DT_NOCLIP = 256;
			public const uint DT_CALCRECT = 1024;
			public const uint DT_RIGHT = 2;
			public const uint DT_LEFT = 0;
			public const int AD_COUNTERCLOCKWISE = 1;
			public const int AD_CLOCKWISE = 0;

			public asi gasi;

			 /// <summary>
			 /// Copies chars up to the first '\0'. For example, {'a','b','\0','c'} gives "ab". An
			 /// array with no 0 char runs past its end and throws.
			 /// </summary>
			 public static string tostr(char [] ca) {
				string r;
				int p;
				r = "";
				p = 0;
				while (ca[p] != 0) {
					r += $"{ca[p]}";
					p++;
				}
				return r;
			}

		public int isxengine___() {
			if (gasi.xengine)
				return 1;
			return 0;
		}

		/// <summary>
		/// Returns false only when num is not a valid object index. Otherwise pvalue is filled by
		/// that object's getproperties___, bValid is true only if that call returned 1, and the
		/// result is true.
		/// </summary>
		public bool getsonparameter(uint num,int paramnum,ref object pvalue,ref bool bValid) {
			int nob;
			nob = gasi.GetObjectNumber();
			if (num >= (uint)nob) {
				return(false);
			}
			if (gasi.asiobjs[(int)num].getproperties___(paramnum,ref pvalue) == 1)
				bValid = true;
			else
				bValid = false;
			return(true);
		}

		/// <summary>
		/// Always returns true. When the symbol is not found, it is written with 0 and value is 0,
		/// so a later read finds it.
		/// </summary>
		public bool quickvarread(char[] symbol,ref int value) {
			bool Valid=false;
			uint Index = 0;

			value = asi.ReadASISymbol(symbol,ref Valid,ref Index);
			if (Valid == true)
				return(true);
			// Create this symbol
			asi.WriteASISymbol(symbol,0);
			value = 0;
			return(true);
		} /* End of ASIQuickVarRead */

		/// <summary>
		/// Sends a 28-byte message through the given gasi, which hides the field of the same name.
		/// Bytes 0-3 hold a fixed header, 4-7 the length 28 and 8-11 the int 1. A unics_e entry and
		/// the low 15 bits of property go at the offsets named by the two ASI_DDRIVE constants, and
		/// the double goes at 20-27. BitConverter writes in the machine's byte order. The method
		/// always returns 1.
		/// </summary>
		public int yfastevent___(asi gasi,int property,double val) {			
			byte[] b = new byte[28];
			Array.Copy(BitConverter.GetBytes(0x1111AB12u),0,b,0,4);
			Array.Copy(BitConverter.GetBytes(28u),0,b,4,4);
			Array.Copy(BitConverter.GetBytes(1),0,b,8,4);
			// With the top bit set, bits 16–30 of property, shifted right by ASI_DDRIVE_MSENSOR4,
			// choose the unics_e entry. Otherwise the entry for gasi.eventobject is used.
			if ((property & 0x80000000) != 0) {
				Array.Copy(BitConverter.GetBytes(gasi.unics_e[(int)((property & 0x7fff0000))>>asi.ASI_DDRIVE_MSENSOR4]),0,b,asi.ASI_DDRIVE_ELECDIRECTPLUG,4);
			}
			else {
				Array.Copy(BitConverter.GetBytes(gasi.unics_e[(int)gasi.eventobject]),0,b,asi.ASI_DDRIVE_ELECDIRECTPLUG,4);
			}
			Array.Copy(BitConverter.GetBytes(((uint)(property & 0x7fff))),0,b,asi.ASI_DDRIVE_MSENSOR4,4);
			Array.Copy(BitConverter.GetBytes(val),0,b,20,8);
			gasi.writepipeclientfast_e(28,b);
			return(1);
		} /* End of yfastevent___ */

		public bool quickvarwrite(char [] symbol,int value) {
			Debug.Log("quickvarread: "+tostr(symbol)+" <-"+value);
			// An empty symbol (first char '\0') is refused, and nothing is written.
			if (symbol[0] == 0) {
				return(false);
			}

			asi.WriteASISymbol(symbol,value);
			return(true);
		} /* End of asiquicksymbolwrite */

		public bool quickvarread___(char [] symbol,ref int value) {
			return(quickvarread(symbol,ref value));
		}
		public bool quickvarwrite___(char [] symbol,int value) {
			return(quickvarwrite(symbol,value));
		}
		public bool getsonparameter___(uint num,int paramnum,ref object pvalue,ref bool bValid) {
			return(getsonparameter(num,paramnum,ref pvalue,ref bValid));
		}

		public void SetArcDirection_(int modifier,int a)
		{
			gasi.SetArcDirection_(modifier,a);
		}
		public void rotaterect_(int modifier,ref int x1,ref int y1,ref int x2,ref int y2) {
			gasi.rotaterect_(modifier,ref x1,ref y1,ref x2,ref y2);
		}
		public void SetBkMode(int o) {
			gasi.SetBkMode(o);
		}
		public void SetTextColor(uint c) {
			gasi.SetTextColor(c);
		}
		public void Polygon_(int modifier,decimal [,]point,int len) {
			gasi.Polygon_(modifier,point,len);
		}
		public void SelectObject(gdiobj o) {
			gasi.SelectObject(o);
		}
		public gdiobj GetStockObject(gdiobj o) {
			return(gasi.GetStockObject(o));
		}
		public int DrawText_(int  modifier,string lp,int nCount,ref Rect lpRect,uint format) {
			return(gasi.DrawText_(modifier,lp,nCount,ref lpRect,format));
		}
		public int DrawRText_(int modifier,string lp,int nCount,ref Rect lpRect,uint format) {
			return(gasi.DrawRText_(modifier,lp,nCount,lpRect,format));
		}
		/// <summary>
		/// The (int) casts drop any fraction toward zero, so 3.9 becomes 3 and -3.9 becomes -3. The
		/// same holds in the other decimal wrappers.
		/// </summary>
		public void Chord_(int modifier,decimal x1,decimal y1,decimal x2,decimal y2,decimal x3,decimal y3,decimal x4,decimal y4) {
			gasi.Chord_(modifier,(int)x1,(int)y1,(int)x2,(int)y2,(int)x3,(int)y3,(int)x4,(int)y4);
		}
		public void Ellipse_(int modifier,decimal x1,decimal y1,decimal x2,decimal y2) {
			gasi.Ellipse_(modifier,(int)x1,(int)y1,(int)x2,(int)y2);
		}
		public void Rectangle_(int modifier,decimal x1,decimal y1,decimal x2,decimal y2) {
			// The right and bottom edges are passed one less, so (0,0,10,10) reaches gasi as
			// (0,0,9,9).
			gasi.Rectangle_(modifier,(int)x1,(int)y1,(int)x2 - 1, (int)y2 -1);
		}
		public void RoundRect_(int modifier,decimal x1,decimal y1,decimal x2,decimal y2,decimal dx,decimal dy) {
			gasi.RoundRect_(modifier,(int)x1,(int)y1,(int)x2,(int)y2,(int)dx,(int)dy);
		}
		public void Arc_(int modifier,decimal x1,decimal y1,decimal x2,decimal y2,decimal x3,decimal y3,decimal x4,decimal y4) {
			gasi.Arc_(modifier,(int)x1,(int)y1,(int)x2,(int)y2,(int)x3,(int)y3,(int)x4,(int)y4);
		}

		/// <summary>
		/// The fourth argument is accepted but not passed on.
		/// </summary>
		public void MoveToEx_(int modifier,decimal x,decimal y,object notused = null) {
			gasi.MoveToEx_(modifier,(int)x,(int)y);
		}
		public void LineTo_(int modifier,decimal x,decimal y) {
			// Any exception from the line draw is caught and dropped, so the caller goes on with
			// its next drawing call.
			try {
				gasi.LineTo_(modifier,(int)x,(int)y);
			}
			catch (Exception) {
			}
		}
		public virtual void run___(int iEllapsed,ref double [] matrixin,ref double [] matrixout,ref int [] matrixwrite) {
		}
		public virtual void beforerun___() {}
		public virtual void afterrun___() {}
		public virtual void getconnexion___(ref int [] nconnexion,ref int [] connexiontype,
			ref decimal [] connexionsx,ref decimal [] connexionsy) {
		}
		public struct vconnection {
			public int onum;
			public uint color;
		}
		public virtual List<vconnection> getvconnexion___(uint nco)	{
			return(null);
		}
		public virtual int getproperties___(int propertie,ref object value) {
			return(0);
		}
		/// <summary>
		/// By default there is no data block: datasize is 0 and the pointer is IntPtr.Zero.
		/// </summary>
		public virtual unsafe IntPtr dllinit___(asi asi,ref uint datasize) {
			datasize = 0;
			return(IntPtr.Zero);
		}
		/// <summary>
		/// Frees with Marshal.FreeHGlobal, which does nothing for IntPtr.Zero. A dllinit___
		/// override that keeps this default must allocate with Marshal.AllocHGlobal.
		/// </summary>
		public virtual void dlluninit___(IntPtr pdatas) {
			Marshal.FreeHGlobal(pdatas);
		}
		public virtual int load___(byte[] dat,ref int pos) {
			return(0);
		}
		public virtual void afterloadinit___()	{}
		public virtual int setproperties___(int propertie,object value) {
			return(0);
		}
		public virtual void init___()	{}
		public virtual void draw___(gdiobj staticpen,gdiobj mobilpen,gdiobj connexionpen,int modifier){}
		public virtual void visudraw___(gdiobj truepen,gdiobj falsepen,gdiobj unknowpen,int rotation){}
		public virtual void drawdyn___(draw2d d2d,gdiobj staticpen,gdiobj mobilpen,gdiobj connexionpen,int modifier){}
		public virtual void visudrawdyn___(draw2d d2d,gdiobj truepen,gdiobj falsepen,gdiobj unknowpen,int rotation){}
		public virtual void validatedata___(bool read) {}
		public virtual void getactionzones___(int modifier,ref decimal [] nactionzones,ref int [] rect,ref int [] id) {
		}
		public virtual void mouseevent___(int evt,int zone){}
		public virtual void animate___(){}
		public virtual int getlinkedconnexion___(uint num,ref uint [] list) {
			return(0);
		}
		public virtual void getmecconnexion___(ref int nconnexion,ref Rect [] rectconnn) {
			nconnexion = 0;
		}
		public virtual void initvd___()	{}
		public virtual void uninitvd___()	{}
		public virtual object getconf___(out uint model,out int nmodel) {
			nmodel = -1;
			model = 0;
			return(null);
		}
		public virtual int setconf___(uint model,object P) {
			return(0);
		}
		public virtual object getD()	{ return(null);}

		/// <summary>
		/// Raises both flags together, setting each to 1.
		/// </summary>
		public void setydynmodified() {
			gasi.ydynmodifrequired = 1;
			gasi.ydynmodifrequired_e = 1;
		}

		/// <summary>
		/// Maps testrect from object num's local frame into world units, then checks every object's
		/// mechanical connection rectangles, num included. On the first one that touches testrect,
		/// its owner's index goes into _object and the method returns true. testrect is changed in
		/// place, so the caller's Rect holds world coordinates afterwards.
		/// </summary>
		public bool ismecconnexiontrue___(ref Rect testrect,uint num,ref uint _object) {
			uint nobject,i;
			
			nobject = (uint)gasi.GetObjectNumber();
			int x=0,y=0,param=0;
			uint dx=0,dy=0;
			gasi.GetObjectPos((int)num,ref x,ref y,ref param);
			gasi.GetObjectSize((int)num,ref dx,ref dy);
			rotaterect_(param,ref testrect.left,ref testrect.top,ref testrect.right,ref testrect.bottom);
			// After rotating, the rectangle is moved back into the object's area using its
			// unrotated size. For example, with a 40x20 object at 180 degrees, x grows by 40 and y
			// by 20.
			switch(param & 3) {
				case (int)ASI_ROTATION_0:
					break;
				case (int)ASI_ROTATION_90:
					testrect.left += (int)dy;
					testrect.right += (int)dy;
					break;
				case (int)ASI_ROTATION_180:
					testrect.left += (int)dx;
					testrect.right += (int)dx;
					testrect.top += (int)dy;
					testrect.bottom += (int)dy;
					break;
				case (int)ASI_ROTATION_270:
					testrect.top += (int)dx;
					testrect.bottom += (int)dx;
					break;
			}
			// Stored positions are in steps of 10, so x and y are scaled before they are added.
			x *= 10;
			y *= 10;
			testrect.left += x;
			testrect.right += x;
			testrect.top += y;
			testrect.bottom += y;
			if (testrect.left > testrect.right) {
				int swap;
				
				swap = testrect.left;
				testrect.left = testrect.right;
				testrect.right = swap;
			}
			if (testrect.top > testrect.bottom) {
				int swap;
				
				swap = testrect.top;
				testrect.top = testrect.bottom;
				testrect.bottom = swap;
			}
			for (i=0;i < nobject;i++) {
				// An override must store its own Rect objects here: the entries start as null and
				// there is room for 128.
				Rect [] rt = new Rect[128];
				int nconnexion=0,j;

				gasi.asiobjs[(int)i].getmecconnexion___(ref nconnexion,ref rt);
				gasi.GetObjectPos((int)i,ref x,ref y,ref param);
				x *= 10;
				y *= 10;
				gasi.GetObjectSize((int)i,ref dx,ref dy);
				for (j=0;j < nconnexion;j++) {
					Rect newrect = new Rect();

					rotaterect_(param,ref rt[j].left,ref rt[j].top,ref rt[j].right,ref rt[j].bottom);
					switch(param & 3) {
						case (int)ASI_ROTATION_0:
							break;
						case (int)ASI_ROTATION_90:
							rt[j].left += (int)dy;
							rt[j].right += (int)dy;
							break;
						case (int)ASI_ROTATION_180:
							rt[j].left += (int)dx;
							rt[j].right += (int)dx;
							rt[j].top += (int)dy;
							rt[j].bottom += (int)dy;
							break;
						case (int)ASI_ROTATION_270:
							rt[j].top += (int)dx;
							rt[j].bottom += (int)dx;
							break;
					}
					rt[j].left += x;
					rt[j].right += x;
					rt[j].bottom += y;
					rt[j].top += y;
					if (rt[j].left > rt[j].right) {
						int swap;

						swap = rt[j].left;
						rt[j].left = rt[j].right;
						rt[j].right = swap;
					}
					if (rt[j].top > rt[j].bottom) {
						int swap;

						swap = rt[j].top;
						rt[j].top = rt[j].bottom;
						rt[j].bottom = swap;
					}
					// Shared edges count as touching, and the search stops at the first match in
					// object order.
					if (IntersectRect(ref newrect,ref testrect,ref rt[j])) {
						_object = i;
						return(true);
					}
	
				}
			}
			return(false);

		}

		/// <summary>
		/// Returns whether r1 and r2 overlap or share an edge, using inclusive bounds. lprcDst is
		/// not written.
		/// </summary>
		public static bool IntersectRect(ref Rect lprcDst, ref Rect r1,ref Rect r2) {
			return (r2.left <= r1.right &&
				r2.right >= r1.left &&
				r2.top <= r1.bottom &&
				r2.bottom >= r1.top);
		}
	}

		/// <summary>
		/// Adds nothing to asiobj, so its instances keep all the default hooks.
		/// </summary>
		private class asi_static : asiobj {}

		private class libasiobj {
			public string txtname;
			public Type classtype;
			public libasiobj(string s,Type c) {
				txtname = s;
				classtype = c;
			}
		}

	public struct asisymbol {
		public string symbol;
		public int val;
	};

		public struct ConnectionPair {
			public uint Open1;	/* the first connexion is located on android object Open1 this object is connected to Open2 on the connexion Close2 */
			public uint Close1;
			public uint Open2;
			public uint Close2;
		}

	public struct xnode {
	    public int X,Y;	/* The first object located on this coord make the X,Y position equal of it */
		public uint[] segs;	/* the segs connected to this node */
		public uint nsegs;	/* number of connected segs */
		public double Voltage;	/* the node voltage may be not computed at beginning of shaping so computed when the first seg is placed */
		public int KnownVoltage;/* used when placing seg to mark segs as computed */
		public int powerpos;/* may be 1, 0 or -1 depending the power circuit of elements */
		public int group;/* used for automatic grouping of connected segments */
		public double Current; /* the current on the node is computed from the current of the connected segments and must be 0 */
	};

	public struct xseg {
	    public uint StartNode,EndNode;	/* nodes connected to both extremities */
		public uint[] objs; /* objects that the seg connect or crosses */
		public uint[] XCoordinates,YCoordinates; /* theorical position of connexions on android objects */
		public float[] Resistances;/* resistance of the seg which crosses android objects */
		uint nobjs;
		bool broken;	// compute condition
		// Compute variables
		double r,i;
	}
}
}
