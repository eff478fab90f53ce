/*
 * Models a circular arc between _start and _end, built from a centre and two angles, from a chord
 * and bulge, or from three points; the last two hand a third point to SetThirdPoint, which solves
 * centre, radius and direction. _bConvex picks which of the two arcs joining the endpoints is
 * meant: true sweeps counterclockwise from start to end, false clockwise. GetStartAngle and
 * GetEndAngle give endpoint angles about the centre in [0, 2π), which OffsetAngle, DistToPoint,
 * CalculateBounds, GetArea and ConvertToLines combine with that flag. The transforms move all
 * three points, then let the base class shift or clear the cached bounds.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System;

namespace Import
{
    public class Arc : Primitive
    {
        public Point _centre = null;
        public double _radius; // should be positive
        /// <summary>
        /// True when the arc runs counterclockwise (angle increasing) from _start to _end, false
        /// when it runs clockwise; every method that picks a side of the circle reads this flag, so
        /// anything that mirrors or reverses the arc must toggle it.
        /// </summary>
        public bool _bConvex;

        /// <summary>
        /// Angles are radians counterclockwise from +X; both endpoints take the centre's z and the
        /// arc runs counterclockwise from startAngle to endAngle. For example centre (1,1), radius
        /// 2, angles 0 and π/2 give start (3,1) and end (1,3).
        /// </summary>
        public Arc(double centreX, double centreY, double centreZ, double startAngle, double endAngle, double radius)
        {
            _centre = new Point(centreX, centreY, centreZ);
            _radius = radius;

            double startx = _centre._x + _radius * Math.Cos(startAngle);
            double starty = _centre._y + _radius * Math.Sin(startAngle);
            double endx = _centre._x + _radius * Math.Cos(endAngle);
            double endy = _centre._y + _radius * Math.Sin(endAngle);

            _start = new Point(startx, starty, centreZ);
            _end = new Point(endx, endy, centreZ);
            _bConvex = true;
        }

        /// <summary>
        /// Builds a flat (z = 0) arc from a chord and a bulge, the ratio of the arc's height above
        /// the chord to half the chord length, whose sign sets the direction. It derives a point on
        /// the arc from the chord midpoint, then lets SetThirdPoint find the circle through all
        /// three.
        /// </summary>
        public Arc(double startX, double startY, double endX, double endY, double bulge)
        {
            Point pt = new Point((startX + endX) / 2, (startY + endY) / 2, 0);
            _start = new Point(startX, startY, 0);
            _end = new Point(endX, endY, 0);

            double dist = _start.DistanceToPoint(pt);
            
            // Here dy holds the half chord's x part and dx its y part; after scaling, ptOnArc =
            // midpoint + bulge·(hy, −hx), the half chord turned 90° clockwise. Example: start
            // (0,0), end (2,0), bulge 1 gives midpoint (1,0), half chord (1,0) and ptOnArc (1,−1),
            // so SetThirdPoint finds centre (1,0), radius 1: a half circle below the chord.
            double dy = pt._x - _start._x;
            double dx = pt._y - _start._y;
            dx *= -bulge;
            dy *= -bulge;
            Point ptOnArc = new Point(pt._x - dx, pt._y + dy, 0);

            SetThirdPoint(ptOnArc);
            // Replaces the side test made in SetThirdPoint: a positive bulge gives a
            // counterclockwise arc, any other value a clockwise one.
            _bConvex = bulge > 0;
        }

        /// <summary>
        /// Takes start, a point anywhere on the arc between the ends, and end; the centre takes the
        /// middle point's z while the endpoints keep their own.
        /// </summary>
        public Arc(double startX, double startY, double startZ, double midX, double midY, double midZ, double endX, double endY, double endZ)
        {
            _start = new Point(startX, startY, startZ);
            _end = new Point(endX, endY, endZ);
            Point ptOnArc = new Point(midX, midY, midZ);

            SetThirdPoint(ptOnArc);
        }

        /// <summary>
        /// Deep-copies the three points so transforming the copy leaves the source untouched;
        /// CloneBaseProperties also carries over the cached bounds, which stay valid because the
        /// geometry is identical.
        /// </summary>
        public Arc(Arc other )
        {
            _start = other._start.Clone();
            _end = other._end.Clone();
            _centre = other._centre.Clone();
            _radius = other._radius;
            _bConvex = other._bConvex;
            
            CloneBaseProperties(other);
        }

        public Arc CloneAsArc()
        {
            return new Arc(this);
        }

        /// <summary>
        /// Finds the circumcentre of start, end and ptOnArc using only x and y. Each pair's
        /// perpendicular bisector gives a linear equation 2(x2−xi)·cx + 2(y2−yi)·cy =
        /// x2²+y2²−xi²−yi², with ax and bx the right-hand sides, solved by Cramer's rule over
        /// fpDen. Example: (0,0), (2,0), (1,−1) give ax 4, bx 2, fpDen 8, centre (1,0), radius 1.
        /// </summary>
        private void SetThirdPoint( Point ptOnArc )
        {
            // solve the 'final' point in terms of the other three points
            double x1 = _start._x;
            double x2 = _end._x;
            double x3 = ptOnArc._x;
            double y1 = _start._y;
            double y2 = _end._y;
            double y3 = ptOnArc._y;

            double x2sqr = x2 * x2;
            double y2sqr = y2 * y2;

            double sx2mx1 = 2 * (x2 - x1);
            double sy2my1 = 2 * (y2 - y1);
            double sx2mx3 = 2 * (x2 - x3);
            double sy2my3 = 2 * (y2 - y3);

            double ax = x2sqr - x1 * x1 + y2sqr - y1 * y1;
            double bx = x2sqr - x3 * x3 + y2sqr - y3 * y3;

            // fpDen is zero when the three points are collinear, and the divisions below then give
            // an infinite or NaN centre.
            double fpDen = sx2mx1 * sy2my3 - sy2my1 * sx2mx3;

            double xCentre = (sy2my3 * ax - sy2my1 * bx) / fpDen;
            double yCentre = (sx2mx1 * bx - sx2mx3 * ax) / fpDen;

            _centre = new Point(xCentre, yCentre, ptOnArc._z);
            // The radius is measured to the third point; start and end lie at the same distance
            // because the centre is equidistant from all three.
            _radius = _centre.DistanceToPoint(ptOnArc);

            // Direction follows the third point's side of the start-to-end line: a point reported
            // LEFT makes the arc non-convex (clockwise), any other result, including a point on
            // the line, makes it convex.
            if (PointInsideHelper.IsLeft(ptOnArc, _start._x, _start._y, _end._x, _end._y) == PointInsideHelper.LeftOrRight.LEFT)
            {
                _bConvex = false;
            }
            else
            {
                _bConvex = true;
            }
        }

        /// <summary>
        /// Distance from pt to the arc in the XY plane: if pt's angle about the centre falls within
        /// the arc's sweep the nearest point is radial, giving |radius − distance to centre|;
        /// otherwise it is the nearer endpoint. Example: centre (0,0), radius 1, start (1,0), end
        /// (0,1), convex; pt (2,2) has angle π/4 inside the π/2 sweep, so the result is √8 − 1 ≈
        /// 1.83.
        /// </summary>
        public double DistToPoint(Point pt)
        {

            double dx = pt._x - _centre._x;
            double dy = pt._y - _centre._y;

            double angle = Math.Atan2(dy, dx);
            if (angle < 0)
            {
                angle += 2 * Math.PI;
            }

            double startAngle = GetStartAngle();

            double endAngle = GetEndAngle();
            // radk is the counterclockwise sweep from start to end in [0, 2π); when start and end
            // coincide it is 0, so no angle counts as inside for a convex arc.
            double radk = endAngle - startAngle;
            if (radk < 0)
            {
                radk += 2 * Math.PI;
            }

            double angRel = angle - startAngle;
            if (angRel < 0)
            {
                angRel += 2 * Math.PI;
            }

            bool bWithinAngle = false;
            if (angRel < radk)
            {
                bWithinAngle = true;
            }

            // A clockwise arc covers exactly the angles the counterclockwise test rejects, so the
            // result is inverted.
            if (_bConvex == false)
            {
                bWithinAngle = !bWithinAngle;
            }

            if (bWithinAngle == true)
            {
                double ptDist = pt.DistanceToPoint(_centre);
                return Math.Abs(_radius - ptDist);
            }

            // Squared distances are compared so only one square root is taken.
            double distToStart = _start.DistanceSqrToPoint(pt);
            double distToEnd = _end.DistanceSqrToPoint(pt);
            return Math.Sqrt(Math.Min(distToStart, distToEnd));
        }

        public override void Translate(double xTrans, double yTrans, double zTrans)
        {
            _start.Translate(xTrans, yTrans, zTrans);
            _end.Translate(xTrans, yTrans, zTrans);
            _centre.Translate(xTrans, yTrans, zTrans);
            
            base.Translate(xTrans, yTrans, zTrans);
        }

        public override void Rotate(Rotation rotation)
        {
            rotation.RotatePoint(_start);
            rotation.RotatePoint(_end);
            rotation.RotatePoint(_centre);

            base.Rotate(rotation);
        }

        /// <summary>
        /// Math.Abs keeps the radius non-negative if a negative scale is passed.
        /// </summary>
        public override void Scale(double scale)
        {
            _start.Scale(scale);
            _end.Scale(scale);
            _centre.Scale(scale);
            _radius *= Math.Abs(scale);

            base.Scale(scale);
        }

        public override void FlipX(double aboutX)
        {
            _start.FlipX(aboutX);
            _end.FlipX(aboutX);
            _centre.FlipX(aboutX);
            // Mirroring swaps the sense of rotation, so the same endpoints need the opposite
            // direction to trace the mirrored arc.
            _bConvex = !_bConvex;
            
            base.FlipX(aboutX);
        }

        /// <summary>
        /// Swaps the endpoints and toggles _bConvex so the same set of points is traced backwards;
        /// the bounds do not change, so they are not invalidated.
        /// </summary>
        public override void Reverse()
        {
            Point pt = _start.Clone();
            _start = _end;
            _end = pt;
            _bConvex = !_bConvex;
        }

        /// <summary>
        /// Returns −∫y dx along the arc from start to end, the same quantity Line.GetArea gives for
        /// a segment, so summing over a closed chain of lines and arcs yields its signed area,
        /// positive when counterclockwise. Example: centre (0,0), radius 1, start (1,0), end
        /// (−1,0), convex gives π/2 + 0 + 0 + 0 = π/2, and the closing line from (−1,0) to (1,0)
        /// adds 0, giving the half disc's area.
        /// </summary>
        public override double GetArea()
        {
            // m is the signed sector area r²·θ/2, negative for a clockwise arc since OffsetAngle
            // is then negative.
            double m = _radius * _radius * Math.PI * OffsetAngle / (2 * Math.PI);

            // aBy is −∫cy dx, the centre-height part of the integral; aBx and eBx are the triangle
            // terms from the start and end offsets that turn the sector area into −∫(y − cy) dx
            // along the arc.
            double aBy = (_start._x - _end._x) * _centre._y;
            double aBx = (_start._x - _centre._x) * (_start._y - _centre._y) * 0.5;
            double eBx = (_centre._x - _end._x) * (_end._y - _centre._y) * 0.5;
            return m + aBy + aBx + eBx;
        }

        /// <summary>
        /// Writes only x and y, so z is not stored; Convex is written by bool.ToString as True or
        /// False, which bool.Parse in ReadXml accepts.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Arc");
            writer.WriteAttributeString("V", "1");
            
            WriteBaseAttributes(writer);
            writer.WriteAttributeString("X1", _start._x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Y1", _start._y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("X2", _end._x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Y2", _end._y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("CX", _centre._x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("CY", _centre._y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Radius", _radius.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Convex", _bConvex.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Restores the fields as written rather than recomputing the centre, with every z set to
        /// 0; double.Parse and bool.Parse throw if an attribute is missing or malformed.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            string version = reader.GetAttribute("V");
            ReadBaseAttributes(reader);
            string x1text = reader.GetAttribute("X1");
            string y1text = reader.GetAttribute("Y1");
            string x2text = reader.GetAttribute("X2");
            string y2text = reader.GetAttribute("Y2");
            string xcentreText = reader.GetAttribute("CX");
            string ycentreText = reader.GetAttribute("CY");
            string radiusText = reader.GetAttribute("Radius");
            string convexText = reader.GetAttribute("Convex");
            _start = new Point(double.Parse(x1text, CultureInfo.InvariantCulture), double.Parse(y1text, CultureInfo.InvariantCulture), 0);
            _end = new Point(double.Parse(x2text, CultureInfo.InvariantCulture), double.Parse(y2text, CultureInfo.InvariantCulture), 0);
            _centre = new Point(double.Parse(xcentreText, CultureInfo.InvariantCulture), double.Parse(ycentreText, CultureInfo.InvariantCulture), 0);
            
            _radius = double.Parse(radiusText, CultureInfo.InvariantCulture);
            _bConvex = bool.Parse(convexText);
        }


        /// <summary>
        /// Signed sweep from start to end: in (0, 2π] when convex and [−2π, 0) otherwise, so
        /// coincident endpoints mean a full turn. Example: start angle 3π/2, end angle π/2, convex
        /// gives π/2 − 3π/2 + 2π = π; the same arc non-convex gives −π.
        /// </summary>
        public double OffsetAngle
        {
            get
            {
                double offset = 0;
                double startAngle = GetStartAngle();
                double endAngle = GetEndAngle();
                if (_bConvex)
                {
                    if (endAngle > startAngle)
                    {
                        offset = endAngle - startAngle;
                    }
                    else
                    {
                        offset = (endAngle - startAngle) + 2 * Math.PI;
                    }
                }
                else
                {
                    if (endAngle < startAngle)
                    {
                        offset = endAngle - startAngle;
                    }
                    else
                    {
                        offset = (endAngle - startAngle) - 2 * Math.PI;
                    }
                }
                return offset;
            }
        }

        /// <summary>
        /// Angle of _end about the centre, moved from Atan2's (−π, π] into [0, 2π) so sweep
        /// arithmetic can wrap with a single 2π.
        /// </summary>
        internal double GetEndAngle()
        {
            double dx = _end._x - _centre._x;
            double dy = _end._y - _centre._y;
            double endAngle = Math.Atan2(dy, dx);
            if (endAngle < 0)
            {
                endAngle += 2 * Math.PI;
            }
            return endAngle;
        }

        /// <summary>
        /// Same normalisation as GetEndAngle, applied to _start.
        /// </summary>
        public double GetStartAngle()
        {
            double dx = _start._x - _centre._x;
            double dy = _start._y - _centre._y;
            double startAngle = Math.Atan2(dy, dx);
            if (startAngle < 0)
            {
                startAngle += 2 * Math.PI;
            }
            return startAngle;
        }

        /// <summary>
        /// Axis-aligned box of the arc: each extreme of the full circle (top, left, bottom, right)
        /// is used only if the arc passes through it, otherwise that side comes from the endpoints.
        /// Example: centre (0,0), radius 1, start (1,0), end (−1,0), convex sweeps π; only the top
        /// at π/2 is passed, giving maxY 1 while minX −1, minY 0 and maxX 1 come from the
        /// endpoints.
        /// </summary>
        protected override void CalculateBounds()
        {
            bool bIncludeMaxX = false;
            bool bIncludeMaxY = false;
            bool bIncludeMinX = false;
            bool bIncludeMinY = false;

            double startAngle = GetStartAngle();
            double arcAngle = GetEndAngle() - startAngle;
            if (arcAngle < 0)
            {
                arcAngle += 2 * Math.PI;
            }

            // Each testAngle is the counterclockwise distance from the start to the directions
            // π/2, π, 3π/2 and 2π, wrapped into [0, 2π]; the arc reaches that extreme when the
            // distance is under the sweep.
            double testAngle0 = 0.5 * Math.PI - startAngle;
            if (testAngle0 < 0)
            { 
                testAngle0 += 2 * Math.PI;
            }

            double testAngle1 = 1 * Math.PI - startAngle;
            if (testAngle1 < 0)
            {
                testAngle1+= 2 * Math.PI;
            }

            double testAngle2 = 1.5 * Math.PI - startAngle;
            if (testAngle2 < 0)
            {
                testAngle2 += 2 * Math.PI;
            }

            double testAngle3 = 2 * Math.PI - startAngle;
            if (testAngle3 < 0)
            {
                testAngle3 += 2 * Math.PI;
            }

            if (testAngle0 < arcAngle) bIncludeMaxY = true;
            if (testAngle1 < arcAngle) bIncludeMinX = true;
            if (testAngle2 < arcAngle) bIncludeMinY = true;
            if (testAngle3 < arcAngle) bIncludeMaxX = true;

            // A clockwise arc covers the complementary angles, so which extremes it reaches is
            // inverted.
            if (!_bConvex)
            {
                bIncludeMaxY = !bIncludeMaxY;
                bIncludeMinX = !bIncludeMinX;
                bIncludeMinY = !bIncludeMinY;
                bIncludeMaxX = !bIncludeMaxX;
            }

            if (bIncludeMaxY)
            {
                _maxY = _centre._y + _radius;
            }
            else
            {
                _maxY = Math.Max(_start._y, _end._y);
            }

            if (bIncludeMinX)
            {
                _minX = _centre._x - _radius;
            }
            else
            {
                _minX = Math.Min(_start._x, _end._x);
            }

            if (bIncludeMinY)
            {
                _minY = _centre._y - _radius;
            }
            else
            {
                _minY = Math.Min(_start._y, _end._y);
            }

            if (bIncludeMaxX)
            {
                _maxX = _centre._x + _radius;
            }
            else
            {
                _maxX = Math.Max(_start._x, _end._x);
            }
        }

        /// <summary>
        /// Keeps the endpoints and moves the centre, growing the radius if needed, so both
        /// endpoints lie on the circle; the direction flag is left unchanged and bounds are
        /// cleared.
        /// </summary>
        internal void RebuildArc()
        {
            // if the radius is too small to fit the points on, bump it up
            double dx = _end._x - _start._x;
            double dy = _end._y - _start._y;
            Point midPt = new Point(_start._x + dx * 0.5, _start._y + dy * 0.5, 0);
            double diameter = _radius * 2;
            double distAB = _start.DistanceToPoint(_end);
            // Example: start (0,0), end (4,0), radius 1: the chord 4 exceeds the diameter 2, so
            // the radius becomes 2 and the centre (2,0), making a half circle.
            if (distAB > diameter)
            {
                // expand the radius until we can fit the chord on the circle
                _radius = distAB * 0.5;
                _centre = midPt;
                InvalidateBounds();
                return;
            }

            // Otherwise the centre lies on the chord's perpendicular bisector at √(r² −
            // (chord/2)²) from the midpoint; the sign flip below only absorbs rounding, since the
            // branch above rules out a truly negative value.
            double halfDistAB = distAB * 0.5;
            double underRoot = (_radius * _radius - halfDistAB * halfDistAB);
            if (underRoot < 0)
            {
                underRoot *= -1;
            }

            // Scaling the chord vector by d makes (dx, dy) as long as that offset; (dy, −dx) and
            // (−dy, dx) are it turned to each side. Example: chord (0,0)–(4,0), radius 2.5: offset
            // 1.5, d 0.375, candidates (2,−1.5) and (2,1.5).
            double d = Math.Sqrt(underRoot) / distAB;
            dx *= d;
            dy *= d;

            Point p1 = new Point(midPt._x + dy, midPt._y - dx, 0);
            Point p2 = new Point(midPt._x - dy, midPt._y + dx, 0);

            // set the new centre to be the point closest to the original _centre
            double d1 = p1.DistanceToPoint(_centre);
            double d2 = p2.DistanceToPoint(_centre);
            if (d1 < d2)
            {
                _centre = p1;
            }
            else
            {
                _centre = p2;
            }

            InvalidateBounds();
        }

        /// <summary>
        /// Approximates the arc with straight segments of about 3 units each, following the arc's
        /// direction from _start to exactly _end. Example: a radius 10 quarter arc, length ≈ 15.7,
        /// gives 5 segments of π/10 each; arcs shorter than 9 units still get 3.
        /// </summary>
        public List<Line> ConvertToLines()
        {
            // use a circumference of 3mm to guess how many segments
            double circum = (2*Math.PI) * _radius *  (Math.Abs(OffsetAngle) / (2 * Math.PI));
            int totalSegs = (int) (circum / 3);
            if (totalSegs < 3)
            {
                totalSegs = 3;
            }

            // OffsetAngle is signed, so the step runs clockwise for a non-convex arc.
            double partialAngle = OffsetAngle / totalSegs;
            List<Line> lines = new List<Line>();

            double startAngle = GetStartAngle();

            double prevX = _start._x;
            double prevY = _start._y;
            // The loop makes totalSegs − 1 lines to interior points; the last line is added after
            // it.
            for (int i = 1; i < totalSegs; i++)
            {
                double angle = startAngle + partialAngle * i;

                double xx = _centre._x + _radius * Math.Cos(angle);
                double yy = _centre._y + _radius * Math.Sin(angle);

                // Segments are created at z = 0 without the arc's layer, colour or line type.
                Line l = new Line(prevX, prevY, 0, xx, yy, 0);
                lines.Add(l);

                prevX = xx;
                prevY = yy;
            }

            // Ending at _end itself rather than a computed point avoids a gap from rounding.
            Line lastLine = new Line(prevX, prevY, 0, _end._x, _end._y, 0);
            lines.Add(lastLine);
            return lines;
        }
    }
}
