/*
 * Keeps the state and helpers of the asi class: numeric codes, drawing pens and brushes, the
 * object list with its unmanaged data blocks, groups, selection and mouse state, and two engine
 * channels (plain and "_e") with their own counters. Messages to the engine are built as small
 * fixed-layout packets and staged in static byte arrays whose read positions are reset to 0 on
 * each write. Symbols are stored once each by upper-cased name in asisymbols. Saving builds a byte
 * buffer through push: a file header, then per object its group index, its raw data block and the
 * matching text lines taken from txt.
 */
using RuntimeInspectorNamespace;
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.VectorGraphics;
using UnityEngine.UIElements;

namespace lorvenor{
    public partial class asi{

        public asiproperties AP;

        uint dwLastRun = 0;
         int speed = 0;

        /// <summary>
        /// Outgoing buffers for the main channel, the "_e" channel and a fast "_e" channel; every
        /// write below sets the array and resets its paired position field to 0.
        /// </summary>
        public static byte[] toyengine = null;
        public static int toyenginepos = 0;
        public static byte[] toyengine_e = null;
        public static int toyenginepos_e = 0;
        public static byte[] toyenginefast_e = null;
        public static int toyenginefastpos_e = 0;
        public static byte[] fromyengine = null;
        public static int fromyenginepos = 0;
        public static byte[] fromyengine_e = null;
        public static int fromyenginepos_e = 0;

        /// <summary>
        /// Bounds shared by all instances; resetminmax clears all four to 0 together.
        /// </summary>
        private static int minx;
        private static int miny;
        private static int maxx;
        private static int maxy;

        bool bStop = false;

        public const int MAXASIOBJECT = 10000;
        public const int MAXACTIONZONES = 128;
        public const int MAXFUTUREVALUES = 64;      //long term value return for simulation  (for future cycles)
        public const int MAXCONNEXIONS = 128;
        public const int MAXCONNEXIONAGREGA = 8192;
        public const int MAXMATRIXAGREGA = 8192;

        public const int ASI_TECHNOLOGY_PNEU = 1;
        public const int ASI_TECHNOLOGY_ELEC = 2;
        public const int ASI_TECHNOLOGY_HYDR = 3;
        public const int ASI_TECHNOLOGY_MEC = 4;

        public const UInt32 ASIGRIDX = 10;
        public const UInt32 ASIGRIDY = 10;

        public const int MAXREMLEN = 512;
        public const int MAXVARLEN = 512;

        public const int MAXCONTACT = 32;
        //orientation
        public const uint ASI_ROTATION_0 = 0x00;
        /// <summary>
        /// Rotation codes fit in the two low bits kept by ASI_ROTATION_MASK, so 0, 90, 180 and 270
        /// map to 0 to 3.
        /// </summary>
        public const uint ASI_ROTATION_90 = 0x01;
        public const uint ASI_ROTATION_180 = 0x02;
        public const uint ASI_ROTATION_270 = 0x03;
        public const uint ASI_ROTATION_240 = 0x03;

        public const uint ASI_ROTATION_MASK = 0x03;
        //scale
        public const int ASI_SCALE_ONE = 0x00;
        /// <summary>
        /// Position and mask pairs for 8-bit scale fields: with POS 3 and MASK 0xff the X field
        /// spans bits 3 to 10, and the Y field starts at bit 11, just after it.
        /// </summary>
        public const int ASI_SCALE_MINUSONE = -64;
        public const int ASI_SCALEX_POS = 3;
        public const int ASI_SCALEX_MASK = 0x0ff;
        public const int ASI_SCALEY_POS = 11;
        public const uint ASI_SCALEY_MASK = 0x0ff;

        /// <summary>
        /// Bit 19, value 0x80000, lies above the Y scale field, which ends at bit 18.
        /// </summary>
        public const uint ASI_DISPLAY_REF = 1 << 19;



        /// <summary>
        /// Kinds of matrix entry; the values run from 0 to 9 with no gaps.
        /// </summary>
        public const int ASI_MATRIX_NOTHING = 0;
        public const int ASI_MATRIX_WRITE = 1;
        public const int ASI_MATRIX_CONNECT = 2;
        public const int ASI_MATRIX_BLOCK = 3;
        public const int ASI_MATRIX_10WRITE = 4;
        public const int ASI_MATRIX_WRITE3803P = 5;
        public const int ASI_MATRIX_WRITEAC = 6;
        public const int ASI_MATRIX_PULDOWN = 7;
        public const int ASI_MATRIX_POWERWRITE = 8;
        public const int ASI_MATRIX_VCONNECT = 9;


