/*
 * Turns a Spline into sample points and then into lines and arcs. B gives the Cox–de Boor basis
 * value and C blends the control points with it into a weighted point. The first GetPoints builds
 * a parameter list across the knot spans and evaluates C at each value, flagging knot samples. The
 * second GetPoints first measures the curve to choose a step count. LineArcFitting then walks the
 * flagged samples greedily, emitting primitives within a tolerance and breaking at knots.
 */
using System;
using System.Collections.Generic;
// ReSharper disable InconsistentNaming

namespace Import
{
    internal class SplineCreator
    {
        /// <summary>
        /// Cox–de Boor recursion: degree k blends two degree k−1 values of neighbouring spans,
        /// weighted by t's position across each span. Needs knots up to index i + k + 1. E.g. knots
        /// 0,0,1,1 with i 0, k 1 and t 0.5: the first term has a zero span and gives 0, the second
        /// gives (1−0.5)×1/1, so the result is 0.5.
        /// </summary>
        private double B(int i, int k, double t, List<double> knots)
        {
            double b;
            if (k > 0)
            {
                double d1;
                double d2;
                double d1Top = (t - knots[i]) * B(i, k - 1, t, knots);
                double d1Bottom = knots[i + k] - knots[i];
                double d2Top = (knots[i + k + 1] - t) * B(i + 1, k - 1, t, knots);
                double d2Bottom = knots[i + k + 1] - knots[i + 1];
                // A zero span (repeated knots) makes its term 0 instead of dividing by zero.
                if (Math.Abs(d1Bottom) > 0.0)
                {
                    d1 = (d1Top / d1Bottom);
                }
                else
                {
                    d1 = 0.0;
                }
                if (Math.Abs(d2Bottom) > 0.0)
                {
                    d2 = (d2Top / d2Bottom);
                }
                else
                {
                    d2 = 0.0;
                }
                b = d1 + d2;
            }
            else
            {
                // The interval is closed at both ends, so at an interior knot both neighbouring
                // spans return 1.
                if ((knots[i] <= t) && (t <= knots[i + 1]))
                {
                    b = 1.0;
                }
                else
                {
                    b = 0.0;
                }
            }
            return b;
        }

        // ReSharper disable UnusedMethodReturnValue.Local
        private SplinePoint C(double t, Spline spline)
        // ReSharper restore UnusedMethodReturnValue.Local
        {
            // Adds each control point scaled by basis × weight, then divides by the total of those
            // factors. This division also normalises the result where the basis values do not sum
            // to one, e.g. at a knot.
            SplinePoint point = new SplinePoint();

            // for each control point n;
            //	point += CONTROLPOINT(n) * B(n, degree, t);
            double wsum = 0.0;
            for (int i = 0; i < spline._controlPoints.Count; i++)
            {
                double d2 = B(i, spline._splineDegree, t, spline._knots);
                double w = 1.0;
                if (spline._bWeighted)
                {
                    w = spline._weights[i];
                }

                SplinePoint cp = spline._controlPoints[i].scale(d2 * w);
                point.add(cp);
                wsum += (d2 * w);
            }

            // point /= wsum
            if (wsum == 0)
            {
                return (point);
            }
            return (point.scale(1 / wsum));
        }

        internal List<SplinePoint> GetPoints(Spline spline, int steps)
        {
            List<SplinePoint> points = new List<SplinePoint>();

            double endValue = 1;
            double startValue = 0;
            // With an empty knot list no parameters are produced below, so these 0 and 1 defaults
            // do not affect the output.
            if (spline._knots.Count > 0)
            {
                startValue = spline._knots[0];
                endValue = spline._knots[spline._knots.Count - 1];
            }

            // Calculate step size within the domain of the curve's definition
            double inc = (endValue - startValue) / steps;
            // fudge factor so this parameter is ONLY on the next knot
            double fudge = inc * 0.05;
            // Each span is sampled from its own knot in steps of inc, stopping before the next
            // knot minus fudge, so no sample falls within 5% of a step of a knot. A repeated knot
            // value is added only once. E.g. knots 0,0,0,1,2,2,2 with 4 steps give inc 0.5, fudge
            // 0.025 and parameters 0, 0.5, 1, 1.5, 2.
            List<double> doubles = new List<double>();
            for (int knotIndex = 0; knotIndex < spline._knots.Count; knotIndex++)
            {
                double domain = spline._knots[knotIndex];
                if ((knotIndex == 0) || (domain != doubles[doubles.Count - 1]))
                {
                    doubles.Add(domain);
                }
                if (knotIndex < (spline._knots.Count - 1))
                {
                    double nextDomain = spline._knots[knotIndex + 1] - fudge; // fudge

                    domain += inc;
                    while (domain < nextDomain)
                    {
                        doubles.Add(domain);
                        domain += inc;
                    }
                }
            }

            foreach (double t in doubles)
            {
                SplinePoint p = C(t, spline);
                if (p != null)
                {
                    // Exact equality, so only parameters copied straight from the knot list are
                    // flagged; LineArcFitting uses the flag to end a primitive.
                    if (spline._knots.Contains(t))
                    {
                        p.m_bIsKnot = true;
                    }
                    points.Add(p);
                }
            }
            return (points);
        }

