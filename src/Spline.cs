/*
 * Draws two light grey axis lines through mainasi.orgpos across the visible area on the attached
 * draw2d, and redraws them after a resize or a pan or zoom.
 */
using UnityEngine;
using Unity.VectorGraphics;

public class Spline : MonoBehaviour
{
  private draw2d d2d;


  private void draw()
  {
    d2d.init();
    d2d.addline(-(d2d.screenBounds.x), -(mainasi.orgpos.y), d2d.screenBounds.x, -(mainasi.orgpos.y), new Color(0.85f, 0.85f, 0.85f), 0.01f);
    d2d.addline(mainasi.orgpos.x, -(d2d.screenBounds.y), mainasi.orgpos.x, d2d.screenBounds.y, new Color(0.85f, 0.85f, 0.85f), 0.01f);
    d2d.cook();

  }


  void Start()
  {
    d2d = GetComponent<draw2d>();
    draw();
  }

  void Update()
  {
    // When needrefresh is true, panorzoomchanged is not called this frame.
    if (d2d.needrefresh() || mainasi.panorzoomchanged())
    {
      draw();
    }
  }
}
