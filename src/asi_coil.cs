/*
 * Draws and runs one schematic component drawn as one of ten numbered models (model___ 0 to 9).
 * Each model is a rectangular body between two leads, with model-specific marks, a second body for
 * models 2 and 9, and text labels. The host gets an unmanaged block from dllinit___ and then uses
 * validatedata___ to copy the single datas instance D to or from it. It reads and writes D's
 * fields through getproperties___ and setproperties___ by numeric id. draw___ paints the static
 * outline with one pen. visudraw___ repaints the body and leads with true, false or unknown pens
 * chosen from value___, value2___ and etat1___..etat4___. Changing the value id pushes 0 or 1 to
 * the variable named by symbol___, and getconnexion___ with getlinkedconnexion___ describe the
 * terminals as left/right pairs.
 */
using System;
using System.Runtime.InteropServices;
using lorvenor;

internal class asi_coil : lorvenor.asi.asiobj
{
    private const int SEUIL = 6;
    /// <summary>
    /// Sizes lasttension___ in dllinit___ and has to stay equal to that field's SizeConst of 100,
    /// because marshaling rejects an embedded array whose length differs from its declared size.
    /// </summary>
    private const int NLASTTENSION = 100;

    /// <summary>
    /// The one state record for this component; every method reads or writes it, and
    /// validatedata___ mirrors it to acodata.
    /// </summary>
    private asi_coil.datas D = new asi_coil.datas();
    /// <summary>
    /// Address of the unmanaged copy of D, set once by dllinit___ and used by validatedata___ in
    /// both directions; it is zero until dllinit___ has run.
    /// </summary>
    private nint acodata;
    /// <summary>
    /// Equals the count of model numbers, 0 through 9, that the switches below handle.
    /// </summary>
    private const int NMODELS = 10;