        public const int ASI_DDRIVE_PNONE = 0;
        public const int ASI_DDRIVE_PSPRING = 1;
        public const int ASI_DDRIVE_PLEVER = 2;
        public const int ASI_DDRIVE_PELEC = 3;

        public const int ASI_DDRIVE_NONE = 0;
        public const int ASI_DDRIVE_SPRING = 1;
        public const int ASI_DDRIVE_PUSHBUTTON = 2;
        public const int ASI_DDRIVE_PNEU = 3;
        public const int ASI_DDRIVE_ELEC = 4;
        public const int ASI_DDRIVE_MSENSOR = 5;
        public const int ASI_DDRIVE_HYDR = 6;
        public const int ASI_DDRIVE_NOTPNEU = 7;
        public const int ASI_DDRIVE_ELECPNEU = 8;
        public const int ASI_DDRIVE_ELECNOTPNEU = 9;
        public const int ASI_DDRIVE_BUTTON = 10;
        public const int ASI_DDRIVE_PNEUELEC = 11;
        public const int ASI_DDRIVE_ELECDIRECTPLUG = 12;
        public const int ASI_DDRIVE_HYDRELEC = 13;
        public const int ASI_DDRIVE_MSENSOR2 = 14;
        public const int ASI_DDRIVE_MSENSOR3 = 15;
        public const int ASI_DDRIVE_MSENSOR4 = 16;
        public const int ASI_DDRIVE_LEVER = 17;
        public const int ASI_DDRIVE_SPRINGADJ = 18;
        public const int ASI_DDRIVE_PUSHBUTTON2 = 19;



        /// <summary>
        /// Valve layouts, numbered 0 to 8.
        /// </summary>
        public const int ASI_VALVE_3CON2POS = 0;
        public const int ASI_VALVE_3CON3POS = 1;
        public const int ASI_VALVE_2CON2POS = 2;
        public const int ASI_VALVE_4CON2POS = 3;
        public const int ASI_VALVE_4CON3POS = 4;
        public const int ASI_VALVE_5CON2POS = 5;
        public const int ASI_VALVE_5CON3POS = 6;
        public const int ASI_VALVE_6CON3POS = 7;
        public const int ASI_VALVE_5CON4POS = 8;

        public const int ASI_OBJPARAM_SPEED = 100;


        public bool runing = false;
        uint unic = 0;
        uint unic_e = 0;

        public int ydynmodifrequired = 0;
        int yphase = 0;
        int yenginepipe = 0;
        int gmatsizeyengine = 0;
        double gesyengine = 0;

        public int ydynmodifrequired_e = 0;
        int yphase_e = 0;
        public int gmatsizeyengine_e = 0;
        public double gesyengine_e = 0;

        /// <summary>
        /// save writes the signature's 16 characters, then one zero byte, then this version as 4
        /// bytes.
        /// </summary>
        public const uint AUTOMSIMFILEVERSION = 0x7002;
        public const string AUTOMSIMFILESIGN = "ASOAUTOMGEN7FILE";

        /// <summary>
        /// Indexed by object number; save reads asiobjs, acodata and acodatasize with the same
        /// index n, so the three lists must stay aligned.
        /// </summary>
        public List<asiobj> asiobjs = new List<asiobj>();




        private uint nmatrixagrega = 0;
        private uint nconnexionagrega = 0;

        public bool xengine=false;


        private double ASIAC;
        private int lastwrite = 0;


        /// <summary>
        /// Byte count of each unmanaged block in acodata at the same index; saveoneobject copies
        /// exactly this many bytes.
        /// </summary>
        public List<uint> acodatasize = new List<uint>();
        public List<IntPtr> acodata = new List<IntPtr>();            //those handle to memory are for item return value from dll functions. liberated at the end of grid

        private uint nobjects = 0;

        /// <summary>
        /// Each inner list holds object numbers; getobjectgroup scans the groups in order and
        /// returns the first one that contains the object.
        /// </summary>
        private List<List<uint>> grouplist = new List<List<uint>>();             //groups are constructed from the appearance of IDs

