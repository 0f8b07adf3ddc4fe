/*
 * Handles mouse input and drawing once per frame for a list of objects, and provides the shape and
 * text helpers that drawing code calls. loop turns button changes into either mouseevent calls on
 * action zones (while runing) or editing actions: click selection, rectangle selection and
 * drag-moving of the selected objects in steps of 10 pixels. A single selected object opens the AP
 * panel. loop then positions each object's linked GameObject and redraws its buffers as its redraw
 * flags require. Each helper ending in _ decodes scale exponents and a quarter-turn from its
 * modifier, then calls a plain helper that converts by draw2d.screencoef and appends to curd2d.
 * This shared state (curd2d, the current point gx/gy and the pen and text colors) must be set
 * before any helper runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Unity.VectorGraphics;
using System.Runtime;

namespace lorvenor
{
public partial class asi
{
    /// <summary>
    /// Takes the cursor position and button states for this frame. Presses and releases are found
    /// by comparing against LASTLDOWN and LASTRDOWN, which are only updated near the end, so one
    /// call per frame is expected and repeated calls with the same state see no new press.
    /// </summary>
    public void loop(int MOUSEX, int MOUSEY, bool LDOWN, bool RDOWN)
    {
        // Set when a press lands on an action zone. It makes the editing block below skip this
        // call, so the same press doesn't also select objects or start a drag.
        bool clickevent = false;
        // Action zones react only while runing is set; otherwise every press goes to the selection
        // and move handling.
        if (runing)
        {
            // True only on the call where the left button goes from up to down.
            if ((LDOWN != LASTLDOWN) && LDOWN)
            {
                uint zone = 0;
                uint actobjnum = 0;
                // A hit counts only if GetActionZone succeeds and bit 0x8000 of the zone is clear.
                // A zone with that bit set leaves clickevent false, so the press falls through to
                // the editing code as if no zone were hit.
                if (GetActionZone(MOUSEX, MOUSEY, ref actobjnum, ref zone, fscale) && (((zone) & 0x8000) == 0)) // click on an object start click event
                {
                    // The hit object and zone are kept so the release is reported to the same
                    // object, even if the cursor has left it by then.
                    clickedobject = (int)actobjnum;
                    clickedzone = (int)zone;
                    // The press point is the origin of the drag threshold while the button is held.
                    MOUSEXLDOWN = MOUSEX;
                    MOUSEYLDOWN = MOUSEY;
                    // Code 2 is sent for a left press; the release below sends code 1 to the same
                    // object and zone.
                    mouseevent(actobjnum, 2, (int)zone);
                    clickevent = true;
                }
            }
            // Fires on the first call with the left button up after a zone press, wherever the
            // cursor is. Resetting clickedobject to -1 makes it fire only once.
            if (!LDOWN && (clickedobject != -1)) // outside an object end click event
            {
                mouseevent((uint)clickedobject, 1, clickedzone);
                clickedobject = -1;
            }

            // The right button mirrors the left: code 4 on press, code 3 on release, tracked in
            // rclickedobject and rclickedzone.
            if ((RDOWN != LASTRDOWN) && RDOWN)
            {
                uint zone = 0;
                uint actobjnum = 0;
                if (GetActionZone(MOUSEX, MOUSEY, ref actobjnum, ref zone, fscale) && (((zone) & 0x8000) == 0)) // click on an object start click event
                {
                    rclickedobject = (int)actobjnum;
                    rclickedzone = (int)zone;
                    mouseevent(actobjnum, 4, (int)zone);
                    clickevent = true;
                }
            }
            else
            {
                // Only reached on calls without a new right press. Clearing rclickedobject makes
                // the release event fire once.
                if (!RDOWN && (rclickedobject != -1)) // outside an object end click event
                {
                    mouseevent((uint)rclickedobject, 3, rclickedzone);
                    rclickedobject = -1;
                }
            }
        }
        // Editing input runs whenever this call didn't start a zone click. That covers every call
        // while not runing, and also the held frames after a zone click.
        if (!clickevent)
        {
            // Button held since the previous call: continue a drag-move or a rubber-band
            // selection.
            if (LDOWN && LASTLDOWN)
            {
                if (!selecting)
                {
                    int num = -1;
                    int zo = 0;
                    // A drag-move can start only while the cursor is over an object; GetPtObject
                    // gets the same mode argument 1 as the press-edge lookup below.
                    if (GetPtObject(MOUSEX, MOUSEY, ref num, 1, ref zo)) // if there is an object under the cursor, move it
                        if (!moving)
                        {
                            // A drag starts only after the cursor leaves a square of
                            // 10 pixels around the press point. Small jitter during
                            // a click therefore moves nothing. The inspector is closed because the
                            // selected objects are about to change position.
                            if ((System.Math.Abs(MOUSEX - MOUSEXLDOWN) >= 10) || (System.Math.Abs(MOUSEY - MOUSEYLDOWN) >= 10))
                            {
                                AP.gameObject.SetActive(false);
                                inspectedobjnum = -1;
                                moving = true;
                                // MOVEX and MOVEY are in grid units, which are pixels divided by
                                // 10, matching the units of object properties 5 and
                                // 6.
                                MOVEX = MOUSEX / 10.0;
                                MOVEY = MOUSEY / 10.0;
                            }
                        }

                    // This check sits outside the hit test. Once moving is set, objects keep
                    // following the cursor even after it leaves the object where the drag began.
                    if (moving)
                    {
                        // Cursor position in grid units, compared against MOVEX and MOVEY.
                        double dx = MOUSEX / 10.0, dy = MOUSEY / 10.0;
                        if (dx != MOVEX || dy != MOVEY)
                        {
                            double ddx = dx - MOVEX, ddy = dy - MOVEY;
                            // Objects move only by whole grid units. MOVEX advances by the
                            // truncated step, so the fraction carries over to later frames.
                            // Example: MOVEX = 10 and the mouse at x = 125 give dx = 12.5 and
                            // ddx = 2.5. The objects move by 2 and MOVEX becomes 12.
                            if (System.Math.Abs(ddx) >= 1 || System.Math.Abs(ddy) >= 1)
                            {
                                int i;
                                // Every selected object gets the same whole-unit step added to
                                // properties 5 and 6, so a group keeps its relative layout.
                                for (i = 0; i < asiobjs.Count; i++)
                                    if (IsSelectedObject((uint)i))
                                    {
                                        double x = getintproperty(i, 5u);
                                        double y = getintproperty(i, 6u);
                                        setintproperty(i, 5u, (int)x + (int)ddx);
                                        setintproperty(i, 6u, (int)y + (int)ddy);
                                    }
                                MOVEX += (int)ddx;
                                MOVEY += (int)ddy;
                            }
                        }
                    }
                }
                // A rectangle selection starts here. The cursor was not over an object when it
                // crossed the 10-pixel threshold; otherwise moving would already be set.
                if (!moving)
                {
                    if (!selecting)
                    {
                        if ((System.Math.Abs(MOUSEX - MOUSEXLDOWN) >= 10) || (System.Math.Abs(MOUSEY - MOUSEYLDOWN) >= 10))
                        {
                            AP.gameObject.SetActive(false);
                            inspectedobjnum = -1;
                            selecting = true;
                        }
                    }
                    else
                    {
                        // Kept in unzoomed form as the press point plus an offset to the cursor.
                        // Width and height are negative when the cursor is left of or above the
                        // press point.
                        displayhelper.selrect = new UnityEngine.Rect(MOUSEXLDOWN, MOUSEYLDOWN, MOUSEX - MOUSEXLDOWN, MOUSEY - MOUSEYLDOWN);
                        // Each edge value is multiplied by mainasi.zoom and truncated. Example:
                        // press at (100, 50), cursor at (160, 90), zoom 2: selrect is (100, 50,
                        // 60, 40) and the values passed are 200, 100, 320 and 180.
                        Rect selrect = new Rect((int)(displayhelper.selrect.xMin * mainasi.zoom), (int)(displayhelper.selrect.yMin * mainasi.zoom), (int)(displayhelper.selrect.xMax * mainasi.zoom), (int)(displayhelper.selrect.yMax * mainasi.zoom));
                        // Without Left Shift the selection is cleared and rebuilt from the
                        // rectangle on every frame, so shrinking the rectangle deselects objects.
                        // With Left Shift, objects hit on any frame stay selected.
                        if(!Input.GetKey(KeyCode.LeftShift))
                            SelectAllObjects(0);
                        SelectObjects(selrect, mainasi.zoom, false);
                    }
                }
            }
            else
            {
                // Reached when the button is up, and also on the press frame, because the held
                // test above requires LASTLDOWN too.
                if (selecting)
                {
                    // On release, the rectangle from the last held frame is applied once more;
                    // then it is reset to empty and selecting ends.
                    Rect selrect = new Rect((int)(displayhelper.selrect.xMin * mainasi.zoom), (int)(displayhelper.selrect.yMin * mainasi.zoom), (int)(displayhelper.selrect.xMax * mainasi.zoom), (int)(displayhelper.selrect.yMax * mainasi.zoom));
                    if (!Input.GetKey(KeyCode.LeftShift))
                        SelectAllObjects(0);
                    SelectObjects(selrect, mainasi.zoom, false);
                    displayhelper.selrect = new UnityEngine.Rect(0, 0, 0, 0);
                    selecting = false;
                }
                // Only a finished drag-move calls setmodified; a click or a rectangle selection
                // does not.
                if (moving)
                    setmodified();
                moving = false;

            }

            // Press edge: pick the clicked object and update the selection. This runs after the
            // held logic, which on this call took the release branch.
            if (LDOWN && !LASTLDOWN)
            {
                // Origin of the 10-pixel drag threshold for the held frames that follow.
                MOUSEXLDOWN = MOUSEX;
                MOUSEYLDOWN = MOUSEY;
                int num = -1;
                int zone = 0;
                if (GetPtObject(MOUSEX, MOUSEY, ref num, 1, ref zone))
                {
                    // Clicking an already selected object keeps the whole selection, so a drag
                    // that follows moves the group.
                    if (!IsSelectedObject((uint)num))
                    {
                        if (!Input.GetKey(KeyCode.LeftShift))
                            SelectAllObjects(0);
                        SelectThisObject((uint)num, 1, true);
                        
                    }
                }
                else
                {
                    // A click on empty space clears the selection even with Left Shift held.
                    SelectAllObjects(0);
                }
                // Counts the selected objects. inspectedobjnum ends on the highest selected index,
                // which is only meaningful when exactly one is selected.
                int i;
                int n = GetObjectNumber();
                int numsel=0;
                for (i = 0; i < n; i++)
                    if (IsSelectedObject((uint)i))
                    {
                        numsel++;
                        inspectedobjnum = i;
                    }
                // AP shows only for a single selection whose getconf___ returns a configuration.
                // Zero or several selected objects, or a null configuration, hide AP and set
                // inspectedobjnum to -1.
                if (numsel == 1)
                {
                    uint model;
                    int nmodel;
                    // getconf___ also yields model and nmodel, which go to AP.Initialize with the
                    // object, this instance and its index.
                    inspectedobj = asiobjs[inspectedobjnum].getconf___(out model, out nmodel);
                    if (inspectedobj != null)
                    {
                        AP.gameObject.SetActive(true);
                        AP.Initialize(asiobjs[inspectedobjnum], this, inspectedobjnum, inspectedobj, model, nmodel);
                    }
                    else
                    {
                        AP.gameObject.SetActive(false);
                        inspectedobjnum = -1;
                    }
                }
                else
                {
                    AP.gameObject.SetActive(false);
                    inspectedobjnum = -1;
                }
            }
        }
        // Saved after all edge tests so the next call can detect presses and releases. Saving them
        // earlier would make every press look like a held button.
        LASTLDOWN = LDOWN;
        LASTRDOWN = RDOWN;
         // When bit value 2 is set in the result of setconf___ for the inspected object, its
         // configuration is fetched again so inspectedobj follows the object's current state.
         if (inspectedobjnum != -1 && ((asiobjs[inspectedobjnum].setconf___(0xffffffff,inspectedobj) & 2) != 0)) // object change ?
         {
             uint model;
             int nmodel;
             inspectedobj = asiobjs[inspectedobjnum].getconf___(out model, out nmodel);
        }
 
        /* drawing phase */
        int b, m = asiobjs.Count;
        // Drawing phase: each object is drawn into its own buffers, with its origin in pixels.
        for (b = 0; b < m; b++)
        {
            int x = 0, y = 0, flags = 0;
             GetObjectPos(b, ref x, ref y, ref flags);
            uint sx = 0, sy = 0;
            GetObjectSize(b, ref sx, ref sy);
            // Positions are stored in grid units of 10 pixels, so grid (12, 3) starts at pixel
            // (120, 30).
            x = x * 10;
            y = y * 10;
            // The low two bits of flags select a quarter-turn, matching the turns the helpers
            // below apply around the origin. The origin is shifted by the object's size so turned
            // shapes, which land in negative coordinates, stay inside the object's box. Example:
            // size 40 by 20 with value 1: local corner (40, 20) turns to (-20, 40), and adding sy
            // = 20 to x gives (0, 40).
            switch (flags & 3)
            {
                case 1: x += (int)sy; break;
                case 2: x += (int)sx; y += (int)sy; break;
                case 3: y += (int)sx; break;
            }
            // These are the fields dx and dy, not the locals of the move code. They hold the
            // current object's pixel origin while it is drawn.
            dx = x;
            dy = y;
            // curd2d is the buffer the shape helpers append to, so it is assigned before every
            // draw call below.
            curd2d = asiobjs[b].d2ddrawstatic;
            // An object without a static buffer is skipped entirely, including its positioning,
            // and so is every object while draw2d.screencoef.x is zero.
            if (curd2d && draw2d.screencoef.x!=0)
            {
                // The linked object is moved every frame. Its y is subtracted, so the two y axes
                // run in opposite directions. Example: orgpos.x 0, x = 120, zoom 1.5, screencoef.x
                // 0.5 gives local x 90.
                if(asiobjs[b].linkedo)
                    asiobjs[b].linkedo.transform.localPosition = new Vector3(mainasi.orgpos.x + x * mainasi.zoom * draw2d.screencoef.x, mainasi.orgpos.y - y * mainasi.zoom * draw2d.screencoef.y,0);
                object redrawflags=0;
                // Redraw flags from the object: bit 1 rebuilds the static drawing, bit 4 the
                // dynamic drawing and bit 2 the runtime static drawing. Any positive gpleaseredraw
                // forces all three.
                asiobjs[b].getproperties___(0x4FFFFFFF, ref redrawflags);
                if ((gpleaseredraw > 0) || (((int)redrawflags & 1) != 0))
                {
                    // The static buffer is rebuilt between init and cook only when flagged;
                    // otherwise it is left untouched this frame.
                    curd2d.init();
                    asiobjs[b].draw___(staticpen, mobilepen, connexionpen, flags);
                    curd2d.cook();
                }
                if ((gpleaseredraw > 0) || (((int)redrawflags & 4) != 0))
                {
                    // The dynamic buffer gets no init or cook here; it is handed to drawdyn___
                    // directly.
                    curd2d = asiobjs[b].d2ddrawdynamic;
                    asiobjs[b].drawdyn___(curd2d, staticpen, mobilepen, connexionpen, flags);
                }

                // Runtime drawing happens only while runing. Its dynamic part is drawn on every
                // frame with no flag check.
                if (runing)
                {
                    if ((gpleaseredraw > 0) || (((int)redrawflags & 2) != 0))
                    {
                        curd2d = asiobjs[b].d2dvisudrawstatic;
                        curd2d.init();
                        asiobjs[b].visudraw___(truepen, falsepen, unknowpen, flags);
                        curd2d.cook();
                    }
                      curd2d = asiobjs[b].d2dvisudrawdynamic;
                      asiobjs[b].visudrawdyn___(curd2d, truepen, falsepen, unknowpen, flags);
                }
            }
        }
        // The _pleasedrawvlink lines are drawn with a zero origin and one pen per line, built from
        // the matching color entry. The count comes from the x1 list, so all five lists must hold
        // at least that many entries. The lines go into whatever buffer curd2d was last set to.
        int nl = _pleasedrawvlinkx1.Count;
        dx = 0;
        dy = 0;
        gdiobj dragpen = new gdiobj(1, new Color32(128, 128, 128, 255), 1u);
        for (int q = 0; q < nl; q++)
        {
            gdiobj p = new gdiobj(1, _pleasedrawvlinkcolor[q]);
            SelectObject(p);
            MoveToEx(_pleasedrawvlinkx1[q], _pleasedrawvlinky1[q]);
            LineTo(_pleasedrawvlinkx2[q], _pleasedrawvlinky2[q]);
        }
        // Each frame uses up one forced redraw, so setting gpleaseredraw to N redraws every buffer
        // for N frames.
        if (gpleaseredraw > 0)
            gpleaseredraw--;
            
    }

    /// <summary>
    /// Lowercase alias that forwards to SelectObject.
    /// </summary>
    public void selectobject(gdiobj o)
    {
        SelectObject(o);
    }
    /// <summary>
    /// Type 1 sets the pen style and color, type 2 the brush color, and any other type changes
    /// nothing. Only the pen color is read by the shape helpers in this file.
    /// </summary>
    public void SelectObject(gdiobj o)
    {
        switch (o.type)
        {
            case 1:
                drawpenstyle = o.style;
                drawpencolor = o.value;
                break;
            case 2:
                drawbrushcolor = o.value;
                break;
        }
    }
    /// <summary>
    /// Returns its argument itself.
    /// </summary>
    public gdiobj GetStockObject(gdiobj o)
    {
        return (o);
    }
    /// <summary>
    /// Like every helper ending in _, it reads scale exponents from the modifier at ASI_SCALEX_POS
    /// and ASI_SCALEY_POS and applies scale to a coordinate only when its exponent is non-zero. It
    /// then turns the points by the low two bits. Scaling comes first, so the exponents act along
    /// the unturned axes.
    /// </summary>
    public void Chord_(int modifier, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4)
    {

        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        if (sx != 0)
        {
            x1 = scale(x1, (char)sx);
        }
        if (sy != 0)
        {
            y1 = scale(y1, (char)sy);
        }
        if (sx != 0)
        {
            x2 = scale(x2, (char)sx);
        }
        if (sy != 0)
        {
            y2 = scale(y2, (char)sy);
        }
        if (sx != 0)
        {
            x3 = scale(x3, (char)sx);
        }
        if (sy != 0)
        {
            y3 = scale(y3, (char)sy);
        }
        if (sx != 0)
        {
            x4 = scale(x4, (char)sx);
        }
        if (sy != 0)
        {
            y4 = scale(y4, (char)sy);
        }
        // Value 1 maps (x, y) to (-y, x), 2 to (-x, -y) and 3 to (y, -x). Example: (10, 3) becomes
        // (-3, 10), (-10, -3) or (3, -10).
        switch (modifier & 3L)
        {
            case 0: break;
            case 1:
                {
                    int x = x1;
                    x1 = (-y1);
                    y1 = x;
                    x = x2;
                    x2 = (-y2);
                    y2 = x;
                    x = x3;
                    x3 = (-y3);
                    y3 = x;
                    x = x4;
                    x4 = (-y4);
                    y4 = x;
                }
                break;
            case 2:
                {
                    x1 = (-x1);
                    y1 = (-y1);
                    x2 = (-x2);
                    y2 = (-y2);
                    x3 = (-x3);
                    y3 = (-y3);
                    x4 = (-x4);
                    y4 = (-y4);
                }
                break;
            case 3:
                {
                    int x = x1;
                    x1 = y1;
                    y1 = (-x);
                    x = x2;
                    x2 = y2;
                    y2 = (-x);
                    x = x3;
                    x3 = y3;
                    y3 = (-x);
                    x = x4;
                    x4 = y4;
                    y4 = (-x);
                }
                break;
        }
        Chord( x1, y1, x2, y2, x2, y2, x3, y3);
    }
    /// <summary>
    /// Transforms the two bounding corners as Chord_ does. The corners are not reordered, so after
    /// a turn x1 may exceed x2.
    /// </summary>
    public void Ellipse_(int modifier, int x1, int y1, int x2, int y2)
    {

        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        if (sx != 0)
        {
            x1 = scale(x1, (char)sx);
        }
        if (sy != 0)
        {
            y1 = scale(y1, (char)sy);
        }
        if (sx != 0)
        {
            x2 = scale(x2, (char)sx);
        }
        if (sy != 0)
        {
            y2 = scale(y2, (char)sy);
        }
        switch (modifier & 3L)
        {
            case 0: break;
            case 1:
                {
                    int x = x1;
                    x1 = (-y1);
                    y1 = x;
                    x = x2;
                    x2 = (-y2);
                    y2 = x;
                }
                break;
            case 2:
                {
                    x1 = (-x1);
                    y1 = (-y1);
                    x2 = (-x2);
                    y2 = (-y2);
                }
                break;
            case 3:
                {
                    int x = x1;
                    x1 = y1;
                    y1 = (-x);
                    x = x2;
                    x2 = y2;
                    y2 = (-x);
                }
                break;
        }
        Ellipse( x1, y1, x2, y2);
    }
    /// <summary>
    /// Same transform as Ellipse_; the corners reach Rectangle unordered.
    /// </summary>
    public void Rectangle_( int modifier, int x1, int y1, int x2, int y2)
    {

        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        if (sx != 0)
        {
            x1 = scale(x1, (char)sx);
        }
        if (sy != 0)
        {
            y1 = scale(y1, (char)sy);
        }
        if (sx != 0)
        {
            x2 = scale(x2, (char)sx);
        }
        if (sy != 0)
        {
            y2 = scale(y2, (char)sy);
        }
        switch (modifier & 3L)
        {
            case 0: break;
            case 1:
                {
                    int x = x1;
                    x1 = (-y1);
                    y1 = x;
                    x = x2;
                    x2 = (-y2);
                    y2 = x;
                }
                break;
            case 2:
                {
                    x1 = (-x1);
                    y1 = (-y1);
                    x2 = (-x2);
                    y2 = (-y2);
                }
                break;
            case 3:
                {
                    int x = x1;
                    x1 = y1;
                    y1 = (-x);
                    x = x2;
                    x2 = y2;
                    y2 = (-x);
                }
                break;
        }
        Rectangle( x1, y1, x2, y2);
    }
    /// <summary>
    /// Only the corners are transformed. The parameters dx and dy, which hide the fields of the
    /// same name, are passed on unscaled and unturned.
    /// </summary>
    public void RoundRect_(int modifier, int x1, int y1, int x2, int y2, int dx, int dy)
    {

        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        if (sx != 0)
        {
            x1 = scale(x1, (char)sx);
        }
        if (sy != 0)
        {
            y1 = scale(y1, (char)sy);
        }
        if (sx != 0)
        {
            x2 = scale(x2, (char)sx);
        }
        if (sy != 0)
        {
            y2 = scale(y2, (char)sy);
        }
        switch (modifier & 3L)
        {
            case 0: break;
            case 1:
                {
                    int x = x1;
                    x1 = (-y1);
                    y1 = x;
                    x = x2;
                    x2 = (-y2);
                    y2 = x;
                }
                break;
            case 2:
                {
                    x1 = (-x1);
                    y1 = (-y1);
                    x2 = (-x2);
                    y2 = (-y2);
                }
                break;
            case 3:
                {
                    int x = x1;
                    x1 = y1;
                    y1 = (-x);
                    x = x2;
                    x2 = y2;
                    y2 = (-x);
                }
                break;
        }
        RoundRect( x1, y1, x2, y2, dx, dy);
    }
    /// <summary>
    /// Unpacks a 32-bit value with alpha in the top byte, then red, green and blue. Example:
    /// 0xFF102030 gives r 0x10, g 0x20, b 0x30, a 0xFF.
    /// </summary>
    Color32 Color32fromint(uint c)
    {
        byte a = (byte)((c >> 24) & 0xff), g = (byte)((c >> 8) & 0xff), b = (byte)((c) & 0xff), r = (byte)((c >> 16) & 0xff);
        return new Color32(r, g, b, a);
    }

    /// <summary>
    /// Unlike the other plain shapes it applies no screencoef, because Polygon_ has already
    /// converted the points.
    /// </summary>
    void Polygon(decimal[,] point, int len)
    {

        curd2d.addpolygon(point, len, Color32fromint(drawpencolor), defaultthickness);
    }

    /// <summary>
    /// Logical coordinates are converted to buffer units by draw2d.screencoef per axis and drawn
    /// with the current pen color and defaultthickness. Example: screencoef (0.5, 0.25) turns (20,
    /// 40) into (10, 10).
    /// </summary>
    void Rectangle(int x1, int y1, int x2, int y2)
    {
        curd2d.addRect(x1 * draw2d.screencoef.x, y1 * draw2d.screencoef.y, draw2d.screencoef.x * x2, draw2d.screencoef.y * y2, Color32fromint(drawpencolor), defaultthickness);
    }

    /// <summary>
    /// Same per-axis conversion as Rectangle, applied to the two bounding corners.
    /// </summary>
    public void Ellipse(int x1, int y1, int x2, int y2)
    {

        curd2d.addEllipse(x1 * draw2d.screencoef.x, y1 * draw2d.screencoef.y, x2 * draw2d.screencoef.x, y2 * draw2d.screencoef.y, Color32fromint(drawpencolor), defaultthickness);
    }
    /// <summary>
    /// All four points are converted per axis by screencoef before being appended with the pen
    /// color.
    /// </summary>
    public void Chord(int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4)
    {

        curd2d.addChord(x1 * draw2d.screencoef.x, y1 * draw2d.screencoef.y, x2 * draw2d.screencoef.x, y2 * draw2d.screencoef.y, x3 * draw2d.screencoef.x, y3 * draw2d.screencoef.y, x4 * draw2d.screencoef.x, y4 * draw2d.screencoef.y, Color32fromint(drawpencolor), defaultthickness);

    }
    /// <summary>
    /// Only sets the current point gx, gy after transforming it, still in logical units. Nothing is
    /// drawn until LineTo_ or LineTo.
    /// </summary>
    public void MoveToEx_(int modifier, int x, int y)
    {
        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        if (sx != 0)
        {
            x = scale(x, (char)sx);
        }
        if (sy != 0)
        {
            y = scale(y, (char)sy);
        }
        switch (modifier & 3L)
        {
            case 0: break;
            case 1:
                {
                    int x1 = x;
                    x = (-y);
                    y = x1;
                }
                break;
            case 2:
                {
                    x = (-x);
                    y = (-y);
                }
                break;
            case 3:
                {
                    int x1 = x;
                    x = y;
                    y = (-x1);

                }
                break;
        }
        gx = x;
        gy = y;
    }
    /// <summary>
    /// Transforms the end point, then draws from the current point through LineTo. The start point
    /// was transformed with the modifier passed to MoveToEx_, so both ends match only when the same
    /// modifier is used.
    /// </summary>
    public void LineTo_(int modifier, int x, int y)
    {
        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        if (sx != 0)
        {
            x = scale(x, (char)sx);
        }
        if (sy != 0)
        {
            y = scale(y, (char)sy);
        }
        switch (modifier & 3L)
        {
            case 0: break;
            case 1:
                {
                    int x1 = x;
                    x = (-y);
                    y = x1;
                }
                break;
            case 2:
                {
                    x = (-x);
                    y = (-y);
                }
                break;
            case 3:
                {
                    int x1 = x;
                    x = y;
                    y = (-x1);

                }
                break;
        }
        LineTo(x, y);
    }
    /// <summary>
    /// Untransformed version, used by loop for the link lines.
    /// </summary>
    void MoveToEx(int x, int y)
    {
        gx = x;
        gy = y;

    }
    /// <summary>
    /// gx and gy stay in logical units and are converted by screencoef only here. Because the end
    /// becomes the new current point, successive calls draw a connected polyline.
    /// </summary>
    void LineTo(int x, int y)
    {
        curd2d.addline(gx * draw2d.screencoef.x, gy * draw2d.screencoef.y, draw2d.screencoef.x * x, draw2d.screencoef.y * y, Color32fromint(drawpencolor), defaultthickness);
        gx = x;
        gy = y;
    }
    /// <summary>
    /// Changes the caller's array in place, so afterwards it holds buffer units and must not be
    /// transformed again. Only rows 0 to len-1 are used, with x in column 0 and y in column 1.
    /// </summary>
    void Polygon_(int modifier, decimal[,] point, int len)
    {
        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        int i;
        if (sx != 0 || sy != 0)
        {
            for (i = 0; i < len; i++)
            {
                // Each value is cast to int before scale, so any fraction is dropped at this step.
                point[i, 0] = scale((int)(point[i, 0]), (char)sx);
                point[i, 1] = scale((int)(point[i, 1]), (char)sy);
            }
        }
        for (i = 0; i < len; i++)
            switch (modifier & 3)
            {
                case 0: break;
                case 1:
                    {
                        int x1 = (int)point[i, 0];
                        point[i, 0] = (-point[i, 1]);
                        point[i, 1] = x1;
                    }
                    break;
                case 2:
                    {
                        point[i, 0] = (-point[i, 0]);
                        point[i, 1] = (-point[i, 1]);
                    }
                    break;
                case 3:
                    {
                        int x1 = (int)point[i, 0];
                        point[i, 0] = point[i, 1];
                        point[i, 1] = (-x1);

                    }
                    break;
            }
        for (i = 0; i < len; i++)
        {
            // Conversion to buffer units happens here, through float, rather than in Polygon.
            point[i, 0] = (decimal)((float)point[i, 0] * draw2d.screencoef.x); point[i, 1] = (decimal)((float)point[i, 1] * draw2d.screencoef.y);
        }
        Polygon(point, len);
    }

    /// <summary>
    /// An empty string returns 0 without drawing. A null string throws at the Length check.
    /// </summary>
    public int DrawText_(int modifier, string lp, int nCount, ref Rect lpRect, uint format)
    {
        if (lp.Length == 0)
            return 0;
        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        int left = lpRect.left, top = lpRect.top, right = lpRect.right, bottom = lpRect.bottom;
        if (sx != 0)
            left = scale(left, (char)sx);
        if (sy != 0)
            top = scale(top, (char)sy);
        if (sx != 0)
            right = scale(right, (char)sx);
        if (sy != 0)
            bottom = scale(bottom, (char)sy);
        switch (modifier & 3L)
        {
            case 0: break;
            case 1:
                {
                    int e = left;
                    left = -top;
                    top = e;
                    e = right;
                    right = -bottom;
                    bottom = e;
                }
                break;
            case 2:
                {
                    left = -left;
                    top = -top;
                    right = -right;
                    bottom = -bottom;
                }
                break;
            case 3:
                {
                    int e = left;
                    left = top;
                    top = (-e);
                    e = right;
                    right = bottom;
                    bottom = (-e);
                }
                break;
        }
        // After a turn, left may exceed right, so the box is rebuilt from the minimum and maximum
        // of each axis and written back through the ref parameter. Example: turn 1 on (0, 0, 40,
        // 10) gives left 0, top 0, right -10, bottom 40, stored as -10, 0, 0, 40. Text drawn this
        // way is never rotated; only its box moves.
        lpRect = new Rect(Math.Min(left, right), Math.Min(top, bottom), Math.Max(left, right), Math.Max(top, bottom));
        return DrawText(lp, nCount, ref lpRect, format);
    }
    /// <summary>
    /// Only the turn bits set the text angle: 1 gives 90 degrees, 3 gives 270, and 0 and 2 give 0.
    /// The rectangle coordinates are only converted by screencoef here.
    /// </summary>
    public int DrawRText(int modifier, string lp, int nCount, ref Rect lpRect, uint format)
    {
        float angle = 0;
        switch (modifier & 3L)
        {
            case 0:
                break;
            case 1:
                angle += 90;
                break;
            case 2:
                break;
            case 3:
                angle += 270;
                break;
        }
        float left = (lpRect.left * draw2d.screencoef.x), top = (lpRect.top * draw2d.screencoef.y), right = (lpRect.right * draw2d.screencoef.x), bottom = (lpRect.bottom * draw2d.screencoef.y);
        // With format bit 0x400 set, the text is measured instead of drawn, and measureText
        // receives lpRect by reference. With the bit clear, text is drawn in drawtextcolor at
        // fontsize.
        if ((format & 0x400) == 0)
        {
            curd2d.addText(lp, left, top, right, bottom, Color32fromint(drawtextcolor), fontsize, format, angle);
        }
        else
        {
            curd2d.measureText(lp, ref lpRect, fontsize, format, angle);
            ///calculer la rect de la mesure du texte
        }
        return 0;
    }
    /// <summary>
    /// Same drawing or measuring choice as DrawRText, with angle 0. It returns 0 in both cases.
    /// </summary>
    public int DrawText(string lp, int nCount, ref Rect lpRect, uint format)
    {
        float left = (lpRect.left * draw2d.screencoef.x), top = (lpRect.top * draw2d.screencoef.y), right = (lpRect.right * draw2d.screencoef.x), bottom = (lpRect.bottom * draw2d.screencoef.y);
        if ((format & 0x400) == 0)
        {
            curd2d.addText(lp, left, top, right, bottom, Color32fromint(drawtextcolor), fontsize, format, 0f);
        }
        else
        {
            curd2d.measureText(lp, ref lpRect, fontsize, format, 0f);
            ///calculer la rect de la mesure du texte
        }
        return (0);
    }
    void RoundRect(int x1, int y1, int x2, int y2, int dx, int dy)
    {
    }
    public void SetBkMode(int o)
    {
    }
    /// <summary>
    /// The value is packed as Color32fromint expects, with alpha in the top byte. It applies to
    /// later DrawText and DrawRText calls.
    /// </summary>
    public void SetTextColor(uint c)
    {
        drawtextcolor = c;
    }
    /// <summary>
    /// Takes the rectangle by value and applies the same scale and turn as DrawText_. It passes the
    /// modifier on, so DrawRText also derives the text angle from it.
    /// </summary>
    public int DrawRText_(int modifier, string lp, int nCount, Rect lpRect, uint format)
    {
        int left, right, top, bottom;
        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        left = lpRect.left; top = lpRect.top; right = lpRect.right; bottom = lpRect.bottom;
        if (sx != 0)
            left = scale(left, (char)sx);
        if (sy != 0)
            top = scale(top, (char)sy);
        if (sx != 0)
            right = scale(right, (char)sx);
        if (sy != 0)
            bottom = scale(bottom, (char)sy);
        switch (modifier & 3L)
        {
            case 0: break;
            case 1:
                {
                    int e = left;
                    left = -top;
                    top = e;
                    e = right;
                    right = -bottom;
                    bottom = e;
                }
                break;
            case 2:
                {
                    left = -left;
                    top = -top;
                    right = -right;
                    bottom = -bottom;
                }
                break;
            case 3:
                {
                    int e = left;
                    left = top;
                    top = -e;
                    e = right;
                    right = bottom;
                    bottom = -e;
                }
                break;
        }
        int l = Math.Min(left, right);
        int r = Math.Max(left, right);
        int t = Math.Min(top, bottom);
        int b = Math.Max(top, bottom);
        // The rectangle is normalized here, but DrawRText uses the modifier again for the text
        // angle. The caller's rectangle is written in place, so a measure reaches it.
        lpRect.left = l; lpRect.top = t; lpRect.right = r; lpRect.bottom = b;
        return (DrawRText(modifier, lp, nCount, ref lpRect, format));
    }

    void SetArcDirection_(int modifier, int b)
    {

        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        if (BitConverter.ToSingle(BitConverter.GetBytes(sx), 0) < 0 && BitConverter.ToSingle(BitConverter.GetBytes(sy), 0) >= 0 || BitConverter.ToSingle(BitConverter.GetBytes(sx), 0) >= 0 && BitConverter.ToSingle(BitConverter.GetBytes(sy), 0) < 0)
        {
            if (arcdirection == 1)
            {
                arcdirection = 0;
            }
            else
            {
                arcdirection = 1;
            }
        }
        setarcdirection(b);
    }

    void setarcdirection(int b)
    {
        arcdirection = (uint)b;
    }
    /// <summary>
    /// Applies the shared scale and turn to all four points. Unlike the other helpers, it also
    /// passes the raw modifier on to Arc.
    /// </summary>
    void Arc_(int modifier, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4)
    {

        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        if (sx != 0)
        {
            x1 = scale(x1, (char)sx);
        }
        if (sy != 0)
        {
            y1 = scale(y1, (char)sy);
        }
        if (sx != 0)
        {
            x2 = scale(x2, (char)sx);
        }
        if (sy != 0)
        {
            y2 = scale(y2, (char)sy);
        }
        if (sx != 0)
        {
            x3 = scale(x3, (char)sx);
        }
        if (sy != 0)
        {
            y3 = scale(y3, (char)sy);
        }
        if (sx != 0)
        {
            x4 = scale(x4, (char)sx);
        }
        if (sy != 0)
        {
            y4 = scale(y4, (char)sy);
        }
        switch (modifier & 3L)
        {
            case 0: break;
            case 1:
                {
                    int x = x1;
                    x1 = (-y1);
                    y1 = x;
                    x = x2;
                    x2 = (-y2);
                    y2 = x;
                    x = x3;
                    x3 = (-y3);
                    y3 = x;
                    x = x4;
                    x4 = (-y4);
                    y4 = x;
                }
                break;
            case 2:
                {
                    x1 = (-x1);
                    y1 = (-y1);
                    x2 = (-x2);
                    y2 = (-y2);
                    x3 = (-x3);
                    y3 = (-y3);
                    x4 = (-x4);
                    y4 = (-y4);
                }
                break;
            case 3:
                {
                    int x = x1;
                    x1 = y1;
                    y1 = (-x);
                    x = x2;
                    x2 = y2;
                    y2 = (-x);
                    x = x3;
                    x3 = y3;
                    y3 = (-x);
                    x = x4;
                    x4 = y4;
                    y4 = (-x);
                }
                break;
        }
        Arc(x1, y1, x2, y2, x3, y3, x4, y4, modifier);
    }
    void Arc(int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int modifier)
    {

    }
    /// <summary>
    /// Transforms a rectangle through its ref parameters without drawing. Scaling is written back
    /// even for turn 0, because the early return in that case comes after it.
    /// </summary>
    void rotaterect_(int modifier, ref int x1, ref int y1, ref int x2, ref int y2)
    {

        uint sx = (uint)(modifier >> ASI_SCALEX_POS) & ASI_SCALEX_MASK, sy = (uint)(modifier >> ASI_SCALEY_POS) & ASI_SCALEY_MASK;	/* signed scale exponents */
        if (sx != 0)
        {
            x1 = scale(x1, (char)sx);
        }
        if (sy != 0)
        {
            y1 = scale(y1, (char)sy);
        }
        if (sx != 0)
        {
            x2 = scale(x2, (char)sx);
        }
        if (sy != 0)
        {
            y2 = scale(y2, (char)sy);
        }
        switch (modifier & 3)
        {
            case 0: return;
            case 1:
                {
                    int x = x1;
                    x1 = (-y1);
                    y1 = x;
                    x = x2;
                    x2 = (-y2);
                    y2 = x;
                }
                break;
            case 2:
                {
                    x1 = (-x1);
                    y1 = (-y1);
                    x2 = (-x2);
                    y2 = (-y2);
                }
                break;
            case 3:
                {
                    int x = x1;
                    x1 = y1;
                    y1 = (-x);
                    x = x2;
                    x2 = y2;
                    y2 = (-x);
                }
                break;
        }
    }


    public bool runx()
    {
        List<xnode> xnodes = new List<xnode>();
        List<xseg> xsegs = new List<xseg>();
        List<int> cpv = new List<int>();
        List<int> cvtrace = new List<int>();
        return true;
    }
}



}
