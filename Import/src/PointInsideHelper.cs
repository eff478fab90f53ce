/*
 * Decides whether points, and whole loops, lie inside closed loops that are circles or polygons
 * built from lines and arcs. LoopInsideLoop takes one sample point from the inner loop and asks
 * PointInsideLoop for its winding number. PointInsideLoop rejects points outside the bounding box,
 * tests circles by distance, and for polygons sums one signed contribution per line or arc
 * segment. The arc helper sorts each arc into one of sixteen cases from its convex flag and its
 * endpoints' sides of the centre, then scores the point for that case. IsLeft and TriangleArea
 * give the signed-area side test, which PointOnHelper also uses.
 */
using System;

namespace Import
{
  internal static class PointInsideHelper
  {
    /// <summary>
    /// Result of IsLeft, the side of a directed segment on which a point lies.
    /// </summary>
    internal enum LeftOrRight
    {
      RIGHT,
      LEFT,
      COLINEAR
    }

    /**		Does this specific loop (holes, pockets, etc) belong inside the provided loop?
     * */
    internal static bool LoopInsideLoop(ClosedLoop outer, ClosedLoop other)
    {
      Point ptOfInterest = null;

      // For a circle, the sample point is the rightmost point of its circumference, at centre x
      // plus radius and at the centre's y.
      if (other as Circle != null) 	//Point on Circumference
      {
        Circle circle = other as Circle;
        ptOfInterest = new Point(
                (circle._centre._x + circle._radius),
            circle._centre._y, 0
        );
      }
      else if (other as Polygon != null) //Point on perimeter
      {
        Polygon poly = other as Polygon;
        // For a polygon, the sample point is the start of its first primitive, so the polygon
        // needs at least one primitive.
        Primitive pt1 = poly._primitives[0];
        ptOfInterest = new Point(pt1.Start._x, pt1.Start._y);
      }
      else
      {
        // Only Circle and Polygon loops can be tested; any other loop type throws.
        throw new NotSupportedException("Not a circle or a polygon");
      }


      Int32 winding = PointInsideLoop(outer, ptOfInterest);
      // Only a positive winding counts as inside, so a winding of 0 or a negative sum gives false.
      return (winding > 0);
    }



    /**		Is the provided x,y point inside the provided LOOP
     *			Using the Winding Number algorithm
     *			(Found online in public algorithm/source examples)
     * */

    internal static Int32 PointInsideLoop(ClosedLoop loop, Point pt, bool bReversedLoop = false)
    {
      // A null point is scored as winding 0, that is outside.
      if (pt == null)
      {
        return 0;
      }
      // The bounding-box limits are inclusive, so a point lying exactly on a box edge goes on to
      // the full test.
      if ((pt._x < loop.MinX)
          || (pt._x > loop.MaxX)
          || (pt._y < loop.MinY || pt._y > loop.MaxY))
      {
        return 0;        //Not even within the bounding box
      }

      // The circle test is strict: a point exactly on the radius scores 0. For example, with
      // centre (0,0) and radius 5, the point (3,4) is at distance 5 and scores 0.
      if (loop as Circle != null)	//Circle code
      {
        Circle circle = loop as Circle;
        if (pt.DistanceToPoint(circle._centre) < circle._radius)
        {
          return 1;
        }
        else
        {
          return 0;
        }
      }

      // Every loop that is not a circle is handled as a polygon here.
      Polygon poly = loop as Polygon;   //All loops are either Held as Polygons or Circles
      Int32 wnd = 0;
      Int32 total_number = poly._primitives.Count;
      for (int iSeg = 0; iSeg < total_number; iSeg++)
      {
        // tmpWnd is reset for each segment, so a primitive that is neither a Line nor an Arc adds
        // 0.
        Int32 tmpWnd = 0;
        Primitive pmi = poly._primitives[iSeg];
        Line line = pmi as Line;
        if (line != null)
        {
          // A true return from either helper ends the whole walk with 0 instead of adding that
          // segment's contribution.
          if (PointInsideWindingHelperLine(line, pt, out tmpWnd))
          {
            return 0;
          }
        }
        else
        {
          Arc arc = pmi as Arc;
          if (arc != null)
          {
            if (PointInsideWindingHelperArc(arc, pt, out tmpWnd))
            {
              return 0;
            }
          }
        }
        // Worked example: for the square (0,0),(10,0),(10,10),(0,10) and the point (5,5), the
        // rising right edge gives +1 and the other three edges give 0, so the total is 1.
        wnd += tmpWnd;
      }
      if (bReversedLoop)
      {
        // Worked example: the same square walked the other way round sums to -1, and setting
        // bReversedLoop turns that into 1.
        wnd = -wnd;
      }
      return wnd;
    }

