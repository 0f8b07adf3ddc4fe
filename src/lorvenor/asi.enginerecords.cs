using System;
using UnityEngine;
using System.Text;
#if UNITY_EDITOR
using System.Diagnostics;
#endif

namespace lorvenor
{
    public partial class asi
    {
        private void ygetanswer_e()
        {
            if (leninpipeclient_e() > 8)
            {
                byte[] b = new byte[8];
                if (readpipeclient_e(8, 8, ref b) == 8)
                {
                    uint atype = BitConverter.ToUInt32(b, 0);
                    uint alen = BitConverter.ToUInt32(b, 4);
                    if (alen <= 8 || alen >= (256 * 1024 * 1024))
                    {
                        return;
                    }

                    alen -= 8;
                    b = new byte[alen];
                    if (leninpipeclient_e() < (long)alen || readpipeclient_e((int)alen, (int)alen, ref b) != (int)alen) return;
                    else
                    {
                        switch (atype)
                        {
                            case 0x2222AACC: // yo check

                                if (yphase_e != 1)
                                {
                                    UnityEngine.Debug.LogError("yhetanswer_e error#3");
                                    return;
                                }

                                if (alen == 8)
                                {
                                    int g = 0;
                                    uint totsiz = BitConverter.ToUInt32(b, g);
                                    g += 4;
                                    uint errorbyte = BitConverter.ToUInt32(b, g);
                                    if (errorbyte != 0)
                                    {
                                        UnityEngine.Debug.LogError("yhetanswer_e error#4");
                                        return;
                                    }
                                }
                                else
                                {
                                    UnityEngine.Debug.LogError("yhetanswer_e error#5");
                                    return;
                                }

                                yphase_e = 2;
                                break;

                            case 0x2222AB11: // yo modif request
                                {
                                    if (alen < 8)
                                    {
                                        UnityEngine.Debug.LogError("yhetanswer_e error#1");
                                        return;
                                    }

                                    int g = 0;
                                    uint totsiz = BitConverter.ToUInt32(b, g);
                                    g += 4;
                                    uint errorbyte = BitConverter.ToUInt32(b, g);
                                    g += 4;
                                    if (errorbyte != 0 && errorbyte != 1)
                                    {
                                        return;
                                    }
                                    if (errorbyte == 1) ydynmodifrequired_e = 1;
                                    gesyengine_e = BitConverter.ToDouble(b, g);
                                    g += 8;
                                    gmatsizeyengine_e = BitConverter.ToInt32(b, g);
                                    g += 4;
                                    int nchanged = BitConverter.ToInt32(b, g);
                                    g += 4;
                                    for (int i = 0; i < nchanged; i++)
                                    {
                                        uint iunic = BitConverter.ToUInt32(b, g);
                                        g += 4;
                                        uint dwRegToRead = BitConverter.ToUInt32(b, g);
                                        if (dwRegToRead >= GetObjectNumber())
                                        {
                                            yphase_e = 4;
                                            return;
                                        }
                                        g += 4;
                                        int nprops = BitConverter.ToInt32(b, g);
                                        g += 4;

                                        int j;
                                        double fval;
                                        UInt32 dwReg;

                                        int ast = getintproperty((int)dwRegToRead, 0x55667788);
                                        for (j = 0; j < nprops; j++)
                                        {
                                            fval = BitConverter.ToDouble(b, g);

                                            g += 8;
                                            dwReg = (uint)ast;

                                            switch (dwReg)
                                            {
                                                case 0x80000000:
                                                case 0x80000001:
                                                case 0x80000002:
                                                    uint ncon = 0;
                                                    decimal[] cx = new decimal[1];
                                                    decimal[] cy = new decimal[1];
                                                    int[] asiid = new int[1];
                                                    getmatrixconnexions(dwRegToRead, ref ncon, ref cx, ref cy, ref asiid);
                                                    if (j == 0) unic2_e = (uint)fval;
                                                    if (j == 1)
                                                    {
                                                        if (writeintensity(dwRegToRead, fval) == -1 && (dwReg == 0x80000001 || dwReg == 0x80000002))
                                                        {
                                                            // in that case we need to set update the materice output of the attwork Asi
                                                            byte[] b2 = new byte[28];
                                                            System.Array.Copy(BitConverter.GetBytes(0x1111AB12), 0, b2, 0, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(28), 0, b2, 4, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(1), 0, b2, 8, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(unic), 0, b2, 12, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(2), 0, b2, 16, 4);
                                                            System.Array.Copy(BitConverter.GetBytes((Double)(1)), 0, b2, 20, 8);
                                                            writepipeclientfast_e(28, b2);
                                                        }
                                                    }
                                                    if (j == 2)
                                                    {
                                                        setmatrixfuturevalue((int)cx[0], (int)cy[0], fval, asiid[0]);
                                                    }
                                                    break;

                                                case 0x80000004:
                                                    uint ncon2 = 0;
                                                    decimal[] cx2 = new decimal[1];
                                                    decimal[] cy2 = new decimal[1];
                                                    int[] asiid2 = new int[1];
                                                    getmatrixconnexions(dwRegToRead, ref ncon2, ref cx2, ref cy2, ref asiid2);
                                                    if (j == 0) unic2_e = (uint)fval;
                                                    if (j == 1)
                                                    {
                                                        if (writeintensity(dwRegToRead, fval) == -1)
                                                        {
                                                            // in that case we need to set update the materice output of the attwork Asi
                                                            byte[] b2 = new byte[28];
                                                            System.Array.Copy(BitConverter.GetBytes(0x1111AB12), 0, b2, 0, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(28), 0, b2, 4, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(1), 0, b2, 8, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(unic), 0, b2, 12, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(2), 0, b2, 16, 4);
                                                            System.Array.Copy(BitConverter.GetBytes((Double)(1)), 0, b2, 20, 8);
                                                            writepipeclientfast_e(28, b2);
                                                        }
                                                    }
                                                    if (j == 2)
                                                    {
                                                        setmatrixfuturevalue((int)cx2[0], (int)cy2[0], fval, asiid2[0]);
                                                    }
                                                    break;

                                                case 0x80000005:
                                                    uint ncon3 = 0;
                                                    decimal[] cx3 = new decimal[1];
                                                    decimal[] cy3 = new decimal[1];
                                                    int[] asiid3 = new int[1];
                                                    getmatrixconnexions(dwRegToRead, ref ncon3, ref cx3, ref cy3, ref asiid3);
                                                    if (j == 0) unic2_e = (uint)fval;
                                                    if (j == 1)
                                                    {
                                                        if (writeintensity(dwRegToRead, fval) == -1)
                                                        {
                                                            // in that case we need to set update the materice output of the attwork Asi
                                                            byte[] b2 = new byte[28];
                                                            System.Array.Copy(BitConverter.GetBytes(0x1111AB12), 0, b2, 0, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(28), 0, b2, 4, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(1), 0, b2, 8, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(unic), 0, b2, 12, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(2), 0, b2, 16, 4);
                                                            System.Array.Copy(BitConverter.GetBytes((Double)(1)), 0, b2, 20, 8);
                                                            writepipeclientfast_e(28, b2);
                                                        }
                                                    }
                                                    if (j == 2)
                                                    {
                                                        setmatrixfuturevalue((int)cx3[0], (int)cy3[0], fval, asiid3[0]);
                                                    }
                                                    break;

                                                case 0x80000006:
                                                    uint ncon4 = 0;
                                                    decimal[] cx4 = new decimal[1];
                                                    decimal[] cy4 = new decimal[1];
                                                    int[] asiid4 = new int[1];
                                                    getmatrixconnexions(dwRegToRead, ref ncon4, ref cx4, ref cy4, ref asiid4);
                                                    if (j == 0) unic2_e = (uint)fval;
                                                    if (j == 1)
                                                    {
                                                        if (writeintensity(dwRegToRead, fval) == -1)
                                                        {
                                                            // in that case we need to set update the materice output of the attwork Asi
                                                            byte[] b2 = new byte[28];
                                                            System.Array.Copy(BitConverter.GetBytes(0x1111AB12), 0, b2, 0, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(28), 0, b2, 4, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(1), 0, b2, 8, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(unic), 0, b2, 12, 4);
                                                            System.Array.Copy(BitConverter.GetBytes(2), 0, b2, 16, 4);
                                                            System.Array.Copy(BitConverter.GetBytes((Double)(1)), 0, b2, 20, 8);
                                                            writepipeclientfast_e(28, b2);
                                                        }
                                                    }
                                                    if (j == 2)
                                                    {
                                                        setmatrixfuturevalue((int)cx4[0], (int)cy4[0], fval, asiid4[0]);
                                                    }
                                                    break;

                                                case 0x80000008:
                                                    uint ncon7 = 0;
                                                    decimal[] cx7 = new decimal[10];
                                                    decimal[] cy7 = new decimal[10];

                                                    int[] asiid7 = new int[10];
                                                    getmatrixconnexions(dwRegToRead, ref ncon7, ref cx7, ref cy7, ref asiid7);
                                                    switch (j)
                                                    {
                                                        case 0:
                                                            writeintensity(dwRegToRead, fval);
                                                            break;

                                                        case 1:
                                                            setmatrixfuturevalue((int)cx7[0], (int)cy7[0], fval, asiid7[0]);
                                                            setintproperty((int)dwRegToRead, 0x50000001, (Math.Abs(fval) > 4.0) ? 1 : 0);
                                                            break;

                                                        case 2:
                                                            setmatrixfuturevalue((int)cx7[1], (int)cy7[1], fval, asiid7[1]);
                                                            setintproperty((int)dwRegToRead, 0x50000002, (Math.Abs(fval) > 4.0) ? 1 : 0);
                                                            break;

                                                        case 3:
                                                            setintproperty((int)dwRegToRead, 0x50000000, (fval == 0) ? 0 : 1);
                                                            setintproperty((int)dwRegToRead, 0x50000007, (fval == 0) ? 0 : 1);
                                                            break;

                                                        case 4:
                                                            setdoubleproperty(dwRegToRead, 0x50000005, fval);
                                                            break;

                                                        case 5:
                                                            setdoubleproperty(dwRegToRead, 0x50000006, fval);
                                                            break;

                                                        case 7:
                                                            setmatrixfuturevalue((int)cx7[2], (int)cy7[2], fval, asiid7[2]);
                                                            setintproperty((int)dwRegToRead, 0x50000003, (Math.Abs(fval) > 4.0) ? 1 : 0);
                                                            break;

                                                        case 8:
                                                            setmatrixfuturevalue((int)cx7[3], (int)cy7[3], fval, asiid7[3]);
                                                            setintproperty((int)dwRegToRead, 0x50000004, (Math.Abs(fval) > 4.0) ? 1 : 0);
                                                            break;
                                                    }//switch

                                                    break;

                                                case 0x8000000A:
                                                    {
                                                        uint ncon8 = 0;
                                                        decimal[] cx8 = new decimal[2];
                                                        decimal[] cy8 = new decimal[2];
                                                        int[] asiid8 = new int[2];
                                                        getmatrixconnexions(dwRegToRead, ref ncon8, ref cx8, ref cy8, ref asiid8);

                                                        switch (j)
                                                        {
                                                            case 0:
                                                                savei = fval;
                                                                writeintensity(dwRegToRead, fval);
                                                                break;

                                                            case 1:
                                                                savev0 = fval;
                                                                setmatrixfuturevalue((int)cx8[0], (int)cy8[0], fval, asiid8[0]);
                                                                break;

                                                            case 2:
                                                                setmatrixfuturevalue((int)cx8[1], (int)cy8[1], fval, asiid8[0]);
                                                                setintproperty((int)dwRegToRead, 0x50000000, (Math.Abs(fval) > 0.1f) ? 1 : 0);
                                                                break;

                                                        }//switch
                                                        break;
                                                    }

                                                case 0x8000000B:
                                                    {
                                                        uint ncon8 = 0;
                                                        decimal[] cx8 = new decimal[256];
                                                        decimal[] cy8 = new decimal[256];

                                                        int[] asiid8 = new int[256];
                                                        getmatrixconnexions(dwRegToRead, ref ncon8, ref cx8, ref cy8, ref asiid8);
                                                        int type = getintproperty((int)dwRegToRead, 0x50000000);
                                                        switch (type)
                                                        {
                                                            case 28:
                                                            case 29:
                                                            case 30:
                                                            case 31:
                                                            case 32:
                                                                switch (j)
                                                                {
                                                                    case 0:
                                                                        stat = (int)fval;
                                                                        setintproperty((int)dwRegToRead, 0x50000000, (int)fval);
                                                                        break;
                                                                    case 1:
                                                                        if (stat != 0) break;
                                                                        writeintensity(dwRegToRead, Math.Abs(fval));
                                                                        break;
                                                                    case 2:
                                                                        setmatrixfuturevalue((int)cx8[(j - 2) / 3], (int)cy8[(j - 2) / 3], fval, asiid8[0]);
                                                                        setintproperty((int)dwRegToRead, 0x50000001, (Math.Abs(fval) > 4.0) ? 1 : 0);
                                                                        break;
                                                                    case 3:
                                                                        setmatrixfuturevalue((int)cx8[(j - 2) / 3 + 1], (int)cy8[(j - 2) / 3 + 1], fval, asiid8[0]);
                                                                        setintproperty((int)dwRegToRead, 0x50000002, (Math.Abs(fval) > 4.0) ? 1 : 0);
                                                                        break;
                                                                    case 4:
                                                                        setmatrixfuturevalue((int)cx8[(j - 2) / 3 + 2], (int)cy8[(j - 2) / 3 + 2], fval, asiid8[0]);
                                                                        setintproperty((int)dwRegToRead, 0x50000003, (Math.Abs(fval) > 4.0) ? 1 : 0);
                                                                        break;
                                                                }

                                                                break;

                                                            case 12:
                                                            case 13:
                                                            case 24:
                                                            case 25:
                                                            case 43:
                                                                switch (j)
                                                                {
                                                                    case 0:
                                                                        stat = (int)fval;
                                                                        setintproperty((int)dwRegToRead, 0x50000000, (int)fval);
                                                                        break;
                                                                    case 1:
                                                                        if (stat != 0) break;
                                                                        writeintensity(dwRegToRead, Math.Abs(fval));
                                                                        break;
                                                                    case 2:
                                                                        setmatrixfuturevalue((int)cx8[(j - 2) / 3], (int)cy8[(j - 2) / 3], fval, asiid8[0]);
                                                                        setintproperty((int)dwRegToRead, 0x50000001, (Math.Abs(fval) > 4.0) ? 1 : 0);
                                                                        break;
                                                                    case 3:
                                                                        setmatrixfuturevalue((int)cx8[(j - 2) / 3 + 1], (int)cy8[(j - 2) / 3 + 1], fval, asiid8[0]);
                                                                        setintproperty((int)dwRegToRead, 0x50000002, (Math.Abs(fval) > 4.0) ? 1 : 0);
                                                                        break;
                                                                    case 4:
                                                                        if (stat != 1) break;
                                                                        writeintensity(dwRegToRead, Math.Abs(fval));
                                                                        break;
                                                                    case 6:
                                                                        setmatrixfuturevalue((int)cx8[2], (int)cy8[2], fval, asiid8[0]);
                                                                        setintproperty((int)dwRegToRead, 0x50000003, (Math.Abs(fval) > 4.0) ? 1 : 0); ;
                                                                        break;

                                                                }

                                                                break;

                                                            default:
                                                                if (j == 0)
                                                                {
                                                                    ncontacts = (uint)fval;
                                                                }
                                                                else if (j == 1)
                                                                {
                                                                    setintproperty((int)dwRegToRead, 0x50000000, (int)fval);
                                                                }
                                                                else
                                                                {

                                                                    switch ((j - 2) % 3)
                                                                    {
                                                                        case 0:
                                                                            if (ncontacts == 1)
                                                                            {

                                                                                writeintensity(dwRegToRead, fval);


                                                                            }
                                                                            else
                                                                            {

                                                                                setdoubleproperty(dwRegToRead, 0x102, Double.NaN);
                                                                            }
                                                                            break;
                                                                        case 1:
                                                                            setmatrixfuturevalue((int)cx8[(j - 2) / 3 * 2], (int)cy8[(j - 2) / 3 * 2], fval, asiid8[0]);
                                                                            setintproperty((int)dwRegToRead, (uint)(0x50000000 + j - 2), (Math.Abs(fval) > 4.0) ? 1 : 0);

                                                                            break;
                                                                        case 2:
                                                                            setmatrixfuturevalue((int)cx8[(j - 2) / 3 * 2 + 1], (int)cy8[(j - 2) / 3 * 2 + 1], fval, asiid8[0]);
                                                                            setintproperty((int)dwRegToRead, (uint)(0x50000000 + j - 2), (Math.Abs(fval) > 4.0) ? 1 : 0);


                                                                            break;
                                                                    }  //switch
                                                                }  // selse
                                                                break;
                                                        }//switch
                                                        break;
                                                    }

                                                case 0x80000010:
                                                    {
                                                        uint ncon8 = 0;
                                                        decimal[] cx8 = new decimal[7];
                                                        decimal[] cy8 = new decimal[7];

                                                        int[] asiid8 = new int[7];
                                                        getmatrixconnexions(dwRegToRead, ref ncon8, ref cx8, ref cy8, ref asiid8);

                                                        switch (j)
                                                        {
                                                            case 0:
                                                                setdoubleproperty(dwRegToRead, 0x50000000, fval * 10.0);
                                                                break;

                                                            case 1:
                                                                setdoubleproperty(dwRegToRead, 0x50000001, fval);
                                                                break;
                                                        }//switch
                                                        break;
                                                    }

                                                default:
                                                    break;
                                            }//switch DWORD
                                        }//for				
                                    }//node loop
                                    this.yphase_e = 4;
                                }
                                break;

                            default:

                                break;
                        }//switch
                    }
                }
            }

        }

