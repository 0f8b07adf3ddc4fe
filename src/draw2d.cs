/*
 * Collects Vector Graphics shapes into one mesh on this object's MeshFilter, while text goes into
 * child TextMeshPro objects. Callers run init, which destroys children, empties the shape list and
 * recomputes the static world-per-pixel scale, then add shapes and text, then call cook to
 * tessellate the list into a fresh mesh. Every y passed in is negated, so callers work with y
 * growing downward. needrefresh tells callers when the pixel screen size has changed and the
 * sequence should run again.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Unity.VectorGraphics;

public class draw2d : MonoBehaviour
{
  private Scene m_Scene;
  private Shape m_Path;
  private VectorUtils.TessellationOptions m_Options;
  private Mesh m_Mesh;
  public List<Shape> shapes = new List<Shape>();
  public bool created = false;
  public GameObject textmodel;
  /// <summary>
  /// Static, so shared by every draw2d; written by init and used to scale font sizes and to convert
  /// text bounds between world units and pixels.
  /// </summary>
  public static Vector2 screensize;
  public static Vector2 screensizeinpixel;
  public static Vector2 screencoef;
  public Vector2 screenBounds;
  private Vector2 lastscreenBounds;
  public Vector2 pixscreenBounds;
  /// <summary>
  /// Pixel size seen at the previous needrefresh call; it starts at zero, so the first call returns
  /// true.
  /// </summary>
  private Vector2 lastpixscreenBounds;

  public void addline(float x1,float y1, float x2,float y2, Color col, float thickness = 0.1f)
  {
    m_Path = new Shape()
    {
      Contours = new[]
        {
          new BezierContour
          {
            Segments = new BezierPathSegment[2]
          }
        },
      PathProps = new PathProperties()
      {
        Stroke = new Stroke()
        {
          Color = col,
          HalfThickness = thickness
        }
      }
    };
    // Putting all three points of the first segment at the start makes a straight run to the next
    // segment's P0, the end point.
    m_Path.Contours[0].Segments[0].P0 = new Vector2(x1, -y1);
    m_Path.Contours[0].Segments[0].P1 = new Vector2(x1, -y1);
    m_Path.Contours[0].Segments[0].P2 = new Vector2(x1, -y1);
    m_Path.Contours[0].Segments[1].P0 = new Vector2(x2, -y2);
    shapes.Add(m_Path);
  }

/// <summary>
/// Rows 0 to len-1 of point are (x, y) corners cast to float; an extra final segment returns to row
/// 0 to close the outline, which is filled with col.
/// </summary>
public void addpolygon(decimal[,] point, int len, Color col, float thickness = 0.1f)
  {
    m_Path = new Shape()
    {
      Contours = new[]
        {
          new BezierContour
          {
            Segments = new BezierPathSegment[1+len]
          }
        },
      Fill = new SolidFill
      {
            Color = col
      },
      PathProps = new PathProperties()
    };
    int j;
    j = 0;
    for (int i = 0; i < len; i++)
    {
      m_Path.Contours[0].Segments[j].P0 = new Vector2((float)point[i, 0], -(float)point[i, 1]);
      m_Path.Contours[0].Segments[j].P1 = new Vector2((float)point[i, 0], -(float)point[i, 1]);
      m_Path.Contours[0].Segments[j].P2 = new Vector2((float)point[i, 0], -(float)point[i, 1]);
      j++;
    }
    m_Path.Contours[0].Segments[j].P0 = new Vector2((float)point[0, 0], -(float)point[0, 1]);
    m_Path.Contours[0].Segments[j].P1 = new Vector2((float)point[0, 0], -(float)point[0, 1]);
    m_Path.Contours[0].Segments[j].P2 = new Vector2((float)point[0, 0], -(float)point[0, 1]);

    shapes.Add(m_Path);
  }

  /// <summary>
  /// Only (x1,y1) and (x2,y2) set the circle: centre at their midpoint and radius half the x span,
  /// so x1=0, x2=4 gives radius 2 at x=2. The arc runs from PI/2 to PI when (x2,y2) equals (x3,y3);
  /// otherwise both angles are 0.
  /// </summary>
  public void addChord(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, Color col, float thickness = 0.1f)
  {
    float startangle, endangle;
    startangle = 0.0f;
    endangle = 0.0f;
    if ((x2 == x3) && (y2 == y3))
    {
      startangle = Mathf.PI / 2;
      endangle = Mathf.PI;
    }
    BezierPathSegment[] beziers = VectorUtils.MakeArc(new Vector2(x1 + (x2 - x1) / 2, -y1 + (-y2 + y1) / 2), startangle, endangle, (x2 - x1) / 2);
    m_Path = new Shape()
    {
      Contours = new[]
        {
          new BezierContour
          {
            Segments = beziers
          }
        },
      PathProps = new PathProperties()
      {
        Stroke = new Stroke()
        {
          Color = col,
          HalfThickness = thickness
        }
      }
    };
    shapes.Add(m_Path);
  }
  public void addEllipse(float x1, float y1, float x2, float y2, Color col, float thickness = 0.1f)
  {
    m_Path = new Shape();
    float t;
    // Swapping while negating keeps the lower value first, so y1=1, y2=3 becomes y1=-3, y2=-1 and
    // the vertical radius stays positive at 1.
    t = y1;
    y1 = -y2;
    y2 = -t;
    VectorUtils.MakeEllipseShape(m_Path, new Vector2(x1 + (x2 - x1) / 2, y1 + (y2 - y1) / 2), (x2 - x1) / 2, (y2 - y1) / 2);
    m_Path.PathProps = new PathProperties()
      {
        Stroke = new Stroke()
        {
          Color = col,
          HalfThickness = thickness
        }
      };
    shapes.Add(m_Path);
  }

  /// <summary>
  /// Four separate open lines, one per side, rather than one closed contour.
  /// </summary>
  public void addRect(float x1, float y1, float x2, float y2, Color col, float thickness = 0.1f)
  {
    addline(x1, y1, x2, y1, col, thickness);
    addline(x2, y1, x2, y2, col, thickness);
    addline(x2, y2, x1, y2, col, thickness);
    addline(x1, y2, x1, y1, col, thickness);
  }

  /// <summary>
  /// A temporary copy of textmodel measures the text at the scaled font size; the preferred size is
  /// converted back to pixels and truncated into r.right and r.bottom, with left and top set to 0.
  /// A non-zero rotation swaps the x and y coefficients. Needs init to have set screencoef.
  /// </summary>
  public void measureText(string s, ref lorvenor.asi.Rect r, float fontsize, uint format, float rotation = 0.0f)
  {
    GameObject p;
    TextMeshPro m;
    Vector2 bounds;

    p = Instantiate(textmodel, this.gameObject.transform);
    m = p.GetComponent<TextMeshPro>();
    m.fontSize = fontsize * screencoef.y;
    m.text = s;
    bounds = m.GetPreferredValues(s);
    r.left = 0;
    r.top = 0;
    if (rotation != 0.0f)
    {
      r.right = (int)(bounds.x / screencoef.y);
      r.bottom = (int)(bounds.y / screencoef.x);
    }
    else {
      r.right = (int)(bounds.x / screencoef.x);
      r.bottom = (int)(bounds.y / screencoef.y);
    }
    Destroy(p);
  }
  public void addText(string s, float left,float top,float right,float bottom, Color col, float fontsize, uint format, float rotation = 0.0f)
  {
    GameObject p;
    TextMeshPro m;
    float nX;
    float nY;
    Vector2 bounds;

    p = Instantiate(textmodel, this.gameObject.transform);
    p.SetActive(true);
    m = p.GetComponent<TextMeshPro>();
    m.verticalAlignment = VerticalAlignmentOptions.Top;
    m.horizontalAlignment = HorizontalAlignmentOptions.Left;
    m.fontSize = fontsize * screencoef.y;
    bounds = m.GetPreferredValues(s);
    nX = left;
    nY = -top;
    // Format bits: 1 centres within left to right, 2 right-aligns, 4 centres vertically within top
    // to bottom; with right-left=10 and text width 4, bit 1 gives nX=left+3.
    if ((format & 1u) != 0)
    {
      nX = nX + ((right - left) - bounds.x) / 2;
    }
    if ((format & 2u) != 0)
    {
      nX = nX + (right - left) - bounds.x;
    }
    if ((format & 4u) != 0)
    {
      nY = nY - ((bottom - top) - bounds.y) / 2;
    }
    p.transform.localPosition = new Vector3(nX, nY, 0.0f);
    if (rotation != 0.0)
    {
      p.transform.Rotate(new Vector3(0.0f, 0.0f, rotation));
    }
    m.rectTransform.sizeDelta = new Vector2(0f, 0f);
    col = new Color(col.r, col.g, col.b, 1);
    m.color = col;
    m.text = s;
  }
    private void Start()
    {
    }

  /// <summary>
  /// Unlike init, clear keeps the shape list, so a later cook rebuilds the same shapes.
  /// </summary>
  public void clear()
  {
    int i;

    i = transform.childCount - 1;
    while (i >= 0)
    {
      Destroy(transform.GetChild(i).gameObject);
      i--;
    }
    GetComponent<MeshFilter>().mesh = null;
    created = false;
    if (m_Mesh != null)
    {
      Destroy(m_Mesh);
      m_Mesh = null;
    }
  }


  public void init()
  {
    int i;

    i = transform.childCount - 1;
    while (i >= 0)
    {
      Destroy(transform.GetChild(i).gameObject);
      i--;
    }
    shapes = new List<Shape>();
    Vector2 pixBounds;
    pixBounds = new Vector2(Screen.width, Screen.height);
    screensizeinpixel = pixBounds;
    // screenBounds is the world point of the top-right pixel corner; screensize doubles it and
    // screencoef is world units per pixel, so 10 world units over 1920 pixels gives about 0.0052.
    screenBounds = Camera.main.ScreenToWorldPoint(pixBounds);
    screensize = new Vector2(screenBounds.x*2, screenBounds.y*2);
    screencoef.x = screensize.x / screensizeinpixel.x;
    screencoef.y = screensize.y / screensizeinpixel.y;
    lastscreenBounds = screenBounds;
    created = false;
    if (m_Mesh != null)
    {
      Destroy(m_Mesh);
      m_Mesh = null;
    }
  }


  public void cook()
  {
    m_Scene = new Scene()
    {
      Root = new SceneNode()
      {
        Shapes = shapes
      }
    };
    m_Options = new VectorUtils.TessellationOptions()
    {
      StepDistance = 1000.0f,
      MaxCordDeviation = 0.05f,
      MaxTanAngleDeviation = 0.05f,
      SamplingStepSize = 0.1f
    };

    if (m_Mesh != null)
    {
      Destroy(m_Mesh);
    }
    m_Mesh = new Mesh();
    GetComponent<MeshFilter>().mesh = m_Mesh;
    List<VectorUtils.Geometry> geoms = VectorUtils.TessellateScene(m_Scene, m_Options);
    VectorUtils.FillMesh(m_Mesh, geoms, 1.0f);
    created = true;
  }

  public bool needrefresh()
  {
    pixscreenBounds = new Vector2(Screen.width, Screen.height);
    // screenBounds is refreshed on every call, even when the result is false.
    screenBounds = Camera.main.ScreenToWorldPoint(pixscreenBounds);
    if ((lastpixscreenBounds != pixscreenBounds))
    {
      lastpixscreenBounds = pixscreenBounds;
      return true;
    }
    else
    {
      return false;
    }
  }

  // Update is called once per frame
  void Update()
  {

  }
}
