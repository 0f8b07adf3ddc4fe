/*
 * Builds one binary message that describes the scene's objects and sends it through
 * writepipeclient_e. inityengine_e makes three sizing passes over the object list: the recognised
 * 0x80000000-range types except 0x8000000B, then the 0x8000000B objects, then the 0xC0000000-range
 * types. Each pass adds a byte size per type and mode to a running total that starts at the
 * 20-byte header, and records cumulative object and byte totals after each object. It then
 * allocates a buffer of that total size and writes the header and records in the same order as the
 * sizing passes. After each record it checks the write offset against the recorded total. Element
 * identifiers are drawn from unic_e and kept in unics_e when reason is 0, and are reused from
 * unics_e for any other reason.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace lorvenor
{
public partial class asi
{
   //------------------------------------------------------------------------
   private int inityengine_e(int reason)
   { 
      // ITYPE is the property key whose value selects the type case below; a value of zero means
      // the object is ignored. IAUSCHOICE1 and IAUSCHOICE2 are the keys read for a mode and a
      // count.
      const uint ITYPE = 0x55667788u;
      const uint IAUSCHOICE1 = 0x50000000u;
      const uint IAUSCHOICE2 = 0x50000001u;

      // Cleared on every call, before any of the early returns further down.
      ydynmodifrequired_e = 0;
   
      int n = GetObjectNumber();
      int i;
      uint objcount = 0;
      // Starts at 20 because the header written later holds five 4-byte fields: the magic value,
      // the total size, 1, reason and objcount.
      uint elementcount = 20;
      // Each entry holds the running byte total after one object. Entry k is therefore the
      // absolute offset at which the k-th record must end, and the write loops compare against it
      // through objindex.
      List<uint> elementcounts = new List<uint>();
      List<uint> objcounts = new List<uint>(); ;
      // First sizing pass. Types that hit a continue are neither counted nor given a list entry;
      // 0x8000000B is sized separately below.
      for(i=0;i < n;i++)
      {
          uint typeandmode = (uint)getintproperty(i, ITYPE);
          if(typeandmode == 0) { continue; }
          switch(typeandmode)
          {
          // These four types share a 40-byte record.
          case 0x80000000:
          case 0x80000001:
          case 0x80000002:
          case 0x80000003:
             objcount++;
             elementcount += 40;
             objcounts.Add(objcount);
             elementcounts.Add(elementcount);
          break;

          case 0x80000004:
          case 0x80000005:
          case 0x80000006:
             objcount++;
             elementcount += 56;
             objcounts.Add(objcount);
             elementcounts.Add(elementcount);
          break;

          case 0x80000007: continue;

          case 0x80000008:
             // Mode 2 or 9 sizes the record at 80 bytes; any other mode sizes it at 64.
             int dpwmtype = getintproperty(i, IAUSCHOICE1);
             objcount++;
             if(dpwmtype == 2 || dpwmtype == 9)
                elementcount += 80;
             else
                elementcount += 64;
             objcounts.Add(objcount);
             elementcounts.Add(elementcount);
          break;

          case 0x80000009: continue;

          case 0x8000000A:
             objcount++;
             elementcount += 40;
             objcounts.Add(objcount);
             elementcounts.Add(elementcount);
          break;

          case 0x8000000B: continue;

          case 0x8000000C:
             objcount++;
             elementcount += 56;
             objcounts.Add(objcount);
             elementcounts.Add(elementcount);
          break;

          case 0x8000000D:
             int typemc1 = getintproperty(i, IAUSCHOICE1);
             objcount++;
             if(typemc1 == 1)
                 elementcount += 64;
             else
                 elementcount += 48;
             objcounts.Add(objcount);
             elementcounts.Add(elementcount);
          break;

          case 0x8000000E: continue;

          case 0x8000000F:
             int typems = getintproperty(i, IAUSCHOICE1);
             int n1 = getintproperty(i, IAUSCHOICE2);
             // The count is clamped to 1..128 before use. For example, typems 0 with n1 = 4 adds
             // 56 + 64 = 120 bytes; a count of 0 is treated as 1 (72 bytes), and 500 is treated as
             // 128 (2104 bytes).
             if(n1 < 1) { n1 = 1; }
             if(n1 > 128) { n1 = 128; }
             objcount++;
             // A typems outside 0–9 still counts the object but adds no bytes, so its entry
             // repeats the previous byte total.
             switch(typems)
             {
               case 0:
               case 1:
               case 6:
               case 7:
               case 8:
               case 9:
                  elementcount += (uint)(56 + n1 * 16);
               break;
               case 2:
               case 3:
                  elementcount += 88;
               break;
               case 4: 
                  elementcount += 136;
               break;
               case 5:
                  elementcount += 120;
               break;
             }

             objcounts.Add(objcount); elementcounts.Add(elementcount);

          break;

          case 0x80000010:
             int typep = getintproperty(i, IAUSCHOICE1);
             objcount++;
             // Each size here equals 48 plus 8 times the point count that the write loop passes to
             // addyo_e for the same mode: 3 points give 72, 2 give 64 and 6 give 96. A typep
             // outside 0–6 adds nothing.
             switch(typep)
             {
                case 0:
                case 6:
                 elementcount += 72;
                break;
                case 1:
                case 3:
                case 4:
                case 5:
                elementcount += 64;
                break;
                case 2:
                elementcount += 96;
                break;
             }

             objcounts.Add(objcount); elementcounts.Add(elementcount);

          break;

          case 0x80000011:
             int t = getintproperty(i, IAUSCHOICE1);
             objcount++;
             // When t is anything other than 0 or 1, the object is counted with zero bytes.
             if(t == 0 || t == 1) { elementcount += 64; }

             objcounts.Add(objcount); elementcounts.Add(elementcount);

          break;

          case 0x80000012: continue;

          case 0x80000013:
             int typeb = getintproperty(i, IAUSCHOICE1);
             objcount++;
             // A typeb outside 0–4 counts the object with zero bytes.
             switch(typeb)
             {
                case 0:
                elementcount += 88;
                break;
                case 1:
                case 2:
                elementcount += 64;
                break;
                case 3:
                case 4:
                elementcount += 72;
                break;
             }

             objcounts.Add(objcount); elementcounts.Add(elementcount);

          break;

          case 0x80000014:
          case 0x80000015:
          case 0x80000016:
             continue;

          case 0x80000017:

             int ntype11 = getintproperty(i, IAUSCHOICE1);
             objcount++;
             // Only mode 0 adds bytes; any other mode counts the object with zero bytes.
             if(ntype11 == 0) { elementcount += 128; }

             objcounts.Add(objcount); elementcounts.Add(elementcount);

          break;

          case 0x80000018:

             int typesw = getintproperty(i, IAUSCHOICE1);
             objcount++;
             // Every typesw other than 1, 4 and 5 falls to the 64-byte default, so this case
             // always adds bytes.
             switch(typesw)
             {
                case 1:
                case 4:
                elementcount += 72;
                break;
                case 5:
                elementcount += 56;
                break;
                default:
                elementcount += 64;
                break;
             }

             objcounts.Add(objcount); elementcounts.Add(elementcount);

          break;

          case 0x80000019: continue;

          case 0x8000001A:

             // The property value is discarded; this type always takes 48 bytes.
             getintproperty(i, IAUSCHOICE1);

             objcount++;
             elementcount += 48;

             objcounts.Add(objcount); elementcounts.Add(elementcount);

          break;

          case 0x8000001B:

             int typedo = getintproperty(i, IAUSCHOICE1);
             objcount++;
             // ndo is not clamped here. For example, typedo 0 with ndo 4 adds 48 + 32 = 80 bytes,
             // while typedo 2 with ndo 4 adds 40 + 64 = 104.
             int ndo = getintproperty(i, IAUSCHOICE2);
             switch(typedo)
             {
                case 0:
                case 1:
                case 4:
                case 5:
                case 6:
                case 7:
                case 10:
                case 11:
                case 12:
                case 13:
                elementcount += (uint)(48 + ndo * 8);
                break;
                default:
                elementcount += (uint)(40 + ndo * 16);
                break;
             }
             objcounts.Add(objcount); elementcounts.Add(elementcount);

          break;
          } // End switch
      }//Endfor

      // Second pass: 0x8000000B objects are sized after every first-pass object. This places their
      // entries where the write loop for this type emits its records, after all others.
      for(i=0;i < n;i++)
      {
          int nx;
          nx = getintproperty(i, ITYPE);
          if(nx == 0) { continue; }
          if((uint)nx != 0x8000000Bu) { continue; }
          int nxn1 = getintproperty(i, IAUSCHOICE2);

          int choicem;
          choicem = getintproperty(i, IAUSCHOICE1);
          // The same 1..128 clamp that the write loop applies to nn, so both sides agree on the
          // point count.
          if(nxn1 < 1) { nxn1 = 1; }
          if(nxn1 > 128) { nxn1 = 128; }

          objcount++;
          // The listed modes always write three points, giving a fixed 88 bytes. Other modes write
          // nxn1 × 2 points of 8 bytes each, on top of 64 bytes of fixed fields. For example, nxn1
          // = 3 gives 16 + 4 + 48 + 4 + 40 = 112, which is 64 + 48.
          if(choicem == 12 || choicem == 13 ||
             choicem == 24 || choicem == 25 ||
             (choicem >= 28 && choicem <= 32) ||
             choicem == 43)
          { elementcount += 88; }
          else
          elementcount += (uint)(64 + nxn1 * 16);

          objcounts.Add(objcount); elementcounts.Add(elementcount);

      }

      // Third pass, over the 0xC0000000-range types.
      for(i=0;i < n;i++)
      {
          uint typeandmode = (uint)getintproperty(i, ITYPE);
          if(typeandmode == 0) { continue; }

            switch(typeandmode)
            {
            case 0xC000000E:
            {
              int n1 = 0;
              int x1 = 0, y1 = 0, z1 = 0;
              uint elx = 0, ely = 0;
              int n2 = 0;
              // The object's position and size are read, and the size is divided by 10. Each
              // connection point below is also divided by 10, passed to rotatepoint_ with z1 and
              // the scaled size, then offset by x1 and y1.
              GetObjectPos(i, ref x1, ref y1, ref z1);
              GetObjectSize(i, ref elx, ref ely);
              elx = elx / 10;
              ely = ely / 10;
              // p3n is a one-element array so that getconnexion___ can hand the point count back
              // through it in p3n[0].
              int[] p3n = new int[1];
              double[] p3x = new double[128];
              double[] p3y = new double[128];
              int[] p3t = new int[128];
              int[] p3c = new int[128];
              decimal[] p3xn = new decimal[128];
              decimal[] p3yn = new decimal[128];

              asiobjs[i].getconnexion___(ref p3n,ref p3c,ref p3xn,ref p3yn);
              for(n1=0;n1<p3n[0];n1++)
              {
                 int tx = (int)p3xn[n1]/10;
                 int ty = (int)p3yn[n1]/10; 
                 rotatepoint_((uint)z1,ref tx,ref ty,elx,ely);
                 tx = tx+x1; ty = ty+y1; 
                 p3xn[n1] = tx;
                 p3yn[n1] = ty;

              }
              
              // run___ fills p3t for each point. The next loop reads p3t together with p3c.
              asiobjs[i].run___(0,ref p3x,ref p3y,ref p3t); 
              for(n1=0;n1<p3n[0];n1++)
              {
                 // Only points with connection type 2 and a run___ result of 9 trigger the scan.
                 // The scan reads link slots 0x601 + n2 for n2 below MAXVLINKEDOBJECTS, and any
                 // value outside 0..object count − 1, such as -1, is ignored.
                 if(p3c[n1] == 2 && p3t[n1] == 9)
                 {
                     for(n2=0;n2<MAXVLINKEDOBJECTS;n2++)
                     {
                         int iv = getintproperty(i,(uint)(0x601 + n2));
                         if(iv >= 0 && iv < GetObjectNumber())
                         {
                            uint vobjid = (uint)iv;
                            int[] p3n1 = new int[1];
                            int[] p3c1 = new int[128];                
                            decimal[] p3xn1 = new decimal[128];
                            decimal[] p3yn1 = new decimal[128];
                            asiobjs[(int)vobjid].getconnexion___(ref p3n1,ref p3c1,ref p3xn1,ref p3yn1);
                            // A linked object counts only if it has exactly one connection point
                            // and that point's type equals p3c[0] of this object. Each match adds
                            // a 40-byte entry, so the same linked object can be counted once for
                            // every qualifying point.
                            if(p3n1[0] == 1 && p3c1[0] == p3c[0])
                            {
                               
                               objcount++;
                               elementcount += 40;
                            }
                         }
                     }
                 }
              }


             // One cumulative entry is logged per source object, however many entries it added,
             // including none.
             objcounts.Add(objcount); elementcounts.Add(elementcount);
            }
            break;

            case 0xC000000F:
            case 0xC0000010:
                continue;

            case 0xC0000011:
            {
                uint sic = (uint)getintproperty(i, 0x50000026u); 
                int icd = getintproperty(i, 0x50000025u); 
                int m1 = getintproperty(i, 0x50000011u);
                int m2 = getintproperty(i, 0x50000012u);
                int m3 = getintproperty(i, 0x50000013u);
                int m4 = getintproperty(i, 0x50000014u);
                int drmmode = getintproperty(i, 0x50000021u); 
                int drmdata1 = getintproperty(i, 0x50000022u);
                int drmdata2 = getintproperty(i, 0x50000023u);
                int mntn = getintproperty(i, 0x50000034u);

             // When sic is nonzero, each of m1..m4 equal to 3 adds a 56-byte entry; otherwise each
             // one equal to 12 adds a 48-byte entry. For example, sic 0 with m1 = 12 and m3 = 12
             // adds two entries and 96 bytes.
             if(sic != 0)
             {
                if(m1 == 3 || m2 == 3 || m3 == 3 || m4 == 3)
                {
                   if(m1 == 3) { 
                      elementcount += 56; objcount++; }
                   if(m2 == 3) { 
                      elementcount += 56; objcount++; }
                   if(m3 == 3) { 
                      elementcount += 56; objcount++; }
                   if(m4 == 3) { 
                      elementcount += 56; objcount++; }
                }
             }
             else
             {
                if(m1 == 12 || m2 == 12 || m3 == 12 || m4 == 12)
                {
                   if(m1 == 12) { 
                      elementcount += 48; objcount++; }
                   if(m2 == 12) { 
                      elementcount += 48; objcount++; }
                   if(m3 == 12) { 
                      elementcount += 48; objcount++; }
                   if(m4 == 12) { 
                      elementcount += 48; objcount++; }
                }
             }

             objcounts.Add(objcount); elementcounts.Add(elementcount);
            }
            break;

            case 0xC0000012:
            {
             int m1n = getintproperty(i, IAUSCHOICE1); 
             objcount++;
         
              // Mode 1 or 7 takes 32 bytes and mode 5 takes 48; any other mode takes 40.
              switch(m1n)
              {
              case 1:
              case 7:
                elementcount += 32;
              break;
              case 5:
                elementcount += 48;
                string coilname;
                // The name is read as a string under the same key IAUSCHOICE1 that was read as an
                // int above. The search takes the first 0xC0000012 object, possibly this one,
                // whose 0x500 string matches, and a match adds a second 48-byte entry.
                coilname = getstrproperty(i, IAUSCHOICE1);
                int coilobjid = -1;
                if(coilname != null && coilname != "")
                {
                  int elec;
                  for(elec=0;elec < n;elec++)
                  {
                    if((uint)getintproperty(elec, ITYPE) == 0xC0000012u)
                    {
                      string coilname1 = getstrproperty(elec, 0x500u);
                      if(coilname1 != null && coilname1 != "" && coilname1 == coilname) { coilobjid = elec; break; }
                    }
                  }
                }
                if(coilobjid != -1) { objcount++; elementcount += 48; }
              break;
              default:
                elementcount += 40;
              break;
              }//End switch

             objcounts.Add(objcount); elementcounts.Add(elementcount);
            }
            break;

            case 0xC0000019:

             getintproperty(i, IAUSCHOICE1);
             objcount++;
             elementcount += 64;
             objcounts.Add(objcount); elementcounts.Add(elementcount);

            break;

            case 0xC000001C:
            {
             int ntype11 = getintproperty(i, IAUSCHOICE1);
             objcount++;
             // Only mode 2 adds bytes; the object is counted either way.
             if(ntype11 == 2) { elementcount += 56; }
             objcounts.Add(objcount); elementcounts.Add(elementcount);
            }
            break;
          }// End switch
      }//Endfor

      // With nothing counted, nothing is sent and yphase_e keeps its value.
      if(objcount > 0)
      {
         byte[] pipebuffer = new byte[(int)elementcount];
         int writeoffset = 0;
         // BitConverter uses the machine's byte order. These five 4-byte fields fill exactly the
         // 20 bytes that elementcount started with.
         System.Array.Copy(BitConverter.GetBytes(0x1111AACCu),0,pipebuffer,writeoffset,4);
         writeoffset += 4;
         System.Array.Copy(BitConverter.GetBytes(elementcount),0,pipebuffer,writeoffset,4);
         writeoffset += 4;
         System.Array.Copy(BitConverter.GetBytes(1u),0,pipebuffer,writeoffset,4);
         writeoffset += 4;
         System.Array.Copy(BitConverter.GetBytes(reason),0,pipebuffer,writeoffset,4);
         writeoffset += 4;
         System.Array.Copy(BitConverter.GetBytes(objcount),0,pipebuffer,writeoffset,4);
         writeoffset += 4;

         // objindex steps through elementcounts in the order the sizing passes appended them.
         int objindex = 0;

         // Emits records in object order, the same order in which the first sizing pass counted
         // these types. Objects with bit 0x40000000 set in their type are skipped.
         for(i=0;i < n;i++)
         {
            int nx = getintproperty(i, ITYPE);
            if(nx == 0 || (nx & 0x40000000) != 0) { continue; }

              switch((uint)nx)
              {
              case 0x80000000:
              {
                uint n11 = 0;
                decimal[] x11 = new decimal[1];
                decimal[] y11 = new decimal[1];
                int[] connectiontype11 = new int[1];
                // getmatrixconnexions fills the point count and coordinates. The arrays hold a
                // single slot for these one-point types.
                getmatrixconnexions((uint)i,ref n11,ref x11,ref y11,ref connectiontype11);
                // addyo_e receives writeoffset by ref and writes from there. Its 1u matches the
                // single 8-byte value written right after it, just as the contact record below
                // writes 5u before its five doubles.
                addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EDCV,i,x11[0],y11[0],1u,false);
                System.Array.Copy(BitConverter.GetBytes(0d),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                // The first such record after the header must end at 20 + 40 = 60.
                if(writeoffset != elementcounts[objindex++]) { Debug.LogError("error#1"); return -1; }
              }
              break;
              case 0x80000001:
              {
                uint n11 = 0;
                decimal[] x11 = new decimal[1];
                decimal[] y11 = new decimal[1];
                int[] connectiontype11 = new int[1];
                getmatrixconnexions((uint)i,ref n11,ref x11,ref y11,ref connectiontype11);
                addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EDCV,i,x11[0],y11[0],1u,false);
                // Same layout as 0x80000000, but the trailing value is 24.
                System.Array.Copy(BitConverter.GetBytes(24d),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                if(writeoffset != elementcounts[objindex++]) { Debug.LogError("error#2"); return -1; }
              }
              break;
              case 0x80000002:
              {
                uint n11 = 0;
                decimal[] x11 = new decimal[1];
                decimal[] y11 = new decimal[1];
                int[] connectiontype11 = new int[1];
                getmatrixconnexions((uint)i,ref n11,ref x11,ref y11,ref connectiontype11);
                addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EDCV,i,x11[0],y11[0],1u,false);
                
                // The trailing value comes from double property 0x400 instead of a constant.
                System.Array.Copy(BitConverter.GetBytes(getdoubleproperty(i,0x400u)),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                if(writeoffset != elementcounts[objindex++]) { Debug.LogError("error#3"); return -1; }
              }
              break;
              case 0x80000003:
              {
                uint n11 = 0;
                decimal[] x11 = new decimal[1];
                decimal[] y11 = new decimal[1];
                int[] connectiontype11 = new int[1];
                getmatrixconnexions((uint)i,ref n11,ref x11,ref y11,ref connectiontype11);
                addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EDCV,i,x11[0],y11[0],1u,false);
                System.Array.Copy(BitConverter.GetBytes(0d),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                if(writeoffset != elementcounts[objindex++]) { Debug.LogError("error#4"); return -1; }
              }
              break;
              case 0x80000004:
              {
                uint n11 = 0;
                decimal[] x11 = new decimal[1];
                decimal[] y11 = new decimal[1];
                int[] connectiontype11 = new int[1];
                getmatrixconnexions((uint)i,ref n11,ref x11,ref y11,ref connectiontype11);
                // Three doubles follow, matching the 3u: 220, yacfreq, and then 0, 120 or 240
                // depending on the type (0x80000004, 0x80000005 or 0x80000006).
                addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EACV,i,x11[0],y11[0],3u,false);
                System.Array.Copy(BitConverter.GetBytes(220.0d),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                System.Array.Copy(BitConverter.GetBytes((double)yacfreq),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                System.Array.Copy(BitConverter.GetBytes(0.0d),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                if(writeoffset != elementcounts[objindex++]) { Debug.LogError("error#5"); return -1; }
              }
              break;
              case 0x80000005:
              {
                uint n11 = 0;
                decimal[] x11 = new decimal[1];
                decimal[] y11 = new decimal[1];
                int[] connectiontype11 = new int[1];
                getmatrixconnexions((uint)i,ref n11,ref x11,ref y11,ref connectiontype11);
                addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EACV,i,x11[0],y11[0],3u,false);
                System.Array.Copy(BitConverter.GetBytes(220.0d),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                System.Array.Copy(BitConverter.GetBytes((double)yacfreq),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                System.Array.Copy(BitConverter.GetBytes(120.0d),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                if(writeoffset != elementcounts[objindex++]) { Debug.LogError("error#6"); return -1; }
              }
              break;
              case 0x80000006:
              {
                uint n11 = 0;
                decimal[] x11 = new decimal[1];
                decimal[] y11 = new decimal[1];
                int[] connectiontype11 = new int[1];
                getmatrixconnexions((uint)i,ref n11,ref x11,ref y11,ref connectiontype11);
                addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EACV,i,x11[0],y11[0],3u,false);
                System.Array.Copy(BitConverter.GetBytes(220.0d),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                System.Array.Copy(BitConverter.GetBytes((double)yacfreq),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                System.Array.Copy(BitConverter.GetBytes(240.0d),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                if(writeoffset != elementcounts[objindex++]) { Debug.LogError("error#7"); return -1; }
              }
              break;
              case 0x80000007: 
              break;
              case 0x80000008:
              {
                uint n11 = 0;
                decimal[] x11 = new decimal[10];
                decimal[] y11 = new decimal[10];
                int[] connectiontype11 = new int[10];
                getmatrixconnexions((uint)i,ref n11,ref x11,ref y11,ref connectiontype11);
                // n11 is the point count returned by getmatrixconnexions, which has 10 slots
                // available, and it is passed through to addyo_e.
                addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_ECOIL,i,n11,x11,y11,3u,false);
                System.Array.Copy(BitConverter.GetBytes((double)getintproperty(i,IAUSCHOICE1)),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                System.Array.Copy(BitConverter.GetBytes(getdoubleproperty(i,0x50000001u)),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                // The link search takes the first object of this same type whose 0x500 string
                // equals this object's 0x50000002 string. Its index is sent as a double, and -1 is
                // sent when the name is empty or nothing matches.
                string coilname;
                coilname = getstrproperty(i,0x50000002u);
                int coilobjid = -1;
                if(coilname != null && coilname != "")
                {
                  int elec;
                  for(elec=0;elec < n;elec++)
                  {
                    if((uint)getintproperty(elec,ITYPE) == 0x80000008u)
                    {
                      string coilname1 = getstrproperty(elec,0x500u);
                      if(coilname1 != null && coilname1 != "" && coilname == coilname1) { coilobjid = elec; break; }
                    }
                  }
                }
                System.Array.Copy(BitConverter.GetBytes((double)coilobjid),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                if(writeoffset != elementcounts[objindex++]) { Debug.LogError("error#8"); return -1; }
              }
              break;
              case 0x80000009: 
              break;
              case 0x8000000A:
              {
                uint n11 = 0;
                decimal[] x11 = new decimal[2];
                decimal[] y11 = new decimal[2];
                int[] connectiontype11 = new int[2];
                getmatrixconnexions((uint)i,ref n11,ref x11,ref y11,ref connectiontype11);
                // With 0u, no values follow, so the 40 bytes counted for this type are the whole
                // record.
                addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EWIRE,i,n11,x11,y11,0u,false);
                if(writeoffset != elementcounts[objindex++]) { Debug.LogError("Error #10"); return -1; }
              }
              break;
              case 0x80000010:
              {
                uint nx7 = 0;
                decimal[] x3 = new decimal[10];
                decimal[] y3 = new decimal[10];
                int[] connectiontype3 = new int[10];
                getmatrixconnexions((uint)i,ref nx7,ref x3,ref y3,ref connectiontype3);
                int typep = getintproperty(i,IAUSCHOICE1);
                // typep picks the point count given to addyo_e: 3, 2 or 6. A typep outside 0–6
                // writes no head, but the three doubles below are still written.
                switch(typep)
                {
                 case 0:
                 case 6:
                  addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EMOT,i,3u,x3,y3,3u,false);
                 break;
                 case 1:
                 case 3:
                 case 4:
                 case 5:
                  addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EMOT,i,2u,x3,y3,3u,false);
                 break;
                 case 2:
                  addyo_e(reason,i,ref pipebuffer,ref writeoffset,Y_EMOT,i,6u,x3,y3,3u,false);
                 break;
                }
                System.Array.Copy(BitConverter.GetBytes((double)typep),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                System.Array.Copy(BitConverter.GetBytes(getdoubleproperty(i,0x50000001u)),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                System.Array.Copy(BitConverter.GetBytes(getdoubleproperty(i,0x50000002u)),0,pipebuffer,writeoffset,8);
                writeoffset += 8;
                if(writeoffset != elementcounts[objindex++]) { Debug.LogError("Error #110"); return -1; }
              }
              break;
              }//End switch
         }//Endfor
      
         // Contact records are written last, in object order, matching the second sizing pass.
         for(i=0;i < n;i++)
         {
             int nx;
             nx = getintproperty(i, ITYPE);
             if(nx == 0) { continue; }
             if((nx & 0x40000000) != 0) { continue; }
             if((uint)nx != 0x8000000Bu) { continue; }

             int nmode1 = getintproperty(i, IAUSCHOICE1);
             int nn = getintproperty(i, IAUSCHOICE2);
             if(nn < 1) { nn = 1; }
             if(nn > 128) { nn = 128; }
             int k;
             // relunic takes the unics_e entry of a 0x80000008 object whose 0x500 name equals this
             // contact's own 0x500 name. The loop does not break, so the last match wins, and -1
             // is kept when there is no name or no match. The lookup runs after the loop that
             // emitted those objects.
             string relname = getstrproperty(i,0x500u);
             int relunic = -1;
             if(relname != null && relname != "")
             {
               int elec;
               for(elec=0;elec < n;elec++)
               {
                if((uint)getintproperty(elec,ITYPE) == 0x80000008u)
                {
                  string relname1 = getstrproperty(elec,0x500u);
                  if(relname1 != null && relname1 == relname ) { relunic = (int)unics_e[elec]; }
                }
               }
             }

             uint elementunic;

               // With reason 0, a fresh identifier is taken from unic_e and stored for object i.
               // Any other reason resends the identifier that was stored earlier.
               if(reason == 0)
               { elementunic = unic_e; unics_e[i] = elementunic; }
             else { elementunic = unics_e[i]; }
             // The record head is written inline: 1u, Y_ECONTACT, the object index, and the
             // identifier with its top bit cleared. Together these make 16 bytes.
             System.Array.Copy(BitConverter.GetBytes(1u),0,pipebuffer,writeoffset,4);
             writeoffset += 4;
             System.Array.Copy(BitConverter.GetBytes(Y_ECONTACT),0,pipebuffer,writeoffset,4);
             writeoffset += 4;
             System.Array.Copy(BitConverter.GetBytes((uint)i),0,pipebuffer,writeoffset,4);
             writeoffset += 4;
             System.Array.Copy(BitConverter.GetBytes(elementunic & 0x7fffffff),0,pipebuffer,writeoffset,4);
             writeoffset += 4;
             uint n12 = 0;
             // 256 slots hold up to 2 × 128 points, the most that the clamp on nn allows.
             decimal[] x11 = new decimal[256];
             decimal[] y11 = new decimal[256];
             int[] connectiontype11 = new int[256];
             getmatrixconnexions((uint)i,ref n12,ref x11,ref y11,ref connectiontype11);
             
             if(nmode1 == 12 || nmode1 == 13 ||
                nmode1 == 24 || nmode1 == 25 ||
                (nmode1 >= 28 && nmode1 <= 32) ||
                nmode1 == 43)
             {
                 // Three points follow whatever nn, so the byte size of these modes stays fixed
                 // at 88.
                 System.Array.Copy(BitConverter.GetBytes(3u),0,pipebuffer,writeoffset,4);
                 writeoffset += 4;
                 for(k=0;k<3;k++)
                 {
                      System.Array.Copy(BitConverter.GetBytes((int)x11[k]),0,pipebuffer,writeoffset,4);
                      writeoffset += 4;
                      System.Array.Copy(BitConverter.GetBytes((int)y11[k]),0,pipebuffer,writeoffset,4);
                      writeoffset += 4;
                 }
             }
             else
             {
                 // The count written is nn × 2 points of 8 bytes each. For example, nn = 3 writes
                 // the count 6 followed by 48 bytes of coordinates.
                 System.Array.Copy(BitConverter.GetBytes((uint)(nn * 2)),0,pipebuffer,writeoffset,4);
                 writeoffset += 4;
                 for(k=0;k<(nn*2);k++)
                 {
                      System.Array.Copy(BitConverter.GetBytes((int)x11[k]),0,pipebuffer,writeoffset,4);
                      writeoffset += 4;
                      System.Array.Copy(BitConverter.GetBytes((int)y11[k]),0,pipebuffer,writeoffset,4);
                      writeoffset += 4;
                 }
             }
             
             // 5u is the number of 8-byte values that follow.
             System.Array.Copy(BitConverter.GetBytes(5u),0,pipebuffer,writeoffset,4);
             writeoffset += 4;
                    
             // unic_e advances only on reason 0, after its value was taken above, so each contact
             // built in that call gets a distinct identifier.
             if(reason == 0) { unic_e++; }
             System.Array.Copy(BitConverter.GetBytes((double)relunic),0,pipebuffer,writeoffset,8);
             writeoffset += 8;
             System.Array.Copy(BitConverter.GetBytes((double)nn),0,pipebuffer,writeoffset,8);
             writeoffset += 8;
             System.Array.Copy(BitConverter.GetBytes((double)getintproperty(i,IAUSCHOICE1)),0,pipebuffer,writeoffset,8);
             writeoffset += 8;
             System.Array.Copy(BitConverter.GetBytes(getdoubleproperty(i,0x50000002u)),0,pipebuffer,writeoffset,8);
             writeoffset += 8;
             System.Array.Copy(BitConverter.GetBytes((double)getintproperty(i,0x50000003u)),0,pipebuffer,writeoffset,8);
             writeoffset += 8;

             // Checks that this contact record ends at the offset its second-pass entry recorded.
             if(writeoffset != elementcounts[objindex++]) { Debug.LogError("Error #9"); return -1; }

         }//Endfor

         // Checks the whole message against the total counted by the three sizing passes.
         if(writeoffset != (int)elementcount) { Debug.LogError("inityengine-e error #100"); return -100; }
         
         // The buffer is sent, and yphase_e is set to 1 only after every check has passed.
         writepipeclient_e((uint)writeoffset,pipebuffer);

         yphase_e = 1;
         return 0;
      }

      // Reached only when the sizing passes counted no objects.
      return 0;

   }//End

}//End asi
}
