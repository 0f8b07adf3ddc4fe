// Plain stand-in of the Unity engine API for running these scripts without Unity (it renders nothing).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum VerticalAlignmentOptions { Top, Middle, Bottom }
    public enum HorizontalAlignmentOptions { Left, Center, Right }

    public class TextMeshPro : Graphic
    {
        public float fontSize { get; set; } = 36f;
        public string text { get; set; } = "";
        public VerticalAlignmentOptions verticalAlignment { get; set; }
        public HorizontalAlignmentOptions horizontalAlignment { get; set; }

        /// <summary>Measured plainly, a world-space text being 0.1 unit per point: width 0.06 * fontSize per character, height 0.12 * fontSize.</summary>
        public Vector2 GetPreferredValues(string text) =>
            new Vector2(0.06f * fontSize * (text ?? "").Length, 0.12f * fontSize);
    }
}