    private static bool PointInsideWindingHelperLine(Line line, Point pt, out Int32 wnd)
    {
      wnd = 0;
      // A rising edge adds +1 when the point's y is in the half-open range [Start.y, End.y) and
      // the point is strictly left of the edge. The half-open range counts a crossing at a shared
      // vertex only once. For example, the edge (0,0)-(0,10) with the point (-1,5) gives area 5,
      // which is LEFT, so +1.
      if (line.Start._y < line.End._y)
      {
        if ((pt._y >= line.Start._y) && (pt._y < line.End._y) &&
                 (IsLeft(pt, line.Start._x, line.Start._y, line.End._x, line.End._y) == LeftOrRight.LEFT))
        { wnd = 1; }
      }
      else if (line.End._y < line.Start._y)
      {
        // A falling edge adds -1 when y is in [End.y, Start.y) and the point is right of or
        // colinear with the edge. A horizontal edge satisfies neither branch and adds 0.
        if ((pt._y >= line.End._y) && (pt._y < line.Start._y) &&
                (IsLeft(pt, line.Start._x, line.Start._y, line.End._x, line.End._y) != LeftOrRight.LEFT))
        { wnd = -1; }
      }
      // The contribution is passed back only through wnd; this helper returns false on every path.
      return false;
    }

    internal static LeftOrRight IsLeft(Point pt, double startX, double startY, double endX, double endY)
    {
      // The sign is used exactly, with no tolerance: positive area is LEFT, negative is RIGHT, and
      // only an area of exactly zero is COLINEAR.
      double area = TriangleArea(startX, startY, endX, endY, pt._x, pt._y);
      if (area < 0)
      {
        return LeftOrRight.RIGHT;
      }
      else if (area > 0)
      {
        return LeftOrRight.LEFT;
      }
      else
      {
        return LeftOrRight.COLINEAR;
      }
    }

    internal static double TriangleArea(double x1, double y1, double x2, double y2, double x3, double y3)
    {
      // Half the 2D cross product of the three points. It is positive when they run
      // counter-clockwise with y pointing up, for example (0,0),(1,0),(0,1) gives 0.5.
      return ((x1 - x3) * (y2 - y3) - (y1 - y3) * (x2 - x3)) * 0.5;
    }



