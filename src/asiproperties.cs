/*
 * Builds and drives an editing panel for one placed component, choosing rows from a static
 * descriptor table by the component's runtime type and reading and writing the matching members of
 * its data object through reflection. Initialize snapshots each listed member, creates one UI row
 * per visible entry and sets up the picture dropdowns. UI callbacks then write edits straight into
 * the data returned by myasi.asiobjs[objnum].getD(), raise its pleaseredraw___ member and show
 * Validate and Cancel. Update runs every frame to handle Tab focus, refresh dropdown pictures and
 * apply deferred refreshes. Cancel writes the snapshot back; Validate keeps the edits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RuntimeInspectorNamespace;
using UnityEngine.EventSystems;
using static UnityEngine.UI.Dropdown;

public class asiproperties : MonoBehaviour
{
    /// <summary>
    /// Row kinds. _uint and _double get a numeric input, plus a slider when min and max are both
    /// set. _str gets a text input backed by a fixed-length char array, _bool a toggle, _separator
    /// only a heading, and _hidden no row at all. Hidden members are still snapshotted in
    /// Initialize and written back by restorevalues.
    /// </summary>
    public enum Fieldtype { _uint, _bool, _double, _str, _separator, _hidden};

    /// <summary>
    /// One descriptor row. An entry applies only when aclass equals the edited object's exact
    /// runtime type; its member is looked up by varname on the aclassD type, and label, kind and
    /// bounds drive how the row is built.
    /// </summary>
    public struct _afield
    {
        public Fieldtype type;
        public Type aclass;
        public Type aclassD;
        public string enlabel;
        public string varname;
        /// <summary>
        /// When set, min and max must be boxed doubles, because addfield and getfieldvalue unbox
        /// them with a (double) cast. The slider needs both bounds; clamping in getfieldvalue
        /// applies each bound on its own.
        /// </summary>
        public object min;
        public object max;
        /// <summary>
        /// Value read in Initialize. Because thefields is static, this snapshot lives in the shared
        /// table and is overwritten each time Initialize runs for an object of the same type.
        /// </summary>
        public object valuewhenstart;
    };

    /// <summary>
    /// Order matters. Initialize, onvaluechanged, onvaluechangedsld and updatefields all walk this
    /// array in order and count UI rows the same way, so a row's index is its position among the
    /// matching, non-hidden entries. The rod-diameter rule in onvaluechanged also needs pidia___ to
    /// sit directly before tidia___.
    /// </summary>
    public static _afield[] thefields = new _afield[]
    {
        new _afield ()
        {
            aclass = typeof (asi_alimhydr),
            aclassD = typeof (asi_alimhydr.datas),
            type = Fieldtype._separator,
            enlabel = "Physical properties"
        },

        new _afield ()
        {
            aclass = typeof (asi_alimhydr),
            aclassD = typeof (asi_alimhydr.datas),
            type = Fieldtype._double,
            enlabel = "Flow (l/min)",
            varname = "flow___",
            min = 0.0,
            max = 1000.0
        },

        new _afield ()
        {
            aclass = typeof (asi_alimhydr),
            aclassD = typeof (asi_alimhydr.datas),
            type = Fieldtype._double,
            enlabel = "Max pressure ([PU])",
            varname = "pression___",
            min = 0.01,
            max = 1000.0
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._hidden,
            varname = "model___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._hidden,
            varname = "amor___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._hidden,
            varname = "tige___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._hidden,
            varname = "btige___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._separator,
            enlabel = "Physical properties"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._uint,
            enlabel = "Storke (mm)",
            varname = "storke___",
            min = 1.0,
            max = 10000.0
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._uint,
            enlabel = "Piston diameter (mm)",
            varname = "pidia___",
            min = 1.0,
            max = 1000.0
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._uint,
            enlabel = "Rod diameter (mm)",
            varname = "tidia___",
            min = 1.0,
            max = 1000.0
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._uint,
            enlabel = "Load (N)",
            varname = "load___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._separator,
            enlabel = "Functional properties"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._double,
            enlabel = "Initial position (%)",
            varname = "initialpos___",
            min = 0.0,
            max = 100.0
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._str,
            enlabel = "Sensor mini symbol",
            varname = "capteurminisymbol___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._str,
            enlabel = "Sensor maxi symbol",
            varname = "capteurmaxisymbol___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._str,
            enlabel = "Rod position symbol",
            varname = "possymbol___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._separator,
            enlabel = "Documentary properties"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._bool,
            enlabel = "Hide infos",
            varname = "hidedetails___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._str,
            enlabel = "Designation",
            varname = "desi___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._str,
            enlabel = "Reference",
            varname = "ref___"
        },

        new _afield ()
        {
            aclass = typeof (asi_cylhydr),
            aclassD = typeof (asi_cylhydr.datas),
            type = Fieldtype._str,
            enlabel = "Supplier",
            varname = "fourni___"
        },


        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._hidden,
            varname = "model___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._hidden,
            varname = "valve1___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._hidden,
            varname = "valve2___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._hidden,
            varname = "valve3___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._hidden,
            varname = "valve4___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._hidden,
            varname = "drive1___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._hidden,
            varname = "drive2___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._hidden,
            varname = "driveb1___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._hidden,
            varname = "driveb2___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._separator,
            enlabel = "Functional properties"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._str,
            enlabel = "Symbol A1",
            varname = "drive1elecmecsymbol___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._str,
            enlabel = "Symbol A2",
            varname = "drive2elecmecsymbol___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._str,
            enlabel = "Symbol B1",
            varname = "driveb1elecmecsymbol___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._str,
            enlabel = "Symbol B2",
            varname = "driveb2elecmecsymbol___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._bool,
            enlabel = "Proportionnal",
            varname = "proportionnal___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._separator,
            enlabel = "Documentary properties"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._str,
            enlabel = "Designation",
            varname = "desi___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._str,
            enlabel = "Reference",
            varname = "ref___"
        },

        new _afield ()
        {
            aclass = typeof (asi_valvehydr),
            aclassD = typeof (asi_valvehydr.datas),
            type = Fieldtype._str,
            enlabel = "Supplier",
            varname = "fourni___"
        },

    };

    /// <summary>
    /// Static flag, true between onpointerenter and onpointerexit.
    /// </summary>
    public static bool overproperties = false;

    public GameObject validatebutton;
    public GameObject cancelbutton;

    public Dropdown   modeldropdown;
    public RawImage   selectedimg;
    /// <summary>
    /// Number of frames in the model picture strip and of options in modeldropdown; zero hides the
    /// model dropdown.
    /// </summary>
    private int       nmodel = 0;
    /// <summary>
    /// Last chosen model dropdown index. For valves it is the dropdown position, not the stored
    /// model value.
    /// </summary>
    private uint      model  = 0;
    private Texture2D modelbitmap;
    private lorvenor.asi myasi;
    private int       objnum;    //asi obj
    private System.Object     obj;       //data obj

    // model option

    bool pleaseupdate = false;


    /// <summary>
    /// The component being edited. Its runtime type name chooses the dialog branch and which table
    /// entries apply, and the picture handlers cast it to asi_valvehydr or asi_cylhydr.
    /// </summary>
    private System.Object asiobj;


    public RawImage   selectedimgtypepiston;
    bool pleaseupdatetypepiston = false;

    public RawImage   selectedimgtyperod;
    bool pleaseupdatetyperod = false;

    public RawImage   selectedimgtypeendrod;
    bool pleaseupdatetypeendrod = false;

    public RawImage selectedimgtypevalvemodel;
    bool pleaseupdatetypevalvemodel = false;

    /// <summary>
    /// Last proportionnal___ value seen by Update or Initialize; a difference makes Update rebuild
    /// the four drive dropdowns.
    /// </summary>
    int lastvalveprop = 0;

    public RawImage [] selectedimgtypevalve;
    /// <summary>
    /// Number of frames in the valve-type strips and of options in the four valve-type dropdowns.
    /// Update sets it from the valve model each frame, and the valve-type handlers use it for their
    /// frame math.
    /// </summary>
    int nvalvetype = 8;
    bool pleaseupdatetypevalve1 = false;
    private bool pleaseupdatetypevalve2 = false;
    private bool pleaseupdatetypevalve3 = false;
    private bool pleaseupdatetypevalve4 = false;

    public RawImage[] selectedimgtypedrvvalve;
    bool pleaseupdatetypedrvvalvea1 = false;
    private bool pleaseupdatetypedrvvalvea2 = false;
    private bool pleaseupdatetypedrvvalveb1 = false;
    private bool pleaseupdatetypedrvvalveb2 = false;

    public GameObject cylinderdlg;
    public GameObject valvedlg;

    public Texture2D texturesetupcylinder;
    public Texture2D texturesetupvalve;

    public ScrollRect  SR;

    /// <summary>
    /// Frame countdown before clearmodified runs; Initialize sets it to 1.
    /// </summary>
    int pleaseclearmodified = 0;

    /// <summary>
    /// Vertical offset of the first row below the type-specific dialog: 250 for valves, 100 for
    /// cylinders and 0 otherwise.
    /// </summary>
    public  float      startfieldspos = 0.0f;

    public GameObject content;

    /// <summary>
    /// Row template. addfield needs its children to hold at least one InputField, Slider and Toggle
    /// and three Text components, using Text[1] as the label and Text[2] as the heading.
    /// </summary>
    public GameObject fieldmodel;

    public Texture2D typepistonbitmap;
    public Dropdown  typepistondd;

    public Texture2D typerodbitmap;
    public Dropdown  typeroddd;

    public Texture2D typeendrodbitmap;
    public Dropdown  typeendroddd;

    public Texture2D typevalvemodelbitmap;
    public Dropdown  typevalvemodeldd;

    /// <summary>
    /// One picture strip per valve family. Update indexes it with posvalvemodel values 0 to 4, so
    /// it needs at least five entries.
    /// </summary>
    public Texture2D[] typevalvebitmap;
    public Dropdown[]  typevalvedd;

    public Dropdown[]  typevalvedrvdd;
    public Texture2D   typedrvvalvebitmap;
    public Texture2D   typedrvvalvepropbitmap;

    public InputField[] valvedrvsymifs;

    public void onpointerenter ()
    {
        overproperties = true;
    }
    public void onpointerexit ()
    {
        overproperties = false;
    }
    // Use this for initialization
    void Start ()
    {
    }

    /// <summary>
    /// Set by slider edits. The next Update rewrites the input texts from the data through
    /// updatefields.
    /// </summary>
    bool pleaseupdatefields = false;
    bool modified = false;
    List<GameObject> fields = new List<GameObject> ();

    /// <summary>
    /// Runs four independent steps each frame: Tab navigation, a deferred field refresh, dropdown
    /// picture upkeep for the current component type, and the one-frame clearmodified countdown.
    /// </summary>
    private void Update ()
    {
        // Tab moves focus to the next row that has an active InputField, wrapping to the first
        // row. Separator and toggle rows return no InputField, because their input is deactivated
        // and GetComponentsInChildren skips inactive objects by default.
        if (Input.GetKeyDown (KeyCode.Tab))
        {
            for (int i=0; i<fields.Count; i++)
            {
                InputField[] IFS = fields[i].GetComponentsInChildren<InputField>();

                if (IFS.Length > 0)
                {
                    if (IFS[0].isFocused == true)
                    {
                        int j = i + 1;

                        if (j == fields.Count)
                        {
                            j = 0;
                        }
                        InputField[] IFS2 = fields[j].GetComponentsInChildren<InputField>();

                        // The search always ends, at worst back on the focused row itself, because
                        // that row is known to have an InputField.
                        while (IFS2.Length == 0)
                        {
                            j++;

                            if (j == fields.Count)
                            {
                                j = 0;
                            }
                            IFS2 = fields[j].GetComponentsInChildren<InputField>();
                        }
                        IFS2[0].ActivateInputField ();
                    }
                }
            }
        }

        // Slider edits only set this flag. Refreshing here, one frame later, copies the new values
        // into the input texts.
        if (pleaseupdatefields == true)
        {
            pleaseupdatefields = false;

            if (asiobj != null)
            {
                updatefields ();
            }
        }

        if (asiobj != null)
        {
            Type T = asiobj.GetType ();

            string objname = T.Name;

            int posvalvemodel;

            // The type name, not the type identity, selects the branch, so a subclass with a
            // different name gets none of this upkeep.
            switch (objname)
            {
                case "asi_valvehydr":
                    posvalvemodel = 0;

                    // Maps the stored valve model to an option count and a strip index. Example:
                    // model 3 gives 19 options from typevalvebitmap[2], and model 2 gives 8 from
                    // strip 0. A model outside 0 to 8 keeps the previous nvalvetype and uses strip
                    // 0.
                    switch (((asi_valvehydr)asiobj).D.model___)
                    {
                        case 0:
                            nvalvetype = 9;
                            posvalvemodel = 1;
                        break;

                        case 1:
                            nvalvetype = 9;
                            posvalvemodel = 1;
                        break;

                        case 2:
                            nvalvetype = 8;
                            break;

                        case 4:
                            nvalvetype = 19;
                            posvalvemodel = 2;
                        break;

                        case 3:
                            nvalvetype = 19;
                            posvalvemodel = 2;
                        break;

                        case 5:
                        nvalvetype = 11;
                            posvalvemodel = 3;
                        break;

                        case 6:
                            nvalvetype = 11;
                        posvalvemodel = 3;
                        break;

                        case 7:
                            nvalvetype = 8;
                            posvalvemodel = 4;
                        break;

                        case 8:
                            nvalvetype = 11;
                        posvalvemodel = 3;
                        break;
                    }

                    // When the flag is set, the four valve-type dropdowns are rebuilt with
                    // nvalvetype options from the strip for the current model. Their picture flags
                    // are raised so updatedd fills the list images again. This flag is the one
                    // updatedd keeps for the valve-model dropdown, which sets it back to true
                    // whenever that list is not open with its 9 items.
                    if (pleaseupdatetypevalvemodel == true)
                    {
                        initdd(typevalvedd[0], (int)((asi_valvehydr)asiobj).D.valve1___, nvalvetype, selectedimgtypevalve[0], typevalvebitmap[posvalvemodel]);
                        initdd(typevalvedd[1], (int)((asi_valvehydr)asiobj).D.valve2___, nvalvetype, selectedimgtypevalve[1], typevalvebitmap[posvalvemodel]);
                        initdd(typevalvedd[2], (int)((asi_valvehydr)asiobj).D.valve3___, nvalvetype, selectedimgtypevalve[2], typevalvebitmap[posvalvemodel]);
                        initdd(typevalvedd[3], (int)((asi_valvehydr)asiobj).D.valve4___, nvalvetype, selectedimgtypevalve[3], typevalvebitmap[posvalvemodel]);
                    
                        pleaseupdatetypevalve1 = true;
                        pleaseupdatetypevalve2 = true;
                        pleaseupdatetypevalve3 = true;
                        pleaseupdatetypevalve4 = true;
                    }

                    // Keeps selectedimg on frame model___ of the valve-model strip and fills that
                    // dropdown's list pictures when it is open.
                    updatedd(selectedimg, ((asi_valvehydr)asiobj).D.model___, typevalvemodeldd, 9, typevalvemodelbitmap, ref pleaseupdatetypevalvemodel);

                // Same upkeep for each valve-type dropdown, using the option count and strip
                // chosen above.
                updatedd (selectedimgtypevalve[0], ((asi_valvehydr)asiobj).D.valve1___, typevalvedd[0], nvalvetype, typevalvebitmap[posvalvemodel], ref pleaseupdatetypevalve1);
                updatedd(selectedimgtypevalve[1], ((asi_valvehydr)asiobj).D.valve2___, typevalvedd[1], nvalvetype, typevalvebitmap[posvalvemodel], ref pleaseupdatetypevalve2);
                updatedd(selectedimgtypevalve[2], ((asi_valvehydr)asiobj).D.valve3___, typevalvedd[2], nvalvetype, typevalvebitmap[posvalvemodel], ref pleaseupdatetypevalve3);
                updatedd(selectedimgtypevalve[3], ((asi_valvehydr)asiobj).D.valve4___, typevalvedd[3], nvalvetype, typevalvebitmap[posvalvemodel], ref pleaseupdatetypevalve4);

                    // When proportionnal___ changes, the drive dropdowns switch between 20 on/off
                    // drive pictures and 4 proportional ones. Switching to proportional first
                    // resets all four drive values to 0, so they are valid indexes in the smaller
                    // list.
                    if (lastvalveprop != ((asi_valvehydr)asiobj).D.proportionnal___)
                    {
                        lastvalveprop = ((asi_valvehydr) asiobj).D.proportionnal___;

                        if (((asi_valvehydr) asiobj).D.proportionnal___ == 0)
                        {
                            initdd(typevalvedrvdd[0], (int)((asi_valvehydr)asiobj).D.drive1___, 20, selectedimgtypedrvvalve[0], typedrvvalvebitmap);
                            initdd(typevalvedrvdd[1], (int)((asi_valvehydr)asiobj).D.drive2___, 20, selectedimgtypedrvvalve[1], typedrvvalvebitmap);
                            initdd(typevalvedrvdd[2], (int)((asi_valvehydr)asiobj).D.driveb1___, 20, selectedimgtypedrvvalve[2], typedrvvalvebitmap);
                            initdd(typevalvedrvdd[3], (int)((asi_valvehydr)asiobj).D.driveb2___, 20, selectedimgtypedrvvalve[3], typedrvvalvebitmap);
                        }
                        else
                        {
                            ((asi_valvehydr)asiobj).D.drive1___ = 0;
                            ((asi_valvehydr)asiobj).D.drive2___ = 0;
                            ((asi_valvehydr)asiobj).D.driveb1___ = 0;
                            ((asi_valvehydr)asiobj).D.driveb2___ = 0;

                            initdd(typevalvedrvdd[0], (int)((asi_valvehydr)asiobj).D.drive1___, 4, selectedimgtypedrvvalve[0], typedrvvalvepropbitmap);
                            initdd(typevalvedrvdd[1], (int)((asi_valvehydr)asiobj).D.drive2___, 4, selectedimgtypedrvvalve[1], typedrvvalvepropbitmap);
                            initdd(typevalvedrvdd[2], (int)((asi_valvehydr)asiobj).D.driveb1___, 4, selectedimgtypedrvvalve[2], typedrvvalvepropbitmap);
                            initdd(typevalvedrvdd[3], (int)((asi_valvehydr)asiobj).D.driveb2___, 4, selectedimgtypedrvvalve[3], typedrvvalvepropbitmap);
                        }
                    }

                    // The count and strip must match the branch above. Otherwise an open list
                    // would never hold the expected number of images, and its pictures would not
                    // be filled.
                    if (((asi_valvehydr)asiobj).D.proportionnal___ == 0)
                    {
                        updatedd(selectedimgtypedrvvalve[0], ((asi_valvehydr)asiobj).D.drive1___, typevalvedrvdd[0], 20, typedrvvalvebitmap, ref pleaseupdatetypedrvvalvea1);
                        updatedd(selectedimgtypedrvvalve[1], ((asi_valvehydr)asiobj).D.drive2___, typevalvedrvdd[1], 20, typedrvvalvebitmap, ref pleaseupdatetypedrvvalvea2);
                        updatedd(selectedimgtypedrvvalve[2], ((asi_valvehydr)asiobj).D.driveb1___, typevalvedrvdd[2], 20, typedrvvalvebitmap, ref pleaseupdatetypedrvvalveb1);
                        updatedd(selectedimgtypedrvvalve[3], ((asi_valvehydr)asiobj).D.driveb2___, typevalvedrvdd[3], 20, typedrvvalvebitmap, ref pleaseupdatetypedrvvalveb2);
                    }
                    else
                    {
                        updatedd(selectedimgtypedrvvalve[0], ((asi_valvehydr)asiobj).D.drive1___, typevalvedrvdd[0], 4, typedrvvalvepropbitmap, ref pleaseupdatetypedrvvalvea1);
                        updatedd(selectedimgtypedrvvalve[1], ((asi_valvehydr)asiobj).D.drive2___, typevalvedrvdd[1], 4, typedrvvalvepropbitmap, ref pleaseupdatetypedrvvalvea2);
                        updatedd(selectedimgtypedrvvalve[2], ((asi_valvehydr)asiobj).D.driveb1___, typevalvedrvdd[2], 4, typedrvvalvepropbitmap, ref pleaseupdatetypedrvvalveb1);
                        updatedd(selectedimgtypedrvvalve[3], ((asi_valvehydr)asiobj).D.driveb2___, typevalvedrvdd[3], 4, typedrvvalvepropbitmap, ref pleaseupdatetypedrvvalveb2);
                    }

                    // Shows the third and fourth valve-type dropdowns only for the models listed.
                    // Models 1, 4, 6 and 7 show the third, model 8 shows both, and models 0, 2, 3
                    // and 5 show neither. This runs every frame because initdd reactivates every
                    // dropdown it rebuilds.
                    switch (((asi_valvehydr)asiobj).D.model___)
                    {
                        case 0:
                            typevalvedd[2].gameObject.SetActive (false);
                            typevalvedd[3].gameObject.SetActive (false);
                            break;

                        case 1:
                            typevalvedd[2].gameObject.SetActive(true);
                            typevalvedd[3].gameObject.SetActive(false);
                            break;

                        case 2:
                            typevalvedd[2].gameObject.SetActive(false);
                            typevalvedd[3].gameObject.SetActive(false);
                            break;

                        case 3:
                            typevalvedd[2].gameObject.SetActive(false);
                            typevalvedd[3].gameObject.SetActive(false);
                            break;

                        case 4:
                            typevalvedd[2].gameObject.SetActive(true);
                            typevalvedd[3].gameObject.SetActive(false);
                            break;

                        case 5:
                            typevalvedd[2].gameObject.SetActive(false);
                            typevalvedd[3].gameObject.SetActive(false);
                            break;

                        case 6:
                            typevalvedd[2].gameObject.SetActive(true);
                            typevalvedd[3].gameObject.SetActive(false);
                            break;

                        case 7:
                            typevalvedd[2].gameObject.SetActive(true);
                            typevalvedd[3].gameObject.SetActive(false);
                            break;

                        case 8:
                            typevalvedd[2].gameObject.SetActive(true);
                            typevalvedd[3].gameObject.SetActive(true);
                            break;
                    }
                break;

                case "asi_cylhydr":
                    // Cylinder upkeep: the model strip with nmodel frames, then the piston, rod
                    // and rod-end pictures with 7, 3 and 2 frames.
                    updatedd(selectedimg, ((asi_cylhydr)asiobj).D.model___, modeldropdown, nmodel, modelbitmap, ref pleaseupdate);

                    updatedd(selectedimgtypepiston, ((asi_cylhydr)asiobj).D.amor___, typepistondd, 7, typepistonbitmap, ref pleaseupdatetypepiston);
                    updatedd(selectedimgtyperod, ((asi_cylhydr)asiobj).D.tige___, typeroddd, 3, typerodbitmap, ref pleaseupdatetyperod);
                    updatedd(selectedimgtypeendrod, (uint)((asi_cylhydr)asiobj).D.btige___, typeendroddd, 2, typeendrodbitmap, ref pleaseupdatetypeendrod);
                break;
            }
        }

        // Initialize sets this to 1, so the first Update after it hides Validate and Cancel.
        // Change callbacks fired while rows and dropdowns were being filled in therefore leave the
        // panel looking unmodified.
        if (pleaseclearmodified > 0)
        {
            if (--pleaseclearmodified == 0)
            {
                clearmodified ();
            }
        }
    }

    /// <summary>
    /// Keeps RI on frame value of the horizontal strip t2d, cut into nm equal frames. The list
    /// pictures are assigned only once the dropdown's children hold exactly nm + 1 RawImages, a
    /// count reached while its option list exists. Once the count differs again, the flag is raised
    /// so the next opening is filled.
    /// </summary>
    void updatedd (RawImage RI, uint value, Dropdown dd,  int nm, Texture2D t2d, ref bool pleaseupdate)
    {
        RI.texture = t2d;
        RawImage[] RIS = dd.GetComponentsInChildren<RawImage> ();

        if (pleaseupdate == true)
        {
            if (RIS.Length == nm + 1)
            {
                for (int j=0; j<nm; j++)
                { 
                    RIS[j+1].texture = t2d;
                    // Frame j of nm spans j/nm to (j+1)/nm horizontally; for nm = 4 and j = 2 the
                    // rect starts at x 0.5 with width 0.25.
                    RIS[j+1].uvRect = new Rect (((float)j) / nm, 0.0f, 1.0f / nm, 1.0f);
                }
                pleaseupdate = false;
            }
        }
        else
        {
            if (RIS.Length != nm + 1)
            {
                pleaseupdate = true;
            }
        }    

        // The frame is set only when value is below nm; an out-of-range value leaves the previous
        // frame showing.
        for (int j = 0; j < nm; j++)
        {
            if (value == j)
            {
                RI.uvRect = new Rect((float)value / nm, 0.0f, 1.0f / nm, 1.0f);
            }
        }
    }

    /// <summary>
    /// Called with the model dropdown index. A repeat of the current index is ignored. Otherwise
    /// the preview frame moves, and for valves the index is converted to a stored model number.
    /// setconf___ on the selected object then receives that number together with obj, and the panel
    /// is marked modified.
    /// </summary>
    public void onmodelselected(int m)
    {
        if (m == model)
        {
            return;
        }
        model = (uint)m;

        Type T = asiobj.GetType ();

        // Only an index below nmodel moves the preview frame.
        for (int i = 0; i < nmodel; i++)
        {
            if (m == i)
            {
                selectedimg.uvRect = new Rect ((float)m / nmodel, 0.0f, 1.0f / nmodel, 1.0f);
            }
        }

        string objname = T.Name;

        switch (objname)
        {
            // Valve dropdown positions differ from stored model numbers; valvepostomodel converts
            // them.
            case "asi_valvehydr":
                m = valvepostomodel (m);
            break;
        }
        myasi.asiobjs [objnum].setconf___ ((uint) m, obj);
        setmodified ();
    }

    /// <summary>
    /// Adapter for int members. It copies the value through a uint so the uint overload can compare
    /// and assign, then writes the result back.
    /// </summary>
    void onddchange (int type, int nm, RawImage RI, ref int dest, ref int pleaseredraw)
    {
        uint d = (uint) dest;

        onddchange (type, nm, RI, ref d, ref pleaseredraw);

        dest = (int) d;
    }


    /// <summary>
    /// Shared by all picture dropdown handlers. It does nothing when the choice equals the current
    /// value, so selecting the same item again does not mark the panel modified. Otherwise it moves
    /// the preview frame, stores the choice, flags a redraw and marks the panel modified.
    /// </summary>
    void onddchange (int type, int nm, RawImage RI, ref uint dest, ref int pleaseredraw)
    {
        if (type == dest)
        {
            return;
        }

        for (int i=0; i<nm; i++)
        {
            if (type == i)
            {
                RI.uvRect = new Rect ((float)type / nm, 0.0f, 1.0f / nm, 1.0f);
            }
        }

        dest = (uint) type;
        // Sets the low four bits of the redraw member; the rest of this class writes 15 to it
        // outright.
        pleaseredraw |= 15;
        setmodified ();
    }

    /// <summary>
    /// The argument is replaced by the dropdown's current value. The option count follows
    /// proportionnal___, so the frame math matches the list built in Update or Initialize.
    /// </summary>
    public void ondrvvalvea1selected(int type)
    {
        type = typevalvedrvdd[0].value;

        onddchange (type, ((asi_valvehydr)asiobj).D.proportionnal___ == 0 ? 20 : 4, selectedimgtypedrvvalve[0], ref ((asi_valvehydr) asiobj).D.drive1___, ref ((asi_valvehydr)asiobj).D.pleaseredraw___);
    }

    public void ondrvvalvea2selected(int type)
    {
        type = typevalvedrvdd[1].value;

        onddchange(type, ((asi_valvehydr)asiobj).D.proportionnal___ == 0 ? 20 : 4, selectedimgtypedrvvalve[1], ref ((asi_valvehydr)asiobj).D.drive2___, ref ((asi_valvehydr)asiobj).D.pleaseredraw___);
    }

    public void ondrvvalveb1selected(int type)
    {
        type = typevalvedrvdd[2].value;
        onddchange(type, ((asi_valvehydr)asiobj).D.proportionnal___ == 0 ? 20 : 4, selectedimgtypedrvvalve[2], ref ((asi_valvehydr)asiobj).D.driveb1___, ref ((asi_valvehydr)asiobj).D.pleaseredraw___);
    }

    public void ondrvvalveb2selected(int type)
    {
        type = typevalvedrvdd[3].value;
        onddchange(type, ((asi_valvehydr)asiobj).D.proportionnal___ == 0 ? 20 : 4, selectedimgtypedrvvalve[3], ref ((asi_valvehydr)asiobj).D.driveb2___, ref ((asi_valvehydr)asiobj).D.pleaseredraw___);
    }

    /// <summary>
    /// Frame math uses nvalvetype, the count Update last derived from the valve model.
    /// </summary>
    public void ontypevalve1selected (int type)
    {
        type = typevalvedd[0].value;
        onddchange (type, nvalvetype, selectedimgtypevalve[0], ref ((asi_valvehydr) asiobj).D.valve1___, ref ((asi_valvehydr)asiobj).D.pleaseredraw___);
    }

    public void ontypevalve2selected(int type)
    {
        type = typevalvedd[1].value;

        onddchange(type, nvalvetype, selectedimgtypevalve[1], ref ((asi_valvehydr)asiobj).D.valve2___, ref ((asi_valvehydr)asiobj).D.pleaseredraw___);
    }

    public void ontypevalve3selected(int type)
    {
        type = typevalvedd[2].value;

        onddchange(type, nvalvetype, selectedimgtypevalve[2], ref ((asi_valvehydr)asiobj).D.valve3___, ref ((asi_valvehydr)asiobj).D.pleaseredraw___);
    }

    public void ontypevalve4selected(int type)
    {
        type = typevalvedd[3].value;

        onddchange(type, nvalvetype, selectedimgtypevalve[3], ref ((asi_valvehydr)asiobj).D.valve4___, ref ((asi_valvehydr)asiobj).D.pleaseredraw___);
    }


    /// <summary>
    /// The cylinder handlers use the dropdown's argument directly, with 7, 3 and 2 frames.
    /// </summary>
    public void onmodelselectedtypepiston(int type)
    {
        onddchange(type, 7, selectedimgtypepiston, ref ((asi_cylhydr)asiobj).D.amor___, ref ((asi_cylhydr)asiobj).D.pleaseredraw___);
    }

    public void onmodelselectedtyperod(int type)
    {
        onddchange(type, 3, selectedimgtyperod, ref ((asi_cylhydr)asiobj).D.tige___, ref ((asi_cylhydr)asiobj).D.pleaseredraw___);
    }

    public void onmodelselectedtypeendrod(int type)
    {
        onddchange(type, 2, selectedimgtypeendrod, ref ((asi_cylhydr)asiobj).D.btige___, ref ((asi_cylhydr)asiobj).D.pleaseredraw___);
    }

    /// <summary>
    /// Acts only when the chosen dropdown position maps to a different stored model. The current
    /// model is turned into its dropdown position so onddchange can compare positions, update the
    /// preview and flag a redraw. The new position is then mapped back to a model, and default
    /// valve types are written for it.
    /// </summary>
    public void onvalvemodedelselected(int type)
    {
        if (((asi_valvehydr)asiobj).D.model___ != valvepostomodel (typevalvemodeldd.value))
        {
            uint a;
            a = (uint) modeltovalvepos((int)((asi_valvehydr)asiobj).D.model___);

            // Example: model 2 is position 0. Choosing position 1 sets a to 1, and
            // valvepostomodel(1) stores model 0.
            onddchange(typevalvemodeldd.value, 9, selectedimgtypevalvemodel, ref a, ref ((asi_valvehydr)asiobj).D.pleaseredraw___);
            ((asi_valvehydr)asiobj).D.model___ = (uint) valvepostomodel ((int)a);

            // Presets are written straight into the data; onddchange has already marked the panel
            // modified. Model 2 sets only the first two valve types and model 8 sets all four. The
            // other listed models set three and leave valve4___ as it was.
            switch (((asi_valvehydr)asiobj).D.model___)
            {
                case 2:
                    ((asi_valvehydr)asiobj).D.valve1___ = 0;
                    ((asi_valvehydr)asiobj).D.valve2___ = 1;
                break;

                case 0:
                case 1:
                    ((asi_valvehydr)asiobj).D.valve1___ = 0;
                    ((asi_valvehydr)asiobj).D.valve2___ = 1;
                    ((asi_valvehydr)asiobj).D.valve3___ = 2;
                    break;

                case 3:
                case 4:
                    
                    ((asi_valvehydr)asiobj).D.valve1___ = 8;
                    ((asi_valvehydr)asiobj).D.valve2___ = 5;
                    ((asi_valvehydr)asiobj).D.valve3___ = 0;
                    break;

                case 5:
                case 6:
                    
                    ((asi_valvehydr)asiobj).D.valve1___ = 1;
                    ((asi_valvehydr)asiobj).D.valve2___ = 2;
                    ((asi_valvehydr)asiobj).D.valve3___ = 0;
                    break;

                case 7:
                    
                    ((asi_valvehydr)asiobj).D.valve1___ = 1;
                    ((asi_valvehydr)asiobj).D.valve2___ = 2;
                    ((asi_valvehydr)asiobj).D.valve3___ = 0;
                    break;

                case 8:
                    
                    ((asi_valvehydr)asiobj).D.valve1___ = 1;
                    ((asi_valvehydr)asiobj).D.valve2___ = 0;
                    ((asi_valvehydr)asiobj).D.valve3___ = 3;
                    ((asi_valvehydr)asiobj).D.valve4___ = 2;
                    break;
            }
        }
    }

    /// <summary>
    /// Runs whenever the panel object is deactivated, including from onvalidatebutton and OnCancel,
    /// so the rows are destroyed each time the panel closes.
    /// </summary>
    public void OnDisable()
    {
        mainasi2.enablemorebuttons();

        deletefields ();
    }


    /// <summary>
    /// Returns the member named varname on aclassD, or null when the entry belongs to another type
    /// or no member has that name.
    /// </summary>
    FieldInfo GetFI (_afield afield, Type T)
    {
        if (afield.aclass == T)
        {
            MemberInfo[] MI = RuntimeInspectorUtils.GetAllVariables(afield.aclassD);

            for (int j = 0; j < MI.Length; j++)
            {
                if (MI [j].Name == afield.varname)
                {
                    return (FieldInfo) MI [j];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same lookup for the pleaseredraw___ member of the entry's data type, ignoring varname; it
    /// returns null when the entry belongs to another type.
    /// </summary>
    FieldInfo GetFIPD(_afield afield, Type T)
    {
        if (afield.aclass == T)
        {
            MemberInfo[] MI = RuntimeInspectorUtils.GetAllVariables(afield.aclassD);

            for (int j = 0; j < MI.Length; j++)
            {
                if (MI[j].Name == "pleaseredraw___")
                {
                    return (FieldInfo)MI[j];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Picks the picture strip for the model dropdown by runtime type name; other types get null.
    /// </summary>
    Texture2D getmodeltexture(System.Object o)
    {
        Type T = o.GetType();

        string objname = T.Name;

        switch (objname)
        {
            case "asi_cylhydr":
                return texturesetupcylinder;

            case "asi_valvehydr":
                return texturesetupvalve;
        }

        return null;
    }

    /// <summary>
    /// Converts a stored valve model to its position in the valve-model dropdown. Model 2 sits
    /// first, models 0 and 1 follow, and models 3 to 8 keep their number. Any other model maps to
    /// position 0.
    /// </summary>
    int modeltovalvepos(int model)
    {
        int posvalvemodel = 0;

        switch (model)
        {
            case 2:
                posvalvemodel = 0;
            break;

            case 0:
                posvalvemodel = 1;
                break;

            case 1:
                posvalvemodel = 2;
                break;

            case 3:
                posvalvemodel = 3;
            break;

            case 4:
                posvalvemodel = 4;
                break;

            case 5:
                posvalvemodel = 5;
                break;

            case 6:
                posvalvemodel = 6;
                break;

            case 7:
                posvalvemodel = 7;
                break;

            case 8:
                posvalvemodel = 8;
                break;
        }

        return posvalvemodel;
    }

    /// <summary>
    /// Inverse of modeltovalvepos for positions 0 to 8; any other position gives -1.
    /// </summary>
    int valvepostomodel(int pos)
    {
        switch (pos)
        {
            case 0:
            return 2;

            case 1:
            return 0;

            case 2:
                return 1;

            case 3:
            return 3;

            case 4:
            return 4;

            case 5:
            return 5;

            case 6:
            return 6;

            case 7:
            return 7;

            case 8:
            return 8;
        }

        return -1;
    }

    /// <summary>
    /// Rebuilds dd with nm blank options, whose pictures come later from updatedd. When m is below
    /// nm, it shows frame m in RI and selects option m. With m outside that range, the preview and
    /// the selection are left untouched.
    /// </summary>
    void initdd (Dropdown dd, int m, int nm, RawImage RI, Texture2D T2D)
    {
        dd.gameObject.SetActive(true);

        // The option list is replaced rather than cleared, so a change in option count takes
        // effect at once.
        dd.options = new List<OptionData>();

        for (int j = 0; j < nm; j++)
        {
            OptionData od = new OptionData("");

            dd.options.Add(od);

            if (m == j)
            {
                RI.texture = T2D;
                RI.uvRect = new Rect(((float)m) / nm, 0.0f, 1.0f / nm, 1.0f);
                dd.value = m;
            }
        }
    }

    /// <summary>
    /// Every handler reads the state set here, so this must run before the panel is used. Dialogs
    /// and dropdowns are set up first, then old rows are destroyed and new ones built. The snapshot
    /// is taken in the same loop that builds the rows.
    /// </summary>
    public void Initialize(System.Object _asiobj, lorvenor.asi _myasi, int _objnum, System.Object _obj, uint _model, int _nmodel)
    {
        mainasi2.disablemorebuttons();

        // Both type-specific dialogs start hidden; the switch below shows the one for this type.
        cylinderdlg.SetActive(false);
        valvedlg.SetActive(false);

        asiobj = _asiobj;
        myasi = _myasi;
        objnum = _objnum;
        obj = _obj;
        nmodel = _nmodel;
        modelbitmap = getmodeltexture(_asiobj);

        model = _model;

        Type T = _asiobj.GetType ();

        // Fills modeldropdown with nmodel blank options and sizes selectedimg to a single frame.
        // For an 800-pixel-wide strip and nmodel 4, the preview is 200 pixels wide.
        if (nmodel > 0)
        {
            modeldropdown.gameObject.SetActive (true);

            modeldropdown.options = new List<Dropdown.OptionData> ();

            for (int i=0; i<nmodel; i++)
            {
                Dropdown.OptionData od = new Dropdown.OptionData ("");

                modeldropdown.options.Add(od);

                if (i == model)
                {
                    selectedimg.texture = modelbitmap;
                    selectedimg.rectTransform.sizeDelta = new Vector2 (modelbitmap.width / nmodel, modelbitmap.height);
                    selectedimg.uvRect = new Rect ((((float)model) / nmodel), 0.0f, 1.0f / nmodel, 1.0f);
                }
            }
            pleaseupdate = true;
        }
        else
        {
            modeldropdown.gameObject.SetActive(false);
        }

        // Set even when the dropdown is hidden.
        modeldropdown.value = (int) model;

        validatebutton.SetActive (false);
        cancelbutton.SetActive(false);

        // The cylinder pickers start hidden; initdd reactivates them only in the cylinder branch.
        typepistondd.gameObject.SetActive(false);
        typeroddd.gameObject.SetActive(false);
        typeendroddd.gameObject.SetActive(false);

        string objname = T.Name;

        switch (objname)
        {
            case "asi_valvehydr":
                {
                    startfieldspos = 250.0f;
                    valvedlg.SetActive(true);
                    // The valve-model dropdown is built with positions, not stored model numbers.
                    initdd(typevalvemodeldd, modeltovalvepos ((int)((asi_valvehydr)_asiobj).D.model___), 9, selectedimgtypevalvemodel, typevalvemodelbitmap);

                    pleaseupdatetypevalvemodel = true;

                    // The first build uses 8 options from strip 0, whatever the model. Update then
                    // rebuilds these with the model's own count and strip, because
                    // pleaseupdatetypevalvemodel was set just above.
                    initdd(typevalvedd[0], (int)((asi_valvehydr)_asiobj).D.valve1___, 8, selectedimgtypevalve[0], typevalvebitmap[0]);
                    initdd(typevalvedd[1], (int)((asi_valvehydr)_asiobj).D.valve2___, 8, selectedimgtypevalve[1], typevalvebitmap[0]);
                    initdd(typevalvedd[2], (int)((asi_valvehydr)_asiobj).D.valve3___, 8, selectedimgtypevalve[2], typevalvebitmap[0]);
                    initdd(typevalvedd[3], (int)((asi_valvehydr)_asiobj).D.valve4___, 8, selectedimgtypevalve[3], typevalvebitmap[0]);

                    pleaseupdatetypevalve1 = true;
                    pleaseupdatetypevalve2 = true;
                    pleaseupdatetypevalve3 = true;
                    pleaseupdatetypevalve4 = true;

                    // Drive pickers get 20 on/off pictures, or 4 proportional ones when
                    // proportionnal___ is non-zero.
                    if (((asi_valvehydr)_asiobj).D.proportionnal___ == 0)
                    {
                        initdd(typevalvedrvdd[0], (int)((asi_valvehydr)_asiobj).D.drive1___, 20, selectedimgtypedrvvalve[0], typedrvvalvebitmap);
                        initdd(typevalvedrvdd[1], (int)((asi_valvehydr)_asiobj).D.drive2___, 20, selectedimgtypedrvvalve[1], typedrvvalvebitmap);
                        initdd(typevalvedrvdd[2], (int)((asi_valvehydr)_asiobj).D.driveb1___, 20, selectedimgtypedrvvalve[2], typedrvvalvebitmap);
                        initdd(typevalvedrvdd[3], (int)((asi_valvehydr)_asiobj).D.driveb2___, 20, selectedimgtypedrvvalve[3], typedrvvalvebitmap);
                    }
                    else
                    {
                        initdd(typevalvedrvdd[0], (int)((asi_valvehydr)_asiobj).D.drive1___, 4, selectedimgtypedrvvalve[0], typedrvvalvepropbitmap);
                        initdd(typevalvedrvdd[1], (int)((asi_valvehydr)_asiobj).D.drive2___, 4, selectedimgtypedrvvalve[1], typedrvvalvepropbitmap);
                        initdd(typevalvedrvdd[2], (int)((asi_valvehydr)_asiobj).D.driveb1___, 4, selectedimgtypedrvvalve[2], typedrvvalvepropbitmap);
                        initdd(typevalvedrvdd[3], (int)((asi_valvehydr)_asiobj).D.driveb2___, 4, selectedimgtypedrvvalve[3], typedrvvalvepropbitmap);
                    }

                    pleaseupdatetypedrvvalvea1 = true;
                    pleaseupdatetypedrvvalvea2 = true;
                    pleaseupdatetypedrvvalveb1 = true;
                    pleaseupdatetypedrvvalveb2 = true;

                    // Recorded so Update does not rebuild the drive lists on its first frame.
                    lastvalveprop = ((asi_valvehydr) asiobj).D.proportionnal___;
                }
                break;

            case "asi_cylhydr":
                {
                    startfieldspos = 100.0f;
                    cylinderdlg.SetActive(true);
                    initdd(typepistondd, (int)((asi_cylhydr)_asiobj).D.amor___, 7, selectedimgtypepiston, typepistonbitmap);

                    pleaseupdatetypepiston = true;

                    initdd(typeroddd, (int)((asi_cylhydr)_asiobj).D.tige___, 3, selectedimgtyperod, typerodbitmap);
                    pleaseupdatetyperod = true;

                    initdd(typeendroddd, (int)((asi_cylhydr)_asiobj).D.btige___, 2, selectedimgtypeendrod, typeendrodbitmap);
                    pleaseupdatetypeendrod = true;
                }
                break;

            // Any other type, asi_alimhydr included, gets neither dialog nor model dropdown, only
            // its table rows.
            default:
                {
                    startfieldspos = 0.0f;
                    modeldropdown.gameObject.SetActive(false);
                }
            break;
        }

        // Clears the rows of a previous Initialize. j below counts the new rows and must match
        // each row's index in fields.
        deletefields();

        int j = 0;

        for (int i = 0; i < thefields.Length; i++)
        {
            // Separators have no member. One is added, taking a row index, only when it belongs to
            // this type.
            if (thefields[i].type == Fieldtype._separator)
            {
                if (thefields[i].aclass == T)
                {
                    addfield(thefields[i].type, j++, thefields[i].enlabel, null, null, null);
                }
                continue;
            }

            // Null for entries of other types and for names missing from the data type, so such
            // entries add no row and take no index.
            FieldInfo FI = GetFI(thefields[i], T);

            if (FI != null)
            {
                object v = null;

                Type Tc = FI.FieldType;

                // Only these member types are read. For any other type the snapshot stays null,
                // and restorevalues skips the entry.
                if (Tc == typeof(char[]))
                {
                    v = (char[]) FI.GetValue(myasi.asiobjs[objnum].getD());
                }
                if (Tc == typeof(string))
                {
                    v = (char[]) FI.GetValue(myasi.asiobjs[objnum].getD());
                }
                if (Tc == typeof(bool))
                {
                    v = (bool)FI.GetValue(myasi.asiobjs[objnum].getD());
                }
                if (Tc == typeof(UInt32))
                {
                    v = (UInt32)FI.GetValue(myasi.asiobjs[objnum].getD());
                }
                if (Tc == typeof(int))
                {
                    v = (int)FI.GetValue(myasi.asiobjs[objnum].getD());
                }
                if (Tc == typeof(double))
                {
                    v = (double)FI.GetValue(myasi.asiobjs[objnum].getD());
                }

                // Hidden members are snapshotted too, so Cancel also restores members changed
                // through the dropdowns, such as model___ or the valve types.
                thefields[i].valuewhenstart = v;

                if (thefields [i].type != Fieldtype._hidden)
                {
                    addfield(thefields[i].type, j++, thefields[i].enlabel, v, thefields[i].min, thefields[i].max);
                }
            }
        }

        RectTransform content_RT = content.GetComponent<RectTransform> ();

        // Each row is 30 units tall, and the content height covers all rows plus the dialog offset
        // and a 10-unit margin. Example: a cylinder with all 15 rows gives 10 + 450 + 100 = 560.
        content_RT.sizeDelta = new Vector2 (content_RT.sizeDelta.x, 10 + j * 30 + startfieldspos);

        // Defers clearmodified to the next Update.
        pleaseclearmodified = 1;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame. The list is replaced at once, so row indexes
    /// used afterwards refer only to new rows.
    /// </summary>
    void deletefields ()
    {
        for (int i = 0; i < fields.Count; i++)
        {
            Destroy (fields [i]);
        }
        fields = new List<GameObject> ();
    }

    /// <summary>
    /// Converts a zero-terminated char buffer to a string, stopping at the first zero char or at
    /// the array end. Example: {'A','B','\0','C'} gives "AB".
    /// </summary>
    public static string cstos(char[] cs)
    {
        string s = "";

        for (int i = 0; i < cs.Length; i++)
        {
            if (cs[i] == 0)
            {
                break;
            }
            s += cs[i];
        }

        return s;
    }

    /// <summary>
    /// Copies s into a new array of exactly len chars, padding with zero chars or cutting the
    /// excess. Example: "Valve" with len 8 gives five letters and three zeros. "ABCDEFGHIJ" with
    /// len 4 gives "ABCD" with no terminator, which cstos still reads, since it also stops at the
    /// array end.
    /// </summary>
    public static char[] stocs(string s, int len)
    {
        char[] cs = new char[len];
        char[] scs = s.ToCharArray();

        for (int i = 0; i < len; i++)
        {
            if (i < scs.Length)
            {
                cs[i] = scs[i];
            }
            else
            {
                cs[i] = (char) 0;
            }
        }

        return cs;
    }

    /// <summary>
    /// Creates one row from the fieldmodel template and sets up its controls by row kind. posfield
    /// must equal the row's index in fields, so rows are added in order right after deletefields,
    /// because the controls are fetched through fields[posfield]. The fieldoptions component keeps
    /// the kind and bounds that getfieldvalue uses for clamping.
    /// </summary>
    void addfield (Fieldtype type, int posfield, string label, object val, object min = null, object max = null)
    {
        GameObject _field = Instantiate(fieldmodel, content.transform);

        // Rows stack downward 30 units apart below the dialog offset. Example: posfield 2 with
        // startfieldspos 100 gives y = -100 - 60 - 100 = -260.
        _field.transform.localPosition = new Vector3 (290.0f, -100.0f  -posfield * 30.0f - startfieldspos);

        fields.Add(_field);

        _field.GetComponent<fieldoptions>().max = max;
        _field.GetComponent<fieldoptions>().min = min;
        _field.GetComponent<fieldoptions>().type = type;

        // Controls are fetched before any are hidden, so the indexes below see the template's full
        // set.
        fields[posfield].SetActive(true);

        InputField[] IFS = fields[posfield].GetComponentsInChildren<InputField>();
        Toggle[] TS = fields[posfield].GetComponentsInChildren<Toggle>();
        Slider[] SS = fields[posfield].GetComponentsInChildren<Slider>();
        Text[] TT = fields[posfield].GetComponentsInChildren<Text>();

        // The label is translated. For separators it is hidden, and the heading Text[2] shows the
        // label instead.
        TT[1].text = asilanguage.gettranslation (label);

        switch (type)
        {
            case Fieldtype._separator:
                TT [2].text = asilanguage.gettranslation(label);
                TT [2].transform.localPosition = new Vector2 (-130.0f, TT[2].transform.localPosition.y);
                TT[1].gameObject.SetActive (false);
                IFS[0].gameObject.SetActive(false);
                SS[0].gameObject.SetActive(false);
                TS[0].gameObject.SetActive(false);
            break;

            case Fieldtype._str:
                IFS[0].contentType = InputField.ContentType.Standard;
                // val must be a char[] here; the text shows the characters before the first zero.
                IFS[0].text = cstos ((char[]) val);
                SS[0].gameObject.SetActive(false);
                TS[0].gameObject.SetActive(false);

            RectTransform RT = IFS[0].GetComponent<RectTransform>();
            RT.sizeDelta = new Vector2(300f, RT.sizeDelta.y);

            IFS[0].transform.localPosition = new Vector2(-15.0f, IFS[0].transform.localPosition.y);

            IFS[0].onValueChanged.AddListener(delegate { onvaluechanged (); });

                TT[2].gameObject.SetActive(false);
            break;

            case Fieldtype._uint:
                IFS [0].contentType = InputField.ContentType.IntegerNumber;
                IFS[0].text = val.ToString();
                IFS[0].onValueChanged.AddListener(delegate { onvaluechanged (); });

                // The slider appears only when both bounds are given. "Load (N)" has none, so its
                // row keeps just the input.
                if (min != null && max != null)
                {
                    SS[0].minValue = (float)((double)min);
                    SS[0].maxValue = (float)((double)max);
                    string s = val.ToString();
                    float v = 0.0f;
                    float.TryParse(s, out v);
                    SS[0].value = v;
                    SS[0].onValueChanged.AddListener(delegate { onvaluechangedsld (); });
                }
                else
                {
                    SS[0].gameObject.SetActive(false);
                }

                TS[0].gameObject.SetActive(false);

                TT[2].gameObject.SetActive(false);
            break;

            case Fieldtype._double:
                IFS[0].contentType = InputField.ContentType.DecimalNumber;
                // "N1" shows one decimal with the culture's group separator, for example 1234.56
                // as "1,234.6" in an English culture. getfieldvalue later parses this text, so
                // after an edit the stored value may become the rounded one.
                IFS[0].text = ((double)val).ToString("N1");

                IFS[0].onValueChanged.AddListener(delegate { onvaluechanged (); });
                // Setting the slider value below fires this listener during Initialize; the
                // deferred clearmodified hides any modified state this causes.
                SS[0].onValueChanged.AddListener(delegate { onvaluechangedsld (); });

                if (min != null && max != null)
                {
                    SS[0].minValue = (float)((double)min);
                    SS[0].maxValue = (float)((double)max);
                    string s = val.ToString();
                    float v = 0.0f;
                    float.TryParse(s, out v);
                    SS[0].wholeNumbers = false;
                    SS[0].value = v;
                    SS[0].onValueChanged.AddListener(delegate { onvaluechangedsld(); });
                }
                else
                {
                    SS[0].gameObject.SetActive(false);
                }

                TS[0].gameObject.SetActive(false);

                TT[2].gameObject.SetActive(false);
            break;

            case Fieldtype._bool:
            // Accepts either an int member, treating non-zero as on, or a bool member.
            if (val.GetType () == typeof (int))
            {
                TS [0].isOn = ((int)val == 0) ? false : true;
            }
            else
            {
                TS[0].isOn = (bool)val;
            }
            TS[0].onValueChanged.AddListener(delegate { onvaluechanged (); });

                IFS[0].gameObject.SetActive(false);
                SS[0].gameObject.SetActive(false);

                TT[2].gameObject.SetActive(false);
            break;
        }
    }

    /// <summary>
    /// Pushes the data value of one member back into row posfield. String rows are left as they
    /// are, and rows past the end of fields are ignored.
    /// </summary>
    void setfieldvalue(object srcobj, FieldInfo FI, Fieldtype type, int posfield)
    {
        if (fields.Count <= posfield)
        {
            return;
        }

        object val = FI.GetValue(srcobj);

        InputField[] IFS = fields[posfield].GetComponentsInChildren<InputField>();
        Toggle[] TS = fields[posfield].GetComponentsInChildren<Toggle>();
        Slider[] SS = fields[posfield].GetComponentsInChildren<Slider>();

        switch (type)
        {
            case Fieldtype._uint:
            UInt32 v;
            // The value goes through its text form, so any integer member prints as its number; a
            // value that does not parse shows 0.
            UInt32.TryParse(val.ToString(), out v);
            if (IFS.Length > 0) IFS[0].text = v.ToString();
                break;

            case Fieldtype._double:
                if (IFS.Length > 0) IFS[0].text = ((double)val).ToString("N1");
                break;

            case Fieldtype._bool:
            if (TS.Length > 0)
            {
                if (val.GetType() == typeof(int))
                {
                    TS[0].isOn = ((int)val == 0) ? false : true;
                }
                else
                {
                    TS[0].isOn = (bool)val;
                }
            }
                break;
        }
    }

    /// <summary>
    /// Shows Validate and Cancel and records that an edit happened.
    /// </summary>
    void setmodified ()
    {
        validatebutton.SetActive (true);
        cancelbutton.SetActive(true);
        modified = true;
    }

    void clearmodified()
    {
        validatebutton.SetActive(false);
        cancelbutton.SetActive(false);
        modified = false;
    }


    /// <summary>
    /// Writes every snapshot taken in Initialize back into the data, hidden members included, and
    /// flags a redraw for each. Entries of other types find no member and are skipped.
    /// </summary>
    void restorevalues()
    {
        Type T = asiobj.GetType();

        for (int i = 0; i < thefields.Length; i++)
        {
            if (thefields [i].type == Fieldtype._separator)
            {
                continue;
            }

            FieldInfo FI = GetFI(thefields[i], T);

            if (FI != null && thefields[i].valuewhenstart != null)
            {
                // getfieldvalue always stores a new array from stocs, so the snapshot array was
                // never edited in place and can be stored back as it is.
                if (thefields[i].type == Fieldtype._str)
                {
                    char[] thestring = (char[])thefields[i].valuewhenstart;
                    FI.SetValue(myasi.asiobjs[objnum].getD(), thestring);
                }
                else
                {
                    FI.SetValue(myasi.asiobjs[objnum].getD(), thefields[i].valuewhenstart);
                }
                // Entries that reach here matched the type, so the redraw member is looked up on
                // the same data type.
                FieldInfo FIPD = GetFIPD(thefields[i], T);
                FIPD.SetValue(myasi.asiobjs[objnum].getD(), 15);

            }
        }
    }

    /// <summary>
    /// Flags a redraw on the data once per matching entry; the members keep the values the edits
    /// set.
    /// </summary>
    void validatevalues ()
    {
        Type T = asiobj.GetType ();

        for (int i = 0; i < thefields.Length; i++)
        {
            if (thefields [i].type == Fieldtype._separator)
            {
                continue;
            }

            FieldInfo FIPD = GetFIPD(thefields[i], T);

            if (FIPD != null)
            {
                FIPD.SetValue(myasi.asiobjs[objnum].getD(), 15);
            }
        }
    }

    /// <summary>
    /// Copies row posfield into member FI of destobj when it differs from curval, flagging a redraw
    /// with 15 and marking the panel modified. Strings are written every time. Numbers come from
    /// the slider when slideraction is true and from the text otherwise. The toggle check runs last
    /// for every non-string row and finds no toggle on rows where it was hidden.
    /// </summary>
    void getfieldvalue(object destobj, FieldInfo FI, object curval, Fieldtype type, int posfield, FieldInfo FIPLEASEREDRAW, bool slideraction = false)
    {
        if (fields.Count <= posfield)
        {
            return;
        }

        // The new array keeps the length of the current one, so typed text longer than the buffer
        // is cut.
        if (type == Fieldtype._str)
        {
            InputField[] IFS1 = fields[posfield].GetComponentsInChildren<InputField>();
            if (IFS1.Length > 0)
            {
                char[] oname = (char[])FI.GetValue(destobj);
                char[] namecs;
                namecs = stocs(IFS1[0].text, oname.Length);
                FI.SetValue(destobj, namecs);
                FIPLEASEREDRAW.SetValue(destobj, 15);
                setmodified();
            }

            return;
        }
        InputField[] IFS = fields[posfield].GetComponentsInChildren<InputField>();
        Slider[] SS = fields[posfield].GetComponentsInChildren<Slider>();

        if (slideraction == true)
        {
            if (SS.Length > 0)
            {
                double d;
                // For _uint rows the slider value is truncated; for example, 12.7 becomes 12.
                if (type == Fieldtype._uint)
                {
                    d = (uint)SS[0].value;
                }
                else
                {
                    d = SS[0].value;
                }

                if (curval.GetType() == typeof(UInt32))
                {
                    if ((UInt32)d != (UInt32)curval)
                    {
                        // The input text is refreshed from the data on the next Update.
                        pleaseupdatefields = true;
                        FIPLEASEREDRAW.SetValue(destobj, 15);
                        FI.SetValue(destobj, (UInt32)d);
                        setmodified();
                    }
                }
                else
                {
                    if (d != (double)curval)
                    {
                        pleaseupdatefields = true;
                        FIPLEASEREDRAW.SetValue(destobj, 15);
                        FI.SetValue(destobj, d);
                        setmodified();
                    }
                }
            }
        }
        else
        {
            if (IFS.Length > 0)
            {
                double d;

                // If the text does not parse in the current culture, the first comma is swapped
                // for a dot, or failing that the first dot for a comma, and the text is parsed
                // again. Example: where the decimal mark is a comma and a dot is not accepted,
                // "2.5" fails, becomes "2,5" and parses as 2.5. Changing the text fires the
                // input's listener again.
                if (double.TryParse(IFS[0].text, out d) == false)
                {
                    int idx = IFS[0].text.IndexOf(',');

                    if (idx >= 0)
                    {
                        IFS[0].text = IFS[0].text.Substring(0, idx) + '.' + IFS[0].text.Substring(idx + 1);
                    }
                    else
                    {
                        idx = IFS[0].text.IndexOf('.');
                        if (idx >= 0)
                        {
                            IFS[0].text = IFS[0].text.Substring(0, idx) + ',' + IFS[0].text.Substring(idx + 1);
                        }
                    }
                }

                if (double.TryParse(IFS[0].text, out d))
                {
                    // Text equal to the stored value changes nothing. Otherwise the value is
                    // clamped to the row's bounds, and the text is rewritten to the bound.
                    // Example: a flow of 1500 against a max of 1000 is stored as 1000.
                    if (d != Convert.ToDouble(curval))
                    {
                        if (fields[posfield].GetComponent<fieldoptions>().min != null)
                        {
                            if (d < (double)fields[posfield].GetComponent<fieldoptions>().min)
                            {
                                d = (double)fields[posfield].GetComponent<fieldoptions>().min;
                                IFS[0].text = d.ToString();
                            }
                        }

                        if (fields[posfield].GetComponent<fieldoptions>().max != null)
                        {
                            if (d > (double)fields[posfield].GetComponent<fieldoptions>().max)
                            {
                                d = (double)fields[posfield].GetComponent<fieldoptions>().max;
                                IFS[0].text = d.ToString();
                            }
                        }

                        FIPLEASEREDRAW.SetValue(destobj, 15);
                        // UInt32 members get the value truncated to UInt32; all other members
                        // receive a double.
                        FI.SetValue(destobj, curval is UInt32 ? (object)(UInt32)d : d);
                        setmodified();

                        if (SS.Length > 0)
                        {
                            if (SS[0] != null)
                            {
                                SS[0].value = (float)d;
                            }
                        }
                    }
                }
            }
        }

        // Int members get 0 or 1, and bool members get true or false.
        Toggle[] TS = fields[posfield].GetComponentsInChildren<Toggle>();

        if (TS.Length > 0)
        {
            if (curval.GetType() == typeof (int))
            {
                if (TS[0].isOn != (((int)curval == 0) ? false : true))
                {
                    FIPLEASEREDRAW.SetValue(destobj, 15);
                    FI.SetValue(destobj, TS[0].isOn == false ? 0 : 1);
                    setmodified();
                }
            }

            if (curval.GetType() == typeof(bool))
            {
                if (TS[0].isOn != (bool)curval)
                {
                    FIPLEASEREDRAW.SetValue(destobj, 15);
                    FI.SetValue(destobj, TS[0].isOn);
                    setmodified();
                }
            }
        }
    }

    /// <summary>
    /// Listener for every input and toggle. It re-reads all rows of the current type, not only the
    /// one that changed, and writes any difference into the data. j counts the same way as
    /// Initialize: a separator of this type takes a row, hidden entries take none, and entries of
    /// other types fall through to GetFI, which returns null.
    /// </summary>
    public void onvaluechanged ()
    {
        Type T = asiobj.GetType ();

        int j = 0;

        for (int i = 0; i < thefields.Length; i++)
        {
            if (thefields [i].aclass == T)
            {
                if (thefields[i].type == Fieldtype._hidden)
                {
                    continue;
                }

                if (thefields[i].type == Fieldtype._separator)
                {
                    j++;
                    continue;
                }
            }

            FieldInfo FI = GetFI(thefields[i], T);

            if (FI != null)
            {
                FieldInfo FIPD = GetFIPD(thefields[i], T);
                object curval = FI.GetValue(myasi.asiobjs[objnum].getD());
                getfieldvalue(myasi.asiobjs[objnum].getD(), FI, curval, thefields[i].type, j++, FIPD);

                // tidia <= pidia
                if (thefields[i].varname == "tidia___")
                {
                    // After the increment, the rod-diameter row is j - 1, and the piston-diameter
                    // row, the entry before it in thefields, is j - 2. A rod larger than the
                    // piston gets the piston's text, which fires this listener again and stores
                    // the reduced value. Example: with a piston of 50, a typed rod of 60 has its
                    // text become "50".
                    InputField[] IFS1 = fields[j - 1].GetComponentsInChildren<InputField>();
                    InputField[] IFS2 = fields[j - 2].GetComponentsInChildren<InputField>();
                    if (IFS1.Length > 0 && IFS2.Length > 0)
                    {
                        double val, val2;
                        double.TryParse(IFS1[0].text, out val);
                        double.TryParse(IFS2[0].text, out val2);

                        if (val > val2)
                        {
                            IFS1[0].text = IFS2[0].text;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the numeric and toggle rows from the data, counting rows the same way as
    /// onvaluechanged.
    /// </summary>
    public void updatefields()
    {
        Type T = asiobj.GetType();

        int j = 0;

        for (int i = 0; i < thefields.Length; i++)
        {
            if (thefields[i].aclass == T)
            {
                if (thefields[i].type == Fieldtype._hidden)
                {
                    continue;
                }

                if (thefields[i].type == Fieldtype._separator)
                {
                    j++;
                    continue;
                }
            }

            FieldInfo FI = GetFI(thefields[i], T);

            if (FI != null)
            {
                setfieldvalue(myasi.asiobjs[objnum].getD(), FI, thefields[i].type, j++);
            }
        }
    }


    /// <summary>
    /// Slider listener: the same walk as onvaluechanged, but numbers are read from the sliders.
    /// </summary>
    public void onvaluechangedsld()
    {
        Type T = asiobj.GetType();

        int j = 0;

        for (int i = 0; i < thefields.Length; i++)
        {
            if (thefields[i].aclass == T)
            {
                if (thefields[i].type == Fieldtype._hidden)
                {
                    continue;
                }

                if (thefields[i].type == Fieldtype._separator)
                {
                    j++;
                    continue;
                }
            }

            FieldInfo FI = GetFI(thefields[i], T);

            if (FI != null)
            {
                FieldInfo FIPD = GetFIPD(thefields[i], T);
                object curval = FI.GetValue(myasi.asiobjs[objnum].getD());
                getfieldvalue(myasi.asiobjs[objnum].getD(), FI, curval, thefields[i].type, j++, FIPD, true);
            }
        }
    }

    /// <summary>
    /// Keeps the edits already written into the data.
    /// </summary>
    public void onvalidatebutton()
    {
        // Deactivating triggers OnDisable, which destroys the rows and re-enables the buttons.
        gameObject.SetActive(false);

        mainasi2.enablemorebuttons();

        // While runing is set, a redraw is flagged and both ydynmodifrequired flags are raised.
        if (myasi.runing == true)
        {
            validatevalues ();

            myasi.ydynmodifrequired = 1;
            myasi.ydynmodifrequired_e = 1;
        }
    }

    public void OnCancel()
    {
        // Writes the Initialize snapshot back before the panel closes.
        restorevalues();

        gameObject.SetActive(false);

        mainasi2.enablemorebuttons();
    }
}
