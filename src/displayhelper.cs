/*
 * Draws the static selection rectangle as a translucent overlay through the draw2d component on
 * the same object, and draws nothing while its width is zero. Update redraws only when draw2d
 * asks, mainasi reports a pan or zoom, or an edge of the selection moves.
 */
using UnityEngine;


public class displayhelper : MonoBehaviour
{
    public static Rect selrect=new Rect(0,0,0,0);
    public static Rect oldselrect;

    draw2d d2d;

    void draw()
    {
        d2d.init();
        if (selrect.width != 0)
        {
            d2d.addRect(mainasi.orgpos.x+mainasi.zoom*(selrect.xMin*draw2d.screencoef.x), -mainasi.orgpos.y+mainasi.zoom*(selrect.yMin*draw2d.screencoef.y), mainasi.orgpos.x + mainasi.zoom*(selrect.xMax*draw2d.screencoef.x), -mainasi.orgpos.y + mainasi.zoom*(selrect.yMax * draw2d.screencoef.y), new Color32(191, 32, 114, 128), 0.01f);
        }
        d2d.cook();
    }
    // Start is called before the first frame update
    void Start()
    {
        d2d = this.GetComponent<draw2d>();
        draw();
    }

    // Update is called once per frame
    void Update()
    {
        if (d2d.needrefresh()||mainasi.panorzoomchanged()||oldselrect.xMin!=selrect.xMin|| oldselrect.yMin != selrect.yMin|| oldselrect.xMax != selrect.xMax|| oldselrect.yMax != selrect.yMax)
        {
            // Takes a snapshot so the next frame compares against these edges.
            oldselrect = new Rect(selrect.x, selrect.y, selrect.width, selrect.height);
            draw();
        }
    }
}
