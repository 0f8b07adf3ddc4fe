// Plain stand-in of the Unity engine API for running these scripts without Unity (it renders nothing).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.VectorGraphics
{
    public interface IFill { }

    public class SolidFill : IFill
    {
        public Color Color;
    }

    public class Stroke
    {
        public Color Color;
        public float HalfThickness;
    }

    public struct PathProperties
    {
        public Stroke Stroke;
    }

    /// <summary>P0 starts the segment, P1 and P2 are its control points; it ends at the next segment's P0.</summary>
    public struct BezierPathSegment
    {
        public Vector2 P0, P1, P2;
    }

    /// <summary>An open contour's last segment only gives the end point; a closed one curves back to the first P0.</summary>
    public struct BezierContour
    {
        public BezierPathSegment[] Segments;
        public bool Closed;
    }

    public class Shape
    {
        public IFill Fill;
        public BezierContour[] Contours;
        public PathProperties PathProps;
    }

    public class SceneNode
    {
        public List<Shape> Shapes;
    }

    public class Scene
    {
        public SceneNode Root;
    }

    public static class VectorUtils
    {
        public struct TessellationOptions
        {
            public float StepDistance, MaxCordDeviation, MaxTanAngleDeviation, SamplingStepSize;
        }

        /// <summary>One shape's outline, flattened: the points along each contour, in order.</summary>
        public class Geometry
        {
            public List<Vector2[]> Contours = new List<Vector2[]>();
            /// <summary>The fill's colour for a filled shape, else the stroke's.</summary>
            public Color Color;
        }

        /// <summary>An arc as cubic pieces of at most a quarter turn each, then a final segment holding the end point.</summary>
        public static BezierPathSegment[] MakeArc(Vector2 center, float startAngleRads, float sweepAngleRads, float radius)
        {
            int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweepAngleRads) / (Math.PI / 2) - 1e-6));
            double step = sweepAngleRads / n, h = 4.0 / 3.0 * Math.Tan(step / 4) * radius;
            var segs = new BezierPathSegment[n + 1];
            for (int i = 0; i <= n; i++)
            {
                double a = startAngleRads + i * step, c = Math.Cos(a), s = Math.Sin(a);
                segs[i].P0 = new Vector2(center.x + (float)(radius * c), center.y + (float)(radius * s));
                double e = a + step, ce = Math.Cos(e), se = Math.Sin(e);
                var end = new Vector2(center.x + (float)(radius * ce), center.y + (float)(radius * se));
                segs[i].P1 = i == n ? segs[i].P0 : new Vector2(segs[i].P0.x - (float)(h * s), segs[i].P0.y + (float)(h * c));
                segs[i].P2 = i == n ? segs[i].P0 : new Vector2(end.x + (float)(h * se), end.y - (float)(h * ce));
            }
            return segs;
        }

        /// <summary>Gives the shape one closed contour of four cubic quarter-arcs around pos.</summary>
        public static void MakeEllipseShape(Shape shape, Vector2 pos, float radiusX, float radiusY)
        {
            const float k = 0.5522848f;
            var segs = new BezierPathSegment[4];
            for (int i = 0; i < 4; i++)
            {
                double a = i * Math.PI / 2, b = a + Math.PI / 2;
                float cx = (float)Math.Cos(a), sy = (float)Math.Sin(a), ex = (float)Math.Cos(b), ey = (float)Math.Sin(b);
                segs[i].P0 = new Vector2(pos.x + radiusX * cx, pos.y + radiusY * sy);
                segs[i].P1 = new Vector2(pos.x + radiusX * (cx - k * sy), pos.y + radiusY * (sy + k * cx));
                segs[i].P2 = new Vector2(pos.x + radiusX * (ex + k * ey), pos.y + radiusY * (ey - k * ex));
            }
            shape.Contours = new[] { new BezierContour { Segments = segs, Closed = true } };
        }

        /// <summary>One Geometry per shape of scene.Root, its contours flattened within MaxCordDeviation.</summary>
        public static List<Geometry> TessellateScene(Scene scene, TessellationOptions tessellationOptions)
        {
            var result = new List<Geometry>();
            float tolerance = tessellationOptions.MaxCordDeviation > 0 ? tessellationOptions.MaxCordDeviation : 0.05f;
            foreach (var shape in scene?.Root?.Shapes ?? new List<Shape>())
            {
                var g = new Geometry();
                if (shape.Fill is SolidFill f) g.Color = f.Color;
                else if (shape.PathProps.Stroke != null) g.Color = shape.PathProps.Stroke.Color;
                foreach (var contour in shape.Contours ?? new BezierContour[0])
                    g.Contours.Add(Flatten(contour, tolerance));
                result.Add(g);
            }
            return result;
        }

        static Vector2[] Flatten(BezierContour contour, float tolerance)
        {
            var s = contour.Segments ?? new BezierPathSegment[0];
            var points = new List<Vector2>();
            if (s.Length == 0) return points.ToArray();
            points.Add(s[0].P0);
            int curves = contour.Closed ? s.Length : s.Length - 1;
            for (int i = 0; i < curves; i++)
            {
                Vector2 p0 = s[i].P0, p1 = s[i].P1, p2 = s[i].P2, p3 = s[(i + 1) % s.Length].P0;
                float bend = Math.Max(DistanceToLine(p1, p0, p3), DistanceToLine(p2, p0, p3));
                int n = bend <= tolerance ? 1 : Math.Min(64, (int)Math.Ceiling(Math.Sqrt(bend / tolerance)) + 1);
                for (int k = 1; k <= n; k++)
                {
                    float t = (float)k / n, u = 1 - t;
                    float a = u * u * u, b = 3 * u * u * t, c = 3 * u * t * t, d = t * t * t;
                    points.Add(new Vector2(a * p0.x + b * p1.x + c * p2.x + d * p3.x, a * p0.y + b * p1.y + c * p2.y + d * p3.y));
                }
            }
            return points.ToArray();
        }

        static float DistanceToLine(Vector2 p, Vector2 a, Vector2 b)
        {
            float dx = b.x - a.x, dy = b.y - a.y, len = (float)Math.Sqrt(dx * dx + dy * dy);
            float px = p.x - a.x, py = p.y - a.y;
            return len < 1e-12f ? (float)Math.Sqrt(px * px + py * py) : Math.Abs(dx * py - dy * px) / len;
        }

        /// <summary>Keeps the geometries in mesh.geometries (replacing what it held); renders nothing.</summary>
        public static void FillMesh(Mesh mesh, List<Geometry> geoms, float svgPixelsPerUnit)
        {
            mesh.geometries.Clear();
            if (geoms != null) mesh.geometries.AddRange(geoms);
        }
    }
}