        private uint[] unics = new uint[MAXASIOBJECT + 1];
        private uint[] unics_e = new uint[MAXASIOBJECT + 1];

        public gdiobj staticpen = new gdiobj(1, Color.black);
        public gdiobj mobilepen = new gdiobj(1, Color.blue);
        public gdiobj connexionpen = new gdiobj(1, Color.grey);
        public gdiobj truepen = new gdiobj(1, Color.red);       //matrix 
        public gdiobj falsepen = new gdiobj(1, Color.blue);       //matrix 

        public gdiobj unknowpen = new gdiobj(1, new Color32(128, 128, 128, 255));



        public gdiobj connexionpneupen = new gdiobj(1, new Color32(0xff, 0, 0xff, 0xff));
        public gdiobj connexionelecpen = new gdiobj(1, new Color32(0, 0x80, 0, 0xff));
        public gdiobj connexionhydrpen = new gdiobj(1, new Color32(128, 128, 0, 0xff));
        public gdiobj connexionsfcapen = new gdiobj(1, new Color32(0xff, 0, 0, 0xff));
        public gdiobj connexionsfcdpen = new gdiobj(1, new Color32(0xff, 0, 0, 0xff));
        public gdiobj connexionsfcpen = new gdiobj(1, new Color32(0xff, 0xff, 0, 0xff));
        public gdiobj connexionalpen = new gdiobj(1, new Color32(0xff, 0xff, 0xff, 0xff));
        public gdiobj connexionaqpen = new gdiobj(1, new Color32(0xff, 0, 0xff, 0xff));


        /// <summary>
        /// Brushes are built with 2 as the first argument where pens use 1, and they take a packed
        /// 32-bit colour instead of a Color.
        /// </summary>
        public gdiobj NULL_BRUSH = new gdiobj(2, 0);
        public gdiobj WHITE_BRUSH = new gdiobj(2, 0xffffffff);
        public gdiobj BLACK_BRUSH = new gdiobj(2, 0xff000000);


        Dictionary<ulong, asimatrixitem> asimatrix = new Dictionary<ulong, asimatrixitem>();
        List<asimatrixconnexion> asimatrixconnexions = new List<asimatrixconnexion>();

        double[] ASI3803PL = new double[3];  ///anti scocking time:

        private ulong[] matrixagrega = new ulong[MAXMATRIXAGREGA];
        private uint[] connexionagrega = new uint[MAXCONNEXIONAGREGA];


        uint[] addedobjects = new uint[MAXASIOBJECT];




        uint[] selectedobject = new uint[MAXASIOBJECT];

        List<int> asn=new List<int>();                   //not serialized
        List<int> asr= new List<int>();           //not serialized
        List<string> atxt=new List<string>();            //not serialized
        List<string> txt = new List<string>();

        /// <summary>
        /// Pairs each library file name with the class used for objects of that kind.
        /// </summary>
        private libasiobj[] libasiobjs = {
          new libasiobj("contact.aco",typeof(asi_contact)),
          new libasiobj("coil.aco",typeof(asi_coil)),
          new libasiobj("alim24v.aco",typeof(asi_alim24v)),
          new libasiobj("alim0v.aco",typeof(asi_alim0v)),
          new libasiobj("ehlink.aco",typeof(asi_linkhelec)),
          new libasiobj("evlink.aco",typeof(asi_linkvelec)),
          new libasiobj("alimhydr.aco",typeof(asi_alimhydr)),
          new libasiobj("exhausthydr.aco",typeof(asi_alimexhydr)),
          new libasiobj("hlinkh.aco",typeof(asi_linkhhydr)),
          new libasiobj("vlinkh.aco",typeof(asi_linkvhydr)),
          new libasiobj("cylinderhydr.aco",typeof(asi_cylhydr)),
          new libasiobj("valvehydr.aco",typeof(asi_valvehydr)),
          new libasiobj("mot.aco",typeof(asi_mot)),
          new libasiobj("static.aco",typeof(asi_dummy)),
          new libasiobj("aliml1.aco",typeof(asi_aliml1)),
          new libasiobj("aliml2.aco",typeof(asi_aliml2)),
          new libasiobj("aliml3.aco",typeof(asi_aliml3)),
    };


