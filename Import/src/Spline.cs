/*
 * Holds the defining data of a B-spline (degree, control points, knots, optional weights and fit
 * points) for SplineCreator to evaluate. Translate, Rotate, Scale and FlipX move both the control
 * points and the fit points, then call the base class. The copy constructor builds a fully
 * independent copy, and Clone returns it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Import
{
    // http://www.autodesk.com/techpubs/autocad/acad2000/dxf/spline_dxf_06.htm
    public class Spline : ImportedItem
    {
        /// <summary>
        /// Stays -1 unless a constructor sets it. SplineCreator.B recurses this many levels and
        /// reads knots up to index i + degree + 1, so the knot list needs at least (control point
        /// count + degree + 1) entries.
        /// </summary>
        public int _splineDegree = -1;
        public bool _bClosed; // Spline was closed - last control point == first control point
        public List<SplinePoint> _controlPoints;
        public List<double> _knots;
        public bool _bWeighted; // If false the weights are all 1.0 (default = false)
        /// <summary>
        /// Read by SplineCreator.C only when _bWeighted is true, and then it needs one weight per
        /// control point.
        /// </summary>
        public List<double> _weights;
        public List<SplinePoint> _fitPoints;

        /// <summary>
        /// The lists are stored as given, not copied, so later edits by the caller show up in this
        /// spline.
        /// </summary>
        public Spline(int degree, List<SplinePoint> controlPoints, List<double> knots, bool bWeighted, List<double> weights, List<SplinePoint> fitPoints, bool bClosed)
        {
            _splineDegree = degree;
            _controlPoints = controlPoints;
            _knots = knots;
            _bWeighted = bWeighted;
            _weights = weights;
            _fitPoints = fitPoints;
            _bClosed = bClosed;
        }

        /// <summary>
        /// Every list of other must be non-null because each one is enumerated. Knots and weights
        /// are copied by value. Points go through SplinePoint.Clone, which copies only the
        /// coordinates, so the m_bIsKnot flag is not carried over.
        /// </summary>
        public Spline(Spline other)
        {
            _splineDegree = other._splineDegree;
            _bClosed = other._bClosed;
            // Deep copy of control points
            _controlPoints = new List<SplinePoint>();
            foreach (SplinePoint p in other._controlPoints)
            {
                _controlPoints.Add(p.Clone());
            }
            // Deep copy of knots
            _knots = new List<double>();
            foreach (double d in other._knots)
            {
                _knots.Add(d);
            }
            _bWeighted = other._bWeighted;
            // Deep copy of weights
            _weights = new List<double>();
            foreach (double d in other._weights)
            {
                _weights.Add(d);
            }
            // Deep copy of fit points
            _fitPoints = new List<SplinePoint>();
            foreach (SplinePoint p in other._fitPoints)
            {
                _fitPoints.Add(p.Clone());
            }

            CloneBaseProperties(other);
        }

        public Spline Clone()
        {
            return new Spline(this);
        }

        public override void Translate(double xTrans, double yTrans, double zTrans)
        {
            foreach (SplinePoint p in _controlPoints)
            {
                p.Translate(xTrans, yTrans, zTrans);
            }

            foreach (SplinePoint p in _fitPoints)
            {
                p.Translate(xTrans, yTrans, zTrans);
            }

            base.Translate(xTrans, yTrans, zTrans);
        }

        public override void Rotate(Rotation rotation)
        {
            foreach (SplinePoint p in _controlPoints)
            {
                // RotatePoint changes each point in place and leaves z unchanged.
                rotation.RotatePoint(p);
            }
            foreach (SplinePoint p in _fitPoints)
            {
                rotation.RotatePoint(p);
            }
            base.Rotate(rotation);
        }

        public override void Scale(double scale)
        {
            foreach (SplinePoint p in _controlPoints)
            {
                p.Scale(scale);
            }
            foreach (SplinePoint p in _fitPoints)
            {
                p.Scale(scale);
            }
            base.Scale(scale);
        }

        public override void FlipX(double aboutX)
        {
            foreach (SplinePoint p in _controlPoints)
            {
                p.FlipX(aboutX);
            }
            foreach (SplinePoint p in _fitPoints)
            {
                p.FlipX(aboutX);
            }
            base.FlipX(aboutX);
        }

        public override void Reverse()
        {
            throw new NotImplementedException();
        }

        public override double GetArea()
        {
            throw new NotImplementedException();
        }

        public override void WriteXml(XmlWriter writer)
        {
            throw new NotImplementedException();
        }

        public override void ReadXml(XmlReader reader)
        {
            throw new NotImplementedException();
        }

        protected override void CalculateBounds()
        {
            throw new NotImplementedException();
        }
    }
}
