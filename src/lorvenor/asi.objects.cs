/*
 * Loads object definitions into the scene model and keeps three parallel lists in step: the text
 * lines in txt, the object instances in asiobjs, and each object's native data block and its size
 * in acodata and acodatasize. AddObject is the main entry point. It parses a raw text definition
 * or a signed binary container of one or more records. For each record it renumbers the text's
 * ___N references to the next free object index, creates the instance through addobject, and
 * copies any saved data into its block. It then shifts the new objects to the origin, can slide
 * them clear of existing ones, and re-applies selection before calling init___. The other methods
 * delete and reload objects, switch between run and stop mode, compute positions and connection
 * points, and read or write typed properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using RuntimeInspectorNamespace;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Security.Cryptography;
using UnityEngine.Networking;

namespace lorvenor
{
    public partial class asi
    {

        /// <summary>
        /// Takes its input from objectfile, or from objectbuff when objectfile is null. It writes
        /// each new object's index into num and counts them in nadded, and returns false on a read
        /// or write error, an unknown class, or when the object count reaches MAXASIOBJECT. With
        /// putinafreeplace set, the new objects are moved diagonally until they overlap no object
        /// that existed before the call.
        /// </summary>
        public bool AddObject(string objectfile, ref byte[] objectbuff, ref uint[] num, ref uint nadded, bool dontaddextrafolder, bool putinafreeplace)
        {
            // na counts the objects added by this call. Their indices go to addedobjects, and the
            // placement and selection passes at the end work on that list.
            uint na = 0;
            nadded = 0;
            int end = 0;
            int sz;
            uint n;
            string fn = "";
            // The next free index is the current object count. nex keeps the count from before the
            // call, so free-place placement later checks overlap only against objects that already
            // existed.
            n = (uint)GetObjectNumber();
            uint nex = n;
            if (n == MAXASIOBJECT)
            {
                return false;
            }

            /*load*/
            byte[] buffer;
            try
            {
                if (objectfile == null)
                {
                    buffer = objectbuff;
                }
                else
                {
                    buffer = System.IO.File.ReadAllBytes(objectfile);
                }
            }
            catch (IOException e)
            {
                return false;
            }
            sz = buffer.Length;
            // The first bytes are compared with AUTOMSIMFILESIGN. A full match means a signed
            // binary container. Otherwise the whole input is handled as plain definition text.
            byte[] testformat = new byte[asi.AUTOMSIMFILESIGN.Length];
            byte[] data = null;
            byte[] data2 = null;
            uint data2size = 0;
            uint datasize = 0;
            int group = -1;
            // Indexed by the group number stored in each record. A list is created the first time
            // a group number is seen and registered in grouplist, so objects with the same group
            // number end up in one shared list.
            List<uint>[] groups = new List<uint>[asi.MAXASIOBJECT];
            int i = 0;
            bool fromsave = false;
            Array.Copy(buffer, i, testformat, 0, asi.AUTOMSIMFILESIGN.Length);
            // Skips the signature and one more byte, so i points at the 32-bit format number.
            i += (asi.AUTOMSIMFILESIGN.Length + 1);
            int j = 0;
            for (; j < asi.AUTOMSIMFILESIGN.Length; j++)
            {
                if (testformat[j] != asi.AUTOMSIMFILESIGN[j])
                {
                    break;
                }
            }
            uint datafileformat = 0;
            for (; ; )
            {
                // The signature and format number are read only for the first record. Later
                // passes, with fromsave set, start at the end of the previous record and reuse the
                // same format number.
                if (fromsave || j == asi.AUTOMSIMFILESIGN.Length)
                {
                    if (!fromsave)
                    {
                        datafileformat = BitConverter.ToUInt32(buffer, i);
                        i += 4;
                        asn = new List<int>();
                        asr = new List<int>();
                    }

                    group = -1;
                    // From format AUTOMSIMFILEVERSION on, each record starts with a 32-bit group
                    // number (-1 means no group) and a length-prefixed block (data2) that is later
                    // copied into the object's native memory.
                    if (datafileformat >= asi.AUTOMSIMFILEVERSION)
                    {
                        group = BitConverter.ToInt32(buffer, i);
                        i += 4;
                        data2size = BitConverter.ToUInt32(buffer, i);
                        i += 4;
                        if (data2size > 0)
                        {
                            data2 = new byte[data2size];
                            Array.Copy(buffer, i, data2, 0, data2size);
                            i += (int)data2size;
                            int last = i;
                            uint marker = BitConverter.ToUInt32(buffer, i);
                            i += 4;
                            // When the four bytes after data2 equal 0x12345678, a second
                            // length-prefixed block follows. last then moves past the marker, the
                            // length and the block. Without the marker, i goes back to last, so
                            // those four bytes are read again as the next field.
                            if (marker == 0x12345678)
                            {
                                datasize = BitConverter.ToUInt32(buffer, i);
                                i += 4;
                                data = new byte[datasize];
                                Array.Copy(buffer, i, data, 0, datasize);
                                i += (int)datasize;
                                last += ((int)datasize + 8);
                            }
                            i = last;
                        }
                    }

                    fn = Path.GetTempPath() + "AGN7ASO.ASO";
                    byte[] buffer2 = new byte[0];
                    // From format 0x6001 the definition text has a 32-bit length prefix, so
                    // several records can follow one another. Older formats take all remaining
                    // bytes as the text of a single record.
                    if (datafileformat >= 0x6001)
                    {
                        uint lenb = BitConverter.ToUInt32(buffer, i);
                        i += 4;
                        for (uint k = 0; k < lenb; k++)
                        {
                            byte b0 = buffer[i++];
                            Array.Resize(ref buffer2, buffer2.Length + 1);
                            buffer2[buffer2.Length - 1] = b0;
                        }
                    }
                    else
                    {
                        // Appends the bytes one at a time, growing buffer2 by one byte on each
                        // pass.
                        while (i < (buffer.Length))
                        {
                            byte b0 = buffer[i++];
                            Array.Resize(ref buffer2, buffer2.Length + 1);
                            buffer2[buffer2.Length - 1] = b0;
                        }
                    }

                    end = i;
                    if (end == -1)
                    {
                        return false;
                    }
                    try
                    {
                        System.IO.File.WriteAllBytes(fn, buffer2);
                    }
                    catch (IOException x)
                    {
                        return false;
                    }

                    // The text bytes are written to a fixed temporary file so they can be read
                    // back as lines through the same path used for plain files. The file is
                    // deleted once it has been read.
                    objectfile = fn;
                }
                else
                {
                    // The unsigned case: the whole input is one record, so end is set to the input
                    // size and the record loop runs once.
                    end = sz;
                    i = 0;
                }
                string[] lines;
                try
                {
                    // atxt holds only this record's lines. txt receives them after they have been
                    // renumbered.
                    lines = System.IO.File.ReadAllLines(objectfile);
                    atxt = lines.ToList();
                }
                catch (IOException e)
                {
                    return false;
                }

                if (fn.Length > 0)//TEMP
                {
                    System.IO.File.Delete(fn);
                }

                string t;
                /*1 check and add for additional if neccesary ___ParamName where ParamName*/
                for (uint l = 0; l < atxt.Count; l++)//PUT $$$XXXX
                {
                    t = atxt[(int)l];
                    // Header lines that carry an object count are dropped, so they do not end up
                    // in txt.
                    if (t.StartsWith("//ASIHEADER:NOBJECTS=", StringComparison.Ordinal))
                    {
                        atxt.RemoveAt((int)l);
                        l--;
                    }
                    // First pass: a ___ followed by digits has its digit run replaced by a single
                    // '$'. For example "//ASIITEM___12:ACO=x" becomes "//ASIITEM___$:ACO=x", ready
                    // for the second pass.
                    int pos = t.IndexOf("___");
                    if (pos >= 0)
                    {
                        if (t[pos + 3] >= '0' && t[pos + 3] <= '9')
                        {
                            while (pos >= 0)
                            {
                                uint k;
                                for (k = 4; ((uint)(pos + k) < t.Length) && (t[pos + (int)k] >= '0' && t[pos + (int)k] <= '9'); k++)
                                {
                                }
                                t = t.Substring(0, pos + 3) + "$" + t.Substring(pos + (int)k);
                                atxt[(int)l] = t;
                                pos = t.IndexOf("___$");
                                if (pos >= 0)
                                {
                                    if (t[pos + 3] < '0' || t[pos + 3] > '9')
                                    {
                                        pos = -1;
                                    }
                                }
                            }
                        }
                    }
                }
                // Second pass: every ___$ (and any digits that follow it) becomes ___ plus the new
                // index n. With n = 7, "//ASIITEM___$:ACO=x" becomes "//ASIITEM___7:ACO=x", which
                // is the key that getvalue looks up just below.
                for (uint l = 0; l < atxt.Count; l++)//REPLACE $$$XXXX BY AUTOMATIC VALUE
                {
                    t = atxt[(int)l];
                    int pos = t.IndexOf("___$");
                    while (pos != -1)
                    {
                        string head;
                        string number;
                        string tail;
                        head = t.Substring(0, pos + 3);
                        number = n.ToString();
                        tail = t.Substring(pos + 4);
                        while (tail.Length > 0 && tail[0] >= '0' && tail[0] <= '9')
                        {
                            tail = tail.Substring(1);
                        }
                        t = head + number + tail;
                        pos = t.IndexOf("___$");
                    }
                    // Renumbered lines are appended after the existing ones, and getvalue returns
                    // the first match. So unique indices per object keep the lookups apart.
                    txt.Add(t);
                }

                /*3 set number of objs*/
                SetObjectNumber(n + 1);

                /*4 get pointer of objects and objects number */
                num[nadded++] = n;
                // addedobjects must have room for every record in the input, because na grows once
                // per record.
                addedobjects[na++] = n;

                string ky;
                string value;

                /*5 dynamicly load of dlls for every object*/
                ky = "//ASIITEM___" + n.ToString() + ":ACO=";
                // The text after the ACO= key names the object's class. When there is no such
                // line, no instance is created, but the index has still been recorded as added.
                value = getvalue(ky);
                if (value != null)
                {
                    // nobjects is read before addobject increments it, so nobj is the slot of the
                    // instance about to be created.
                    uint nobj = this.nobjects;
                    if (value.Length > 0)
                    {
                        if (addobject(value) < 0)
                        {
                            return false;
                        }
                        // Saved data is applied only when the object has a native block.
                        if (acodata[(int)nobj] != (System.IntPtr)0)
                        {
                            if (datafileformat != 0)
                            {
                                // Copies the smaller of the saved size and the block size. For
                                // example, 40 saved bytes into a 32-byte block copies 32 bytes,
                                // and 20 saved bytes copies 20, leaving the rest of the block as
                                // dllinit___ set it.
                                uint copysize = Math.Min(data2size, acodatasize[(int)nobj]);
                                if (copysize > 0)
                                {
                                    Marshal.Copy(data2, 0, acodata[(int)nobj], (int)copysize);
                                    asiobjs[(int)nobj].validatedata___(false);
                                    SelectThisObject(nobj, 0, false);
                                }
                            }
                            // afterloadinit___ runs whether or not saved data was copied, and
                            // always after validatedata___ when a copy happened.
                            asiobjs[(int)nobj].afterloadinit___();
                            if (group != -1)
                            {
                                if (groups[group] == null)
                                {
                                    groups[group] = new List<uint>();
                                    grouplist.Add(groups[group]);
                                }
                                groups[group].Add(nobj);
                            }
                        }
                    }
                }

                // end is the offset just past this record's text. Reaching the input size ends the
                // loop; otherwise the next record is parsed from there.
                if (end >= sz)
                {
                    break;
                }
                n = (uint)GetObjectNumber();
                if (n == MAXASIOBJECT)
                {
                    return false;
                }

                i = end;
                fromsave = true;
            }

            /*7 ReAddjustment positions only for newly added objects*/
            if (na == 0)
            {
                return true;
            }

            int x1, y1, x2, y2, r;
            x1 = 0;
            y1 = 0;
            x2 = 0;
            y2 = 0;
            r = 0;
            uint inf;

            // Finds the smallest x and y among the new objects, starting from the first object's
            // position.
            GetObjectPos((int)addedobjects[0], ref x1, ref y1, ref r);
            uint sz2 = na;
            for (inf = 1; inf < sz2; inf++)
            {
                GetObjectPos((int)addedobjects[(int)inf], ref x2, ref y2, ref r);
                if (x2 < x1)
                {
                    x1 = x2;
                }
                if (y2 < y1)
                {
                    y1 = y2;
                }
            }
            // Shifts every new object by that minimum, keeping the group's layout. For example,
            // (30,50) and (10,70) have minimum (10,50) and become (20,0) and (0,20).
            for (inf = 0; inf < sz2; inf++)
            {
                GetObjectPos((int)addedobjects[(int)inf], ref x2, ref y2, ref r);
                x2 -= x1;
                y2 -= y1;
                SetObjectPos(addedobjects[(int)inf], x2, y2, r);
            }

            if (putinafreeplace == true)
            {
                int w1 = 0;
                int h1 = 0;
                int w2 = 0;
                int h2 = 0;
                // Only objects with an index below the count from before this call are obstacles.
                // The new objects never block their own placement.
                int numobj = (int)nex;
                GetObjectPos((int)addedobjects[0], ref x1, ref y1, ref r);
                w1 = x1;
                h1 = y1;
                uint dx;
                uint dy;
                dx = 0;
                dy = 0;
                int i2;
                // Sizes are divided by 10 to get position units, as elsewhere in this file.
                // (w1,h1) to (w2,h2) becomes the bounding box of all the new objects.
                GetObjectSize((int)addedobjects[0], ref dx, ref dy);
                dx = dx / 10;
                dy = dy / 10;
                w2 = w1 + (int)dx;
                h2 = h1 + (int)dy;
                int offx = 0;
                int offy = 0;
                for (i2 = 1; i2 < na; i2++)
                {
                    GetObjectPos((int)addedobjects[(int)i2], ref x1, ref y1, ref r);
                    if (x1 < w1)
                    {
                        w1 = x1;
                    }
                    if (y1 < h1)
                    {
                        h1 = y1;
                    }
                    GetObjectSize((int)addedobjects[(int)i2], ref dx, ref dy);
                    dx = dx / 10;
                    dy = dy / 10;
                    if (x1 + dx > w2)
                    {
                        w2 = x1 + (int)dx;
                    }
                    if (y1 + dy > h2)
                    {
                        h2 = y1 + (int)dy;
                    }
                }
                // Tries offsets 0,0 then 1,1, 2,2 and so on along the diagonal. It stops at the
                // first offset where the shifted box overlaps none of the earlier objects.
                for (; ; offx++, offy++)
                {
                    UnityEngine.Rect rc = new UnityEngine.Rect(w1 + offx, h1 + offy, w2 - w1, h2 - h1);
                    int k;
                    for (k = 0; k < numobj; k++)
                    {
                        int xa = 0;
                        int ya = 0;
                        int ra = 0;
                        int px;
                        int py;
                        GetObjectPos(k, ref xa, ref ya, ref ra);
                        dx = 0;
                        dy = 0;
                        GetObjectSize(k, ref dx, ref dy);
                        dx = dx / 10;
                        dy = dy / 10;
                        px = (int)dx;
                        py = (int)dy;
                        UnityEngine.Rect rc2 = new UnityEngine.Rect(xa, ya, px, py);
                        if (rc2.Overlaps(rc) == true)
                        {
                            break;
                        }
                    }
                    // k reaches numobj only when the inner loop found no overlap.
                    if (k == numobj)
                    {
                        break;
                    }
                }
                // Applies the chosen offset to each new object, so their relative positions stay
                // the same.
                for (uint i3 = 0; i3 < na; i3++)
                {
                    GetObjectPos((int)addedobjects[(int)i3], ref x1, ref y1, ref r);
                    x1 += offx;
                    y1 += offy;
                    SetObjectPos(addedobjects[(int)i3], x1, y1, r);
                }
            }
            /*8 Readd selection */
            uint seln = 0;
            // Records every object that IsSelectedObject reports into selectedobject, calling
            // SelectThisObject with 0 on each. Those same objects are passed again with 1 at the
            // end.
            uint noo = (uint)GetObjectNumber();
            for (inf = 0; inf < noo; inf++)
            {
                if (IsSelectedObject(inf))
                {
                    selectedobject[seln++] = inf;
                    SelectThisObject(inf, 0, false);
                }
            }

            // New objects of type asi_dummy get SelectThisObject with 1 first. Then every new
            // object gets 0, and finally the objects selected before are given 1 again.
            for (inf = 0; inf < na; inf++)
            {
                if (asiobjs[(int)addedobjects[(int)inf]].GetType() == typeof(asi_dummy))
                {
                    SelectThisObject(addedobjects[(int)inf], 1, false);
                }
            }
            for (inf = 0; inf < na; inf++)
            {
                SelectThisObject(addedobjects[(int)inf], 0, false);
            }
            for (inf = 0; inf < seln; inf++)
            {
                SelectThisObject(selectedobject[(int)inf], 1, false);
            }

            /*9 inited the objects*/
            for (inf = 0; inf < na; inf++)
            {
                // init___ runs last for each new object, after its position and selection state
                // are set.
                asiobjs[(int)addedobjects[(int)inf]].init___();
            }
            /*end load*/
            return true;
        }
        /// <summary>
        /// Matches the lower-cased class name against txtname in libasiobjs. On a match it creates
        /// the instance, increments nobjects, and appends the native pointer and size from
        /// dllinit___ to acodata and acodatasize. This keeps the three lists at the same index. It
        /// returns that index, -1 for an unknown name, or 0 without creating anything when the
        /// entry's classtype is void.
        /// </summary>
        private int addobject(string classname)
        {
            string cname = classname.ToLower();
            int i = 0;

            for (; i < libasiobjs.Length; ++i)
            {
                if (cname == libasiobjs[i].txtname)
                {
                    if (libasiobjs[i].classtype == typeof(void))
                    {
                        return 0;
                    }
                    asiobjs.Add((asiobj)Activator.CreateInstance(libasiobjs[i].classtype));
                    this.nobjects++;
                    break;
                }
            }
            if (i == libasiobjs.Length)
            {
                Debug.LogError("unknown " + classname);
                return -1;
            }
            uint dsz = 0;
            acodata.Add(asiobjs[asiobjs.Count - 1].dllinit___(this, ref dsz));
            acodatasize.Add(dsz);
            return asiobjs.Count - 1;
        }
        /// <summary>
        /// Loads a definition with no free-place placement and a 128-entry array to receive the
        /// indices of the added objects. The result of AddObject is discarded.
        /// </summary>
        public void startup(string asofilename, ref byte[] asobuff)
        {
            uint[] na = new uint[128];
            uint nna = 0;
            AddObject(asofilename, ref asobuff, ref na, ref nna, false, false);
        }
        /// <summary>
        /// Returns the rest of the first txt line that starts with key (ordinal compare), or null
        /// when no line matches. An empty string means the key is present with no value.
        /// </summary>
        private string getvalue(string key)
        {
            int i = 0;
            for (; i < txt.Count; i++)
            {
                if (txt[i].StartsWith(key, StringComparison.Ordinal))
                {
                    return txt[i].Substring(key.Length);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the raw string. n is left unchanged when the key is missing, and int.TryParse
        /// sets it to 0 when the value is not a number.
        /// </summary>
        private string getintvalue(string key, ref int n)
        {
            string v = getvalue(key);
            if (v != null)
            {
                int.TryParse(v, out n);
                return v;
            }
            return v;
        }
        public int GetObjectNumber()
        {
            return asiobjs.Count;
        }
        /// <summary>
        /// Removes the text block of object num and closes the gap in numbering and in the native
        /// lists. It returns false, changing nothing, when either marker line is missing.
        /// </summary>
        private bool deleteobject(uint num)
        {
            int i;
            string tm;
            string tm2;
            int beg = -1;
            int end = -1;
            {
                // The block runs from the BEGINOBJECT line to the ENDOBJECT line for this index.
                // Both lines are removed with it, deleting from the end so earlier indices stay
                // valid.
                tm = "//ASIITEM:BEGINOBJECT___" + num.ToString();
                tm2 = "//ASIITEM:ENDOBJECT___" + num.ToString();
                for (i = 0; i < txt.Count && (beg == -1 || end == -1); i++)
                {
                    if (txt[i] == tm)
                    {
                        beg = i;
                        continue;
                    }
                    if (txt[i] == tm2)
                    {
                        end = i;
                        continue;
                    }
                }
                if (end == -1 || beg == -1)
                {
                    return false;
                }
                for (i = end; i >= beg; i--)
                {
                    txt.RemoveAt(i);
                }
                // Every ___N with N above the deleted index is lowered by one. With num = 2,
                // "___5" becomes "___4", while "___1" and "___2" stay as they are.
                for (i = 0; i < txt.Count; i++)
                {
                    int p;
                    string tmp = txt[i];
                    p = tmp.IndexOf("___");
                    while (p >= 0 && p + 3 < tmp.Length && (tmp[p + 3] >= '0' && tmp[p + 3] <= '9'))
                    {
                        int k;
                        for (k = 1; p + 3 + k < tmp.Length && tmp[p + 3 + k] >= '0' && tmp[p + 3 + k] <= '9'; k++)
                        {
                        }
                        uint n;
                        uint.TryParse(tmp.Substring(p + 3, k), out n);
                        if (n > num)
                        {
                            string head = tmp.Substring(0, p + 3);
                            uint newn = n - 1;
                            string renumbered = head + newn.ToString();
                            tmp = renumbered + tmp.Substring(3 + p + k);
                            txt[i] = tmp;
                            // The search goes on after this reference, so a line with several
                            // references has each of them checked.
                            p = tmp.IndexOf("___", p + 4);
                        }
                        else
                        {
                            p = tmp.IndexOf("___", p + 4);
                        }

                    }
                }
            }

            // The deleted object's native block is released with its own dlluninit___ before the
            // entries above it are moved down one slot.
            asiobjs[(int)num].dlluninit___(this.acodata[(int)num]);
            acodata[(int)num] = (IntPtr)0;
            uint nn = (uint)GetObjectNumber();
            for (; num < nn - 1; num++)
            {
                this.acodata[(int)num] = this.acodata[(int)num + 1];
                this.acodatasize[(int)num] = this.acodatasize[(int)num + 1];
            }
            // After the shift, the last slot is cleared so no moved pointer appears twice.
            acodata[(int)num] = (IntPtr)0;
            this.acodatasize[(int)num] = 0;
            this.SetObjectNumber(nn - 1);
            return true;
        }
        /// <summary>
        /// Releases every native block through its owning object, then empties all three lists and
        /// resets nobjects, so addobject starts again at index 0.
        /// </summary>
        private void freeallaco()
        {
            int n = GetObjectNumber();
            for (int num = 0; num < n; num++)
            {
                asiobjs[num].dlluninit___(this.acodata[num]);
                acodata[num] = (IntPtr)0;
            }
            asiobjs.Clear();
            acodata.Clear();
            acodatasize.Clear();
            nobjects = 0;
        }
        private int loadallaco()
        {
            // The count is taken before freeallaco clears asiobjs. Objects are then rebuilt in
            // index order from the ACO= lines in txt, so each new index matches its ___N key. An
            // index with no ACO= line is skipped. The first unknown class returns -1.
            int n = GetObjectNumber();
            freeallaco();
            for (int num = 0; num < n; num++)
            {
                string ky;
                string value;
                ky = "//ASIITEM___" + num.ToString() + ":ACO=";
                value = getvalue(ky);
                if (value != null)
                {
                    if ((addobject(value)) < 0)
                    {
                        return -1;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Replaces txt with the lines of name, rebuilds all objects, then fills their native data
        /// from a .bin file next to it. It returns false on a read error, a failed rebuild, a
        /// failing load___, or any exception while parsing the binary.
        /// </summary>
        private bool loadasifile(string name)
        {
            int group = 0;
            /*load "_asiASO.BIN"*/
            List<uint>[] groups;
            {
                string[] lines;
                try
                {
                    lines = System.IO.File.ReadAllLines(name);
                    txt = lines.ToList();
                }
                catch (IOException e)
                {
                    return false;
                }
            }

            groups = new List<uint>[asi.MAXASIOBJECT];
            /*free actually opened automatons*/
            if (loadallaco() < 0)
            {
                return false;
            }

            string binname = name;
            // The .bin name cuts the name at the first dot in its last path part. For example,
            // "dir/a.b/scene.asi.txt" gives "dir/a.b/scene.bin".
            int dot = binname.IndexOf('.', binname.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
            if (dot >= 0)
            {
                binname = binname.Substring(0, dot);
            }

            binname = binname + ".bin";
            try
            {
                byte[] buffer = System.IO.File.ReadAllBytes(binname);
                // Without the signature, parsing starts at offset 0 with format 0x6FFF. When the
                // signature is present, one more byte is skipped and the format number is read
                // from the file.
                uint AUTOMSIMFILEVERSIONA = 0x6FFF;
                string sign = asi.AUTOMSIMFILESIGN;
                int p = 0;
                {
                    int j;
                    for (j = 0; j < sign.Length; j++)
                    {
                        if (sign[j] != buffer[p++])
                        {
                            break;
                        }
                    }
                    if (j < sign.Length)
                    {
                        p = 0;
                    }
                    else
                    {
                        p++;
                        AUTOMSIMFILEVERSIONA = BitConverter.ToUInt32(buffer, p);
                        p += 4;
                    }
                }

                group = -1;
                int onum;
                int numobjo = GetObjectNumber();
                for (onum = 0; onum < numobjo; onum++)
                {
                    // Records are read in object index order: a group number (from
                    // AUTOMSIMFILEVERSION on), then, only for objects whose block size is above
                    // zero, a 32-bit saved size, the saved bytes and the object's own load___
                    // data.
                    if (AUTOMSIMFILEVERSIONA >= asi.AUTOMSIMFILEVERSION)
                    {
                        group = BitConverter.ToInt32(buffer, p);
                        p += 4;
                    }
                    if (acodatasize[(int)onum] > 0)
                    {
                        uint datas = BitConverter.ToUInt32(buffer, p);
                        p += 4;
                        // When the saved size is larger than the block, only the block size is
                        // copied and the rest is skipped. For example, 48 saved bytes into a
                        // 32-byte block copies 32 bytes and advances p by 48.
                        if (acodata[onum] != (IntPtr)0 && datas > acodatasize[onum])
                        {
                            int j2;
                            int j3;
                            unsafe
                            {
                                byte* ya = (byte*)(void*)(IntPtr)acodata[(int)onum];
                                j3 = Convert.ToInt32(acodatasize[(int)onum]);
                                for (j2 = 0; j2 < j3; ++j2)
                                {
                                    *(ya + j2) = buffer[p + j2];
                                }
                            }
                            asiobjs[(int)onum].validatedata___(false);
                            p = p + (int)acodatasize[(int)onum];
                            for (j2 = (int)acodatasize[(int)onum]; j2 < datas; j2++)
                            {
                                p++;
                            }
                        }
                        else
                        {
                            // Here the saved size fits the block, so all of its bytes are copied.
                            Marshal.Copy(buffer, p, acodata[(int)onum], (int)datas);
                            asiobjs[(int)onum].validatedata___(false);
                            p = p + (int)datas;
                        }
                        if ((this.acodata[(int)onum] != (System.IntPtr)0))
                        {
                            // load___ reads the object's own trailing data and advances p past it,
                            // so the next object's record starts at the right offset.
                            if (asiobjs[(int)onum].load___(buffer, ref p) < 0)
                            {
                                return false;
                            }
                            asiobjs[(int)onum].afterloadinit___();

                            if (group != -1)
                            {
                                if (groups[group] == null)
                                {
                                    groups[group] = new List<uint>();
                                    grouplist.Add(groups[group]);
                                }
                                groups[group].Add((uint)onum);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Calls init___ on every object, marks the model as running and clears both engines'
        /// buffers and positions. It starts the two engines, setting yphase_e or yphase to 4 when
        /// an init fails. It then asks for a redraw and calls initvd___ on each object.
        /// </summary>
        public bool gotorunmode()
        {
            asiinit(-1);
            runing = true;
            yphase_e = 0;
            toyengine = null;
            toyenginepos = 0;

            toyengine_e = null;
            toyenginepos_e = 0;

            toyenginefast_e = null;
            toyenginefastpos_e = 0;

            fromyengine = null;
            fromyenginepos = 0;

            fromyengine_e = null;
            fromyenginepos_e = 0;

            /*video devices*/
            int tt;
            /*initializes the expression analizer*/
            if (inityengine_e(0) < 0)
            {
                yphase_e = 4;
            }
            if (inityengine(0) < 0)
            {
                yphase = 4;
            }
            // gpleaseredraw is set to 20 here and in gotostopmode.
            gpleaseredraw = 20;
            int num = asiobjs.Count;
            for (tt = 0; tt < num; tt++)
            {
                asiobjs[tt].initvd___();
            }
            return true;
        }
        /// <summary>
        /// Calls uninitvd___ on each object before clearing the running flag, which is the reverse
        /// order of gotorunmode.
        /// </summary>
        public bool gotostopmode()
        {
            int num = asiobjs.Count;
            for (int i = 0; i < num; i++)
            {
                asiobjs[i].uninitvd___();
            }
            runing = false;
            gpleaseredraw = 20;
            return true;
        }
        /// <summary>
        /// -1 initialises every object; any other value initialises only that index.
        /// </summary>
        private bool asiinit(int num)
        {
            if (num == -1)
            {
                uint n = (uint)GetObjectNumber();
                for (uint tt = 0; tt < n; tt++)
                {
                    asiobjs[(int)tt].init___();
                }
            }
            else
            {
                asiobjs[num].init___();
            }
            return true;
        }
        /// <summary>
        /// Environment.TickCount goes negative after about 24.9 days of uptime. The uint cast turns
        /// it into an unsigned millisecond count that wraps after about 49.7 days.
        /// </summary>
        public static uint GetTickCount()
        {
            return (uint)Environment.TickCount;
        }
        /// <summary>
        /// Reads x, y and rotation from properties 5, 6 and 4, each expected as a boxed int. It
        /// returns false at the first null, leaving the values not yet read at 0. The rotation
        /// value also carries the scale fields used in GetObjectsFromConnexion.
        /// </summary>
        public bool GetObjectPos(int o, ref int x, ref int y, ref int rotation)
        {
            x = 0;
            y = 0;
            rotation = 0;
            object va = null;
            {
                asiobjs[o].getproperties___(5, ref va);
                if (va == null)
                {
                    return false;
                }
                x = (int)va;
            }
            {
                asiobjs[o].getproperties___(6, ref va);
                if (va == null)
                {
                    return false;
                }
                y = (int)va;
            }
            {
                asiobjs[o].getproperties___(4, ref va);
                if (va == null)
                {
                    return false;
                }
                rotation = (int)va;
            }
            return true;
        }
        /// <summary>
        /// Width and height come from properties 0 and 1 as boxed uints. Callers in this file
        /// divide them by 10 to get position units. On failure, dx or dy keep the values the caller
        /// passed in.
        /// </summary>
        public bool GetObjectSize(int o, ref uint dx, ref uint dy)
        {
            object va = null;
            {
                asiobjs[o].getproperties___(0, ref va);
                if (va == null)
                {
                    return false;
                }
                dx = (uint)va;
            }
            {
                asiobjs[o].getproperties___(1, ref va);
                if (va == null)
                {
                    return false;
                }
                dy = (uint)va;
            }
            return true;
        }
        /// <summary>
        /// Returns val unchanged whatever the scale code.
        /// </summary>
        private int scale(int val, char scale)
        {
            return val;
        }
        /// <summary>
        /// Turns a point by quarter turns inside a dx by dy box, so it stays in the positive
        /// quadrant. The scale fields are extracted but pass through scale, which returns them
        /// unchanged. Any rotation value other than 0 to 3 leaves the point as it is.
        /// </summary>
        private void rotatepoint_(uint modifier, ref int x1, ref int y1, uint dx, uint dy)
        {
            char scalex = (char)((int)modifier >> ASI_SCALEX_POS & ASI_SCALEX_MASK);
            char scaley = (char)((int)modifier >> ASI_SCALEY_POS & ASI_SCALEY_MASK);
            if (scalex != 0)
            {
                x1 = scale(x1, scalex);
            }
            if (scaley != 0)
            {
                y1 = scale(y1, scaley);
            }
            switch (modifier & ASI_ROTATION_MASK)
            {
                case 0:
                    return;
                // A quarter turn: (x,y) becomes (dy-y, x). With dy = 8, the point (2,3) becomes
                // (5,2).
                case 1:
                    int xtmp = x1;
                    x1 = -y1;
                    y1 = xtmp;
                    x1 += (int)dy;
                    return;
                // A half turn mirrors both axes inside the box: (x,y) becomes (dx-x, dy-y).
                case 2:
                    x1 = -x1;
                    y1 = -y1;
                    x1 += (int)dx;
                    y1 += (int)dy;
                    return;
                // A three-quarter turn: (x,y) becomes (y, dx-x).
                case 3:
                    int xtmp2 = x1;
                    x1 = y1;
                    y1 = -xtmp2;
                    y1 += (int)dx;
                    return;
            }
        }
        /// <summary>
        /// Takes connection point co of object num and lists the other objects that have a point at
        /// the same spot. For each one it also stores, in cons, the index of its connection with
        /// the same coordinates and the same tech value. It returns -1 when co is out of range, and
        /// 0 otherwise.
        /// </summary>
        private int getconnectedobjects3(uint num, uint co, uint tech, ref uint[] list, ref uint[] cons, ref uint n)
        {
            decimal[] x = new decimal[128];
            decimal[] y = new decimal[128];
            int[] tec = new int[128];
            uint c = 0;
            uint nc = 0;
            n = 0;
            getmatrixconnexions(num, ref nc, ref x, ref y, ref tec);

            if (co >= nc)
            {
                return -1;
            }
            c = co;
            int xt = (int)x[(int)c];
            int yt = (int)y[(int)c];
            uint[] objs = new uint[128];
            // The decimal coordinates are truncated to int before the lookup, and the lookup
            // itself matches exact coordinates only.
            uint n2 = (uint)GetObjectsFromConnexion(xt, yt, ref objs);
            for (uint i = 0; i < n2; i++)
            {
                int obj = (int)objs[(int)i];
                // The queried object itself is skipped.
                if (obj != (int)num)
                {
                    int rxt = xt;
                    int ryt = yt;
                    uint cd;
                    decimal[] rx = new decimal[128];
                    decimal[] ry = new decimal[128];
                    int[] rtec = new int[128];
                    uint ton = 0;
                    getmatrixconnexions((uint)obj, ref ton, ref rx, ref ry, ref rtec);
                    for (cd = 0; cd < ton; cd++)
                    {
                        // When no connection of that object matches both the coordinates and tech,
                        // cons[n] is left as it was, while the object is still added to list.
                        if (rx[(int)cd] == xt && ry[(int)cd] == yt && rtec[(int)cd] == tech)
                        {
                            cons[(int)n] = cd;
                            break;
                        }
                    }
                    list[(int)n++] = (uint)obj;
                    xt = rxt;
                    yt = ryt;
                }
            }
            return 0;
        }
        /// <summary>
        /// Puts in objs the index of every object that has a connection point exactly at (xt,yt),
        /// once for each matching point, and returns the count. Points are turned into scene
        /// coordinates the same way as in rotatepoint_.
        /// </summary>
        private int GetObjectsFromConnexion(int xt, int yt, ref uint[] objs)
        {
            int no = 0;
            uint sz = (uint)GetObjectNumber();

            for (uint i = 0; i < sz; i++)
            {
                int xo = 0;
                int yo = 0;
                int ro = 0;
                uint dxo = 0;
                uint dyo = 0;
                GetObjectSize((int)i, ref dxo, ref dyo);
                GetObjectPos((int)i, ref xo, ref yo, ref ro);
                dxo /= 10;
                dyo /= 10;
                // The scale fields are packed into the rotation value and read as signed bytes. A
                // negative field mirrors the point's local coordinate on that axis.
                sbyte n1 = (sbyte)(ro >> asi.ASI_SCALEX_POS & asi.ASI_SCALEX_MASK);
                sbyte n2 = (sbyte)(ro >> asi.ASI_SCALEY_POS & asi.ASI_SCALEY_MASK);
                int ni;
                int[] ncon = new int[1] { 0 };
                int[] tec = new int[128];
                decimal[] x = new decimal[128];
                decimal[] y = new decimal[128];
                asiobjs[(int)i].getconnexion___(ref ncon, ref tec, ref x, ref y);
                for (ni = 0; ni < ncon[0]; ni++)
                {
                    // Local connection coordinates are in tenths, like object sizes, so they are
                    // divided by 10 first.
                    int xi = (int)(x[ni] / 10);
                    int yi = (int)(y[ni] / 10);
                    int xr;
                    int yr;
                    xr = 0;
                    yr = 0;
                    if (n1 < 0)
                    {
                        xi = -xi;
                    }
                    if (n2 < 0)
                    {
                        yi = -yi;
                    }
                    uint mod;
                    mod = (uint)ro & ASI_ROTATION_MASK;
                    switch (mod)
                    {
                        case 0:
                            xr = xo + xi;
                            yr = yo + yi;
                            break;
                        // For a quarter turn, with xo=100, yo=50, dyo=20 and local point (3,4),
                        // the result is xr = 100+20-4 = 116 and yr = 50+3 = 53.
                        case 1:
                            xr = (int)(xo + dyo - yi);
                            yr = yo + xi;
                            break;
                        case 2:
                            xr = (int)(xo + dxo - xi);
                            yr = (int)(yo + dyo - yi);
                            break;
                        case 3:
                            xr = xo + yi;
                            yr = (int)(yo + dxo - xi);
                            break;
                    }
                    // Both bounds are the same point, so this tests for an exact match.
                    if (
                            xt >= (long)xr && yt >= (long)yr &&
                            xt <= (long)xr && yt <= (long)yr
                        )
                    {
                        objs[no] = i;
                        if (++no == 128)
                        {
                            break;
                        }
                    }
                }
            }
            return no;
        }
        /// <summary>
        /// Returns the property as an int when getproperties___ reports 1. A boxed int is returned
        /// directly, and a boxed uint is reinterpreted, so 4294967295 becomes -1. Any other type,
        /// or a failed read, gives 0, which looks the same as a real 0.
        /// </summary>
        private int getintproperty(int num, uint propnumber)
        {
            object val = 0;
            if (asiobjs[num].getproperties___((int)propnumber, ref val) == 1)
            {
                try
                {
                    return (int)val;
                }
                catch (Exception e)
                {
                }
                try
                {
                    return (int)(uint)val;
                }
                catch (Exception e)
                {
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// Accepts a boxed double, or a boxed float widened to double. A value of any other type
        /// makes the float unboxing throw out of this method. A failed read returns 0.0.
        /// </summary>
        private double getdoubleproperty(int num, uint propnumber)
        {
            double dblValue;
            object val = 0;
            if (asiobjs[num].getproperties___((int)propnumber, ref val) == 1)
            {
                try
                {
                    dblValue = (double)val;
                }
                catch (Exception x)
                {
                    dblValue = (float)val;
                }
                return dblValue;
            }
            return 0.0;
        }
        /// <summary>
        /// Works only when the property is a char[], which tostr converts. Any other type, or a
        /// failed read, returns null.
        /// </summary>
        private string getstrproperty(int num, uint propnumber)
        {
            object val = 0;
            if (asiobjs[num].getproperties___((int)propnumber, ref val) == 1)
            {
                try
                {
                    return tostr((char[])val);
                }
                catch (Exception e)
                {
                }
            }
            return null;
        }
        private int setintproperty(int num, uint propnumber, int i)
        {
            // eventobject is set to the target before the write, whether or not the write
            // succeeds.
            eventobject = num;
            object val = i;
            if (asiobjs[num].setproperties___((int)propnumber, val) == 1)
            {
                return 0;
            }
            return -1;
        }
        private int setdoubleproperty(uint num, uint propnumber, double i)
        {
            eventobject = (int)num;
            // The value is stored as a float, so double precision is lost. For example, 0.1 is
            // stored as the nearest float. It returns 0 when setproperties___ reports 1, and -1
            // otherwise.
            object val = (float)i;
            if (asiobjs[(int)num].setproperties___((int)propnumber, val) == 1)
            {
                return 0;
            }
            return -1;
        }
    }
}