        /// <summary>
        /// Five parallel lists: entry i of each list gives the endpoints and colour of the same
        /// vertical link.
        /// </summary>
        private List<int> _pleasedrawvlinkx1 = new List<int>();
        private List<int> _pleasedrawvlinky1 = new List<int>();
        private List<int> _pleasedrawvlinkx2 = new List<int>();
        private List<int> _pleasedrawvlinky2 = new List<int>();
        private List<uint> _pleasedrawvlinkcolor = new List<uint>();


        private double EPSILON = 0.1;
        private float fscale = 1f;

        /// <summary>
        /// These indices start at -1, below any valid object or zone index.
        /// </summary>
        private int  clickedobject = -1;
        private int clickedzone = -1;
        private int rclickedobject = -1;
        private int rclickedzone = -1;
        private int inspectedobjnum = -1;

        public Material highlightmaterial;
        public Material regularmaterial;

        private int eventobject;

        private static uint ncontacts;
        private static uint cco;
        private static int stat;
        private static double savei;
        private static double savev0;

        private object inspectedobj;
        private bool moving;
        private bool selecting;
        private bool LASTLDOWN;
        private bool LASTRDOWN;
        private int MOUSEXLDOWN;
        private int MOUSEYLDOWN;
        private draw2d curd2d;
        private int gpleaseredraw;
        private double MOVEX;
        private double MOVEY;
        private bool modified;

        private uint drawpenstyle;
        private uint drawpencolor = 0xff808000;
        private uint drawbrushcolor = 0xff808000;
        private uint drawtextcolor = 0xff000000;
        private float dx;
        private float dy;
        private int gx;
        private int gy;
        private const float defaultthickness = 0.005f;
        private const uint DEFFONTSIZE = 8;
        private float fontsize = 120f;
        private uint arcdirection;


        /// <summary>
        /// Both engine channels get the same initial state: phase 0, size and counter fields 0, and
        /// the same start value for unic.
        /// </summary>
        public asi()
        {
            ydynmodifrequired = 0;
            unic = 0x12345678;
            yphase = 0;
            gesyengine = 0;
            gmatsizeyengine = 0;
            ydynmodifrequired_e = 0;
            unic_e = 0x12345678;
            yphase_e = 0;
            gesyengine_e = 0;
            gmatsizeyengine_e = 0;
        }

        /// <summary>
        /// Copies characters up to the first zero char, so {'A','B','\0','C'} gives "AB"; an array
        /// with no zero char runs past its end and throws IndexOutOfRangeException.
        /// </summary>
        public static string tostr(char[] ca)
        {
            string result = "";
            int i = 0;
            while (ca[i] != 0)
            {
                result += ca[i++].ToString();
            }
            return result;
        }

        /// <summary>
        /// The whole array b is the message. A non-null toyengine means an earlier message has not
        /// been taken yet; that is logged, and then the message is replaced.
        /// </summary>
        private void writepipeclient(uint len, byte[] b)
        {
            if (toyengine != null)
            {
                Debug.LogError("writepipeclient error#1");
            }
            toyengine = b;
            toyenginepos = 0;
        }

        /// <summary>
        /// Same as writepipeclient, for the "_e" channel.
        /// </summary>
        private void writepipeclient_e(uint len, byte[] b)
        {
            if (toyengine_e != null)
            {
                Debug.LogError("writepipeclient_e error#1");
            }
            toyengine_e = b;
            toyenginepos_e = 0;
        }

        /// <summary>
        /// Unlike the other two writers, this one appends b to any pending bytes, so several fast
        /// messages queue in call order. The position goes back to 0 so that reading starts at the
        /// oldest bytes.
        /// </summary>
        private void writepipeclientfast_e(uint len, byte[] b)
        {
            if (toyenginefast_e != null)
            {
                b = toyenginefast_e.Concat(b).ToArray();
            }
            toyenginefast_e = b;
            toyenginefastpos_e = 0;
        }

        /// <summary>
        /// Packet layout, in BitConverter's byte order: command at offset 0, total length 12 at
        /// offset 4, and 1 at offset 8. The one-parameter form writes 2 there instead.
        /// </summary>
        private int sendycmd(uint cmd)
        {
            byte[] packet = new byte[12];
            Array.Copy(BitConverter.GetBytes(cmd), 0, packet, 0, 4);
            Array.Copy(BitConverter.GetBytes(12u), 0, packet, 4, 4);
            Array.Copy(BitConverter.GetBytes(1u), 0, packet, 8, 4);
            writepipeclient(12, packet);
            return 0;
        }

