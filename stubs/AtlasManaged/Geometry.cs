// Stand-in for the AtlasManaged nesting engine: its geometry types, with only the members that
// LorlaNia calls. Lines and arcs, closed profiles made of them, shapes with holes, groups and texts.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AtlasManaged
{
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Any drawable geometry with the nesting settings of the part or sheet it stands for.
    /// </summary>
    public abstract class ManagedGeometry
    {
        public int GeomID { get; set; }
        public int Quantity { get; set; }
        public bool Mirror { get; set; }
        public double AvailableAngles { get; set; }
        public double TiltAngle { get; set; }
        public int Priority { get; set; }
        public string Name { get; set; }
        public bool FixedAngle { get; set; }
        public double Angle { get; set; }
        public bool Filled { get; set; }
        public Color LineColour { get; set; }

        public abstract double Area { get; }
        public abstract double MinX { get; }
        public abstract double MinY { get; }
        public abstract double MaxX { get; }
        public abstract double MaxY { get; }

        public abstract string GetACDName();

        public abstract void Translate(double x, double y);

        /// <summary>
        /// The minimum corner of the bounds.
        /// </summary>
        public Point GetReferencePoint()
        {
            return new Point(MinX, MinY);
        }

        /// <summary>
        /// A deep copy that keeps the GeomID and every setting.
        /// </summary>
        public virtual ManagedGeometry Clone()
        {
            return (ManagedGeometry)MemberwiseClone();
        }
    }

    /// <summary>
    /// A line or an arc: a piece of an outline from a start to an end point.
    /// </summary>
    public abstract class ManagedSegment : ManagedGeometry
    {
        public double X1 { get; protected set; }
        public double Y1 { get; protected set; }
        public double X2 { get; protected set; }
        public double Y2 { get; protected set; }

        public override double Area { get { return 0; } }

        /// <summary>
        /// The signed area that this piece adds to a closed outline, anticlockwise positive.
        /// </summary>
        public virtual double SignedArea { get { return (X1 * Y2 - X2 * Y1) / 2; } }

        public abstract ManagedSegment Reversed();

        public override void Translate(double x, double y)
        {
            X1 += x;
            Y1 += y;
            X2 += x;
            Y2 += y;
        }
    }

    public class ManagedLine : ManagedSegment
    {
        public ManagedLine(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public override double MinX { get { return Math.Min(X1, X2); } }
        public override double MinY { get { return Math.Min(Y1, Y2); } }
        public override double MaxX { get { return Math.Max(X1, X2); } }
        public override double MaxY { get { return Math.Max(Y1, Y2); } }

        public override string GetACDName()
        {
            return "Line";
        }

        public override ManagedSegment Reversed()
        {
            return new ManagedLine(X2, Y2, X1, Y1) { LineColour = LineColour };
        }
    }

    public class ManagedArc : ManagedSegment
    {
        private double _cx;
        private double _cy;
        private double _radius;
        private bool _bCounterClockwise;

        public ManagedArc(double x1, double y1, double x2, double y2, double cx, double cy, double radius, bool counterClockwise)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            _cx = cx;
            _cy = cy;
            _radius = radius;
            _bCounterClockwise = counterClockwise;
        }

        /// <summary>
        /// The sweep from start to end in radians, positive anticlockwise.
        /// </summary>
        private double Sweep
        {
            get
            {
                double sweep = Math.Atan2(Y2 - _cy, X2 - _cx) - Math.Atan2(Y1 - _cy, X1 - _cx);
                if (_bCounterClockwise)
                    return sweep < 0 ? sweep + 2 * Math.PI : sweep;
                return sweep > 0 ? sweep - 2 * Math.PI : sweep;
            }
        }

        /// <summary>
        /// The chord's share plus the circular segment between chord and arc.
        /// </summary>
        public override double SignedArea
        {
            get
            {
                double sweep = Sweep;
                return base.SignedArea + _radius * _radius / 2 * (sweep - Math.Sin(sweep));
            }
        }

        /// <summary>
        /// The end points, and each quadrant point of the circle that the sweep passes.
        /// </summary>
        private IEnumerable<Point> Extremes()
        {
            yield return new Point(X1, Y1);
            yield return new Point(X2, Y2);
            double start = Math.Atan2(Y1 - _cy, X1 - _cx);
            double sweep = Sweep;
            for (int quadrant = -6; quadrant <= 6; quadrant++)
            {
                double angle = quadrant * Math.PI / 2;
                double passed = angle - start;
                if ((sweep > 0 && passed > 0 && passed < sweep) || (sweep < 0 && passed < 0 && passed > sweep))
                    yield return new Point(_cx + _radius * Math.Cos(angle), _cy + _radius * Math.Sin(angle));
            }
        }

        public override double MinX { get { double min = double.MaxValue; foreach (Point p in Extremes()) min = Math.Min(min, p.X); return min; } }
        public override double MinY { get { double min = double.MaxValue; foreach (Point p in Extremes()) min = Math.Min(min, p.Y); return min; } }
        public override double MaxX { get { double max = double.MinValue; foreach (Point p in Extremes()) max = Math.Max(max, p.X); return max; } }
        public override double MaxY { get { double max = double.MinValue; foreach (Point p in Extremes()) max = Math.Max(max, p.Y); return max; } }

        public override string GetACDName()
        {
            return "Arc";
        }

        public override ManagedSegment Reversed()
        {
            return new ManagedArc(X2, Y2, X1, Y1, _cx, _cy, _radius, !_bCounterClockwise) { LineColour = LineColour };
        }

        public override void Translate(double x, double y)
        {
            base.Translate(x, y);
            _cx += x;
            _cy += y;
        }
    }

    /// <summary>
    /// Geometry made of members, moved and copied as one.
    /// </summary>
    public abstract class ManagedComposite : ManagedGeometry
    {
        protected List<ManagedGeometry> _members = new List<ManagedGeometry>();

        public List<ManagedGeometry> Members { get { return _members; } }

        public override double MinX { get { double min = double.MaxValue; foreach (var m in _members) min = Math.Min(min, m.MinX); return min; } }
        public override double MinY { get { double min = double.MaxValue; foreach (var m in _members) min = Math.Min(min, m.MinY); return min; } }
        public override double MaxX { get { double max = double.MinValue; foreach (var m in _members) max = Math.Max(max, m.MaxX); return max; } }
        public override double MaxY { get { double max = double.MinValue; foreach (var m in _members) max = Math.Max(max, m.MaxY); return max; } }

        public override void Translate(double x, double y)
        {
            foreach (ManagedGeometry member in _members)
                member.Translate(x, y);
        }

        public override ManagedGeometry Clone()
        {
            var clone = (ManagedComposite)base.Clone();
            clone._members = _members.ConvertAll(m => m.Clone());
            return clone;
        }
    }

    /// <summary>
    /// A closed outline of lines and arcs joined end to end, as GeometryCleaner makes it.
    /// </summary>
    public class ManagedProfile : ManagedComposite
    {
        public ManagedProfile(List<ManagedSegment> segments)
        {
            _members.AddRange(segments);
        }

        public override double Area
        {
            get
            {
                double area = 0;
                foreach (ManagedSegment segment in _members)
                    area += segment.SignedArea;
                return Math.Abs(area);
            }
        }

        public override string GetACDName()
        {
            return "Profile";
        }
    }

    /// <summary>
    /// An outline, its first member, with holes, the members after it.
    /// </summary>
    public class ManagedShape : ManagedComposite
    {
        public void AddMember(ManagedGeometry member)
        {
            _members.Add(member);
        }

        public override double Area
        {
            get
            {
                double area = _members.Count > 0 ? _members[0].Area : 0;
                for (int i = 1; i < _members.Count; i++)
                    area -= _members[i].Area;
                return area;
            }
        }

        public override string GetACDName()
        {
            return "Shape";
        }
    }

    /// <summary>
    /// Members held together as one part; its area is theirs added up.
    /// </summary>
    public class ManagedGroup : ManagedComposite
    {
        public ManagedGroup(IEnumerable<ManagedGeometry> members)
        {
            _members.AddRange(members);
        }

        public override double Area
        {
            get
            {
                double area = 0;
                foreach (ManagedGeometry member in _members)
                    area += member.Area;
                return area;
            }
        }

        public override string GetACDName()
        {
            return "Group";
        }
    }

    public class ManagedText : ManagedGeometry
    {
        public string Text { get; set; }
        public Point Position { get; set; }

        public ManagedText(string text, double x, double y)
        {
            Text = text;
            Position = new Point(x, y);
        }

        public override double Area { get { return 0; } }
        public override double MinX { get { return Position.X; } }
        public override double MinY { get { return Position.Y; } }
        public override double MaxX { get { return Position.X; } }
        public override double MaxY { get { return Position.Y; } }

        public override string GetACDName()
        {
            return "Text";
        }

        public override void Translate(double x, double y)
        {
            Position = new Point(Position.X + x, Position.Y + y);
        }
    }

    public static class ManagedGeometricAlgorithms
    {
        public static ManagedGroup CreateManagedGroup(List<ManagedGeometry> geometry)
        {
            return new ManagedGroup(geometry);
        }
    }
}