        internal List<SplinePoint> GetPoints(Spline spline, double linesPerUnit, out double splineLength)
        {
            // Length is estimated from 250 steps as the sum of chord lengths in x and y
            // (DistanceTo ignores z). Steps = floor(length × linesPerUnit) + 1, clamped to
            // 20..1000: length 12.3 at 10 lines per unit gives 124, and length 0.5 gives 6, raised
            // to 20. splineLength keeps the 250-step estimate.
            List<SplinePoint> points = GetPoints(spline, 250);
            splineLength = 0;
            // ReSharper disable InconsistentNaming
            for (int i = 0; i < (points.Count - 1); i++)
            // ReSharper restore InconsistentNaming
            {
                splineLength += points[i].DistanceTo(points[i + 1]);
            }

            int noOfSteps = (int)(splineLength * linesPerUnit) + 1;
            noOfSteps = Math.Min(noOfSteps, 1000);
            noOfSteps = Math.Max(noOfSteps, 20);
            return (GetPoints(spline, noOfSteps));
        }

        // ReSharper disable FunctionComplexityOverflow
        internal static List<Primitive> LineArcFitting(List<SplinePoint> points, double tolerance)
        {
            // Greedy fit over a window of points that starts at fromPtIndex and grows by one point
            // per pass. A line from the window's first to last point is kept while every inner
            // point is within tolerance of it; once that fails, arcs are tried. When neither fits,
            // the last good primitive is emitted and the next window begins at the previous end
            // point. A single point yields an empty list.
            List<Primitive> primitives = new List<Primitive>();

            int fromPtIndex = 0;
            int toPtIndex = 1;
            int finalPtIndex = points.Count - 1;
            bool bIsLine = true;
            bool bIsArc = true;
            Primitive primitive = null;
            while (fromPtIndex != finalPtIndex)
            {
                bool bNextSplineKnot;
                List<SplinePoint> testPoints = new List<SplinePoint>();
                for (int i = fromPtIndex; i <= toPtIndex; i++)
                {
                    testPoints.Add(points[i]);
                }

                int numPts = testPoints.Count;

                bNextSplineKnot = testPoints[numPts - 1].m_bIsKnot;

                // Line?
                if (bIsLine)
                {
                    Line line = new Line(testPoints[0]._x, testPoints[0]._y, testPoints[0]._z, testPoints[numPts - 1]._x, testPoints[numPts - 1]._y, testPoints[numPts - 1]._z);
                    // Only inner points are tested, so a two-point window always fits as a line.
                    for (int i = 1; i < (numPts - 1); i++)
                    {
                        double dist = line.DistToPoint(testPoints[i]);
                        if (dist > tolerance)
                        {
                            bIsLine = false; // Doesn't fit to a line
                            break;
                        }
                    }
                    if (bIsLine) // From this pass .... we have a line primitive
                    {
                        primitive = line;
                    }
                }
                // Once the line test fails it is not retried as the window grows, because bIsLine
                // stays false until a new window begins.
                if ((bIsLine == false) && (testPoints.Count > 2))
                {
                    // try arc fitting
                    // ReSharper disable InconsistentNaming
                    for (int i = 1; i < (numPts - 1); i++)
                    // ReSharper restore InconsistentNaming
                    {
                        bIsArc = true;
                        // Each inner point in turn is tried as the arc's middle defining point (x
                        // and y only). The first arc that keeps every inner point within tolerance
                        // wins.
                        Arc arc = new Arc(testPoints[0]._x, testPoints[0]._y, testPoints[i]._x, testPoints[i]._y, testPoints[numPts - 1]._x, testPoints[numPts - 1]._y);
                        for (int j = 1; j < (numPts - 1); j++)
                        {
                            double dist = arc.DistToPoint(testPoints[j]);
                            if (dist > tolerance)
                            {
                                bIsArc = false; // Doesn't fit to an arc
                                break;
                            }
                        }
                        if (bIsArc) // From this pass .... we have an arc primitive
                        {
                            primitive = arc;
                            break;
                        }
                    }
                }
                else
                {
                    bIsArc = false;
                }
                // E.g. P0–P2 lie on a line and P3 does not: the window 0–3 fails both tests, the
                // line P0–P2 kept from the previous pass is added, and the next window is P2–P3.
                if ((bIsLine == false) && (bIsArc == false))
                {
                    // Found a primitive
                    primitives.Add(primitive);

                    // Set to next interval
                    fromPtIndex = toPtIndex - 1;
                    bIsLine = true;
                    bIsArc = true;
                    primitive = null;
                    // Note the toPtIndex will now be the line/arc and we will find the next best primitive when we loop again
                }
                else if (bNextSplineKnot)
                {
                    // Found a primitive
                    primitives.Add(primitive);

                    // The next window starts on the knot point itself, so no primitive runs past a
                    // knot.
                    fromPtIndex = toPtIndex;
                    toPtIndex = fromPtIndex + 1;
                    bIsLine = true;
                    bIsArc = true;
                    primitive = null;
                }
                else
                {
                    // When the window already ended on the final point, the primitive found in
                    // this pass is added and fitting stops.
                    toPtIndex++;
                    if (toPtIndex == points.Count)
                    {
                        // Found a primitive
                        primitives.Add(primitive);
                        break;
                    }
                }
            }

            return (primitives);
        }
        // ReSharper restore FunctionComplexityOverflow
    }
}