        private int sendycmd_e(uint cmd)
        {
            byte[] packet = new byte[12];
            Array.Copy(BitConverter.GetBytes(cmd), 0, packet, 0, 4);
            Array.Copy(BitConverter.GetBytes(12u), 0, packet, 4, 4);
            Array.Copy(BitConverter.GetBytes(1u), 0, packet, 8, 4);
            writepipeclient_e(12, packet);
            return 0;
        }

        /// <summary>
        /// Same header as sendycmd but 16 bytes long, with 2 at offset 8 and the parameter at
        /// offset 12.
        /// </summary>
        private int sendycmd1param(uint cmd, int param)
        {
            byte[] packet = new byte[16];
            Array.Copy(BitConverter.GetBytes(cmd), 0, packet, 0, 4);
            Array.Copy(BitConverter.GetBytes(16u), 0, packet, 4, 4);
            Array.Copy(BitConverter.GetBytes(2u), 0, packet, 8, 4);
            Array.Copy(BitConverter.GetBytes(param), 0, packet, 12, 4);
            writepipeclient(16, packet);
            return 0;
        }

        private int sendycmd1param_e(uint cmd, int param)
        {
            byte[] packet = new byte[16];
            Array.Copy(BitConverter.GetBytes(cmd), 0, packet, 0, 4);
            Array.Copy(BitConverter.GetBytes(16u), 0, packet, 4, 4);
            Array.Copy(BitConverter.GetBytes(2u), 0, packet, 8, 4);
            Array.Copy(BitConverter.GetBytes(param), 0, packet, 12, 4);
            writepipeclient_e(16, packet);
            return 0;
        }

        /// <summary>
        /// Queues command 0x1111BBFF on the main channel and sets the phase back to 0.
        /// </summary>
        private void uninityengine()
        {
            sendycmd(0x1111BBFF);
            yphase = 0;
        }

        /// <summary>
        /// Same as uninityengine, for the "_e" channel.
        /// </summary>
        private void uninityengine_e()
        {
            sendycmd_e(0x1111BBFF);
            yphase_e = 0;
        }

        /// <summary>
        /// Each explicit decimal-to-int cast truncates toward zero, so 3.7 gives 3 and -2.5 gives
        /// -2. A value outside the int range throws OverflowException.
        /// </summary>
        public static void SetRect(ref Rect r, decimal v1, decimal v2, decimal v3, decimal v4)
        {
            r.left = (int)v1;
            r.top = (int)v2;
            r.right = (int)v3;
            r.bottom = (int)v4;
        }

        /// <summary>
        /// Red goes in the low byte: RGB(0x12, 0x34, 0x56) gives 0x563412. Inputs above 255 spill
        /// into the next component's bits.
        /// </summary>
        public static uint RGB(uint r, uint g, uint b)
        {
            return r | (g << 8) | (b << 16);
        }

        public static void resetminmax()
        {
            minx = miny = maxx = maxy = 0;
        }

        /// <summary>
        /// An out-of-range pos returns 0, which looks the same as a symbol whose stored value is 0.
        /// </summary>
        public static int ReadASISymbol(uint pos)
        {
            if (pos >= asisymbols.Count)
                return 0;
            return asisymbols[(int)pos].val;
        }

        /// <summary>
        /// Matching ignores case because the name is upper-cased and WriteASISymbol stores
        /// upper-cased names. On a miss, Exist becomes false and pos keeps its incoming value.
        /// </summary>
        public static int ReadASISymbol(char[] symbol, ref bool Exist, ref uint pos)
        {
            uint count = (uint)asisymbols.Count;
            string name = asiproperties.cstos(symbol).ToUpper();
            for (uint i = 0; i < count; i++)
            {
                asisymbol item = asisymbols[(int)i];
                if (item.symbol == name)
                {
                    Exist = true;
                    pos = i;
                    return item.val;
                }
            }
            Exist = false;
            return 0;
        }

