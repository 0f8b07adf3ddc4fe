/*
 * Builds one binary buffer of element records and sends it through writepipeclient, and keeps a
 * map of node values keyed by grid position. inityengine makes two passes over the objects. The
 * first pass adds up the total size and the running end offset of each record, and the second pass
 * writes the records and checks each offset against that list. For proportional valves,
 * calcpropvalve turns an opening into per-position resistances that the second pass writes. The
 * matrix methods share asimatrix, asimatrixconnexions and the aggregation arrays:
 * setmatrixfuturevalue queues values, updatematrix averages them over linked nodes, and the
 * getmatrixcurvalue overloads read the results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace lorvenor
{
	public partial class asi
	{
		/// <summary>
		/// Maps a valve opening to resistances for the valve model. Two-position models set pV0 and
		/// pV1 and leave pV2 as passed. Three-position models set all three. Model 8 only writes a
		/// property, and model 1 and unknown models change nothing.
		/// </summary>
		private void calcpropvalve(int model, UInt32 userparam, double value, ref double pV0, ref double pV1, ref double pV2)
		{
			switch (model)
			{
				case 0:
				case 2:
				case 3:
				case 5:
				{
					// Clamps the opening to 0..1, and anything above 0.99999 snaps to fully open,
					// so the exact end cases below can match.
					double pos = value;
					if (pos < 0.0)
						pos = 0.0;
					if (pos > 0.99999)
						pos = 1.0;

					double r0 = 0,
						r1 = 0;
					// At the ends one path gets the minimum 1e-7 and the other gets 1e8, so
					// exactly one path is open.
					if (pos == 0.0)
					{
						r0 = 0.0000001;
						r1 = 100000000.0;
					}
					else
					{
						if (pos == 1.0)
						{
							r0 = 100000000.0;
							r1 = 0.0000001;
						}
						else
						{
							// Between the ends the resistance is linear in the opening, for
							// example value 0.3 gives r0 = 30 and r1 = 70.
							r0 = pos * 100.0;
							if (r0 < 0.0000001)
								r0 = 0.0000001;

							r1 = (1.0 - pos) * 100.0;
							if (r1 < 0.0000001)
								r1 = 0.0000001;
						}
					}

					pV0 = r0;
					pV1 = r1;
					break;
				}
				case 4:
				case 6:
				case 7:
				{
					// The signed input in -1..1 is shifted to 0..2, so -1 is one end, 0 is the
					// centre and 1 is the other end.
					double pos = 1.0 + value;
					if (pos < 0.0)
						pos = 0.0;
					if (pos > 1.99999)
						pos = 2.0;

					double r0 = 0.0,
						r1 = 0.0,
						r2 = 0.0;
					if (pos == 0.0)
					{
						r0 = 0.0000001;
						r1 = 100000000.0;
						r2 = 100000000.0;
					}
					else
					{
						// Any position within 0.05 of the centre is treated as exactly centred,
						// and only r1 gets the minimum.
						if (pos >= 0.95 && pos <= 1.05)
						{
							r0 = 100000000.0;
							r1 = 0.0000001;
							r2 = 100000000.0;
						}
						else
						{
							if (pos == 2.0)
							{
								r0 = 100000000.0;
								r1 = 100000000.0;
								r2 = 0.0000001;
							}
							else
							{
								// Below the centre, r0 and r1 share the opening and r2 stays
								// closed, for example value -0.4 gives pos 0.6, r0 = 60 and r1 =
								// 40.
								if (pos < 1.0)
								{
									r0 = pos * 100.0;
									if (r0 < 0.0000001)
										r0 = 0.0000001;

									r1 = (1.0 - pos) * 100.0;
									if (r1 < 0.0000001)
										r1 = 0.0000001;

									r2 = 100000000.0;
								}
								else
								{
									// Above the centre, pos is rebased to 0..1, for example value
									// 0.5 gives pos 0.5, r1 = 50 and r2 = 50.
									pos -= 1.0;

									r0 = 10000000.0;

									r1 = pos * 100.0;
									if (r1 < 0.0000001)
										r1 = 0.0000001;

									r2 = (1.0 - pos) * 100.0;
									if (r2 < 0.0000001)
										r2 = 0.0000001;
								}
							}
						}
					}

					pV0 = r0;
					pV1 = r1;
					pV2 = r2;
					break;
				}
				case 8:
					// Stores the value scaled to -1 + value/5, so value 5 gives 0 and value 10
					// gives 1.
					setdoubleproperty(userparam, 0x50000020u, -1 + (value / 5));
					break;
				case 1:
					break;
			}
		}

		/// <summary>
		/// Returns 0 on success or when there is nothing to send, -1 when a record ends at an
		/// unexpected offset, and -100 when the total length differs from the computed size. When
		/// the first failing check is hit, nothing is sent.
		/// </summary>
		private int inityengine(int reason)
		{
			int n = GetObjectNumber();
			int o;
			UInt32 nconn = 0;
			// The size starts at 20 bytes for the five four-byte header fields written later.
			UInt32 ddb = 20;
			List<UInt32> lstddbefore = new List<UInt32>();
			List<UInt32> lstnconn = new List<UInt32>();

			for (o = 0; o < n; o++)
			{
				// This first pass only counts the three exact codes. Each one adds one record, and
				// the running size after it is kept in lstddbefore for the write pass to check.
				int yasitype = getintproperty(o, 0x66778899u);
				if (yasitype != 0)
				{
					UInt32 type = (UInt32)yasitype;
					switch (type)
					{
						case 0x80000000u:
							nconn += 2;
							// 88 bytes per record, of which the last 16 are the two doubles
							// written after the two addyo calls.
							ddb += 88;
							lstnconn.Add(nconn);
							lstddbefore.Add(ddb);
							break;
						case 0x80000001u:
							nconn += 1;
							ddb += 32;
							lstnconn.Add(nconn);
							lstddbefore.Add(ddb);
							break;
						case 0x80000002u:
							nconn += 1;
							ddb += 40;
							lstnconn.Add(nconn);
							lstddbefore.Add(ddb);
							break;
					}
				}
			}

			// The second pass handles objects whose type has bit 0x40000000 set, in the same
			// object order the write pass uses.
			for (o = 0; o < n; o++)
			{
				int type = getintproperty(o, 0x66778899u);
				if ((type & 0x40000000) != 0)
				{
					UInt32 type1 = (UInt32)type;
					if (type1 == 0xC0000004u)
					{
						nconn += 1;
						int x;
						if (getintproperty(o, 0x66000005u) == 2) // debitmetre
							x = 96;
						else
							x = 88;
						// Both sizes include the seven doubles (56 bytes) written after addyo. The
						// addyo part differs with property 0x66000005.
						ddb += (uint)x;
						lstnconn.Add(nconn);
						lstddbefore.Add(ddb);
					}
					else
					{
						if (type1 == 0xC0000007u)
						{
							double[] Xvalve = new double[128];
							double[] Yvalve = new double[128];
							int[] Tvalve = new int[128];

							int[] ncontacttype = new int[1];
							int bitoneorthree = getintproperty(o, 0x50000026u);
							int ventype = getintproperty(o, 0x50000025u);
							int[] ntypeofaddr = new int[128];
							decimal[] Xvalve2 = new decimal[128];
							decimal[] Yvalve2 = new decimal[128];
							
							// Only the contact count and the per-contact address types are used
							// here. The coordinates are transformed in the write pass.
							asiobjs[o].getconnexion___(ref ncontacttype, ref ntypeofaddr, ref Xvalve2, ref Yvalve2);
							// The write pass sends no proportional records for models 1 and 8: count none.
							if (bitoneorthree != 0 && (ventype == 1 || ventype == 8)) ncontacttype[0] = 0;
							// For a non-zero 0x50000026 the valve is run once per spool position
							// (0, 1 and, for models 4, 6, 7, also 2), counting one 56-byte
							// resistor record per contact of type 2 whose address type is 3 in each
							// run; the write pass repeats the same runs in the same order.
							if (bitoneorthree != 0)
							{
								// Property 0x50000021 is set to 2 while 0x50000022 selects the
								// position for each run, and it is set back to 1 afterwards. The
								// write pass uses the same sequence, so both passes see the same
								// contact types.
								setintproperty(o, 0x50000021u, 2);
								setintproperty(o, 0x50000022u, 0);
								asiobjs[o].run___(0, ref Xvalve, ref Yvalve, ref Tvalve);

								for (int k = 0; k < ncontacttype[0]; k++)
								{
									if (ntypeofaddr[k] == 3 && Tvalve[k] == 2)
									{
										// connexion inter pipe ET valve
										nconn++;
										ddb += 56;
										lstnconn.Add(nconn);
										lstddbefore.Add(ddb);
									}
								}

								setintproperty(o, 0x50000022u, 1);
								asiobjs[o].run___(0, ref Xvalve, ref Yvalve, ref Tvalve);

								for (int k = 0; k < ncontacttype[0]; k++)
								{
									if (ntypeofaddr[k] == 3 && Tvalve[k] == 2)
									{
										// connexion inter pipe ET valve
										nconn++;
										ddb += 56;
										lstnconn.Add(nconn);
										lstddbefore.Add(ddb);
									}
								}

								if (ventype == 4 || ventype == 6 || ventype == 7)
								{
									setintproperty(o, 0x50000022u, 2);
									asiobjs[o].run___(0, ref Xvalve, ref Yvalve, ref Tvalve);

									for (int k = 0; k < ncontacttype[0]; k++)
									{
										if (ntypeofaddr[k] == 3 && Tvalve[k] == 2)
										{
											// connexion inter pipe ET valve
											nconn++;
											ddb += 56;
											lstnconn.Add(nconn);
											lstddbefore.Add(ddb);
										}
									}
								}

								setintproperty(o, 0x50000021u, 1);
							}
							else
							{
								// normal 2 contacts
								asiobjs[o].run___(0, ref Xvalve, ref Yvalve, ref Tvalve);

								// Without the proportional flag, each qualifying contact gives one
								// 40-byte record, written later with no trailing doubles.
								for (int q = 0; q < ncontacttype[0]; q++)
								{
									if (ntypeofaddr[q] == 3 && Tvalve[q] == 2)
									{
										// connexion inter pipe ET valve
										nconn++;
										ddb += 40;
										lstnconn.Add(nconn);
										lstddbefore.Add(ddb);
									}
								}
							}
						}
					}
				}
			}

			// With no records the buffer is neither built nor sent, the method returns 0, and
			// yphase is left unchanged.
			if (nconn > 0)
			{
				byte[] b;

				if ((b = new byte[ddb]) != null)
				{
					int a = 0;
					// The header fields are a fixed constant, the total byte count, 1, the
					// caller's reason, and the record count.
					Array.Copy(BitConverter.GetBytes(0x1111AACCu), 0, b, a, 4);
					a += 4;
					Array.Copy(BitConverter.GetBytes(ddb), 0, b, a, 4);
					a += 4;
					Array.Copy(BitConverter.GetBytes(1), 0, b, a, 4);
					a += 4;
					Array.Copy(BitConverter.GetBytes(reason), 0, b, a, 4);
					a += 4;
					Array.Copy(BitConverter.GetBytes(nconn), 0, b, a, 4);
					a += 4;
					// index_tab walks lstddbefore in step with the sizing passes. A record written
					// out of order or with another size fails the next check.
					int index_tab = 0;

					for (o = 0; o < n; o++)
					{
						int t = getintproperty(o, 0x66778899u);
						// Types with bit 0x40000000 clear are handled here, and any code other
						// than the three in the switch writes nothing, which matches the first
						// sizing loop.
						if (t != 0 && (t & 0x40000000) == 0)
						{
							UInt32 type = (UInt32)t;

							// pour les objets qui sont instanciés dynamiquement

							switch (type)
							{
								case 0x80000000u:
									uint nconn1 = 0;
									decimal[] x1 = new decimal[1];
									decimal[] y1 = new decimal[1];
									int[] type1 = new int[1];
									getmatrixconnexions((uint)o, ref nconn1, ref x1, ref y1, ref type1);

									addyo(reason, o, ref b, ref a, Y_HRESERVOIR, o, x1[0], (y1[0] - 1), 0, false); // contact 1 du stresseur

									if (reason == 0)
									{ // on ajuste l'unique car la connexion intermédiaire est virtuelle (non dessinée)
										unic -= 1;
									}

									addyo(reason, o, ref b, ref a, Y_HSOURCE, o, x1[0], (y1[0] - 1), x1[0], y1[0], 2, false); // vers contact 2 du stresseur
									Array.Copy(BitConverter.GetBytes(getdoubleproperty(o, 0x500u)), 0, b, a, 8);
									a += 8;
									Array.Copy(BitConverter.GetBytes(getdoubleproperty(o, 0x400u) / 1000),
										0, b, a, 8);
									a += 8;


									// Comparing the offset after each record catches a size
									// mismatch right away, before the buffer is sent.
									if (a != lstddbefore[index_tab++])
									{
										Debug.LogError("error#1");
										return -1;
									}

									break;

								case 0x80000001u:
									uint nconn10 = 0;
									decimal[] x10 = new decimal[1];
									decimal[] y10 = new decimal[1];
									int[] type10 = new int[1];
									getmatrixconnexions((uint)o, ref nconn10, ref x10, ref y10, ref type10);

									addyo(reason, o, ref b, ref a, Y_HRESERVOIR, o, x10[0], y10[0], 0, false);

									if (a != lstddbefore[index_tab++])
									{
										Debug.LogError("error#2");
										return -1;
									}

									break;

								case 0x80000002u:

									uint nconn3 = 0;
									decimal[] x3 = new decimal[2];
									decimal[] y3 = new decimal[2];
									int[] type3 = new int[2];
									getmatrixconnexions((uint)o, ref nconn3, ref x3, ref y3, ref type3);

									addyo(reason, o, ref b, ref a, Y_HWIRE, o, 2, x3, y3, 0, false);
									if (a != lstddbefore[index_tab++])
									{
										Debug.LogError("error#3");
										return -1;
									}

									break;
							}
						}
					}

					// This second write loop handles objects with bit 0x40000000 set, in the same
					// order as the second sizing loop.
					for (o = 0; o < n; o++)
					{
						int type = getintproperty(o, 0x66778899u);
						if ((type & 0x40000000) != 0)
						{
							UInt32 type1 = (UInt32)type;

							// pour les objets qui sont instanciés statiquement

							if (type1 == 0xC0000004u)
							{
								uint nconn2 = 0;
								decimal[] x2 = new decimal[2];
								decimal[] y2 = new decimal[2];
								int[] type2 = new int[2];
								getmatrixconnexions((uint)o, ref nconn2, ref x2, ref y2, ref type2);

								int ductype = getintproperty(o, 0x66000005u);

								if (ductype == 2)
								{
									// The addyo argument is 2 for property 0x66000005 equal to 2
									// and 1 otherwise. This matches the 96- and 88-byte sizes
									// counted earlier.
									addyo(reason, o, ref b, ref a, Y_HDACYLINDER, o, 2, x2, y2, 7, false);
								}
								else
								{
									addyo(reason, o, ref b, ref a, Y_HDACYLINDER, o, 1, x2, y2, 7, false);
								}

								Array.Copy(BitConverter.GetBytes(getdoubleproperty(o, 0x66000001u)), 0, b, a, 8);
								a += 8;
								Array.Copy(BitConverter.GetBytes(getdoubleproperty(o, 0x66000002u)), 0, b, a, 8);
								a += 8;
								Array.Copy(BitConverter.GetBytes(getdoubleproperty(o, 0x66000003u)), 0, b, a, 8);
								a += 8;
								Array.Copy(BitConverter.GetBytes(getdoubleproperty(o, 0x66000004u)), 0, b, a, 8);
								a += 8;
								// The integer read from 0x66000005 is written as a double to fill
								// one of the seven eight-byte slots.
								Array.Copy(BitConverter.GetBytes((double)ductype), 0, b, a, 8);
								a += 8;
								Array.Copy(BitConverter.GetBytes(getdoubleproperty(o, 0x66000006u)), 0, b, a, 8);
								a += 8;
								Array.Copy(BitConverter.GetBytes(getdoubleproperty(o, 0x66000007u)), 0, b, a, 8);
								a += 8;

								if (a != lstddbefore[index_tab++])
								{
									Debug.LogError("error#30");
									return -1;
								}
							}
							else
							{
								if (type1 == 0xC0000007u)
								{
									double[] Xvalve = new double[128];
									double[] Yvalve = new double[128];
									int[] Tvalve = new int[128];
									int[] ntypeofaddr = new int[128];
									decimal[] Xvalve2 = new decimal[128];
									decimal[] Yvalve2 = new decimal[128];

									double[] Xvalve3 = new double[128];
									double[] Yvalve3 = new double[128];
									int[] Tvalve3 = new int[128];

									double[] Xvalve4 = new double[128];
									double[] Yvalve4 = new double[128];
									int[] Tvalve4 = new int[128];

									int bitoneorthree = getintproperty(o, 0x50000026u);
									int ventype = getintproperty(o, 0x50000025u);

									int pX = 0, pY = 0, rot = 0;
									uint sX = 0, sY = 0;
									GetObjectPos(o, ref pX, ref pY, ref rot);
									GetObjectSize(o, ref sX, ref sY);
									// The size is divided by 10 to match the contact coordinates,
									// which are also divided by 10 before rotatepoint_.
									sX /= 10;
									sY /= 10;

									int[] ncontacttype = new int[1];
									asiobjs[o].getconnexion___(ref ncontacttype, ref ntypeofaddr, ref Xvalve2, ref Yvalve2);
									// Converts each contact from object-local to absolute
									// coordinates, so record endpoints can be looked up by index
									// through Xvalve2 and Yvalve2.
									for (int k = 0; k < ncontacttype[0]; k++)
									{
										int ax, ay;
										ax = (int)(Xvalve2[k] / 10);
										ay = (int)(Yvalve2[k] / 10);
										rotatepoint_((uint)rot, ref ax,
											ref ay, sX, sY);
										ax += pX;
										ay += pY;
										Xvalve2[k] = ax;
										Yvalve2[k] = ay;
									}

									// The opening is read only in proportional mode. Otherwise the
									// valve writes plain links and needs no resistance.
									double ouv = 0.0;
									if (bitoneorthree != 0)
									{
										ouv = getdoubleproperty(o, 0x50000028u);
										setintproperty(o, 0x50000021u, 2);
										setintproperty(o, 0x50000022u, 0);
										// Each position is run into its own arrays, so the write
										// loop can look at all positions of a contact together.
										asiobjs[o].run___(0, ref Xvalve, ref Yvalve, ref Tvalve);
										setintproperty(o, 0x50000022u, 1);
										asiobjs[o].run___(0, ref Xvalve3, ref Yvalve3, ref Tvalve3);
										if (ventype == 4 || ventype == 6 || ventype == 7)
										{
											setintproperty(o, 0x50000022u, 2);
											asiobjs[o].run___(0, ref Xvalve4, ref Yvalve4, ref Tvalve4);
										}
										setintproperty(o, 0x50000021u, 1);

										switch (ventype)
										{
											// Model 8 writes no records; the sizing pass counts none.
											case 8:
												break;

											case 0:
											case 2:
											case 3:
											case 5:
											{
												double up = 100000000.0,
													dp = 100000000.0,
													tp = 0;
												// Two-position models leave pV2 untouched, so tp
												// stays 0 and is never written.
												this.calcpropvalve(ventype, (uint)o, ouv, ref up, ref dp, ref tp);

												// The records are grouped by contact here but by run
												// while sizing. Every resistor record is 56 bytes,
												// so the running offsets still match.
												for (int k = 0; k < ncontacttype[0]; k++)
												{
													if (ntypeofaddr[k] == 3)
													{
														// pilotage
														if (Tvalve[k] == 2)
														{
															// connexion inter pipe ET valve
															addyo(reason, o, ref b, ref a, Y_HRESISTOR, o,
																Xvalve2[k], Yvalve2[k], Xvalve2[((int)Yvalve[k])],
																Yvalve2[((int)Yvalve[k])], 2, true);

															// Each resistor record ends with the resistance and
															// a position tag: 0.0, 1.0 or 2.0 for the first,
															// second or third run.
															Array.Copy(BitConverter.GetBytes(up), 0, b, a, 8);
															a += 8;
															Array.Copy(BitConverter.GetBytes(0.0), 0, b, a, 8);
															a += 8;

															if (a != lstddbefore[index_tab++])
															{
																Debug.LogError("error#4564215");
																return -1;
															}
														}

														if (Tvalve3[k] == 2)
														{
															// connexion inter pipe ET valve
															addyo(reason, o, ref b, ref a, Y_HRESISTOR, o,
																Xvalve2[k], Yvalve2[k], Xvalve2[((int)Yvalve3[k])],
																Yvalve2[((int)Yvalve3[k])], 2, true);

															Array.Copy(BitConverter.GetBytes(dp), 0, b, a, 8);
															a += 8;
															Array.Copy(BitConverter.GetBytes(1.0), 0, b, a, 8);
															a += 8;

															if (a != lstddbefore[index_tab++])
															{
																Debug.LogError("error#148128");
																return -1;
															}
														}
													}
												}
											}
												break;

											case 4:
											case 6:
											case 7:
											{
												double up = 100000000.0,
													dp = 100000000.0,
													tp = 100000000.0;
												this.calcpropvalve(ventype, (uint)o, ouv, ref up, ref dp, ref tp);

												// Three-position models add a third record per
												// contact, built from the run at position 2 and
												// holding tp.
												for (int k = 0; k < ncontacttype[0]; k++)
												{
													if (ntypeofaddr[k] == 3)
													{
														// pilotage
														if (Tvalve[k] == 2)
														{
															// connexion inter pipe ET valve
															addyo(reason, o, ref b, ref a, Y_HRESISTOR, o,
																Xvalve2[k], Yvalve2[k], Xvalve2[((int)Yvalve[k])],
																Yvalve2[((int)Yvalve[k])], 2, true);

															Array.Copy(BitConverter.GetBytes(up), 0, b, a, 8);
															a += 8;
															Array.Copy(BitConverter.GetBytes(0.0), 0, b, a, 8);
															a += 8;

															if (a != lstddbefore[index_tab++])
															{
																Debug.LogError("error#882473");
																return -1;
															}
														}

														if (Tvalve3[k] == 2)
														{
															// connexion inter pipe ET valve
															addyo(reason, o, ref b, ref a, Y_HRESISTOR, o,
																Xvalve2[k], Yvalve2[k], Xvalve2[((int)Yvalve3[k])],
																Yvalve2[((int)Yvalve3[k])], 2, true);

															Array.Copy(BitConverter.GetBytes(dp), 0, b, a, 8);
															a += 8;
															Array.Copy(BitConverter.GetBytes(1.0), 0, b, a, 8);
															a += 8;

															if (a != lstddbefore[index_tab++])
															{
																Debug.LogError("error#149128");
																return -1;
															}
														}


														if (Tvalve4[k] == 2)
														{
															// connexion inter pipe ET valve
															addyo(reason, o, ref b, ref a, Y_HRESISTOR, o,
																Xvalve2[k], Yvalve2[k], Xvalve2[((int)Yvalve4[k])],
																Yvalve2[((int)Yvalve4[k])], 2, true);

															Array.Copy(BitConverter.GetBytes(tp), 0, b, a, 8);
															a += 8;
															Array.Copy(BitConverter.GetBytes(2.0), 0, b, a, 8);
															a += 8;

															if (a != lstddbefore[index_tab++])
															{
																Debug.LogError("error#148428");
																return -1;
															}
														}
													}
												}
											}
												break;
										}
									}
									else
									{
										// The non-proportional path runs the valve once and writes
										// 40-byte links with no trailing doubles.
										asiobjs[o].run___(0, ref Xvalve, ref Yvalve, ref Tvalve);

										getintproperty(o, 0x50000026u);

										for (int k = 0; k < ncontacttype[0]; k++)
										{
											if (ntypeofaddr[k] == 3)
											{
												if (Tvalve[k] == 2)
												{
													// connexion inter pipe ET valve
													addyo(reason, o, ref b, ref a, Y_HWIRE, o,
														Xvalve2[k], Yvalve2[k], Xvalve2[((int)Yvalve[k])],
														Yvalve2[((int)Yvalve[k])], 0, true);

													if (a != lstddbefore[index_tab++])
													{
														Debug.LogError("error#895473");
														return -1;
													}
												}
											}
										}
									}
								}
							}
						}
					}

					// A final total check catches records that the sizing pass counted but the
					// write pass never reached.
					if (ddb != a)
					{
						Debug.LogError("inityengine error #100");
						return (-100);
					}

					// yphase is set only after a complete buffer has been sent.
					writepipeclient((UInt32)a, b);
					yphase = 1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Builds the key (y &lt;&lt; MAXCONTACT) | x and returns it if that node exists, otherwise
		/// -1. Each (x, y) pair gets its own key while x fits in MAXCONTACT bits.
		/// </summary>
		long getmatrixnum(int x, int y)
		{
			ulong n = (uint)y;

			n <<= MAXCONTACT;
			n |= (uint)x;

			if (asimatrix.TryGetValue(n, out var asimatrixitem)) 
                return (long)n;
            else
                return -1; 
		}

		/// <summary>
		/// Walks depth-first from one endpoint of a link through every link that shares that
		/// endpoint. It adds up the values of nodes written in the current round and appends each
		/// visited node key to matrixagrega. The caller must reset both aggregation counters and
		/// put the seed link into connexionagrega first.
		/// </summary>
		void collecttimeagregamatrix(uint lastwrite, uint linknum, int start, ref double cumul, ref int nvalue)
		{
			int x, y;

			// start 1 uses the link's first endpoint, and any other value uses the second.
			if (start == 1)
			{
				x = asimatrixconnexions[(int)linknum].x1;
				y = asimatrixconnexions[(int)linknum].y1;
			}
			else
			{
				x = asimatrixconnexions[(int)linknum].x2;
				y = asimatrixconnexions[(int)linknum].y2;
			}

			long tabpos = getmatrixnum(x, y);

			if (tabpos >= 0)
			{
				asimatrixitem tmp = asimatrix[(ulong)tabpos];
				// Only values stamped with the current lastwrite count, so stale nodes get the
				// group average without shaping it.
				if (tmp.lastwrite == (int)lastwrite)
				{
					cumul += tmp.curvalue;
					nvalue += 1;
				}
			}
			else
			{
				// A missing node is created with lastwrite one behind. It is then left out of this
				// average but still receives the result.
				asimatrixitem tmp = new asimatrixitem();
				tmp.curvalue = 0;
				tmp.curvalue2 = 0;
				tmp.nfuturevalues = 0;
				tmp.technologie = asimatrixconnexions[(int)linknum].technologie;
				tmp.x = x;
				tmp.y = y;
				tmp.lastwrite = ((int)lastwrite - 1);
				tmp.lastaccess = GetTickCount();

				tabpos = (uint)y;

				tabpos <<= MAXCONTACT;
				tabpos |= (uint)x;

                asimatrix.Add((ulong)tabpos, tmp);
            }

			matrixagrega[(int)nmatrixagrega++] = (ulong)tabpos;

			int n = asimatrixconnexions.Count;
			int i;

			for (i = 0; i < n; i++)
			{
				if (i != (int)linknum)
				{
					if (asimatrixconnexions[i].pleasedestroy == 0)
					{
						uint conn;
						uint nconn = this.nconnexionagrega;
						bool dejavu = false;

						// connexionagrega serves as the visited list, so each link is followed at
						// most once per group and loops end.
						for (conn = 0; conn < nconn; conn++)
						{
							if (i == (int)this.connexionagrega[(int)conn])
							{
								dejavu = true;
								break;
							}
						}

						if (dejavu)
							continue;

						// The walk continues from the far end of a matching link, so it reaches
						// every node reachable through shared endpoints.
						if (asimatrixconnexions[i].x1 == x && asimatrixconnexions[i].y1 == y)
						{
							connexionagrega[(int)nconnexionagrega++] = (uint)i;
							collecttimeagregamatrix(lastwrite, (uint)i, 2, ref cumul, ref nvalue);
						}

						if (asimatrixconnexions[i].x2 == x && asimatrixconnexions[i].y2 == y)
						{
							connexionagrega[(int)nconnexionagrega++] = (uint)i;
							collecttimeagregamatrix(lastwrite, (uint)i, 1, ref cumul, ref nvalue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves to a new round. It folds queued values into each node, gives each linked group the
		/// average of its current values, drops idle zero nodes, and then clears the link list.
		/// </summary>
		void updatematrix()
		{
			lastwrite++;

			UInt32 time = GetTickCount();

			// traiter les futures valeurs de tension
			foreach(ulong xx in asimatrix.Keys)
			{
				// Queued values are averaged, for example 2.0 and 4.0 become a curvalue of 3.0,
				// and the node is stamped with this round.
				if (asimatrix[xx].nfuturevalues > 0)
				{
					double val = 0;

					UInt32 i;
					UInt32 n = asimatrix[xx].nfuturevalues;

					for (i = 0; i < n; i++)
					{
						val += asimatrix[xx].futurevalues[(int)i];
					}

					val /= asimatrix[xx].nfuturevalues;

					asimatrix[xx].curvalue = val;
					asimatrix[xx].nfuturevalues = 0;
					asimatrix[xx].lastwrite = lastwrite;
					asimatrix[xx].lastaccess = time;
				}
				else
				{
					// A technology-2 node with no new values keeps its old stamp, so it takes no
					// part in group averages this round.
					if (asimatrix[xx].technologie != 2)
					{
						asimatrix[xx].lastwrite = lastwrite;
					}
				}
			}

			uint n2 = 0;
			uint m;
			bool encore = true;

			// Each pass seeds one group from the first live link whose technology is not 2 or 3,
			// marks every link in that group, and rescans. The loop ends when no such link is
			// left. Links of technology 2 or 3 can still join a group reached from another link.
			while (encore)
			{
				encore = false;
				m = (uint)asimatrixconnexions.Count;
				n2 = 0;

				for (n2 = 0; n2 < m; n2++)
				{
					if (asimatrixconnexions[(int)n2].pleasedestroy == 0)
					{
						if (asimatrixconnexions[(int)n2].technologie != 2 &&
						    asimatrixconnexions[(int)n2].technologie != 3)
						{
							// 1. les collectionner recursivement
							this.nmatrixagrega = 0;
							nconnexionagrega = 0;
							connexionagrega[(int)this.nconnexionagrega++] = n2;
							double cumul = 0;
							int nvalue = 0;
							collecttimeagregamatrix((uint)this.lastwrite, n2, 1, ref cumul, ref nvalue);
							collecttimeagregamatrix((uint)this.lastwrite, n2, 2, ref cumul, ref nvalue);

							// 2. faire une valeur moyenne
							uint p;
							uint q = nmatrixagrega;

							// A group with no current values is set to 0.
							if (nvalue == 0) cumul = 0;
							else cumul /= nvalue;

							for (p = 0; p < q; p++)
							{
								ulong val = matrixagrega[(int)p];
								asimatrix[val].curvalue = cumul;
							}

							// 3. les détruire
							q = nconnexionagrega;

							for (p = 0; p < q; p++)
							{
								uint val = connexionagrega[(int)p];
								asimatrixconnexions[(int)val].pleasedestroy = 1;
							}

							encore = true;
							break;
						}
					}
				}
			}

			List<ulong> tobeerased;

			tobeerased = new List<ulong>();

			//efface
			foreach (ulong xx in asimatrix.Keys)
			{
				double cur = asimatrix[xx].curvalue;

				// A node is removed once its value is within ±EPSILON and it has gone more than
				// 1000 ticks since its last access.
				if (cur < EPSILON && cur > -EPSILON && time - asimatrix[xx].lastaccess > 1000)
				{
					tobeerased.Add(xx);
				}
			}

			int i2;
			int n3 = tobeerased.Count;

			for (i2 = 0; i2 < n3; i2++)
				asimatrix.Remove(tobeerased[i2]);

			// The link list is replaced with an empty one, so links must be registered again
			// before the next update.
			asimatrixconnexions = new List<asimatrixconnexion>(); //reset

		}

		/// <summary>
		/// Returns 0 for a position with no node.
		/// </summary>
		double getmatrixcurvalue(int x, int y)
		{
			ulong tabpos = (uint)y;

			tabpos <<= MAXCONTACT;
			tabpos |= (uint)x;

			var ok = asimatrix.TryGetValue(tabpos, out var value);

			if (ok) 
                return value.curvalue;
			else
				return 0;
		}

		/// <summary>
		/// When there is no node, technologie is -1 and value2 is 0, while lastwrite and pos keep
		/// the caller's values.
		/// </summary>
		double getmatrixcurvalue(int x, int y, ref int lastwrite, ref ulong pos, ref int technologie, ref double value2)
		{
			ulong tabpos = (uint)y;

			tabpos <<= MAXCONTACT;
			tabpos |= (uint)x;

			var ok = asimatrix.TryGetValue(tabpos, out var value);

			if (ok)
			{
				lastwrite = value.lastwrite;
				technologie = value.technologie;
				value2 = value.curvalue2;
				pos = tabpos;

				return value.curvalue;
			}
			else
			{
				technologie = -1;
				value2 = 0;
				return 0;
			}
		}

		/// <summary>
		/// technologie is -1 when there is no node, which tells it apart from a stored value of 0.
		/// </summary>
		double getmatrixcurvalue(int x, int y, ref int technologie)
		{
			ulong tabpos = (uint)y;

			tabpos <<= MAXCONTACT;
			tabpos |= (uint)x;

			var ok = asimatrix.TryGetValue(tabpos, out var value);

			if (ok)
			{                
                technologie = value.technologie;
                return value.curvalue;

            }
			else
			{
				technologie = -1;
                return 0;
			}
		}

		/// <summary>
		/// Queues a value for the next updatematrix. It returns false when the node already holds
		/// MAXFUTUREVALUES values. technologie is used only when the node is created here.
		/// </summary>
		bool setmatrixfuturevalue(int x, int y, double value, int technologie)
		{
			ulong tabpos = (uint)y;

			tabpos <<= MAXCONTACT;
			tabpos |= (uint)x;

			var ok = asimatrix.TryGetValue(tabpos, out var value2);

			if (ok)
			{
				if (value2.nfuturevalues == MAXFUTUREVALUES)
					return false;

				value2.futurevalues[(int)value2.nfuturevalues++] = value;
				// The item is stored back under its key after the count is changed.
				asimatrix[tabpos] = value2;
			}
			else
			{
				var temp = new asimatrixitem();

				temp.curvalue = 0;
				temp.curvalue2 = 0;
				temp.nfuturevalues = 0;
				temp.lastwrite = 0;
				temp.x = x;
				temp.y = y;
				temp.futurevalues[(int)temp.nfuturevalues++] = value;
				temp.technologie = technologie;
				temp.lastaccess = GetTickCount();

				asimatrix.Add(tabpos, temp);
			}

			return true;
		}

		/// <summary>
		/// Fills the caller's arrays with absolute contact positions: each position is divided by
		/// 10, rotated within the size divided by 10, and offset by the object position. The arrays
		/// must hold as many entries as the object reports.
		/// </summary>
		void getmatrixconnexions(UInt32 num, ref UInt32 ncon, ref decimal[] connexionx, ref decimal[] connexiony, ref int[] technology)
		{
			UInt32 i;
			int x = 0, y = 0, rot = 0;
			UInt32 sX = 0, sY = 0;
			GetObjectPos((int)num, ref x, ref y, ref rot);
			GetObjectSize((int)num, ref sX, ref sY);
			sX /= 10;
			sY /= 10;

			int[] nconn = new int[1];
			nconn[0] = 0;

			asiobjs[(int)num].getconnexion___(ref nconn, ref technology, ref connexionx, ref connexiony);

			for (i = 0; i < nconn[0]; i++)
			{
				int cX = (int)connexionx[i] / 10;
				int cY = (int)connexiony[i] / 10;

				rotatepoint_((uint)rot, ref cX, ref cY, sX, sY);
				cX += x;
				cY += y;
				connexionx[i] = cX;
				connexiony[i] = cY;
			}

			ncon = (uint)nconn[0];
		}

		/// <summary>
		/// Returns 1 only for equal technologies, otherwise 0.
		/// </summary>
		int compatibletechnology(uint tech1, uint tech2)
		{
			if (tech1 == tech2)
				return 1;
			else
				return 0;
		}

		/// <summary>
		/// Gives the same result as compatibletechnology: 1 for equal values, otherwise 0.
		/// </summary>
		int compatibletechnology2(uint tech1, uint tech2)
		{
			if (tech1 == tech2)
				return 1;

			return 0;
		}

		/// <summary>
		/// Hit-tests a point against every object's action zones in object order. On the first hit
		/// it sets num and zone and returns true. On no hit it returns false and leaves both
		/// unchanged.
		/// </summary>
		private bool GetActionZone(int xp, int yp, ref uint num, ref uint zone, double zoomlevel)
		{
			int n = GetObjectNumber();
			int o;

			int dispX = 0;
			int dispY = 0;

			for (o = 0; o < n; o++)
			{
				int x = 0, y = 0, rotation = 0;
				uint sX = 0, sY = 0;
				GetObjectSize(o, ref sX, ref sY);
				GetObjectPos(o, ref x, ref y, ref rotation);

				long rot = (rotation & 3);

				// For 90° and 270° rotations, width and height are swapped before the origin is
				// placed.
				if (rot == 1 || rot == 3) // rotation de 90° ou 270°
				{
					UInt32 tmp = sX;
					sX = sY;
					sY = tmp;
				}

				x *= 10;
				y *= 10;

				rot = (rotation & 3);

				// Moves the reference corner by the rotated size, because zone coordinates are
				// relative to the corner that the rotation brings to the origin.
				switch (rot)
				{
					case 1:
						x += (int)sX; // SW
						break;
					case 2:
						x += (int)sX;
						y += (int)sY;
						break; // SE
					case 3:
						y += (int)sY;
						break; // NE
				}

				x = (int)(x * zoomlevel);
				y = (int)(y * zoomlevel);

				x += dispX;
				y += dispY;

				sX = (uint)(sX * zoomlevel);
				sY = (uint)(sY * zoomlevel);

				// Each zone takes four ints (x1, y1, x2, y2), so 512 slots hold the 128 zones that
				// zonesId can name.
				int[] zonesC = new int[512];
				int[] zonesId = new int[128];

				decimal[] nzn = new decimal[1];
				nzn[0] = 0;

				asiobjs[o].getactionzones___(rotation, ref nzn, ref zonesC, ref zonesId);

				UInt32 x2;

				for (x2 = 0; x2 < (UInt32)nzn[0]; x2++)
				{
					// Each zone is normalised so the smaller coordinate comes first, for example
					// (20,10,5,30) becomes (5,10,20,30).
					if (zonesC[x2 * 4] > zonesC[x2 * 4 + 2])
					{
						int tmp = zonesC[x2 * 4];
						zonesC[x2 * 4] = zonesC[x2 * 4 + 2];
						zonesC[x2 * 4 + 2] = tmp;
					}

					if (zonesC[x2 * 4 + 1] > zonesC[x2 * 4 + 3])
					{
						int tmp = zonesC[x2 * 4 + 1];
						zonesC[x2 * 4 + 1] = zonesC[x2 * 4 + 3];
						zonesC[x2 * 4 + 3] = tmp;
					}

					// Each corner is zoomed and truncated to an integer, so at zoom 2 the zone
					// (5,10,20,30) becomes (10,20,40,60).
					double tmp2 = (double)zonesC[x2 * 4];
					tmp2 *= zoomlevel;
					zonesC[x2 * 4] = (int)tmp2;
					tmp2 = (double)zonesC[x2 * 4 + 1];
					tmp2 *= zoomlevel;
					zonesC[x2 * 4 + 1] = (int)tmp2;
					tmp2 = (double)zonesC[x2 * 4 + 2];
					tmp2 *= zoomlevel;
					zonesC[x2 * 4 + 2] = (int)tmp2;
					tmp2 = (double)zonesC[x2 * 4 + 3];
					tmp2 *= zoomlevel;
					zonesC[x2 * 4 + 3] = (int)tmp2;

					// The bounds are inclusive, so a point on a zone's edge counts as a hit.
					if (
						xp >= (x + zonesC[x2 * 4]) &&
						yp >= (y + zonesC[x2 * 4 + 1]) &&
						xp <= (x + zonesC[x2 * 4 + 2]) &&
						yp <= (y + zonesC[x2 * 4 + 3])
					)
					{
						num = (UInt32)o;
						zone = (UInt32)zonesId[x2];
						return (true);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Records which object received the event before passing it on, so later code can read
		/// eventobject.
		/// </summary>
		void mouseevent(UInt32 o, int evt, int zone)
		{
			eventobject = (int)o;
			asiobjs[(int)o].mouseevent___(evt, zone);
		}

		/// <summary>
		/// Raises both change flags and the modified flag, and always returns 0.
		/// </summary>
		public int setmodified()
		{
			ydynmodifrequired = 1;
			ydynmodifrequired_e = 1;
			modified = true;

			return (0);
		}
	}
}
