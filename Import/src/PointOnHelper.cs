using System;

namespace Import
{
  /// <summary>
  /// Tests whether a point lies on a line or arc within a tolerance.
  /// </summary>
  internal static class PointOnHelper
  {
    /**		Is the provided x,y point ON the line, (not including part of a zero width region) **/
    internal static Boolean PointOnLine(Line line, Point pt, double tolerance)
    {
      Boolean bQuickDistanceShortCut = true;

      double tolSqr = tolerance * tolerance;
      double lenBtwn = line.Start.DistanceToPoint(line.End);

      //Calculate the area of the triangle from these points, if it's 0, it must be directly on the line
      double area = PointInsideHelper.TriangleArea(pt._x, pt._y, line.Start._x, line.Start._y, line.End._x, line.End._y);
      if (area < 0)
      {
        area = -area;
      }

      // TriangleArea is half of base × height, so this allows a distance of up to twice the
      // tolerance. Example: a length of 10 and a tolerance of 1 give a threshold of 10, so 0.5 ×
      // 10 × h < 10 means h < 2.
      double thresholdArea = lenBtwn * tolerance;

      if (area < thresholdArea)	//If it's within a tolerance of being on the line
      {

        if (bQuickDistanceShortCut)
        {
          // Squared distances are compared against the squared tolerance, which avoids a square
          // root.
          if (line.Start.DistanceSqrToPoint(pt) < tolSqr)
          {
            return true;
          }
          if (line.End.DistanceSqrToPoint(pt) < tolSqr)
          {
            return true;
          }
        }

        //Based on that - everything is bigger than this value if it is outside the triangle
        double dotprod = (line.End._x - line.Start._x) * (pt._x - line.Start._x) + (line.End._y - line.Start._y) * (pt._y - line.Start._y);
        // A dot product strictly between 0 and the squared length means the point projects between
        // the endpoints. Example: line (0,0)–(10,0) with point (5,0.5) gives 50, which is below
        // 100.
        if (dotprod > 0) //If it's within the triangle, cannot be zero as that would be an end point match
        {
          if (dotprod < lenBtwn * lenBtwn)
          {
            return true;
          }
        }
      }
      return false;
    }

    internal static Boolean PointOnArc(Arc arc, Point pt, double tolerance)
    {
      Boolean bQuickDistanceShortCut = true;

      double distFromCentre = pt.DistanceToPoint(arc._centre);
      // Rejects any point outside the band radius ± tolerance.
      if (distFromCentre > arc._radius + tolerance ||
          distFromCentre < arc._radius - tolerance)
      {
        return false;
      }

      if (bQuickDistanceShortCut) //Two tests that mean I can skip the rest of the comparison
      {
        // Unlike PointOnLine, this uses unsquared distances.
        if (arc.Start.DistanceToPoint(pt) < tolerance)
        {
          return true;
        }
        if (arc.End.DistanceToPoint(pt) < tolerance)
        {
          return true;
        }
      }
      double anDeg = arc._centre.AngleToPoint(pt);

      // Both angles are wrapped into [0, 2π) measured from the start angle. Example: a start of
      // 3π/2 and an end of π/2 give −π + 2π = π.
      double arcMM = arc.GetEndAngle() - arc.GetStartAngle();
      if (arcMM < 0)
        arcMM += 2 * Math.PI;

      double appMM = anDeg - arc.GetStartAngle();
      if (appMM < 0)
        appMM += 2 * Math.PI;

      Boolean bWithinArcAngles = false;
      if (appMM < arcMM)
      {
        bWithinArcAngles = true;
      }
      //Like a convex - flip this
      if (!arc._bConvex)
      {
        // A non-convex arc covers the complementary range of angles.
        bWithinArcAngles = !bWithinArcAngles;
      }

      if (bWithinArcAngles)
      {
        return true;
      }

      return false;
    }



    /**		Does the part(loops) contain the point (or be roughly within tolerance) **/
    internal static bool PointOnPart(Part part, Point pt, double tolerance = 1.0)
    {
      if (pt == null)
      {
        return false;
      }
      // The bounding box is widened by the tolerance on every side.
      if ((pt._x + tolerance < part.MinX)
          || (pt._x - tolerance > part.MaxX)
          || (pt._y + tolerance < part.MinY || pt._y - tolerance > part.MaxY))
      {
        return false;        //Not even within the bounding box
      }

      // Only Polygon loops are examined, so a Circle loop never matches here.
      foreach (ClosedLoop lp in part.AllLoops)
      {
        if (lp as Polygon != null)  //All loops are either Held as Polygons or Circles
        {
          Polygon poly = lp as Polygon;
          foreach (Primitive pmi in poly._primitives)
          {
            Line line = pmi as Line;
            if (line != null)
            {
              if (PointOnLine(line, pt, tolerance))
              {
                return true;
              }
            }
            else if (pmi as Arc != null)
            {
              Arc arc = pmi as Arc;
              if (PointOnArc(arc, pt, tolerance))
              {
                return true;
              }
            }
          }
        }
      }
      return false;
    }

  }
}
