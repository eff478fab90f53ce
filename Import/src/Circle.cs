/*
 * A full circle stored as a centre and radius, with no start, end or direction. Transforms move
 * the centre and then let the base class adjust or clear cached bounds; ConvertToLines turns it
 * into a closed chain of segments starting and ending at the rightmost point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Import
{
    public class Circle : ClosedLoop
    {
        public Point _centre;
        public double _radius;

        public Circle(double centreX, double centreY, double centreZ, double radius)
        {
            _centre = new Point(centreX, centreY, centreZ);
            _radius = radius;
        }

        /// <summary>
        /// Deep-copies the centre and takes colour, layer, line type and cached bounds through
        /// CloneBaseProperties.
        /// </summary>
        public Circle( Circle other )
        {
            _centre = other._centre.Clone();
            _radius = other._radius;

            CloneBaseProperties(other);
        }

        public Circle Clone()
        {
            return new Circle(this);
        }

        public override void Translate(double xTrans, double yTrans, double zTrans)
        {
            _centre.Translate(xTrans, yTrans, zTrans);

            base.Translate(xTrans, yTrans, zTrans);
        }

        public override void Rotate(Rotation rotation)
        {
            rotation.RotatePoint(_centre);
            
            base.Rotate(rotation);
        }

        public override void Scale(double scale)
        {
            _centre.Scale(scale);
            // Math.Abs keeps the radius non-negative when a negative scale is passed.
            _radius *= Math.Abs(scale);

            base.Scale(scale);
        }

        public override void FlipX(double aboutX)
        {
            _centre.FlipX(aboutX);

            base.FlipX(aboutX);
        }

        /// <summary>
        /// Left empty: a circle stores no direction or endpoints to swap.
        /// </summary>
        public override void Reverse()
        {
        }

        /// <summary>
        /// Always non-negative, unlike Arc.GetArea and Line.GetArea, which are signed pieces of a
        /// loop integral.
        /// </summary>
        public override double GetArea()
        {
            return _radius * _radius * Math.PI;
        }

        /// <summary>
        /// Only x and y of the centre are written; z is dropped and read back as 0.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Circle");
            writer.WriteAttributeString("V", "1");

            WriteBaseAttributes(writer);
            writer.WriteAttributeString("CX", _centre._x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("CY", _centre._y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Radius", _radius.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        public override void ReadXml(XmlReader reader)
        {
            string version = reader.GetAttribute("V");
            ReadBaseAttributes(reader);
            string xcentreText = reader.GetAttribute("CX");
            string ycentreText = reader.GetAttribute("CY");
            string radiusText = reader.GetAttribute("Radius");
            _centre = new Point(double.Parse(xcentreText, CultureInfo.InvariantCulture), double.Parse(ycentreText, CultureInfo.InvariantCulture), 0);
            _radius = double.Parse(radiusText, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The square enclosing the circle, e.g. centre (2,3), radius 1 gives x 1..3 and y 2..4.
        /// </summary>
        protected override void CalculateBounds()
        {
            _minX = _centre._x - _radius;
            _minY = _centre._y - _radius;
            _maxX = _centre._x + _radius;
            _maxY = _centre._y + _radius;
        }

        /// <summary>
        /// Walks counterclockwise from angle 0 in equal steps of about 3 units of circumference,
        /// with at least 3 segments. Example: radius 3, circumference ≈ 18.85, gives 6 segments of
        /// π/3 each.
        /// </summary>
        public List<Line> ConvertToLines()
        {
            // use a circumference of 3mm to guess how many segments
            int totalSegs = (int) ((2 * Math.PI) * _radius / 3);
            if (totalSegs < 3)
            {
                totalSegs = 3;
            }

            double partialAngle = (2 * Math.PI) / totalSegs;
            List<Line> lines = new List<Line>();

            double startAngle = 0;

            double prevX = _centre._x + _radius;
            double prevY = _centre._y;
            for (int i = 1; i < totalSegs; i++)
            {
                double angle = startAngle + partialAngle * i;

                double xx = _centre._x + _radius * Math.Cos(angle);
                double yy = _centre._y + _radius * Math.Sin(angle);

                Line l = new Line(prevX, prevY, 0, xx, yy, 0);

                lines.Add(l);

                prevX = xx;
                prevY = yy;
            }

            // The last segment ends at the exact starting point, so the chain closes without a
            // rounding gap.
            Line lastLine = new Line(prevX, prevY, 0, _centre._x + _radius, _centre._y, 0);
            lines.Add(lastLine);

            return lines;
        }
    }
}
