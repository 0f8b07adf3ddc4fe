/*
 * Turns middle-mouse drags, three-finger drags, the scroll wheel and two-finger pinches into the
 * shared static pan offset orgpos and zoom, clamped to 0.2–10. After a zoom, orgpos shifts so the
 * point under the cursor or pinch centre stays in place. On any change, every asiobj is rescaled
 * and moved, and panorzoomchanged returns true for that frame.
 */
using System;
using UnityEngine;
using static mainasi;

public class mainasi : MonoBehaviour
{
	// Start is called before the first frame update
	public static float zoom=1f;
	float minzoom=0.2f;
	float maxzoom=10f;
	public static Vector2 orgpos=new Vector2(0,0);
	Vector2 panstartpos;
	bool lastpanbuttonstat;

	int lasttouchcount;
	int zoomtouchphase;
	int pantouchphase;
	Vector2[] touchzoompos=new Vector2[3];
	public static int userid=1;

	draw2d d2d;
	/// <summary>
	/// Returns the scroll-wheel axis as a y delta, which is added directly to zoom.
	/// </summary>
	Vector2 mp()
	{
		return new Vector2(0f, Input.GetAxis("Mouse ScrollWheel"));
	}

	void Start()
	{
		asilanguage.init();
	}

	static bool porzc;
	public static bool panorzoomchanged()
	{
		return porzc;
	}
	void Update()
	{
		Vector2 oldp;
		float oz;
		Vector2 oldorgpos=new Vector2(orgpos.x,orgpos.y);
		if (Input.GetMouseButton(2))
		{
			// The first held frame only records the anchor. Later frames move orgpos by the drag
			// since the previous frame, converting pixels to world units with screensize over
			// screensizeinpixel.
			if(!lastpanbuttonstat)
			{
				lastpanbuttonstat=true;
				panstartpos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			}
			else
			{
				float dx = (Input.mousePosition.x - panstartpos.x);
				float dy= (Input.mousePosition.y - panstartpos.y);
				orgpos.x += (dx / draw2d.screensizeinpixel.x) * draw2d.screensize.x;
                orgpos.y += (dy / draw2d.screensizeinpixel.y) * draw2d.screensize.y;
				panstartpos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			}
					
		}
		else
		{
			lastpanbuttonstat=false;
		}

		oz=zoom;
		if (!asiproperties.overproperties)
		{
			zoom += mp().y;
		}
		oldp = Input.mousePosition;

		if (Input.touchCount == 3)
		{
			// Reaching three touches from fewer starts a pan anchored on the first touch.
			if (lasttouchcount == 0|| lasttouchcount == 1|| lasttouchcount == 2)
			{
				pantouchphase=1;
				panstartpos = Input.touches[0].position;
			}
			if (lasttouchcount == 3&&pantouchphase==1)
			{
				float dx = (Input.touches[0].position.x - panstartpos.x);
				float dy = (Input.touches[0].position.y - panstartpos.y);
				orgpos.x += (dx / draw2d.screensizeinpixel.x) * draw2d.screensize.x;
				orgpos.y += (dy / draw2d.screensizeinpixel.y) * draw2d.screensize.y;
				panstartpos = Input.touches[0].position;
			}
		}
		else
		{
			pantouchphase=0;
		}

		if (Input.touchCount == 2)
		{
			if (lasttouchcount == 0||lasttouchcount==1)
			{
				zoomtouchphase=1;
				touchzoompos[0] = Input.touches[0].position;
				touchzoompos[1] = Input.touches[1].position;
			}
			// Zoom changes by twice the relative change in finger distance. For example, spreading
			// from 100 to 120 pixels adds 0.4.
			if (lasttouchcount == 2&&zoomtouchphase==1&&Input.touches[0].phase==TouchPhase.Moved&&Input.touches[1].phase==TouchPhase.Moved)
			{
				float dist = Mathf.Sqrt(Mathf.Pow(touchzoompos[1].x - touchzoompos[0].x, 2) + Mathf.Pow(touchzoompos[1].y - touchzoompos[0].y, 2));
				float dist2 = Mathf.Sqrt(Mathf.Pow(Input.touches[1].position.x - Input.touches[0].position.x, 2) + Mathf.Pow(Input.touches[1].position.y - Input.touches[0].position.y, 2));
				if (dist != 0)
				{
					float d = dist2 / dist;
					if (d != 1.0f)
					{
						if (d > 10f) d = 10;
						if (d < 0.1f) d = 0.1f;
						zoom -= 2*(1.0f-(dist2 / dist));

						// The pinch midpoint replaces the mouse position as the zoom anchor.
						oldp =new Vector2(Input.touches[0].position.x + (Input.touches[1].position.x-Input.touches[0].position.x) / 2, Input.touches[0].position.y + (Input.touches[1].position.y - Input.touches[0].position.y) / 2);
					}
				}
				touchzoompos[0] = Input.touches[0].position;
				touchzoompos[1] = Input.touches[1].position;
			}

		}
		else
		{
			zoomtouchphase=0;
		}

		lasttouchcount = Input.touchCount;


		if(zoom<minzoom) zoom = minzoom;
		if(zoom>maxzoom) zoom = maxzoom;

		// Cleared every frame, so panorzoomchanged is true only in frames where something changed.
		porzc=false;
		if (zoom!=oz)
		{

			// Maps the anchor from pixels to world units centred on the screen, then makes it
			// relative to orgpos. Scaling that offset by (oz−zoom)/oz keeps the anchor fixed. For
			// example, with the anchor 4 units right of orgpos and zoom going from 1 to 2, orgpos
			// moves 4 left.
			oldp.x = oldp.x / draw2d.screensizeinpixel.x * draw2d.screensize.x - draw2d.screensize.x/2;
            oldp.y = oldp.y / draw2d.screensizeinpixel.y * draw2d.screensize.y - draw2d.screensize.y/2;

			oldp.x -= orgpos.x;
			oldp.y -= orgpos.y;
			orgpos.x += oldp.x * (oz - zoom) / oz;
			orgpos.y += oldp.y * (oz - zoom) / oz;

		}

		if (zoom!=oz|| oldorgpos.x!=orgpos.x||oldorgpos.y!=orgpos.y)
		{
			porzc = true;
			// Every asiobj gets the same uniform scale and offset, so all of them share one view
			// transform.
			asiobj[] aa=UnityEngine.Object.FindObjectsOfType<asiobj>();

			for(int i=0;i<aa.Length;i++)
			{
				aa[i].transform.localScale = new Vector3(zoom,zoom,zoom);
				aa[i].transform.localPosition = new Vector3(orgpos.x, orgpos.y, 0);

			}
		}
	}
}
