/*
 * Client for a remote file store, reached over HTTP at one endpoint: it lists, loads, saves,
 * creates, renames and deletes files that belong to an owner number. Each request is first encoded
 * by CryptString and sent either as the `r` query parameter or, together with a binary part, as
 * the `datas` form field. Replies wrapped as `!…?` are decoded into `answer`. Public calls set
 * `phase` and start the GetRequest coroutine, which increments `phase` when the reply arrives, and
 * Update then acts on that number. Saving and loading by name first fetch the directory, which
 * filldir turns into `dis` with full paths, and then look up the file id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class cloud : MonoBehaviour
{
        /// <summary>
        /// Request state. 0 means idle, and each request moves from an odd number to the next even
        /// one on completion: 1→2 load, 3→4 directory, 5→6 upload, 7→8 create, 9→10 rename, 11→12
        /// delete. Update acts only on 4, 8, 10 and 12.
        /// </summary>
        public int phase = 0;
        /// <summary>
        /// Callers set this to "" before a request. GetRequest sets it to "err" when the reply
        /// arrives, then replaces it with the decoded text if the reply is wrapped in '!' and '?'.
        /// </summary>
        public string answer;
        /// <summary>
        /// Raw bytes of the last GET reply that was not wrapped and succeeded. A load result
        /// arrives here; POST replies never touch it.
        /// </summary>
        public byte[] data;
        public static string endpoint = "https://files.example/as/asxyz.php";
        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
        }


        /// <summary>
        /// CRC-16 using the reflected 0xA001 polynomial, starting at 0xFFFF with no final XOR, over
        /// the first len chars. Each whole char is XORed in, so it matches the byte overload only
        /// when every char is below 256.
        /// </summary>
        private static ushort _crc16(string buff, uint len)
        {
            int i, j;
            ushort crc = 0xFFFF;

            for (i = 0; i < len; ++i)
            {
                crc ^= buff[i];
                for (j = 0; j < 8; ++j)
                {
                    int nn;
                    // Shift out the low bit, and fold in the polynomial when that bit was set.
                    if (((ushort)crc & 1) != 0) nn = 1; else nn = 0;
                    ushort n = (ushort)nn;
                    crc >>= 1;
                    if (n != 0) crc ^= 0xA001;
                }
            }

            return crc;
        }

        /// <summary>
        /// Byte version of the same CRC. Taking len lets DecryptString check only the bytes before
        /// the stored checksum.
        /// </summary>
        private static ushort _crc16(byte[] buff, uint len)
        {
            int i, j;
            ushort crc = 0xFFFF;

            for (i = 0; i < len; ++i)
            {
                crc ^= buff[i];
                for (j = 0; j < 8; ++j)
                {
                    int nn;
                    if (((ushort)crc & 1) != 0) nn = 1; else nn = 0;
                    ushort n = (ushort)nn;
                    crc >>= 1;
                    if (n != 0) crc ^= 0xA001;
                }
            }
            return crc;
        }


        /// <summary>
        /// Encodes text as a string of digits in four steps: mask each char with a two-letter
        /// prefix, append that prefix, append a 4-hex-digit CRC, then pack the result five bits per
        /// output digit.
        /// </summary>
        public void CryptString(string ToCrypt, ref string Crypted,int forcerandom=0)
        {
            uint n = 0, b = 0, val;
            string Cryptedn = "", sn;
            string crcs;
            string startxt = "";

            // Reseeding changes UnityEngine.Random for every other user as well. A nonzero
            // forcerandom also fixes the prefix to "AA", so the same input always gives the same
            // output.
            if(forcerandom==0)
                Random.InitState(System.Environment.TickCount);
            else
                Random.InitState(forcerandom);

            if (forcerandom == 0)
            {
                // Range(0, 25) on ints excludes 25, so each prefix letter is between 'A' and 'Y'.
                startxt += ((char)(65 + Random.Range(0, 25))).ToString();
                startxt += ((char)(65 + Random.Range(0, 25))).ToString();
            }
            else
            {
                startxt += "A";
                startxt += "A";
            }

            uint i, len = (uint)ToCrypt.Length;
            string ntoc = "";
            for (i = 0; i < len; ++i)
                ntoc += ((char)(ToCrypt[(int)i] ^ (startxt[(int)i % 2] & 0x3F))).ToString();
            ToCrypt = ntoc;
            ToCrypt += startxt;

            // The CRC covers the masked text plus the prefix and is appended as four lowercase hex
            // digits. DecryptString parses these back with base 16.
            crcs = _crc16(ToCrypt, (uint)ToCrypt.Length).ToString("x4");
            ToCrypt += crcs;
            // `n` is the char index and `b` the bit within it, taken least significant first. Each
            // of the five steps tests n < Length, so the last digit is padded with zero bits.
            // Example: 9 chars are 72 bits, giving 15 digits, the last one holding 2 real bits.
            while (n < ToCrypt.Length)
            {
                val = 0;
                int bm;
                bm = 1; bm <<= ((int)b);
                // Only bits 0–7 of each char are ever read here.
                if ((n < ToCrypt.Length) && ((ToCrypt[(int)n] & bm) != 0))
                    val |= 0x00000001;
                if (++b == 8) { n++; b = 0; }
                bm = 1; bm <<= ((int)b);
                if ((n < ToCrypt.Length) && ((ToCrypt[(int)n] & bm) != 0))
                    val |= 0x00000002;
                if (++b == 8) { n++; b = 0; }
                bm = 1; bm <<= ((int)b);
                if ((n < ToCrypt.Length) && ((ToCrypt[(int)n] & bm) != 0))
                    val |= 0x00000004;
                if (++b == 8) { n++; b = 0; }
                bm = 1; bm <<= ((int)b);
                if ((n < ToCrypt.Length) && ((ToCrypt[(int)n] & bm) != 0))
                    val |= 0x00000008;
                if (++b == 8) { n++; b = 0; }
                bm = 1; bm <<= ((int)b);
                if ((n < ToCrypt.Length) && ((ToCrypt[(int)n] & bm) != 0))
                    val |= 0x00000010;
                if (++b == 8) { n++; b = 0; }
                // val is 0–31, so each step yields exactly one char from '0'–'9' or 'A'–'V'.
                sn = IntToString((int)val, new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' });
                Cryptedn += sn;
            }
            Cryptedn.ToUpper();
            Crypted = Cryptedn;
        }

        /// <summary>
        /// Decodes a reply made of '$'-separated encoded segments and joins their plain texts in
        /// order.
        /// </summary>
        private bool DecryptString2(string Crypted, ref string DeCrypted)
        {
            DeCrypted = "";
            bool ret = false;
            string sn = "";
            while (true)
            {
                int i = Crypted.IndexOf('$');
                if (i < 0) break;
                string Cryptedn = Crypted.Substring(0, i);
                Crypted = Crypted.Substring(i + 1);
                ret = DecryptString(Cryptedn, ref sn);
                // A failing segment before the last one stops the decode, leaving DeCrypted with
                // the segments decoded so far.
                if (!ret) return false;
                DeCrypted = DeCrypted + sn;
            }
            // The return value comes from the last segment handled. Empty input returns false, and
            // input ending in '$' returns the result of the final loop segment.
            if (Crypted.Length > 0)
            {
                ret = DecryptString(Crypted, ref sn);
                if (ret)
                {
                    DeCrypted = DeCrypted + sn;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reverses CryptString. It unpacks the digits into bytes, checks the CRC, reads the prefix
        /// and unmasks the payload. Any bad input ends in false, and DeCrypted is only written on
        /// success.
        /// </summary>
        public static bool DecryptString(string Crypted, ref string DeCrypted)
        {
            try
            {
                byte[] startxt = new byte[2];
                // Zero-filled and longer than the 5/8 of Crypted.Length that is needed. Bits are
                // only ever OR-ed into it.
                byte[] buff = new byte[Crypted.Length];

                uint n = 0, b = 0, bin = 0, i, len;
                for (; Crypted.Length > n; n++)
                {
                    byte val = (byte)Crypted[(int)n];
                    // '0'–'9' map to 0–9 and letters from 'A' onward map to 10 and up, so 'V'
                    // becomes 31.
                    if (val <= 57) val -= 48; else val -= 55;
                    if ((val & 0x00000001) != 0)
                    {
                        // Rebuilds buff from the bytes before `bin`, that byte with bit `b` set,
                        // and the bytes after it. The net effect is setting one bit of buff[bin].
                        byte[] buffn = new byte[0];
                        if (bin > 0)
                        {
                            System.Array.Resize(ref buffn, buffn.Length + (int)bin);
                            System.Array.Copy(buff, buffn, bin);
                        }
                        // A digit string long enough to point past the buffer returns false
                        // instead of writing.
                        if (buff.Length <= bin) return false;
                        byte v = buff[bin]; v |= (byte)(1 << (int)b);
                        System.Array.Resize(ref buffn, buffn.Length + 1);
                        buffn[buffn.Length - 1] = v;

                        int did = buffn.Length;
                        System.Array.Resize(ref buffn, buffn.Length + (buff.Length - (int)(bin + 1)));
                        System.Array.Copy(buff, bin + 1, buffn, did, buff.Length - (bin + 1));
                        buff = buffn;
                    }
                    // Same bit and byte advance as the packing loop in CryptString.
                    if (++b == 8) { bin++; b = 0; }

                    if ((val & 0x00000002) != 0)
                    {
                        byte[] buffn = new byte[0];
                        if (bin > 0)
                        {
                            System.Array.Resize(ref buffn, buffn.Length + (int)bin);
                            System.Array.Copy(buff, buffn, bin);
                        }
                        if (buff.Length <= bin) return false;
                        byte v = buff[bin]; v |= (byte)(1 << (int)b);
                        System.Array.Resize(ref buffn, buffn.Length + 1);
                        buffn[buffn.Length - 1] = v;

                        int did = buffn.Length;
                        System.Array.Resize(ref buffn, buffn.Length + (buff.Length - (int)(bin + 1)));
                        System.Array.Copy(buff, bin + 1, buffn, did, buff.Length - (bin + 1));
                        buff = buffn;
                    }
                    if (++b == 8) { bin++; b = 0; }

                    if ((val & 0x00000004) != 0)
                    {
                        byte[] buffn = new byte[0];
                        if (bin > 0)
                        {
                            System.Array.Resize(ref buffn, buffn.Length + (int)bin);
                            System.Array.Copy(buff, buffn, bin);
                        }
                        if (buff.Length <= bin) return false;
                        byte v = buff[bin]; v |= (byte)(1 << (int)b);
                        System.Array.Resize(ref buffn, buffn.Length + 1);
                        buffn[buffn.Length - 1] = v;

                        int did = buffn.Length;
                        System.Array.Resize(ref buffn, buffn.Length + (buff.Length - (int)(bin + 1)));
                        System.Array.Copy(buff, bin + 1, buffn, did, buff.Length - (bin + 1));
                        buff = buffn;
                    }
                    if (++b == 8) { bin++; b = 0; }

                    if ((val & 0x00000008) != 0)
                    {
                        byte[] buffn = new byte[0];
                        if (bin > 0)
                        {
                            System.Array.Resize(ref buffn, buffn.Length + (int)bin);
                            System.Array.Copy(buff, buffn, bin);
                        }
                        if (buff.Length <= bin) return false;
                        byte v = buff[bin]; v |= (byte)(1 << (int)b);
                        System.Array.Resize(ref buffn, buffn.Length + 1);
                        buffn[buffn.Length - 1] = v;

                        int did = buffn.Length;
                        System.Array.Resize(ref buffn, buffn.Length + (buff.Length - (int)(bin + 1)));
                        System.Array.Copy(buff, bin + 1, buffn, did, buff.Length - (bin + 1));
                        buff = buffn;
                    }
                    if (++b == 8) { bin++; b = 0; }

                    if ((val & 0x00000010) != 0)
                    {
                        byte[] buffn = new byte[0];
                        if (bin > 0)
                        {
                            System.Array.Resize(ref buffn, buffn.Length + (int)bin);
                            System.Array.Copy(buff, buffn, bin);
                        }
                        if (buff.Length <= bin) return false;
                        byte v = buff[bin]; v |= (byte)(1 << (int)b);
                        System.Array.Resize(ref buffn, buffn.Length + 1);
                        buffn[buffn.Length - 1] = v;

                        int did = buffn.Length;
                        System.Array.Resize(ref buffn, buffn.Length + (buff.Length - (int)(bin + 1)));
                        System.Array.Copy(buff, bin + 1, buffn, did, buff.Length - (bin + 1));
                        buff = buffn;
                    }
                    if (++b == 8) { bin++; b = 0; }
                }
                // After the loop, bin is floor(5·digits/8), and the increment makes it one more
                // than the number of encoded chars. Example: 15 digits are 75 bits, so bin is 9
                // and becomes 10 for 9 chars. This puts the CRC at bin-5..bin-2, the prefix at
                // bin-7 and bin-6, and the payload below them.
                bin++;
                // This rejects input with fewer than four encoded chars.
                if (bin < 5) return false;

                byte[] crc = new byte[4];
                System.Array.Copy(buff, bin - 5, crc, 0, 4);
                // The four CRC chars are parsed as hex. Non-hex text throws and ends in the catch.
                uint verif4 = System.Convert.ToUInt16(System.Text.Encoding.UTF8.GetString(crc, 0, crc.Length), 16);

                // The check covers everything before the CRC, that is, the masked payload and the
                // prefix.
                if (_crc16(buff, bin - 5) != verif4) return false;
                // With fewer than six encoded chars, bin-7 wraps around as a uint and the index
                // throws, which the catch turns into false.
                startxt[0] = buff[bin - 7];
                startxt[1] = buff[bin - 6];
                System.Array.Resize(ref buff, (int)bin - 7);
                len = (uint)buff.Length;
                string ntoc = "";
                for (i = 0; i < len; ++i)
                {
                    byte v = buff[(int)i];
                    // Applies the same alternating six-bit mask again, which restores the original
                    // chars.
                    v ^= (byte)(startxt[(int)i % 2] & 0x3F);
                    ntoc += ((char)v).ToString();
                }
                DeCrypted = ntoc;
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }




	    /// <summary>
	    /// Writes value in base baseChars.Length, most significant digit first. The do/while makes
	    /// 0 become "0", and with the 36 chars passed by CryptString, 31 becomes "V".
	    /// </summary>
	    public static string IntToString(int value, char[] baseChars)
        {
            string sRet = string.Empty;

            int l = baseChars.Length;

            do
            {
                sRet = baseChars[value % l] + sRet;

                value = value / l;
            }
            while (value > 0);

            return sRet;
        }

        /// <summary>
        /// Sends one request and records its reply in answer, data and phase. Nothing else waits on
        /// it; Update polls phase instead.
        /// </summary>
        IEnumerator GetRequest(string uri,string strdata=null,byte[] bindatas=null)
        {
            // inGR only flags overlapping requests in the log. A second request still proceeds and
            // shares answer and phase.
            if(inGR!=0) Debug.LogError("inGR!");
            inGR = 1;
            // A multipart POST is used only when both the text and the binary part are given;
            // otherwise the request is a plain GET of uri.
            if ((bindatas != null)&&(strdata!=null))
            {
                UnityWebRequest webRequest;
                WWWForm form = new WWWForm();
                form.AddField("datas", strdata);
                form.AddBinaryData("bindata", bindatas, "bindata", "multipart/form-data");
                using (webRequest = UnityWebRequest.Post(uri,form))
                {
                    // The timeout is in seconds. The GET branch sets none.
                    webRequest.timeout = 600;
                    // Request and wait for the desired page.
                    yield return webRequest.SendWebRequest();
                    answer = "err";
                    int len=webRequest.downloadHandler.text.Length;
                    string sres=webRequest.downloadHandler.text;
                    // A reply that is wrapped but fails to decode leaves answer holding whatever
                    // segments decoded, possibly "", rather than "err".
                    if ((len>2)&&(sres[0]=='!')&&(sres[len-1]=='?'))
                    {
                        DecryptString2(
                            sres.Substring(1,sres.Length-2),
                            ref answer);
                    }
                    // This increment is the signal Update waits for, such as 3→4 after a directory
                    // request.
                    phase++;
                }
                inGR = 0;
            }
            else
            {
                int reqtime=System.Environment.TickCount;
                using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
                {
                    // Request and wait for the desired page.
                    yield return webRequest.SendWebRequest();
                    answer = "err";
                    Debug.Log("reqtime: "+(System.Environment.TickCount-reqtime).ToString());
                    int len=webRequest.downloadHandler.text.Length;
                    string sres=webRequest.downloadHandler.text;
                    bool iscrypted=false;

                    if ((len>2)&&(sres[0]=='!')&&(sres[len-1]=='?'))
                    {
                        DecryptString2(
                            sres.Substring(1,sres.Length-2),
                            ref answer);
                        iscrypted=true;
                    }
                    // Only an unwrapped, successful GET fills data, so file contents arrive as raw
                    // bytes.
                    if(!iscrypted && webRequest.result==UnityWebRequest.Result.Success)
                        data=webRequest.downloadHandler.data;
                    phase++;
                }
                inGR = 0;
            }
        }

        /// <summary>
        /// Clears dis and requests the listing "d*owner". When the reply arrives at phase 4, Update
        /// fills dis from it.
        /// </summary>
        public int getdirectory(int owner)
        {
            dis=new List<diritem>();
            phase=3; 
            string ep=("d*"+owner.ToString());
            string ecp="";
            CryptString(ep,ref ecp,0);
            answer = "";
            // Encoded digits are only 0–9 and A–V, so they go into the query string unescaped.
            StartCoroutine(GetRequest(endpoint+"?r="+ecp));
            return 0;
        }

        /// <summary>
        /// Direct load by id. Phase moves from 1 to 2, Update ignores 2, and the caller polls phase
        /// and reads data.
        /// </summary>
        public int load(int owner,int id)
        {
            phase = 1;
            string ep=("l*"+owner.ToString()+"*"+id.ToString());
            string ecp="";
            CryptString(ep,ref ecp,0);
            answer = "";
            StartCoroutine(GetRequest(endpoint+"?r="+ecp));
            return 0;
        }

        private string pleaseloadfile;
        /// <summary>
        /// Stores the name and fetches the directory. Update then resolves the full path to an id
        /// in phase 4 and issues the load.
        /// </summary>
        public int load(int owner,string name)
        {
            pleaseloadfile=name;
            curowner=owner;
            getdirectory(owner);
            return 0;
        }

        /// <summary>
        /// On an "*OKI" reply, case 12 in Update refetches the directory.
        /// </summary>
        public int delete(int owner,int fileid)
        {
            curowner=owner;
            phase=11; 
            string ep=("D*"+owner.ToString()+"*"+fileid.ToString());
            string ecp="";
            CryptString(ep,ref ecp,0);
            answer = "";
            StartCoroutine(GetRequest(endpoint+"?r="+ecp));
            return 0;            
        }

        /// <summary>
        /// Owner and id travel encoded in the datas field, and the new name is sent unencoded as
        /// the binary part.
        /// </summary>
        public int rename(int owner,int fileid,string newname)
        {
            curowner=owner;
            phase=9; 
            string ep=("r*"+owner.ToString()+"*"+fileid.ToString());
            string ecp="";
            CryptString(ep,ref ecp,0);
            answer = "";
            byte[] bns=System.Text.Encoding.Unicode.GetBytes(newname);
            
            // swap UTF-16 bytes to big-endian order
            for(int i=0;i<bns.Length;i+=2)
            {
                byte v=bns[i];bns[i]=bns[i+1];bns[i+1]=v;
            }
            StartCoroutine(GetRequest(endpoint,ecp,bns));
            return 0;            
        }

        /// <summary>
        /// A pending save, consumed by Update once the directory listing arrives.
        /// </summary>
        private byte[] pleasesavefiledatas;
        private string pleasesavefile;
        private int pleasesavefilestat;
        private int curowner;
        /// <summary>
        /// Every save first lists the directory. If bit 0 of stat is set, Update stops after that
        /// listing without creating or uploading.
        /// </summary>
        public int save(int owner,string name,byte[] datas,int stat=0)
        {
            pleasesavefiledatas=datas;
            pleasesavefile=name;
            pleasesavefilestat=stat;
            curowner=owner;
            getdirectory(owner);

            return 0;
        }


        /// <summary>
        /// Parses a listing into dis, then gives each entry its slash-joined path.
        /// </summary>
        void filldir(string s)
        {
            int i;
            dis=new List<diritem>();
            // Records are separated by \x01, and their fields by \x02: id, stat, parent, creation
            // date, length, name.
            string[] ssp=s.Split("\x01");
            foreach(string sspi in ssp)
            {
                string[] sspi2=sspi.Split("\x02");
                diritem di=new diritem();
                // Records whose id, stat or parent don't parse are skipped, which includes the
                // empty record left by a trailing separator.
                if(int.TryParse(sspi2[0], out di.id)==false) continue;
                if(int.TryParse(sspi2[1], out di.stat)==false) continue;
                if(int.TryParse(sspi2[2], out di.parent)==false) continue;
                di.creationdate=sspi2[3];
                // The name is decoded only when the length parses; otherwise shortname stays null.
                if(uint.TryParse(sspi2[4], out di.len))
                {
                    string[] nom=sspi2[5].Split("\x03"); di.shortname="";
                    // Name tokens are decimal numbers taken in pairs, high byte then low byte,
                    // each pair forming one UTF-16 char. For example, "0","65" gives 'A'. A lone
                    // last token is ignored, and an unparsable token counts as 0.
                    for(i=0;i<nom.Length-1;i+=2) 
                    {
                        uint t, t2;
                        uint.TryParse(nom[i], out t);
                        uint.TryParse(nom[i+1], out t2);
                        di.shortname+=((char)((t2|(t<<8))&0xFFFF)).ToString();
                    }
                }
                dis.Add(di);
            }

            for(i=0;i<dis.Count;i++)
            {
                // diritem is a struct, so it is copied, changed and written back; assigning to
                // dis[i].fullname directly is not possible.
                diritem di=dis[i]; di.fullname=dis[i].shortname; dis[i]=di;
                int did=dis[i].parent;
                // Walks up the parents until an id of 0 or less, prefixing each ancestor's
                // shortname. Example: entry 7 "b" under 3, and entry 3 "a" under -1, gives "a/b".
                while(did>0)
                {
                    int j;
                    for(j=0;j<dis.Count;j++)
                    {
                        if(dis[j].id==did) break;
                    }
                    if(j<dis.Count)
                    {
                        did=dis[j].parent;
                        di=dis[i]; di.fullname=dis[j].shortname+"/"+dis[i].fullname; dis[i]=di;
                    }
                    else
                    {
                        // If a parent id is not in the listing, the path stays partial from that
                        // point.
                        Debug.LogError("error #9856");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the id of the first entry whose full path matches exactly, or -1.
        /// </summary>
        private int getidfromname(string name)
        {
            for(int i=0;i<dis.Count;i++)
            {
                if(name==dis[i].fullname) return dis[i].id;
            }
            return -1;
        }

        /// <summary>
        /// Returns "" for -1, null for an unknown id, and otherwise the full path.
        /// </summary>
        public string getnamefromid(int id)
        {
            string sret="";
            if(id!=-1)
            {
            int i;
            for(i=0;i<dis.Count;i++)
            {
                if(id==dis[i].id) break;
            }
            if(i==dis.Count) return null;
            sret=dis[i].fullname;
            }
            return sret;
        }
        /// <summary>
        /// Allows one create attempt per save. If the file is still missing after creation, the
        /// save is abandoned.
        /// </summary>
        private bool lastiscreatefile;
        /// <summary>
        /// Creates an empty entry at a slash path whose folders must already exist in dis. It walks
        /// from the root (parent -1) one folder at a time.
        /// </summary>
        private void createfile(string name,int owner,int stat)
        {
            int ps;
            int did=-1;
            int i;
            while((ps=name.IndexOf('/'))>=0)
            {
                for(i=0;i<dis.Count;i++)
                {
                    if(dis[i].parent==did)
                    {
                        if(dis[i].shortname==name.Substring(0,ps)) break;
                    }
                }
                // A missing folder sends no request, so phase stays at 4. Because Update sets
                // lastiscreatefile right after this call, the next frame ends the save.
                if(i==dis.Count)
                {
                    Debug.LogError("error #1848489");
                    return;
                }
                did=dis[i].id;
                name=name.Substring(ps+1);
            }
            for(i=0;i<dis.Count;i++)
            {
                if(dis[i].parent==did)
                {
                    if(dis[i].shortname==name) break;
                }
            }
            // A name that already exists under that folder is not created again.
            if(i!=dis.Count)
            {
                Debug.LogError("error #9915413");
                return;
            }

            phase=7; 
            // Sends "c*owner*parentid*stat", with the leaf name as big-endian UTF-16 bytes. The
            // reply brings Update to case 8.
            string ep=("c*"+owner.ToString()+"*"+did.ToString()+"*"+stat.ToString());
            string ecp="";
            CryptString(ep,ref ecp,0);
            answer = "";
            byte[] nl=System.Text.Encoding.Unicode.GetBytes(name);
            // swap UTF-16 bytes to big-endian order
            for(i=0;i<nl.Length;i+=2)
            {
                byte v=nl[i];nl[i]=nl[i+1];nl[i+1]=v;
            }
            StartCoroutine(GetRequest(endpoint,ecp,nl));
            phase=7; 
            answer = "";
        }


        // Update is called once per frame
        void Update()
        {
                // Runs once per completed request, according to the phase the request left.
                switch(phase)
                {
                        case 10:
                                phase = 0;
                                if ((answer.Length >= 4) && (answer.Substring(0, 4) == "*OKI"))
                                {
                                        this.getdirectory(this.curowner);
                                }

                                return;
                        case 8:
                                phase = 0;
                                if ((answer.Length >= 4) && (answer.Substring(0, 4) == "*OKI"))
                                {
                                        this.getdirectory(this.curowner);
                                }
                                else
                                {
                                        // A failed create drops the pending save.
                                        this.pleasesavefile = null;
                                }

                                return;
                        case 12:
                                phase = 0;
                                if ((answer.Length >= 4) && (answer.Substring(0, 4) == "*OKI"))
                                {
                                        this.getdirectory(this.curowner);
                                }

                                return;
                        // A completed directory listing falls through to the save, load or
                        // plain-listing handling below. A pending save is checked before a pending
                        // load.
                        case 4:
                                break;
                        case 9:
                        case 11:
                                return;
                        // Covers idle, in-flight odd phases, and 2 and 6, whose results need no
                        // follow-up.
                        default:
                                return;
                }

                if (this.pleasesavefile != null)
                {
                        if ((answer.Length >= 4) && (answer.Substring(0, 4) == "*OKI"))
                        {
                                // Drops the first five chars, "*OKI" and the separator after it.
                                this.filldir(answer.Substring(5));

                                if ((this.pleasesavefilestat & 0x00000001) != 0)
                                {
                                        this.phase = 0;
                                        this.pleasesavefile = null;
                                        return;
                                }

                                int fn = getidfromname(this.pleasesavefile);
                                // Ids below 1 count as not found. The first miss creates the file;
                                // case 8 then relists, which brings control back here with the
                                // file present.
                                if (fn < 1)
                                {
                                        if (lastiscreatefile)
                                        {
                                                lastiscreatefile = false; Debug.Log("error #882575");
                                                this.phase = 0;
                                                this.pleasesavefile = null;
                                        }
                                        else
                                        {
                                                createfile(this.pleasesavefile, this.curowner, this.pleasesavefilestat); lastiscreatefile = true;
                                        }
                                }
                                else
                                {
                                        // Uploads the bytes to the found id as "s*owner*id". Phase
                                        // ends at 6, which Update ignores.
                                        this.phase = 5;
                                        string ep = ("s*" + this.curowner.ToString() + "*" + fn.ToString());

                                        string ecp = "";
                                        this.CryptString(ep, ref ecp, 0);
                                        this.answer = "";

                                        StartCoroutine(GetRequest(endpoint, ecp, pleasesavefiledatas));
                                        this.pleasesavefile = null;
                                }

                                return;
                        }
                        else
                        {
                                // The pending save is kept here and only phase is reset.
                                Debug.Log("error #882575");
                                this.phase = 0;
                                return;
                        }
                }

                if (this.pleaseloadfile != null)
                {
                        if ((answer.Length >= 4) && (answer.Substring(0, 4) == "*OKI"))
                        {
                                this.filldir(answer.Substring(5));

                                int fn = getidfromname(this.pleaseloadfile);
                                if (fn > 0)
                                {
                                        // The load is issued by id; its bytes arrive in data at
                                        // phase 2.
                                        this.phase = 1;

                                        string ep = ("l*" + this.curowner.ToString() + "*" + fn.ToString());

                                        string ecp = "";
                                        this.CryptString(ep, ref ecp, 0);
                                        this.answer = "";

                                        StartCoroutine(GetRequest(endpoint + "?r=" + ecp));
                                }
                                else
                                {
                                        Debug.Log("error #456456"); this.phase = 0;
                                }
                        }
                        else
                        {
                                Debug.Log("error #872475"); this.phase = 0;
                        }

                        // The pending load is cleared whether or not the file was found.
                        pleaseloadfile = null;
                        return;
                }


                if ((answer.Length >= 4) && (answer.Substring(0, 4) == "*OKI"))
                {
                        this.filldir(answer.Substring(5));
                }

                // Back to idle, so the next Update returns at once.
                this.phase = 0;
        }

        /// <summary>
        /// Nonzero while GetRequest is between sending and receiving.
        /// </summary>
        int inGR;
        /// <summary>
        /// Directory entries from the last listing, used for path-to-id lookups.
        /// </summary>
        public List<diritem> dis = new List<diritem>();
        public struct diritem
        {
            public int id;
            public int stat;
            /// <summary>
            /// Id of the containing entry. A value of 0 or less marks the top level, and createfile
            /// uses -1 for it.
            /// </summary>
            public int parent;
            public uint len;
            public string shortname;
            public string fullname;
            public string creationdate;
            public TreeViewItem tvi;
        }
}