    /// <summary>
    /// Paints the static outline in staticpen: the symbol___ label, the optional symbol2___ label,
    /// the terminal names, then the body and marks chosen by model___. A model___ outside 0..9 gets
    /// labels but no body.
    /// </summary>
    public override void draw___(lorvenor.asi.gdiobj staticpen, lorvenor.asi.gdiobj mobilpen, lorvenor.asi.gdiobj connexionpen, int rotation)
    {
        // Masking with 254 clears bit 0 and every bit above bit 7 while keeping bits 1..7, so a
        // pending 15 set by a value change becomes 14.
        D.pleaseredraw___ = (D.pleaseredraw___ & 254);
        lorvenor.asi.Rect rect = new lorvenor.asi.Rect();
        lorvenor.asi.resetminmax();
        SelectObject(staticpen);
        // symbol___ must already be allocated, which dllinit___ does; an empty first character
        // skips the label and its tick.
        if (D.symbol___[0] != (char)0)
        {
            gasi.SetTextColor(staticpen.value);
            SetBkMode(0);
            rect.left = 0;
            rect.right = 0;
            rect.top = 0;
            rect.bottom = 0;
            // This call starts from a zero rectangle and is used only for the extents it writes
            // back; right1 and left1 then set where the label and tick are placed.
            DrawText_(rotation, lorvenor.asi.asiobj.tostr(D.symbol___), D.symbol___.Length, ref rect, 1318U);
            int right1 = rect.right;
            int left1 = rect.left;
            // Only the two low bits of rotation pick the layout. Cases 0 and 2 are identical, and
            // 1 and 3 differ only in which of top or bottom gets the extent.
            switch (rotation & 3)
            {
                case 0:
                    rect.left = 25;
                    rect.right = 45;
                    // The label sits in the column x 25..45 above the body; for example left1 = 0
                    // gives top -10 and bottom 0.
                    rect.top = -left1 - 10;
                    rect.bottom = 0;
                    // Models 4 and 5 draw a filled block at y -12..0 above the body, so label and
                    // tick move up 15 units; with left1 = 0 the label spans -25..-15.
                    if (D.model___ == 4 || D.model___ == 5)
                    {
                        rect.top -= 15;
                        rect.bottom -= 15;
                        MoveToEx_(rotation, 35, -left1 - 13 - 15);
                        LineTo_(rotation, 35, -left1 - 23 - 15);
                    }
                    else
                    {
                        MoveToEx_(rotation, 35, -left1 - 13);
                        LineTo_(rotation, 35, -left1 - 23);
                    }
                    DrawText_(rotation, lorvenor.asi.asiobj.tostr(D.symbol___), D.symbol___.Length, ref rect, 293U);
                    break;
                case 1:
                    rect.left = 25;
                    rect.right = 45;
                    rect.top = 0;
                    rect.bottom = -right1;
                    if (D.model___ == 4 || D.model___ == 5)
                    {
                        rect.top -= 15;
                        rect.bottom -= 15;
                        MoveToEx_(rotation, 35, -right1 - 3 - 15);
                        LineTo_(rotation, 35, -right1 - 13 - 15);
                    }
                    else
                    {
                        MoveToEx_(rotation, 35, -right1 - 3);
                        LineTo_(rotation, 35, -right1 - 13);
                    }
                    DrawText_(rotation, lorvenor.asi.asiobj.tostr(D.symbol___), D.symbol___.Length, ref rect, 294U);
                    break;
                case 2:
                    rect.left = 25;
                    rect.right = 45;
                    rect.top = -left1 - 10;
                    rect.bottom = 0;
                    if (D.model___ == 4 || D.model___ == 5)
                    {
                        rect.top -= 15;
                        rect.bottom -= 15;
                        MoveToEx_(rotation, 35, -left1 - 13 - 15);
                        LineTo_(rotation, 35, -left1 - 23 - 15);
                    }
                    else
                    {
                        MoveToEx_(rotation, 35, -left1 - 13);
                        LineTo_(rotation, 35, -left1 - 23);
                    }
                    DrawText_(rotation, lorvenor.asi.asiobj.tostr(D.symbol___), D.symbol___.Length, ref rect, 293U);
                    break;
                case 3:
                    rect.left = 25;
                    rect.right = 45;
                    rect.top = -right1;
                    rect.bottom = 0;
                    if (D.model___ == 4 || D.model___ == 5)
                    {
                        rect.top -= 15;
                        rect.bottom -= 15;
                        MoveToEx_(rotation, 35, -right1 - 3 - 15);
                        LineTo_(rotation, 35, -right1 - 13 - 15);
                    }
                    else
                    {
                        MoveToEx_(rotation, 35, -right1 - 3);
                        LineTo_(rotation, 35, -right1 - 13);
                    }
                    DrawText_(rotation, lorvenor.asi.asiobj.tostr(D.symbol___), D.symbol___.Length, ref rect, 294U);
                    break;
            }
        }
        // The second label is drawn only for model 9 and placed beside the second body at y
        // 80..120, not above the first.
        if (D.model___ == 9 && D.symbol2___[0] != (char)0)
        {
            gasi.SetTextColor(staticpen.value);
            SetBkMode(0);
            rect.left = 0;
            rect.right = 0;
            rect.top = 0;
            rect.bottom = 0;
            DrawText_(rotation, lorvenor.asi.asiobj.tostr(D.symbol2___), D.symbol2___.Length, ref rect, 1318U);
            int right2 = rect.right;
            int left2 = rect.left;
            switch (rotation & 3)
            {
                case 0:
                    MoveToEx_(rotation, 35, 155 - left2 - 13);
                    LineTo_(rotation, 35, 155 - left2 - 23);
                    rect.left = 25;
                    rect.right = 45;
                    rect.top = 130 - left2 - 10;
                    rect.bottom = 130;
                    DrawText_(rotation, lorvenor.asi.asiobj.tostr(D.symbol2___), D.symbol2___.Length, ref rect, 293U);
                    break;
                case 1:
                    MoveToEx_(rotation, 35, 135 + right2 - 3);
                    LineTo_(rotation, 35, 135 + right2 - 13);
                    rect.left = 25;
                    rect.right = 45;
                    rect.top = 122;
                    rect.bottom = 122 + right2;
                    DrawText_(rotation, lorvenor.asi.asiobj.tostr(D.symbol2___), D.symbol2___.Length, ref rect, 294U);
                    break;
                case 2:
                    MoveToEx_(rotation, 35, 155 - left2 - 13);
                    LineTo_(rotation, 35, 155 - left2 - 23);
                    rect.left = 25;
                    rect.right = 45;
                    rect.top = 130 - left2 - 10;
                    rect.bottom = 130;
                    DrawText_(rotation, lorvenor.asi.asiobj.tostr(D.symbol2___), D.symbol2___.Length, ref rect, 293U);
                    break;
                case 3:
                    MoveToEx_(rotation, 35, 135 + right2 - 3);
                    LineTo_(rotation, 35, 135 + right2 - 13);
                    rect.left = 25;
                    rect.right = 45;
                    rect.top = 122 + right2;
                    rect.bottom = 122;
                    DrawText_(rotation, lorvenor.asi.asiobj.tostr(D.symbol2___), D.symbol2___.Length, ref rect, 294U);
                    break;
            }
        }
        lorvenor.asi.Rect rect1 = new lorvenor.asi.Rect();
        SetBkMode(0);
        lorvenor.asi.SetRect(ref rect1, 10, 25, 20, 35);
        // Terminal names sit beside the top leads at y 25..35: A2 on the left (x 10..20) and A1 on
        // the right (x 55..65).
        DrawText_(rotation, "A2", 2, ref rect1, 261U);
        lorvenor.asi.SetRect(ref rect1, 55, 25, 65, 35);
        DrawText_(rotation, "A1", 2, ref rect1, 261U);
        // Model 9 repeats A2/A1 beside its lower leads at y 100, and model 2 labels its second row
        // B2/B1 at y 60.
        if (D.model___ == 9)
        {
            lorvenor.asi.SetRect(ref rect1, 10, 100, 20, 110);
            DrawText_(rotation, "A2", 2, ref rect1, 261U);
            lorvenor.asi.SetRect(ref rect1, 55, 100, 65, 110);
            DrawText_(rotation, "A1", 2, ref rect1, 261U);
        }
        if (D.model___ == 2)
        {
            lorvenor.asi.SetRect(ref rect1, 10, 60, 20, 70);
            DrawText_(rotation, "B2", 2, ref rect1, 261U);
            lorvenor.asi.SetRect(ref rect1, 55, 60, 65, 70);
            DrawText_(rotation, "B1", 2, ref rect1, 261U);
        }
        // All ten cases draw the same base: left lead 0..25 and right lead 45..70 at y 20 around
        // the body rectangle 25,0..45,40 with an empty brush.
        switch (D.model___)
        {
            case 0:
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                break;
            case 1:
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                // Model 1 adds a dashed vertical link under the body down to a crossed box at x
                // 20..50, y 50..70, with stubs out to x 10 and x 60.
                MoveToEx_(rotation, 35, 40);
                LineTo_(rotation, 35, 45);
                MoveToEx_(rotation, 35, 50);
                LineTo_(rotation, 35, 55);
                MoveToEx_(rotation, 20, 50);
                LineTo_(rotation, 50, 70);
                LineTo_(rotation, 50, 50);
                LineTo_(rotation, 20, 70);
                LineTo_(rotation, 20, 50);
                MoveToEx_(rotation, 20, 60);
                LineTo_(rotation, 10, 60);
                MoveToEx_(rotation, 50, 60);
                LineTo_(rotation, 60, 60);
                break;
            case 2:
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                MoveToEx_(rotation, 0, 60);
                LineTo_(rotation, 25, 60);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 39, 45, 80);
                MoveToEx_(rotation, 45, 60);
                LineTo_(rotation, 70, 60);
                break;
            case 3:
            case 4:
            case 5:
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                // Models 3 and 5 add a small crossed box just under the body at y 39..51; the top
                // edge at 39 overlaps the body's bottom edge.
                if (D.model___ == 3 || D.model___ == 5)
                {
                    Rectangle_(rotation, 25, 39, 45, 51);
                    MoveToEx_(rotation, 25, 40);
                    LineTo_(rotation, 45, 50);
                    MoveToEx_(rotation, 25, 50);
                    LineTo_(rotation, 45, 40);
                }
                // Models 4 and 5 then fill the block above the body with the black brush, which
                // stays selected when the method returns.
                if (D.model___ != 4 && D.model___ != 5)
                    break;
                SelectObject(GetStockObject(BLACK_BRUSH));
                Rectangle_(rotation, 25, 0, 45, -12);
                break;
            case 6:
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                // Models 6 and 7 differ only in where two short slanted strokes cross the body:
                // near the middle for 6 and near the top for 7.
                MoveToEx_(rotation, 25, 18);
                LineTo_(rotation, 45, 22);
                MoveToEx_(rotation, 25, 22);
                LineTo_(rotation, 45, 26);
                break;
            case 7:
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                MoveToEx_(rotation, 25, 10);
                LineTo_(rotation, 45, 14);
                MoveToEx_(rotation, 25, 14);
                LineTo_(rotation, 45, 18);
                break;
            case 8:
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                // Model 8 adds a small stepped line inside the body from x 30 to x 40.
                MoveToEx_(rotation, 30, 20);
                LineTo_(rotation, 35, 20);
                LineTo_(rotation, 35, 25);
                LineTo_(rotation, 40, 25);
                break;
            // Model 9 stacks a second body at y 80..120 under the first, joined through the same
            // crossed box as model 1, with its own leads at y 100.
            case 9:
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                Rectangle_(rotation, 25, 80, 45, 120);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                MoveToEx_(rotation, 35, 40);
                LineTo_(rotation, 35, 45);
                MoveToEx_(rotation, 35, 50);
                LineTo_(rotation, 35, 55);
                MoveToEx_(rotation, 35, 65);
                LineTo_(rotation, 35, 70);
                MoveToEx_(rotation, 35, 75);
                LineTo_(rotation, 35, 80);
                MoveToEx_(rotation, 20, 50);
                LineTo_(rotation, 50, 70);
                LineTo_(rotation, 50, 50);
                LineTo_(rotation, 20, 70);
                LineTo_(rotation, 20, 50);
                MoveToEx_(rotation, 20, 60);
                LineTo_(rotation, 10, 60);
                MoveToEx_(rotation, 50, 60);
                LineTo_(rotation, 60, 60);
                MoveToEx_(rotation, 0, 100);
                LineTo_(rotation, 25, 100);
                MoveToEx_(rotation, 45, 100);
                LineTo_(rotation, 70, 100);
                break;
        }
    }

    /// <summary>
    /// Repaints only the parts that change state, drawing each over draw___'s outline with the pen
    /// that matches its state. value___ chooses the body pen, etat1___ the left lead, etat2___ the
    /// right lead, and etat3___/etat4___ the second row where one exists.
    /// </summary>
    public override void visudraw___(lorvenor.asi.gdiobj truepen, lorvenor.asi.gdiobj falsepen, lorvenor.asi.gdiobj unknowpen, int rotation)
    {
        switch (D.model___)
        {
            case 0:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
                // Only -1, 1 and 0 pick a pen here; any other value___ leaves the previously
                // selected pen in use for the body.
                if (D.value___ == -1)
                    SelectObject(unknowpen);
                if (D.value___ == 1)
                    SelectObject(truepen);
                if (D.value___ == 0)
                    SelectObject(falsepen);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                if (D.etat1___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                if (D.etat2___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                // Models 3, 4 and 5 write a counter above the body at (0,-20), capping each
                // duration at tempo___ with Math.Min. For example onduring___ 0.5 with tempo___
                // 0.1 gives "0.1/0.1", formatted with the current culture.
                if (D.model___ == 3)
                {
                    SetTextColor(lorvenor.asi.RGB(0U, 0U, 0U));
                    string str = string.Format("{0}/{1}", (object)Math.Min((double)D.onduring___, D.tempo___), (object)D.tempo___);
                    SetBkMode(0);
                    lorvenor.asi.Rect rect = new lorvenor.asi.Rect();
                    lorvenor.asi.SetRect(ref rect, 0, -20, 0, -20);
                    DrawText_(rotation, str, str.Length, ref rect, 261U);
                }
                if (D.model___ == 4)
                {
                    SetTextColor(lorvenor.asi.RGB(0U, 0U, 0U));
                    string str = string.Format("{0}/{1}", (object)Math.Min((double)D.offduring___, D.tempo___), (object)D.tempo___);
                    SetBkMode(0);
                    lorvenor.asi.Rect rect = new lorvenor.asi.Rect();
                    lorvenor.asi.SetRect(ref rect, 0, -20, 0, -20);
                    DrawText_(rotation, str, str.Length, ref rect, 261U);
                }
                if (D.model___ != 5)
                    break;
                SetTextColor(lorvenor.asi.RGB(0U, 0U, 0U));
                // Model 5 shows both durations, on first and off second, each capped at tempo___,
                // followed by tempo___.
                string str1 = string.Format("{0}/{1}/{2}", (object)Math.Min((double)D.onduring___, D.tempo___), (object)Math.Min((double)D.offduring___, D.tempo___), (object)D.tempo___);
                SetBkMode(0);
                lorvenor.asi.Rect rect1 = new lorvenor.asi.Rect();
                lorvenor.asi.SetRect(ref rect1, 0, -20, 0, -20);
                DrawText_(rotation, str1, str1.Length, ref rect1, 261U);
                break;
            case 1:
                // Unlike the first group, any nonzero value___ here, including the -1 set by
                // init___, selects truepen.
                if (D.value___ != 0)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 33, 40);
                LineTo_(rotation, 33, 60);
                MoveToEx_(rotation, 37, 40);
                LineTo_(rotation, 37, 60);
                MoveToEx_(rotation, 20, 50);
                LineTo_(rotation, 50, 70);
                LineTo_(rotation, 50, 50);
                LineTo_(rotation, 20, 70);
                LineTo_(rotation, 20, 50);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                if (D.etat1___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                if (D.etat2___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                break;
            case 9:
                if (D.value___ != 0)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 20, 50);
                LineTo_(rotation, 50, 70);
                LineTo_(rotation, 50, 50);
                LineTo_(rotation, 20, 70);
                LineTo_(rotation, 20, 50);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                // The second body follows value2___, which init___ sets to -1, so it shows truepen
                // until a 0 is written through id 1342177287.
                if (D.value2___ != 0)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                Rectangle_(rotation, 25, 80, 45, 120);
                if (D.etat1___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                if (D.etat2___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                if (D.etat3___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 0, 100);
                LineTo_(rotation, 25, 100);
                if (D.etat4___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 45, 100);
                LineTo_(rotation, 70, 100);
                break;
            case 2:
                // Model 2 paints both bodies from value___; only the leads of the two rows have
                // separate states.
                if (D.value___ != 0)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 0, 45, 40);
                if (D.etat1___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 0, 20);
                LineTo_(rotation, 25, 20);
                if (D.etat2___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 45, 20);
                LineTo_(rotation, 70, 20);
                if (D.value___ != 0)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                SelectObject(GetStockObject(NULL_BRUSH));
                Rectangle_(rotation, 25, 40, 45, 80);
                if (D.etat3___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 0, 60);
                LineTo_(rotation, 25, 60);
                if (D.etat4___ == 1)
                    SelectObject(truepen);
                else
                    SelectObject(falsepen);
                MoveToEx_(rotation, 45, 60);
                LineTo_(rotation, 70, 60);
                break;
        }
    }

    /// <summary>
    /// Does nothing for this component.
    /// </summary>
    public override void animate___()
    {
    }

    /// <summary>
    /// Pairs each terminal with its partner by flipping the lowest bit, so 0↔1, 2↔3 and so on. This
    /// matches getconnexion___, which lists each row's left terminal before its right one; for
    /// example num 2 gives 3. list must hold at least one element.
    /// </summary>
    public override int getlinkedconnexion___(uint num, ref uint[] list)
    {
        list[0] = num ^ 1U;
        return 1;
    }

    /// <summary>
    /// Reports the terminal points in body coordinates: always the top row at y 20 (x 0 and x 70),
    /// then a second row at y 100 for model 9 or at y 60 for model 2. The arrays therefore need
    /// room for four entries, and nconnexion[0] receives the count, 2 or 4.
    /// </summary>
    public override void getconnexion___(
      ref int[] nconnexion,
      ref int[] connexiontype,
      ref Decimal[] connexionsx,
      ref Decimal[] connexionsy)
    {
        int index1 = 0;
        connexiontype[index1] = 2;
        connexionsx[index1] = 0;
        connexionsy[index1++] = 20;
        connexiontype[index1] = 2;
        connexionsx[index1] = 70;
        connexionsy[index1++] = 20;
        if (D.model___ == 9)
        {
            connexiontype[index1] = 2;
            connexionsx[index1] = 0;
            connexionsy[index1++] = 100;
            connexiontype[index1] = 2;
            connexionsx[index1] = 70;
            connexionsy[index1++] = 100;
        }
        if (D.model___ == 2)
        {
            connexiontype[index1] = 2;
            connexionsx[index1] = 0;
            connexionsy[index1++] = 60;
            connexiontype[index1] = 2;
            connexionsx[index1] = 70;
            connexionsy[index1++] = 60;
        }
        nconnexion[0] = index1;
    }

    /// <summary>
    /// Returns 1 and fills value for each known id, and returns 0 with value untouched for any
    /// other id. Several ids read fields that the same id does not write in setproperties___; for
    /// example 1342177281 reads tempo___ as a float but sets etat1___.
    /// </summary>
    public override int getproperties___(int propertie, ref object value)
    {
        switch (propertie)
        {
            case 0:
                value = D.largeur___;
                return 1;
            case 1:
                value = D.hauteur___;
                return 1;
            case 2:
                value = D.selectionne___;
                return 1;
            // Id 3 always reads 0 and cannot be set.
            case 3:
                value = 0;
                return 1;
            case 4:
                value = D.rotation___;
                return 1;
            case 5:
                value = D.posx___;
                return 1;
            case 6:
                value = D.posy___;
                return 1;
            case 7:
                value = D.ref___;
                return 1;
            case 8:
                value = D.desi___;
                return 1;
            case 9:
                value = D.fourni___;
                return 1;
            case 256:
                value = D.resistance___;
                return 1;
            case 258:
                value = D.intensity___;
                return 1;
            case 1024:
                value = 987;
                return 1;
            case 1025:
                value = D.symbol___;
                return 1;
            // Ids 1025 and 1280 both return the same symbol___ array; only 1280 can also be
            // written.
            case 1280:
                value = D.symbol___;
                return 1;
            case 1342177280:
                value = D.model___;
                return 1;
            case 1342177281:
                value = (float)D.tempo___;
                return 1;
            case 1342177282:
                value = D.lock___;
                return 1;
            case 1342177279:
                value = D.pleaseredraw___;
                return 1;
            // Reading this id has a side effect: for models 0..9 it sets yengine___ to 1 and
            // returns a fixed value. Any other model gets uint.MaxValue, and 1 is returned either
            // way.
            case 1432778632:
                switch (D.model___)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                        value = 2147483656U;
                        D.yengine___ = 1;
                        return 1;
                    default:
                        value = uint.MaxValue;
                        return 1;
                }

            default:
                return 0;
        }
    }

    /// <summary>
    /// Writes D fields by the same numeric ids, returning 1 when stored and 0 for read-only or
    /// unknown ids. Each cast unboxes directly, so value must box exactly int, float or char[] as
    /// cast; a boxed uint, long or double throws InvalidCastException.
    /// </summary>
    public override int setproperties___(int propertie, object value)
    {
        switch (propertie)
        {
            case 0:
                return 0;
            case 1:
                return 0;
            case 2:
                // Needs a boxed int, which is then reinterpreted as uint.
                D.selectionne___ = (uint)(int)value;
                return 1;
            case 3:
                return 0;
            case 4:
                D.rotation___ = (int)value;
                return 1;
            case 5:
                D.posx___ = (int)value;
                return 1;
            case 6:
                D.posy___ = (int)value;
                return 1;
            case 7:
                // The array replaces the field as given; validatedata___ later needs it to be
                // exactly 512 long to marshal.
                D.ref___ = (char[])value;
                return 1;
            case 8:
                D.desi___ = (char[])value;
                return 1;
            case 9:
                D.fourni___ = (char[])value;
                return 1;
            case 258:
                D.intensity___ = (float)value;
                return 1;
            case 1280:
                D.symbol___ = (char[])value;
                return 1;
            case 1342177279:
                D.pleaseredraw___ = (int)value;
                return 1;
            // value___ is stored on every call, but the redraw bits and the variable write happen
            // only when it differs from lastvalue___. init___ sets lastvalue___ to -1, so the
            // first 0 or 1 always triggers. For example, on model 0 writing 0 then 0 again calls
            // quickvarwrite once.
            case 1342177280:
                D.value___ = (int)value;
                if (D.lastvalue___ != D.value___)
                {
                    // Setting the low four bits requests a redraw; draw___ clears bit 0 again.
                    D.pleaseredraw___ = (D.pleaseredraw___ | 15);
                    switch (this.D.model___)
                    {
                        case 6:
                            // Model 6 writes 1 only when the value becomes 1 and writes nothing
                            // when it becomes anything else; model 7 writes 0 in that same case.
                            if ((int)value == 1)
                            {
                                quickvarwrite(this.D.symbol___, 1);
                                break;
                            }
                            break;
                        case 7:
                            if ((int)value == 1)
                            {
                                quickvarwrite(this.D.symbol___, 0);
                                break;
                            }
                            break;
                        default:
                            // For other models any nonzero value, including -1, is written as 1.
                            quickvarwrite(this.D.symbol___, (int)value == 0 ? 0 : 1);
                            break;
                    }
                    this.D.lastvalue___ = this.D.value___;
                }
                return 1;
            case 1342177281:
                this.D.etat1___ = (int)value;
                return 1;
            case 1342177282:
                this.D.etat2___ = (int)value;
                return 1;
            case 1342177283:
                this.D.etat3___ = (int)value;
                return 1;
            case 1342177284:
                this.D.etat4___ = (int)value;
                return 1;
            // Ids 1342177285 and 1342177286 are the durations shown by visudraw___ for models 3 to
            // 5.
            case 1342177285:
                this.D.offduring___ = (float)value;
                return 1;
            case 1342177286:
                this.D.onduring___ = (float)value;
                return 1;
            case 1342177287:
                this.D.value2___ = (int)value;
                return 1;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Reports zero action zones and leaves rect and id unchanged, which fits mouseevent___ doing
    /// nothing.
    /// </summary>
    public override void getactionzones___(
      int rotation,
      ref Decimal[] nactionzones,
      ref int[] rect,
      ref int[] id)
    {
        nactionzones[0] = 0;
    }

    /// <summary>
    /// Resets runtime state without touching position, size, labels or tempo___. value___ and
    /// lastvalue___ start at -1, so the unknown pen is shown and the next 0 or 1 written through
    /// the value id is treated as a change.
    /// </summary>
    public override void init___()
    {
        // Sets bit 0 so the outline is drawn again.
        this.D.pleaseredraw___ = (this.D.pleaseredraw___ | 1);
        this.D.lastvalue___ = -1;
        this.D.value___ = -1;
        this.D.value2___ = -1;
        this.D.value3___ = 0;
        this.D.lockvalue___ = 0;
        this.D.quickread___ = 0;
        this.D.notfirstrun___ = false;
        this.D.counstat0___ = 0;
        this.D.counstat1___ = 0;
        this.D.hstat___ = 0;
        this.D.tempofinie2___ = 1;
        this.D.tempolancee2___ = 1;
        this.D.onduring___ = 0.0f;
        this.D.offduring___ = 0.0f;
    }

    public override void mouseevent___(int _event, int zone)
    {
    }

    /// <summary>
    /// Sets the default size, tempo___ and resistance___, then allocates an unmanaged block of the
    /// marshaled size of datas. It copies D into the block and returns its address, also keeping it
    /// in acodata. datasize returns the byte count to the caller.
    /// </summary>
    public override nint dllinit___(lorvenor.asi asi, ref uint datasize)
    {
        D.pleaseredraw___ |= 1;
        gasi = asi;
        this.D.largeur___ = 70U;
        this.D.hauteur___ = 70U;
        this.D.tempo___ = 0.1;
        this.D.resistance___ = 100f;
        datasize = (uint)Marshal.SizeOf<datas>(this.D);
        nint block = Marshal.AllocHGlobal((int)datasize);
        // The copy is made before the char and double arrays below exist; they reach the block
        // only on a later validatedata___(true).
        Marshal.StructureToPtr<asi_coil.datas>(this.D, block, false);
        // Every array gets exactly its SizeConst length, as marshaling needs; symbol___ must be
        // non-null before draw___ reads element 0.
        this.D.symbol___ = new char[512];
        this.D.desi___ = new char[512];
        this.D.ref___ = new char[512];
        this.D.fourni___ = new char[512];
        this.D.lock___ = new char[512];
        this.D.symbol2___ = new char[512];
        this.D.lasttension___ = new double[NLASTTENSION];
        this.acodata = block;
        return block;
    }

    /// <summary>
    /// With read true, D is copied into acodata; otherwise acodata is copied back into D,
    /// overwriting its fields and arrays. dllinit___ must have run first.
    /// </summary>
    public override void validatedata___(bool read)
    {
        if (read)
        {
            Marshal.StructureToPtr<asi_coil.datas>(this.D, this.acodata, false);
        }
        else
        {
            Marshal.PtrToStructure<asi_coil.datas>(this.acodata, this.D);
        }
    }

    /// <summary>
    /// Fields are marshaled in declaration order with 8-byte packing, so their order, types and
    /// SizeConst values define the layout of the unmanaged block the host sees.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private class datas
    {
        // Keep all fields public !!!
        public int posx___;
        public int posy___;
        public int rotation___;
        public uint largeur___;
        public uint hauteur___;
        public uint selectionne___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] symbol___;
        /// <summary>
        /// Chooses the drawing, terminals and value handling; 0 to 9 are handled.
        /// </summary>
        public int model___;
        public uint instance___;
        /// <summary>
        /// Current state: -1 after init___, otherwise the value set through id 1342177280.
        /// </summary>
        public int value___;
        public uint num___;
        /// <summary>
        /// etat1___ and etat2___ color the left and right leads of the top row, and etat3___ and
        /// etat4___ color the second row in models 2 and 9; 1 selects the true pen and anything
        /// else the false pen.
        /// </summary>
        public int etat1___;
        public int etat2___;
        public int etat3___;
        public int etat4___;
        /// <summary>
        /// Upper limit for the durations shown by visudraw___; dllinit___ sets it to 0.1.
        /// </summary>
        public double tempo___;
        public uint valtempo___;
        public int tempolancee___;
        public int tempofinie___;
        /// <summary>
        /// Last value seen by setproperties___, used to detect a change.
        /// </summary>
        public int lastvalue___;
        public uint valtempo2___;
        public int tempolancee2___;
        public int tempofinie2___;
        public int lastvalue2___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] desi___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] ref___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] fourni___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] lock___;
        public int lockvalue___;
        public int quickread___;
        public uint firstruntime___;
        public bool notfirstrun___;
        public float resistance___;
        public float intensity___;
        public int value2___;
        public int value3___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public char[] symbol2___;
        public int counstat0___;
        public int counstat1___;
        public int hstat___;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public double[] lasttension___;
        public float offduring___;
        public float onduring___;
        /// <summary>
        /// Set to 1 when the host reads property 1432778632 on a model 0..9.
        /// </summary>
        public int yengine___;
        /// <summary>
        /// Bit flags: bit 0 is set by init___ and dllinit___ and cleared by draw___, and the low
        /// four bits are set on a value change.
        /// </summary>
        public int pleaseredraw___;
    }
}