    /** Whilst it may have looked like the arc processing was doing the CONVEX flag check right
     *	it is not - Eg. if going clockwise then it MUST be a convex curve, that does not mean
     *  a convex arc which may be going from EndAngle back to StartAngle rather than
     *  the other way around.
     * **/
    private static bool PointInsideWindingHelperArc(Arc arc, Point pt, out Int32 wnd)
    {
      wnd = 0;
      double ptX = pt._x, ptY = pt._y;
      double Radius = arc._radius;
      // The convex flag selects cases 1 to 8; a non-convex arc selects cases 9 to 16.
      Boolean bConvex = arc._bConvex;

      // MinX is the arc's own leftmost x. In most cases a point left of it is scored on its y
      // range alone.
      double MinX = arc.MinX;
      // An endpoint exactly at the centre's x counts as not left. This is why several branches
      // check for equality with the centre x before picking a case.
      Boolean bStartLtXC = arc.Start._x < arc._centre._x;
      Boolean bEndLtXC = arc.End._x < arc._centre._x;

      // In both branches, each of the four left/right combinations of the endpoints sets a case
      // from 1 to 16.
      Int32 iCase = 0;
      if (bConvex)
      {
        // Both endpoints are left of the centre. Cases 1 and 2 differ only in which endpoint is
        // lower.
        if (bStartLtXC && bEndLtXC) 	//both in 2nd or 3rd sectors
        {
          //If going clockwise and both on left, then must mean start is lower
          //than the end as it is going around the bottom rather than like Us
          if (arc.Start._y < arc.End._y)
          {
            iCase = 1; //both bits around the outside
          }
          else
          {
            iCase = 2; //both in vertical strip between the other sections (never around the outside of it)
          }
        }
        else if (!bStartLtXC && !bEndLtXC)	//both in 1st or 4th sectors
        {
          if (arc.Start._y < arc.End._y)
          {
            iCase = 3; //both bits around the outside
          }
          else if (arc.Start._x == arc._centre._x && arc.End._x == arc._centre._x)
          {
            //an entire half that overlaps the central vertical line (never around the outside of it)
            iCase = 2;
          }
          else
          {
            iCase = 4; //both on outside and going up over the rounded area
                       //need to check between minx and end._x
          }
        }
        else if (bStartLtXC && !bEndLtXC)	//Start in 2nd or 3rd sectors
        {
          //Start is in the left sectors, but below the END at the moment, must 
          //mean it's going up around the rounded section.
          if (arc.Start._y < arc.End._y)
          {
            iCase = 5;
          }
          else if (arc.End._x == arc._centre._x)
          {
            iCase = 2;
          }
          else
          {
            iCase = 6;
          }
        }
        else if (!bStartLtXC && bEndLtXC)	//Start in 1st or 4th sectors
        {
          if (arc.Start._y < arc.End._y)
          {
            iCase = 7;
          }
          else if (arc.Start._x == arc._centre._x)
          {
            iCase = 2;
          }
          else
          {
            iCase = 8;
          }
        }
      }
      else
      {
        if (bStartLtXC && bEndLtXC)	 //Left
        {
          if (arc.Start._y < arc.End._y)
          {
            iCase = 9;
          }
          else
          {
            iCase = 10; //all in the left sectors, and going down as far as the end anyway
          }
        }
        else if (!bStartLtXC && !bEndLtXC)//both in 1st or 4th sectors
        {
          if (arc.Start._y < arc.End._y)
          {
            if (arc.Start._x == arc._centre._x && arc.End._x == arc._centre._x)
            {
              iCase = 9;
            }
            else
            {
              iCase = 11;
            }
          }
          else
          {
            iCase = 12;
          }
        }
        else if (bStartLtXC && !bEndLtXC)//start in 2nd or 3rd sectors
        {
          if (arc.Start._y < arc.End._y)
          {
            if (arc.End._x == arc._centre._x)
            {
              iCase = 9;
            }
            else
            {
              iCase = 13;
            }
          }
          else
          {
            iCase = 14;
          }
        }
        else if (!bStartLtXC && bEndLtXC) //Start in 1st or 4th sectors
        {
          if (arc.Start._y < arc.End._y)
          {
            if (arc.Start._x == arc._centre._x)
            {
              iCase = 9;
            }
            else
            {
              iCase = 15;
            }
          }
          else
          {
            iCase = 16;
          }
        }
      }

      // Within each case, the band between Start.y and End.y is half-open on the top side, the
      // same rule the line helper uses.
      switch (iCase)
      {
        // A point left of the centre scores +1 if its y is in [Start.y, End.y) or it lies strictly
        // inside the disc. A point at or right of the centre scores +1 only when it is inside the
        // disc.
        case 1:
          if (ptX < arc._centre._x)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
            else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
            {
              wnd = 1;
            }
          }
          else
          {
            if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
            {
              wnd = 1;
            }
          }
          break;
        // The point must have y in [End.y, Start.y) and be no further right than the centre. It
        // then scores -1 if it is left of MinX or strictly farther than the radius from the
        // centre.
        case 2:
          if (ptY < arc.End._y || ptY >= arc.Start._y)  //Must be inside the top and bottom lines not intersecting
          {
            return false;
          }
          if (ptX > arc._centre._x) //Based from the 'l' centre line between the two equal rounded ends
          {
            return false;
          }
          else
          {
            if (ptX < MinX)
            {
              wnd = -1;
            }
            else
            {
              if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) > Radius)
              {
                wnd = -1;
              }
            }
            break;
          }
        // With y in [Start.y, End.y), the point scores +1 if it is left of MinX or inside the
        // disc. Example: centre (0,0), radius 5, Start (3,-4), End (3,4); the point (1,0) is
        // inside the disc and scores +1.
        case 3:
          if (ptY < arc.Start._y || ptY >= arc.End._y)
          {
            return false;
          }
          if (ptX < MinX)
          {
            wnd = 1;
          }
          else
          {
            if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
            {
              wnd = 1;
            }
          }
          break;
        // Left of MinX scores -1 in the band [End.y, Start.y). Inside the disc scores +1 only
        // outside that band. Otherwise, a point left of the centre scores -1 in the band.
        case 4:
          if (ptX < MinX)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
          {
            if (ptY < arc.End._y || ptY >= arc.Start._y)
              wnd = 1;
          }
          else if (ptX < arc._centre._x)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          break;
        // Cases 5 to 8 and 11 to 16 share a three-way split: left of MinX, inside the disc, or
        // between MinX and the centre. Points at or right of the centre and outside the disc score
        // 0. Here the band is [Start.y, End.y) with +1, and a point inside the disc scores +1 when
        // y < End.y.
        case 5:
          if (ptX < MinX)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
          {
            if (ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          else if (ptX < arc._centre._x)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          break;
        // The band is [End.y, Start.y) with -1, and a point inside the disc scores +1 when y <
        // End.y.
        case 6:
          if (ptX < MinX)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
          {
            if (ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          else if (ptX < arc._centre._x)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          break;
        // The band is [Start.y, End.y) with +1, and a point inside the disc scores +1 when y >=
        // Start.y.
        case 7:
          if (ptX < MinX)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
          {
            if (ptY >= arc.Start._y)
            {
              wnd = 1;
            }
          }
          else if (ptX < arc._centre._x)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          break;
        // The band is [End.y, Start.y) with -1, and a point inside the disc scores +1 when y >=
        // Start.y.
        case 8:
          if (ptX < MinX)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
          {
            if (ptY >= arc.Start._y)
            {
              wnd = 1;
            }
          }
          else if (ptX < arc._centre._x)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          break;
        // This mirrors case 2 with the band [Start.y, End.y) and a score of +1.
        case 9:
          if (ptY < arc.Start._y || ptY >= arc.End._y)  //Inside the top and bottom lines not intersecting
          {
            return false;
          }
          if (ptX > arc._centre._x)
          {
            return false;
          }
          else
          {
            if (ptX < MinX)
            {
              wnd = 1;
            }
            else
            {
              if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) > Radius)
              {
                wnd = 1;
              }
            }
          }
          break;
        // This mirrors case 1 with the band [End.y, Start.y) and a score of -1 in place of +1.
        case 10:
          if (ptX < arc._centre._x)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
            else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
            {
              wnd = -1;
            }
          }
          else
          {
            if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
            {
              wnd = -1;
            }
          }
          break;
        // The band is [Start.y, End.y) with +1, and a point inside the disc scores -1 only outside
        // that band.
        case 11:
          if (ptX < MinX)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
          {
            if (ptY < arc.Start._y || ptY >= arc.End._y)
            {
              wnd = -1;
            }
          }
          else if (ptX < arc._centre._x)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          break;
        // This mirrors case 3 with the band [End.y, Start.y) and a score of -1.
        case 12:
          if (ptY < arc.End._y || ptY >= arc.Start._y)  //Inside the top and bottom lines not intersecting
          {
            return false;
          }
          if (ptX < MinX)
          {
            wnd = -1;
          }
          else
          {
            if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
            {
              wnd = -1;
            }
          }
          break;
        // The band is [Start.y, End.y) with +1, and a point inside the disc scores -1 when y >=
        // End.y.
        case 13:
          if (ptX < MinX)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
          {
            if (ptY >= arc.End._y)
            {
              wnd = -1;
            }
          }
          else if (ptX < arc._centre._x)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          break;
        // The band is [End.y, Start.y) with -1, and a point inside the disc scores -1 when y >=
        // End.y.
        case 14:
          if (ptX < MinX)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
          {
            if (ptY >= arc.End._y)
            {
              wnd = -1;
            }
          }
          else if (ptX < arc._centre._x)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          break;
        // The band is [Start.y, End.y) with +1, and a point inside the disc scores -1 when y <
        // Start.y.
        case 15:
          if (ptX < MinX)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
          {
            if (ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          else if (ptX < arc._centre._x)
          {
            if (ptY >= arc.Start._y && ptY < arc.End._y)
            {
              wnd = 1;
            }
          }
          break;
        // The band is [End.y, Start.y) with -1, and a point inside the disc scores -1 when y <
        // Start.y.
        case 16:
          if (ptX < MinX)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          else if (DistBetweenPoints(arc._centre._x, arc._centre._y, ptX, ptY) < Radius)
          {
            if (ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          else if (ptX < arc._centre._x)
          {
            if (ptY >= arc.End._y && ptY < arc.Start._y)
            {
              wnd = -1;
            }
          }
          break;
        // Only a case value outside 1 to 16 reaches here.
        default:
          throw new Exception("No PointInsideWindingHelper Arc case = " + iCase.ToString());
      }
      // Every path returns false; the result reaches PointInsideLoop only through wnd.
      return false;
    }

    /// <summary>
    /// Builds two Points so it can reuse Point.DistanceToPoint.
    /// </summary>
    private static double DistBetweenPoints(double x1, double y1, double x2, double y2)
    {
      Point pt1 = new Point(x1, y1);
      Point pt2 = new Point(x2, y2);
      return pt1.DistanceToPoint(pt2);
    }






  }
}
