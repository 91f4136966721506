// Stand-in for the Vectrosity line-drawing plug-in: VectorLine, LineType and Joins. A line owns a
// GameObject named "Vector " + its name with a MeshRenderer (as the game expects to find), keeps
// its points, draw range, joins and colour, and Draw3D keeps the segments in range. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }

    public enum Joins { Fill, Weld, None }

    public class VectorLine
    {
        private static readonly List<VectorLine> s_Lines = new List<VectorLine>();

        public readonly string name;
        public readonly Vector3[] points3;
        public readonly Material material;
        public readonly float lineWidth;
        public readonly LineType lineType;
        public readonly GameObject vectorObject;
        public Joins joins = Joins.None;
        public int drawStart;
        public int drawEnd;                       // index of the last point drawn
        public Color color = Color.white;
        // The segments (point pairs) of the last Draw3D, in line space.
        public readonly List<Vector3[]> drawnSegments = new List<Vector3[]>();

        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
        {
            this.name = name;
            points3 = points;
            this.material = material;
            lineWidth = width;
            this.lineType = lineType;
            drawStart = 0;
            drawEnd = points.Length - 1;

            vectorObject = new GameObject("Vector " + name);
            MeshRenderer renderer = vectorObject.AddComponent<MeshRenderer>();
            if (material != null)
                renderer.sharedMaterials = new Material[] { material };
            s_Lines.Add(this);
        }

        public bool active
        {
            get { return vectorObject.activeSelf; }
            set { vectorObject.SetActive(value); }
        }

        public void SetColor(Color c)
        {
            color = c;
        }

        // A discrete line joins points 0-1, 2-3, ...; a continuous one each point to the next.
        public void Draw3D()
        {
            drawnSegments.Clear();
            int step = lineType == LineType.Discrete ? 2 : 1;
            for (int i = Mathf.Max(drawStart, 0); i + 1 <= drawEnd && i + 1 < points3.Length; i += step)
                drawnSegments.Add(new Vector3[] { points3[i], points3[i + 1] });
        }

        // The newest line of that name, or null.
        public static VectorLine Find(string name)
        {
            return s_Lines.FindLast(l => l.name == name);
        }

        public static void Reset()
        {
            s_Lines.Clear();
        }
    }
}
