/*
 * Advances a simulation in fixed time steps and polls two message channels between steps. `run`
 * turns elapsed tick time into 50 ms steps. For each of ten passes it has every object read its
 * connection points from the matrix, run, and write its outputs back as future values, recording
 * link lines and matrix connections on the way. After each pass, `updatematrix` commits the pass,
 * then the `_e` channel and the plain channel are read and their phase state machines moved on.
 * The pipe helpers consume in-memory byte buffers through a cursor, and `ygetanswer` decodes
 * framed messages that change `yphase`, properties and matrix values.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO.Pipes;
using UnityEngine.UI;
using UnityEngine;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace lorvenor
{
	public partial class asi
	{
		/// <summary>
		/// Returns false when stopped or when less than one step is due, and true after the ten
		/// passes have run.
		/// </summary>
		public bool run()
		{
			uint dwTime = GetTickCount();
			
			// The unsigned subtraction stays correct when the tick counter wraps: a last run at
			// 0xFFFFFFF0 and a current tick of 0x10 give 32.
			uint diff = (dwTime - dwLastRun);
			// speed -1 and 0 leave the elapsed time unscaled; -10 multiplies it by 10,
			// any other value divides it, so speed 2 turns 120 ms into 60.
			if (speed != -1 && speed != 0)
			{
				if (speed == -10)
					diff = diff * 10;
				else
					diff = diff / (uint)speed;
			}
			
			// Stopping returns before `dwLastRun` moves, so time spent stopped is still counted as
			// pending once `bStop` clears.
			if (bStop)
				return false;

			// Time is consumed in 50 ms ticks; at speed 0, 130 ms gives multi 2, and the 30 ms
			// remainder stays pending because dwLastRun only advances by 100.
			int multi = (int)diff / 50;
			if (multi == 0)
				return false;
			// dwLastRun advances by the real time the ticks stand for, the scaling undone, so at any
			// speed it keeps to real time and only the remainder stays pending.
			dwLastRun += speed == -1 || speed == 0 ? (uint)multi * 50
				: speed == -10 ? (uint)multi * 50 / 10 : (uint)multi * 50 * (uint)speed;
			uint multih;

			// The count is taken once, so objects added during this call are not visited until the
			// next one.
			int n0 = asiobjs.Count;
			// The loop count is fixed at 10 passes regardless of multi; multi is
			// instead handed to each object's run___.
			for (multih = 0; multih < 10; multih++)
			{
				// Every object gets `beforerun___` before any object of this pass runs.
				for (int k = 0; k < n0; k++)
				{
					asiobjs[k].beforerun___();
				}
				// The draw lists are recreated at the start of each pass, so after `run` returns
				// they hold only the links recorded in the final pass.
				_pleasedrawvlinkx1 = new List<int>();
				_pleasedrawvlinky1 = new List<int>();
				_pleasedrawvlinkx2 = new List<int>();
				_pleasedrawvlinky2 = new List<int>();
				_pleasedrawvlinkcolor = new List<uint>();

				// for each objs as event object
				for (int k = 0; k < n0; k++)
				{
					// These buffers are fresh for each object and hold 128 slots, so the loops
					// below assume `getconnexion___` reports at most 128 points in `pmax[0]`.
					double[] ppvin = new double[128];
					double[] pout = new double[128];
					int[] techno = new int[128];

					// A one-element array lets `getconnexion___` hand back the point count.
					int[] pmax=new int[1];
					pmax[0] = 0;
					int[] thisobjetechno = new int[128];

					decimal[] col = new decimal[128];
					decimal[] row = new decimal[128];
					asiobjs[k].getconnexion___(ref pmax,ref thisobjetechno, ref col, ref row);
					int x, y;
					x = 0;
					y = 0;
					int n = 0;
					uint sx, sy;
					sx = 0;
					sy = 0;
					GetObjectPos(k, ref x, ref y, ref n);
					GetObjectSize(k, ref sx, ref sy);
					// Sizes are divided by 10 to match the connection coordinates, which are also
					// divided by 10 below.
					sx /= 10u; sy /= 10u;

					for (uint z = 0; z < pmax[0]; z++)
					{
						int spx, spy;
						// Connection coordinates are scaled by 10, then rotated by
						// the object's orientation n and offset by its position to land on a
						// matrix point.
						spx = (int) (col[z] / 10);
						spy = (int) (row[z] / 10);
						rotatepoint_((uint) n, ref spx, ref spy, sx, sy);
						spx += x;
						spy += y;

						// Inputs come from `getmatrixcurvalue`, while all outputs below go through
						// `setmatrixfuturevalue`, and `updatematrix` runs only after every object
						// of the pass is done.
						ppvin[z] = getmatrixcurvalue(spx, spy);
					}

					int t0, t1;
					// The object runs only if each of the two integer properties is zero or has
					// bit 0x40000000 set. When it is skipped, `pout` and `techno` stay all zero,
					// so the switch below writes nothing for it, though its virtual links are
					// still recorded.
					t0 = getintproperty(k, 0x66778899);
					if (t0 == 0 || (t0 & 0x40000000) != 0)
					{
						t1 = getintproperty(k, 0x55667788);
						if (t1 == 0 || (t1 & 0x40000000) != 0)
						{
							// `eventobject` holds the index of the object inside `run___` while it
							// runs.
							eventobject = k;
							asiobjs[k].run___(multi,ref ppvin, ref pout,ref techno);
						}
					}

					// send results
					for (uint z = 0; z < pmax[0]; z++)
					{
						int spx, spy;
						spx = (int) (col[z] / 10);
						spy = (int) (row[z] / 10);
						rotatepoint_((uint) n, ref spx, ref spy, sx, sy);
						spx += x;
						spy += y;

						// `getvconnexion___` gives the virtual links leaving point z; a null
						// result means the point has none.
						List<asiobj.vconnection> vc = asiobjs[k].getvconnexion___(z);
						if (vc != null)
						for (int g = 0; g < vc.Count; g++)
						{
							uint onum;
							onum = (uint)vc[g].onum;
							int[] pmax2 = new int[1];
							pmax2[0] = 0;

							int[] techno2 = new int[128];
							decimal[] col2 = new decimal[128];
							decimal[] row2 = new decimal[128];
							asiobjs[(int) onum].getconnexion___(ref pmax2, ref techno2, ref col2, ref row2);
							
							// Only single-point targets sharing this object's first connection
							// protocol are linked; a mismatching target is skipped and the scan
							// goes on with the next link for this point.
							if (pmax2[0]!=1)
								continue;
							if (techno2[0]!=thisobjetechno[0])
								continue;
							
							int x2, y2;
							x2 = 0;
							y2 = 0;
							int n2 = 0;
							uint sx2, sy2;
							sx2 = 0;
							sy2 = 0;
							GetObjectPos((int) onum, ref x2, ref y2,
							             ref n2);
							GetObjectSize((int) onum, ref sx2,
							              ref sy2);
							sx2 /= 10u;
							sy2 /= 10u;
							int spx2, spy2;
							spx2 = (int) (col2[0] /
							                        10);
							spy2 = (int) (row2[0] /
							              10);
							rotatepoint_((uint) n2, ref spx2, ref spy2,
							             sx2, sy2);
							spx2 += x2;
							spy2 += y2;

							// The stored connection runs from this object's point z to the
							// target's single connection point, placed with the target's own
							// position, size and orientation.
							asimatrixconnexion asimc = new asimatrixconnexion();
							asimc.x1 = spx;
							asimc.y1 = spy;
							int spx1, spy1;
							spx1 = (int) (col[(int) ((uint) pout[z])] /
							              10);
							spy1 = (int) (row[(int) ((uint) pout[z])] /
							              10);
							rotatepoint_((uint) n, ref spx1, ref spy1,
							             sx, sy);
							spx1 += x;
							spy1 += y;

							asimc.x2 = spx2;
							asimc.y2 = spy2;	

							int q1;
							int q2;
							int q3;
							int q4;
							uint q5;
							
							// Draw coordinates are multiplied back by 10 into the units of `col`
							// and `row`, so matrix point (3,4) is drawn at (30,40).
							q1=spx*10;
							q2=spy*10;
							q3=spx2*10;
							q4=spy2*10;
							q5=vc[g].color;

							_pleasedrawvlinkx1.Add(q1);
							_pleasedrawvlinky1.Add(q2);
							_pleasedrawvlinkx2.Add(q3);
							_pleasedrawvlinky2.Add(q4);
							_pleasedrawvlinkcolor.Add(q5);
							
							
							// The connection is tagged with the technology of point z, not that of
							// the target.
							asimc.technologie = thisobjetechno[z];
							asimc.pleasedestroy = 0;
							
							// The search matches only an entry stored in the opposite direction,
							// so A→B is not added when B→A already exists.
							int id;
							for (id = 0;
							     id < asimatrixconnexions.Count;
							     id++)
							{
								if (asimatrixconnexions[id].x1 ==
									    asimc.x2 &&
								    asimatrixconnexions[id].y1 ==
									    asimc.y2 &&
								    asimatrixconnexions[id].x2 ==
									    asimc.x1 &&
								    asimatrixconnexions[id].y2 ==
									    asimc.y1 
								)
									break;
							}
							if (id == asimatrixconnexions.Count)
								asimatrixconnexions.
									Add(asimc);
						}

						// The kind returned by `run___` in `techno[z]` picks how `pout[z]` becomes
						// a matrix value. Each write is tagged with the point's technology from
						// `getconnexion___`.
						switch (techno[z])
						{
							case 5: /* 3803PL */
								// Here `pout[z]` is an index into `ASI3803PL` and must be a valid
								// position in that table.
								setmatrixfuturevalue(spx, spy,
								                     ASI3803PL[(int) pout[z]], thisobjetechno[z]);
								break;
							case 6: /* ASI-AC */
								setmatrixfuturevalue(spx, spy, ASIAC * (pout[z]), thisobjetechno[z]);
								break;
							case 1:
								setmatrixfuturevalue(
									spx, spy,
									pout[z], thisobjetechno[z]);
								break;
							case 4: /* multiple */
								// This case writes the same value ten times to the same point.
								for (uint i = 0; i < 10; i++)
									setmatrixfuturevalue(
								             		spx,
									             	spy,
									             	pout[z],
									        	thisobjetechno[z]);
								break;
							// This case links point z to the point whose index is `pout[z]`. For
							// example, `pout[z]` = 2 links it to `col[2]`,`row[2]`, rotated and
							// offset like any other point. These links are added without a
							// duplicate check.
							case 2: /* distributed LINE */
							{
								asimatrixconnexion asimc = new asimatrixconnexion();
								asimc.x1 = spx;
								asimc.y1 = spy;
								int spx1, spy1;
								spx1 = (int) (col[(int) ((uint) pout[z])] / 10);
								spy1 = (int) (row[(int) ((uint) pout[z])] / 10);
								rotatepoint_((uint) n, ref spx1, ref spy1,
								             sx, sy);
								spx1 += x;
								spy1 += y;

								asimc.x2 = spx1;
								asimc.y2 = spy1;
								asimc.technologie=thisobjetechno[z];
								asimc.pleasedestroy = 0;
								asimatrixconnexions.Add(asimc);
							}
							
								break;
							// Walks the chain of matrix connections from this point and averages
							// the values along it. With connections A-B and B-C starting at A, the
							// first walk sums a+b+c over 3 points and ends at C; C gets the
							// average, and the second walk from C sets B and then A to it. At a
							// branch, only the first matching connection in list order is
							// followed.
							case 3:
							{
								double val1;
								double n1;
								val1 = ppvin[z];
								n1 = 1;

								uint todo;
								todo = (uint) asimatrixconnexions.
									Count;
								uint infin = 0;
								List<int> p1 =
									new List<int>();
								List<int> p2 =
									new List<int>();
								bool moved = true;
								while (moved)
								{
									moved = false;
									for (int xid = 0;
									     xid < todo;
									     xid++)
									{
										infin++;
										// After 5120 checks the scan breaks before `moved` is set,
										// so this walk ends, and the second walk ends at its first
										// check.
										if (infin > 5120)
										{
											break;
										}

										asimatrixconnexion
											asimc2 =
											asimatrixconnexions
												[
													xid];
										// A connection is skipped once either of its ends is a
										// point the walk has already left, which keeps the walk
										// from stepping back.
										bool visited = false;
										for (int i = 0; i < p1.Count; i++)
										{
											if (p1[i] == asimc2.x1 &&
											    p2[i] == asimc2.y1
											    ||
											    p1[i] == asimc2.x2 &&
											    p2[i] == asimc2.y2
											)
											{
												visited = true;
												break;
											}
										}
										if (visited)
											continue;

										if (asimc2.x1 ==
										    spx &&
										    asimc2.y1 ==
										    spy
										)
										{
											p1.Add(
												spx);
											p2.Add(
												spy);
											spx = asimc2.x2;
											spy = asimc2.y2;
											int techno1 = 0;
											double val2 =
												getmatrixcurvalue(
													spx,
													spy,
													ref techno1);
											val1 += val2;
								
											n1 += 1;
											moved = true;
											break;
										}

										if (asimc2.x2 ==
										    spx &&
										    asimc2.y2 ==
										    spy
										)
										{
											p1.Add(
												spx);
											p2.Add(
												spy);
											spx = asimc2.x1;
											spy = asimc2.y1;
											int techno1 = 0;
											double val2 =
												getmatrixcurvalue(
													spx,
													spy,
													ref techno1);
											val1 += val2;
								
											n1 += 1;
											moved = true;
											break;
										}
									}
								}
								// `n1` starts at 1 for the start point, so it is never zero here.
								val1 = val1 / n1;
								// `spx`,`spy` now hold the far end of the chain, so the average is
								// written there first and the second walk starts from that end.
								setmatrixfuturevalue(spx, spy,
								                     val1, thisobjetechno[z]);

								todo = (uint) asimatrixconnexions.
									Count;
								List<int> p3 =
									new List<int>();
								List<int> p4 =
									new List<int>();
								moved = true;
								while (moved)
								{
									moved = false;
									for (int xid = 0;
									     xid < todo;
									     xid++)
									{
										infin++;
										if (infin > 5120)
										{
											break;
										}

										asimatrixconnexion
											asimc3 =
											asimatrixconnexions
												[
													xid];
										bool visited = false;
										for (int i = 0; i < p3.Count; i++)
										{
											if (p3[i] == asimc3.x1 &&
											    p4[i] == asimc3.y1
											    ||
											    p3[i] == asimc3.x2 &&
											    p4[i] == asimc3.y2
											)
											{
												visited = true;
												break;
											}
										}
										if (visited)
											continue;

										if (asimc3.x1 ==
										    spx &&
										    asimc3.y1 ==
										    spy
										)
										{
											p3.Add(
												spx);
											p4.Add(
												spy);
											spx = asimc3.x2;
											spy = asimc3.y2;
											int techno1 = 0;
											// The value read here is discarded; the call only
											// supplies `techno1`, so each point keeps its own
											// technology tag when overwritten.
											getmatrixcurvalue(
												spx,
												spy,
												ref techno1);
											setmatrixfuturevalue(spx, spy,
											                     val1, techno1);
											moved = true;
											break;
										}

										if (asimc3.x2 ==
										    spx &&
										    asimc3.y2 ==
										    spy
										)
										{
											p3.Add(
												spx);
											p4.Add(
												spy);
											spx = asimc3.x1;
											spy = asimc3.y1;
											int techno1 = 0;
											getmatrixcurvalue(
												spx,
												spy,
												ref techno1);
											setmatrixfuturevalue(spx, spy,
											                     val1, techno1);
											moved = true;
											break;
										}
									}
								}
							}
								break;
							default:
								break;
						}
					}
				}

				// `afterrun___` runs for every object after all outputs of the pass are written
				// and before they are committed.
				for (int k = 0; k < n0; k++)
				{
					asiobjs[k].afterrun___();
				}
				// Commits the future values written in this pass, so the next pass reads them as
				// current values.
				updatematrix();
				// matrix updated

				// request
				{
				{

					// `ygetanswer_e` may move `yphase_e` before the switch below reads it.
					ygetanswer_e();

					switch (yphase_e)
					{
						case 4: /* ASI is sleeping */
							/* is there any model dyn modifications ? */
							if (ydynmodifrequired_e != 0)
							{
								// The pending flag clears only when re-initialisation returns 0,
								// so a failure retries on the next pass.
								if (inityengine_e(2) == 0)
								{
									ydynmodifrequired_e = 0;
								}
							}
							else
							{
								// Sends the current speed as the single parameter and waits in
								// phase 3 for the next answer.
								sendycmd1param_e(0x1111AB11,
									 speed);
								yphase_e = 3;
							}
							break;
						case 2: /* SET disk success wait*/
							sendycmd1param_e(0x1111AB11,
								 speed);
							yphase_e = 3;

							/* request/answer in sync */

							break;
						case 0: /* send init message */
							break;
						case 1: /* ask for answer */
							break;
					}
				}

				// Same handling for the plain channel, whose phase `ygetanswer` sets to 2 or 4.
				ygetanswer();

				switch (yphase)
				{
					case 0: /* send init message */
						break;
					case 1: /* ask for answer */
						break;
					case 4: /* ASI is sleeping */
						{
							/* is there any model dyn modifications ? */
							if (ydynmodifrequired != 0)
							{
								if (inityengine(2) == 0)
								{
									ydynmodifrequired = 0;
								}
							}
							else
							{

								sendycmd1param(0x1111AB11,
									 speed);
								yphase = 3;
							}
						}
						break;

					case 2: /* SET disk success wait*/
					{
						sendycmd1param(0x1111AB11, speed);
						yphase = 3;
					}
						break;

					default:
						break;
				}
				}
			}
			return true;
		}

		/// <summary>
		/// Unread bytes left in the `_e` buffer, or 0 when none is held.
		/// </summary>
		int leninpipeclient_e()
		{
			if (fromyengine_e==null)
				return 0;
			return fromyengine_e.Length - fromyenginepos_e;
		}

		int leninpipeclient()
		{
			if (fromyengine==null)
				return 0;
			return fromyengine.Length - fromyenginepos;
		}
		
		/// <summary>
		/// Copies `len1` bytes and moves the cursor. It returns -1 with no buffer and -2 when fewer
		/// than `len1` bytes remain, consuming nothing in either case. Once the last byte is read,
		/// the buffer is released: with 20 bytes, reading 8 leaves 12, and reading 12 more frees
		/// it.
		/// </summary>
		int readpipeclient_e(int len1, int len2, ref byte[] b)
		{
			if (fromyengine_e==null)
			{
				return -1;
			}
			if (len1 > fromyengine_e.Length - fromyenginepos_e)
			{
				return -2;
			}
			b = new byte[len1];
			Array.Copy(fromyengine_e, fromyenginepos_e, b, 0, len1);
			fromyenginepos_e += len1;
			if (fromyenginepos_e == fromyengine_e.Length)
			{
				fromyenginepos_e = 0;
				fromyengine_e = null;
			}

			return len1;
		}

		/// <summary>
		/// Same cursor handling as `readpipeclient_e`, applied to `fromyengine`.
		/// </summary>
		int readpipeclient(int len1, int len2, ref byte[] b)
		{
			if (fromyengine==null)
			{
				return -1;
			}
			if (len1 > fromyengine.Length - fromyenginepos)
			{
				return -2;
			}
			b = new byte[len1];
			Array.Copy(fromyengine, fromyenginepos, b, 0, len1);
			fromyenginepos += len1;
			if (fromyenginepos == fromyengine.Length)
			{
				fromyenginepos = 0;
				fromyengine = null;
			}

			return len1;
		}
		
		/// <summary>
		/// A frame is an 8-byte header, a command word and then a total length that includes the
		/// header, followed by the payload. More than 8 bytes must be waiting, so a lone header is
		/// left unread.
		/// </summary>
		void ygetanswer()
		{
			if (leninpipeclient() > 8)
			{
				byte[] buf;
				buf=new byte[8];

				if (readpipeclient(8, 8, ref buf) == 8)
				{
					{
						uint w1;
						w1 = System.BitConverter.ToUInt32(buf, 0);
						uint w2;
						w2 = System.BitConverter.ToUInt32(buf, 4);
						// Only totals above 8 and below 0x10000000 are accepted; a total of 24
						// gives a 16-byte payload.
						if (w2 > 8 && w2 < 0x10000000)

						{
							w2 -= 8;

							/* on lit le serveur */

							buf=new byte[w2];

							if (leninpipeclient() >= w2&&
							    readpipeclient((int) w2, (int) w2, ref buf) == w2)
							{
								// This answer counts only while phase 1 waits for it. Its payload
								// must be exactly 8 bytes with a zero second word, and then the
								// phase moves to 2.
								if (w1 == 0x2222AACC)
									/* YHETANSWER */
								{
									if (yphase != 1)
									{
										UnityEngine.Debug.LogError(
											"yhetanswer error#3");
										return;
									}

									if (w2 == 8)
									{
										int s1;
										s1 = 0;
										uint y;
										y = BitConverter.
											ToUInt32(
												buf,
												s1);
										s1 += 4;
										y = BitConverter.
											ToUInt32(buf, s1);
										if (y != 0)
										{
											UnityEngine.Debug.LogError(
												"yhetanswer error#4");
											return;
										}
									}
									else
									{
										UnityEngine.Debug.LogError(
											"yhetanswer error#5");
										return;
									}

									yphase = 2;
								}
								else if (w1 == 0x2222AB11)
									/* YHETQ10 */
								{
									// Payload layout: 4 skipped bytes and a flag word at 4, a
									// double at 8, a matrix size at 16 and an entry count at 20.
									// From offset 24, each entry holds a word, an object index, a
									// value count and that many doubles, so an entry with 2 values
									// takes 12 + 16 = 28 bytes.
									if (w2 >= 8)
									{
										int s1;
										uint w4;

										s1 = 0;
										s1 += 4;
										w4 = BitConverter.ToUInt32(
											buf, s1);
										s1 += 4;
										if (w4 == 1)
										{
											// A flag of 1 marks a pending change, handled once the
											// phase reaches 4. Any other non-zero flag drops the
											// message without a phase change.
											ydynmodifrequired = 1;
										}
										else if (w4 != 0)
										{
											return;
										}
										double es;

										es = BitConverter.ToDouble(
											buf, s1);
										gesyengine = es;
										s1 += 8;

										int mz;
										mz = BitConverter.ToInt32(
											buf, s1);
										gmatsizeyengine =
											mz;
										s1 += 4;
										int nx = BitConverter.ToInt32(
												    buf, s1);
										s1 += 4;

										for (int j = 0;
										     j < nx;
										     j++)
										{
											uint xy =
												BitConverter.
													ToUInt32(
														buf,
														s1);
											s1 += 4;
											uint onum =
												BitConverter.
													ToUInt32(
														buf,
														s1);

											// An object index at or above the object count abandons the
											// rest of the message but still moves to phase 4.
											if (onum >= GetObjectNumber())
											{
												yphase = 4;
												return;
											}

											s1 += 4;
											int Pnx =
												BitConverter.
													ToInt32(
														buf,
														s1);
											s1 += 4;
											// The object's integer property selects how its values
											// are applied; values for other kinds are still read,
											// so the offset stays aligned.
											int gettechno =
												getintproperty(
													(int)onum,
													0x66778899
												);
											for (int i = 0;
											     i < Pnx;
											     i++)
											{
												double sm =
													BitConverter.
														ToDouble(
															buf,
															s1);
												s1 += 8;

												switch ((uint) gettechno)
												{
													// For this kind, value 0 goes to a double property.
													// Value 1 is kept in `savev0`, written to the first
													// connection point scaled by 1000 (0.25 becomes
													// 250), and sets an integer property to 1 when it is
													// above 0.01. Value 2 goes to the second point.
													case 0x80000002:
														uint ncon = 0;
														decimal[] decCol = new decimal[2];
														decimal[] decRow = new decimal[2];
														int[] techno = new int[2];

														// The returned coordinates are used directly as
														// matrix points, without the divide-and-rotate step
														// used in `run`.
														getmatrixconnexions(
															onum,
															ref ncon,
															ref decCol,
															ref decRow,
															ref techno);
														switch (i)
														{
															case 0:
																setdoubleproperty(
																	onum,
																	0x202,
																	sm);
																break;
															case 1:
															{
																savev0 = sm;
																setmatrixfuturevalue(
																	(int) decCol
																		[0],
																	(int) decRow
																		[0],
																	sm * 1000.0,
																	techno[0]);
																setintproperty(
																	(int)
																	onum,
																	0x60000000,
																	sm > 0.01
																		? 1
																		: 0
																);
															}

																break;
															case 2:
																setmatrixfuturevalue(
																	(int) decCol
																		[1],
																	(int) decRow
																		[1],
																	sm * 1000.0,
																	techno[0]);
																break;
															default:
																break;
														}

														break;

													// For this kind, values 0 and 1 go to two double
													// properties, and further values are ignored.
													case 0xC0000004:
														uint gncon = 0;
														decimal[] gdecCol = new decimal[2];
														decimal[] gdecRow = new decimal[2];
														int[] gtechno = new int[2];

														getmatrixconnexions(
															onum,
															ref gncon,
															ref gdecCol,
															ref gdecRow,
															ref gtechno);
														switch (i)
														{
															case 0:
																setdoubleproperty(
																	onum,
																	0x66000000,
																	sm);
																break;
															case 1:
																setdoubleproperty(
																	onum,
																	0x66000001,
																	sm);
																break;
															default:
																break;
														}

														break;
													default:
														break;
												}
											}
										}

										// Phase 4 is reached after all entries are applied, which
										// lets `run` send the next command or apply a pending
										// change.
										yphase = 4;
									}
									else
									{
										// A payload shorter than 8 bytes is logged and leaves the
										// phase unchanged.
										UnityEngine.Debug.LogError(
											"yhetanswer error#1");
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Always stores the value, then sets a flag property to 1 and returns -1 when its
		/// magnitude reaches 1e7 (-2e7 does). Otherwise the flag is set to 0 and it returns 0,
		/// which also happens for NaN, since its comparison is false.
		/// </summary>
		int writeintensity(uint userparam,double value)
		{
			setdoubleproperty(userparam, 0x102, value);
			if (Math.Abs(value) >= 1e7)
			{
				setintproperty((int)userparam, 0x103, 1);
				return -1;
			}
			setintproperty((int)userparam, 0x103, 0);
			return 0;
		}
	}
}