        /// <summary>
        /// Updates the first symbol with the same upper-cased name, or appends a new one, so
        /// positions that ReadASISymbol already returned stay valid.
        /// </summary>
        public static void WriteASISymbol(char[] symbol, int val)
        {
            uint count = (uint)asisymbols.Count;
            string name = asiproperties.cstos(symbol).ToUpper();
            for (uint i = 0; i < count; i++)
            {
                asisymbol item = asisymbols[(int)i];
                if (item.symbol == name)
                {
                    item.val = val;
                    // The item is written back to the list so the change holds even if asisymbol
                    // is a value type, because a List indexer returns a copy of a struct.
                    asisymbols[(int)i] = item;
                    return;
                }
            }
            asisymbol newsymbol = new asisymbol();
            newsymbol.symbol = name;
            newsymbol.val = val;
            asisymbols.Add(newsymbol);
        }

        /// <summary>
        /// Replaces the first txt line that starts with key, compared ordinally. With key
        /// "//ASIHEADER:NOBJECTS=" and szVal "12", that line becomes "//ASIHEADER:NOBJECTS=12". If
        /// no line matches, nothing is added and the result is false.
        /// </summary>
        private bool setvalue(string key, string szVal)
        {
            for (int i = 0; i < txt.Count; i++)
            {
                if (txt[i].StartsWith(key, StringComparison.Ordinal))
                {
                    txt[i] = key + szVal;
                    return true;
                }
            }
            return false;
        }

        private bool setintvalue(string key, int n)
        {
            return setvalue(key, n.ToString());
        }

