/*
 * A straight segment between _start and _end. DistToPoint gives the nearest distance in the XY
 * plane, and GetArea returns the segment's signed share of a closed loop's area, matching
 * Arc.GetArea so the two can be summed.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Import
{
    public class Line : Primitive
    {
        public Line(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            _start = new Point(x1, y1, z1);
            _end = new Point(x2, y2, z2);
        }

        public Line(Line other)
        {
            _start = other._start.Clone();
            _end = other._end.Clone();

            CloneBaseProperties(other);
        }

        public Line CloneAsLine()
        {
            return new Line(this);
        }

        /// <summary>
        /// Projects pt onto the line: mu over muDiv is the fraction along the segment. Strictly
        /// inside, the distance comes from the triangle start, end, pt through TriangleArea divided
        /// by the length; otherwise it is the nearer endpoint. Example: (0,0)–(4,0) with pt (6,1)
        /// gives mu 24 &gt; 16, so the answer is the distance to (4,0), √5.
        /// </summary>
        public double DistToPoint(Point pt)
        {
            double dx = _end._x - _start._x;
            double dy = _end._y - _start._y;

            double mu = dx * (pt._x - _start._x) + dy * (pt._y - _start._y);
            double muDiv = (dx * dx) + (dy * dy);
            
            // A zero-length segment has muDiv 0, fails this test and falls through to the endpoint
            // distance, so there is no division by zero.
            if ((mu > 0) && (mu < muDiv))
            {
                double area = PointInsideHelper.TriangleArea(_start._x, _start._y, _end._x, _end._y, pt._x, pt._y);
                if (area < 0)
                {
                    area *= -1;
                }

                return area / Math.Sqrt(muDiv);
                
            }

            // Compared squared to take a single square root.
            double distToStart = _start.DistanceSqrToPoint(pt);
            double distToEnd = _end.DistanceSqrToPoint(pt);
            return Math.Sqrt(Math.Min(distToStart, distToEnd));
        }

        public override void Translate(double xTrans, double yTrans, double zTrans)
        {
            _start.Translate(xTrans, yTrans, zTrans);
            _end.Translate(xTrans, yTrans, zTrans);
            
            base.Translate(xTrans, yTrans, zTrans);
        }

        public override void Rotate(Rotation rotation)
        {
            rotation.RotatePoint(_start);
            rotation.RotatePoint(_end);

            base.Rotate(rotation);
        }

        public override void Scale(double scale)
        {
            _start.Scale(scale);
            _end.Scale(scale);
           
            base.Scale(scale);
        }

        public override void FlipX(double aboutX)
        {
            _start.FlipX(aboutX);
            _end.FlipX(aboutX);
            
            base.FlipX(aboutX);
        }

        /// <summary>
        /// Swaps the endpoints only; the bounds stay valid so they are not cleared.
        /// </summary>
        public override void Reverse()
        {
            Point pt = _start.Clone();
            _start = _end;
            _end = pt;
        }

        /// <summary>
        /// Signed trapezoid between the segment and y = 0, equal to −∫y dx from start to end; above
        /// the axis it is positive when the segment runs toward −x. Example: (2,1) to (0,3) gives 2
        /// × (1 + 3)/2 = 4.
        /// </summary>
        public override double GetArea()
        {
            double difA = _start._x - _end._x;
            double area = (_start._y + _end._y) * 0.5 * difA;
            return area;
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Line");
            writer.WriteAttributeString("V", "1");

            WriteBaseAttributes(writer);
            writer.WriteAttributeString("X1", _start._x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Y1", _start._y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("X2", _end._x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Y2", _end._y.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Rebuilds both points with z 0; double.Parse throws if a coordinate attribute is missing
        /// or not a number.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            string version = reader.GetAttribute("V");
            ReadBaseAttributes(reader);
            string x1text = reader.GetAttribute("X1");
            string y1text = reader.GetAttribute("Y1");
            string x2text = reader.GetAttribute("X2");
            string y2text = reader.GetAttribute("Y2");
            _start = new Point(double.Parse(x1text, CultureInfo.InvariantCulture), double.Parse(y1text, CultureInfo.InvariantCulture), 0);
            _end = new Point(double.Parse(x2text, CultureInfo.InvariantCulture), double.Parse(y2text, CultureInfo.InvariantCulture), 0);
        }

        protected override void CalculateBounds()
        {
            _minX = Math.Min(_start._x, _end._x);
            _minY = Math.Min(_start._y, _end._y);
            _maxX = Math.Max(_start._x, _end._x);
            _maxY = Math.Max(_start._y, _end._y);
        }
    }
}
