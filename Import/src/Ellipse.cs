/*
 * An ellipse or elliptical arc held as centre, axis lengths, start and end angles and a rotation.
 * Only Translate, Rotate and Scale work; flipping, reversing, area, XML and bounds all throw
 * NotSupportedException, so reading MinX or the other bound properties throws too.
 */
using System;
using System.Xml;

namespace Import
{
    public class Ellipse : ImportedItem
    {
        public Point _centre;
        public double _xLength;
        public double _yLength;
        public double _startAngle = 0.0;
        /// <summary>
        /// Rotation of the ellipse in radians, which Rotate keeps within [0, 2π].
        /// </summary>
        public double _angle = 0.0;
        public double _endAngle = 2.0 * Math.PI;

        public Ellipse(double centreX, double centreY, double centreZ, double xLength, double yLength, double startAngle, double endAngle, double ellipseAngle)
        {
            _centre = new Point(centreX, centreY, centreZ);
            _xLength = xLength;
            _yLength = yLength;
            _startAngle = startAngle;
            _endAngle = endAngle;
            _angle = ellipseAngle;
        }

        public Ellipse(Ellipse other)
        {
            _centre = other._centre.Clone();
            _xLength = other._xLength;
            _yLength = other._yLength;
            _startAngle = other._startAngle;
            _endAngle = other._endAngle;
            _angle = other._angle;

            CloneBaseProperties(other);
        }

        public Ellipse Clone()
        {
            return new Ellipse(this);
        }

        /// <summary>
        /// Bounds are never cached because CalculateBounds throws, so the base Translate and Scale
        /// return at their NaN check.
        /// </summary>
        public override void Translate(double xTrans, double yTrans, double zTrans)
        {
            _centre.Translate(xTrans, yTrans, zTrans);

            base.Translate(xTrans, yTrans, zTrans);
        }

        public override void Rotate(Rotation rotation)
        {
            rotation.RotatePoint(_centre);
            // Adds the rotation's angle and wraps the sum into [0, 2π]. Example: 5.5 + 1.0 = 6.5
            // becomes about 0.217.
            _angle += rotation._angle;
            while (_angle > 2 * Math.PI)
            {
                _angle -= 2 * Math.PI;
            }

            while (_angle < 0)
            {
                _angle += 2 * Math.PI;
            }

            base.Rotate(rotation);
        }

        /// <summary>
        /// Axis lengths are multiplied by scale as given; the start, end and rotation angles are
        /// unchanged.
        /// </summary>
        public override void Scale(double scale)
        {
            _centre.Scale(scale);
            _xLength = _xLength * scale;
            _yLength = _yLength * scale;

            base.Scale(scale);
        }

        public override void FlipX(double aboutX)
        {
            throw new NotSupportedException();
        }

        public override void Reverse()
        {
            throw new NotSupportedException();
        }

        public override double GetArea()
        {
            throw new NotSupportedException();
        }

        public override void WriteXml(XmlWriter writer)
        {
            throw new NotSupportedException();
        }

        public override void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        protected override void CalculateBounds()
        {
            throw new NotSupportedException();
        }

    }
}