        private void addyo_e(int reason, int count, ref byte[] b, ref int ob, UInt32 otype, int asionum, uint ncons, decimal[] cx, decimal[] cy, uint nparams, bool temp = false)
        {
            uint iunic;
            if (reason == 0)
            {
                iunic = unic_e;
                unics_e[count] = iunic;	// ponter to unick created
            }
            else
                iunic = unics_e[count];
            System.Array.Copy(BitConverter.GetBytes((UInt32)0x00000001), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes(otype), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((UInt32)asionum), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((iunic & 0x7FFFFFFF) | ((temp) ? 0x80000000 : 0)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes(ncons), 0, b, ob, 4); ob = ob + 4;

            for (int l = 0; l < ncons; l++)
            {
                System.Array.Copy(BitConverter.GetBytes((int)(cx[l])), 0, b, ob, 4); ob = ob + 4;
                System.Array.Copy(BitConverter.GetBytes((int)(cy[l])), 0, b, ob, 4); ob = ob + 4;
            }
            System.Array.Copy(BitConverter.GetBytes(nparams), 0, b, ob, 4); ob = ob + 4;
            if (reason == 0) unic_e++;
        }
        private void addyo_e(int reason, int count, ref byte[] b, ref int ob, UInt32 otype, int asionum, decimal cx1, decimal cy1, uint nparams, bool temp = false)
        {
            uint iunic;
            if (reason == 0)
            {
                iunic = unic_e;
                unics_e[count] = iunic;	// ponter to unick created
            }
            else
                iunic = unics_e[count];
            System.Array.Copy(BitConverter.GetBytes((UInt32)0x00000001), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes(otype), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((UInt32)asionum), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((iunic & 0x7FFFFFFF) | ((temp) ? 0x80000000 : 0)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((UInt32)1), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((int)(cx1)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((int)(cy1)), 0, b, ob, 4); ob = ob + 4;

            System.Array.Copy(BitConverter.GetBytes(nparams), 0, b, ob, 4); ob = ob + 4;
            if (reason == 0) unic_e++;
        }

        private void addyo(int reason, int count, ref byte[] b, ref int ob, UInt32 otype, int asionum, uint ncons, decimal[] cx, decimal[] cy, uint nparams, bool temp = false)
        {
            uint iunic;
            if (reason == 0)
            {
                iunic = unic;
                unics[count] = iunic;	// ponter to unick created
            }
            else
                iunic = unics[count];
            System.Array.Copy(BitConverter.GetBytes((UInt32)0x00000001), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes(otype), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((UInt32)asionum), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((iunic & 0x7FFFFFFF) | ((temp) ? 0x80000000 : 0)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes(ncons), 0, b, ob, 4); ob = ob + 4;

            for (int l = 0; l < ncons; l++)
            {
                System.Array.Copy(BitConverter.GetBytes((int)(cx[l])), 0, b, ob, 4); ob = ob + 4;
                System.Array.Copy(BitConverter.GetBytes((int)(cy[l])), 0, b, ob, 4); ob = ob + 4;
            }

            System.Array.Copy(BitConverter.GetBytes(nparams), 0, b, ob, 4); ob = ob + 4;
            if (reason == 0) unic++;
        }
        private void addyo(int reason, int count, ref byte[] b, ref int ob, UInt32 otype, int asionum, decimal cx1, decimal cy1, uint nparams, bool temp = false)
        {
            uint iunic;
            if (reason == 0)
            {
                iunic = unic;
                unics[count] = iunic;	// ponter to unick created
            }
            else
                iunic = unics[count];
            System.Array.Copy(BitConverter.GetBytes((UInt32)0x00000001), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes(otype), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((UInt32)asionum), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((iunic & 0x7FFFFFFF) | ((temp) ? 0x80000000 : 0)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((UInt32)1), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((int)(cx1)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((int)(cy1)), 0, b, ob, 4); ob = ob + 4;

            System.Array.Copy(BitConverter.GetBytes(nparams), 0, b, ob, 4); ob = ob + 4;
            if (reason == 0) unic++;
        }
        private void addyo(int reason, int count, ref byte[] b, ref int ob, UInt32 otype, int asionum, decimal cx1, decimal cy1, decimal cx2, decimal cy2, uint nparams, bool temp = false)
        {
            uint iunic;
            if (reason == 0)
            {
                iunic = unic;
                unics[count] = iunic;	// ponter to unick created
            }
            else
                iunic = unics[count];
            System.Array.Copy(BitConverter.GetBytes((UInt32)0x00000001), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes(otype), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((UInt32)asionum), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((iunic & 0x7FFFFFFF) | ((temp) ? 0x80000000 : 0)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((UInt32)2), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((int)(cx1)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((int)(cy1)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((int)(cx2)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes((int)(cy2)), 0, b, ob, 4); ob = ob + 4;
            System.Array.Copy(BitConverter.GetBytes(nparams), 0, b, ob, 4); ob = ob + 4;
            if (reason == 0) unic++;
        }    
    }
}
