// Stand-in for Windows' Tablet PC ink (Microsoft.Ink), which does not run under Mono: an overlay
// holds one Ink, whose strokes are made from and give back their points.
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.Ink
{
    public class InkOverlay
    {
        public Ink Ink { get; } = new Ink();
    }

    public class Ink
    {
        private readonly List<Stroke> strokes = new List<Stroke>();

        public IReadOnlyList<Stroke> Strokes => strokes.AsReadOnly();

        public Stroke CreateStroke(Point[] points)
        {
            var stroke = new Stroke(points);
            strokes.Add(stroke);
            return stroke;
        }

        public void DeleteStroke(Stroke stroke)
        {
            strokes.Remove(stroke);
        }
    }

    public class Stroke
    {
        private readonly Point[] points;

        internal Stroke(Point[] points)
        {
            this.points = (Point[])points.Clone();
        }

        public Point[] GetPoints()
        {
            return (Point[])points.Clone();
        }
    }
}
