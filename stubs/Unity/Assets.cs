// Plain stand-in of the Unity engine API for running these scripts without Unity (it renders nothing).
using System.Collections.Generic;
using Unity.VectorGraphics;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Holds no pixels.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object { }

    /// <summary>Holds what VectorUtils.FillMesh put into it, so a program can read a layer back.</summary>
    public class Mesh : Object
    {
        public List<VectorUtils.Geometry> geometries { get; } = new List<VectorUtils.Geometry>();
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class MeshRenderer : Component
    {
        public Material material { get; set; }
    }

    /// <summary>Only here so that `using static UnityEngine.GraphicsBuffer;` compiles.</summary>
    public sealed class GraphicsBuffer
    {
        GraphicsBuffer() { }
    }
}