        /// <summary>
        /// Returns true when no header line was found, and false when the line was updated.
        /// </summary>
        private bool SetObjectNumber(uint n)
        {
            if (!setintvalue("//ASIHEADER:NOBJECTS=", (int)n))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the group index and sets pos to the object's place inside that group. For an
        /// object in no group it returns -1 and leaves pos unchanged.
        /// </summary>
        private int getobjectgroup(uint _object, ref uint pos)
        {
            uint groupcount = (uint)grouplist.Count;
            for (uint g = 0; g < groupcount; g++)
            {
                List<uint> group = grouplist[(int)g];
                uint membercount = (uint)group.Count;
                for (uint m = 0; m < membercount; m++)
                {
                    if (group[(int)m] == _object)
                    {
                        pos = m;
                        return (int)g;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Stops and returns false at the first object that fails. Grouped objects are set more
        /// than once, because each member also pushes the same value to its group.
        /// </summary>
        private bool SelectAllObjects(int select)
        {
            int count = GetObjectNumber();
            for (int i = 0; i < count; i++)
            {
                if (!SelectThisObject((uint)i, select, true))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Property 2 holds the selection flag that IsSelectedObject reads. The linked object's
        /// first child gets the highlight material when select is nonzero.
        /// </summary>
        private bool SelectThisObject(uint num, int select, bool selectgroupobject = true)
        {
            asiobjs[(int)num].setproperties___(2, select);
            if (asiobjs[(int)num].linkedo != null)
            {
                asiobjs[(int)num].linkedo.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = select == 0 ? regularmaterial : highlightmaterial;
            }
            if (selectgroupobject)
            {
                uint pos = 0;
                int group = getobjectgroup(num, ref pos);
                if (group != -1)
                {
                    List<uint> members = grouplist[group];
                    uint count = (uint)members.Count;
                    for (uint i = 0; i < count; i++)
                    {
                        uint member = members[(int)i];
                        if (num != member)
                            SelectThisObject(member, select, false);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Properties 4, 5 and 6 hold rotation, x and y. The shown code always returns true.
        /// </summary>
        public bool SetObjectPos(uint _object, int x, int y, int rotation)
        {
            asiobjs[(int)_object].setproperties___(4, rotation);
            asiobjs[(int)_object].setproperties___(5, x);
            asiobjs[(int)_object].setproperties___(6, y);
            return true;
        }

        /// <summary>
        /// A zero result from getproperties___ counts as not selected. The cast unboxes, so the
        /// property must come back as a boxed uint.
        /// </summary>
        private bool IsSelectedObject(uint num)
        {
            object selected = 0;
            if (asiobjs[(int)num].getproperties___(2, ref selected) == 0)
                return false;
            if ((uint)selected == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Appends the bytes of o to b and creates b when it is null. Each call resizes, and so
        /// copies, the array. Types other than uint, int, string and byte add nothing.
        /// </summary>
        private void push(ref byte[] b, object o)
        {
            Type type = o.GetType();
            if (type == typeof(uint))
            {
                int size = 4;
                if (b == null)
                    b = new byte[size];
                else
                    Array.Resize(ref b, b.Length + size);
                Array.Copy(BitConverter.GetBytes((uint)o), 0, b, b.Length - size, size);
                return;
            }
            if (type == typeof(int))
            {
                int size = 4;
                if (b == null)
                    b = new byte[size];
                else
                    Array.Resize(ref b, b.Length + size);
                Array.Copy(BitConverter.GetBytes((int)o), 0, b, b.Length - size, size);
                return;
            }
            if (type == typeof(string))
            {
                string s = (string)o;
                // Strings are written one byte per char, keeping only the low 8 bits, with no
                // length and no terminator. Callers add separators such as "\n" themselves.
                int size = s.Length;
                if (b == null)
                    b = new byte[size];
                else
                    Array.Resize(ref b, b.Length + size);
                for (int i = 0; i < size; i++)
                    b[b.Length - size + i] = (byte)s[i];
                return;
            }
            if (type == typeof(byte))
            {
                int size = 1;
                if (b == null)
                    b = new byte[size];
                else
                    Array.Resize(ref b, b.Length + size);
                // GetBytes on a short yields two bytes, and only the first is copied; on a
                // little-endian machine that byte is the value itself.
                Array.Copy(BitConverter.GetBytes((short)(byte)o), 0, b, b.Length - size, size);
            }
        }

        /// <summary>
        /// The header is the 16-byte signature, a zero byte and a 4-byte version, 21 bytes in all;
        /// objects follow in index order. Returns null as soon as any object cannot be written.
        /// </summary>
        public byte[] save()
        {
            byte[] buffer = null;
            uint version = AUTOMSIMFILEVERSION;
            push(ref buffer, AUTOMSIMFILESIGN);
            push(ref buffer, (byte)0);
            push(ref buffer, version);
            int count = GetObjectNumber();
            for (int i = 0; i < count; i++)
            {
                if (!saveoneobject(ref buffer, i))
                    return null;
            }
            return buffer;
        }

        /// <summary>
        /// Writes the group index (-1 when ungrouped), the data size and the raw unmanaged block,
        /// then a 4-byte text length and the object's text lines.
        /// </summary>
        private bool saveoneobject(ref byte[] b, int n)
        {
            uint pos = 0;
            int group = getobjectgroup((uint)n, ref pos);
            push(ref b, group);
            push(ref b, acodatasize[n]);
            Array.Resize(ref b, b.Length + (int)acodatasize[n]);
            // Called on the object just before its block is copied out of acodata.
            asiobjs[n].validatedata___(true);
            Marshal.Copy(acodata[n], b, b.Length - (int)acodatasize[n], (int)acodatasize[n]);

            // Lines are matched exactly, so the marker for object 1 does not match the one for
            // object 10. The search stops once both markers are found.
            string beginmark = "//ASIITEM:BEGINOBJECT___" + n.ToString();
            string endmark = "//ASIITEM:ENDOBJECT___" + n.ToString();
            int beginline = -1;
            int endline = -1;
            for (int i = 0; i < txt.Count && (beginline == -1 || endline == -1); i++)
            {
                if (txt[i] == beginmark)
                    beginline = i;
                if (txt[i] == endmark)
                    endline = i;
            }
            if (endline == -1 || beginline == -1)
                return false;

            // Reserves a 4-byte slot for the text length. It is filled with sizepos for now and
            // overwritten after the lines are written.
            int sizepos = b.Length;
            push(ref b, sizepos);
            for (int i = beginline; i < endline + 1; i++)
            {
                push(ref b, txt[i]);
                push(ref b, "\n");
            }
            // Counts only the bytes after the slot. For object 0, the lines
            // "//ASIITEM:BEGINOBJECT___0" (25 chars) and "//ASIITEM:ENDOBJECT___0" (23 chars),
            // each followed by "\n", give 26 + 24 = 50.
            int textsize = b.Length - sizepos - 4;
            Array.Copy(BitConverter.GetBytes(textsize), 0, b, sizepos, 4);
            return true;
        }
    }
}
