/*
 * Turns an imported drawing into a PartsModel of parts. Each categorised model's cut geometry
 * becomes closed loops and open paths; splines and ellipses are first sampled and refitted as
 * lines and arcs. Open paths are joined end to end under growing squared tolerances, and chains
 * that close become polygons. The loops are nested by containment: top-level loops become part
 * outlines, their direct children become holes, and deeper loops become parts of their own, while
 * a large axis-aligned four-sided loop may be dropped as a drawing frame. Attach geometry and text
 * are then assigned to parts, leftover paths go to unused geometry, and parts are sorted by
 * descending area and named.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Import
{
	public static class ImportRoutine
	{
        /// <summary>
        /// Passed as the squared tolerance to every PointOnHelper.PointOnPart fallback check in
        /// AttachToParts.
        /// </summary>
        private const double ATTACH_TOLERANCE_SQR = 1;
        /// <summary>
        /// Fraction of the frame's area below which a loop lying outside the frame is discarded; a
        /// 1000 by 500 frame, area 500000, gives a limit of 1250.
        /// </summary>
        private const double AREA_REMOVAL_FACTOR = 0.0025;
        /// <summary>
        /// Default fit tolerance for ellipses, and also the gap under which an ellipse's sampled
        /// end counts as meeting its start.
        /// </summary>
        private const double ArcTol = 0.01;
        /// <summary>
        /// Default fit tolerance handed to LineArcFitting for splines; splines shorter than 200
        /// units use 0.001 instead.
        /// </summary>
        private const double ArcTolSqr = 0.01;

        /// <summary>
        /// Processes each categorised model independently into its own set of parts, then merges,
        /// sorts and names them all. Cancellation is checked between conversions and stages, and it
        /// surfaces as an OperationCanceledException from ThrowIfCancellationRequested.
        /// </summary>
        internal static PartsModel BuildParts(ImportFile importFile, CancellationToken ct)
        {
            PartsModel pm = new PartsModel();

            List<Part> parts = new List<Part>();

            // Overwritten by each MakeLoopsIntoParts call, so after the loop it reflects only the
            // last model processed, and that alone decides whether the frame geometry is moved to
            // unused geometry.
            bool bFrameRemoved = false;
            // Declared outside the per-model loop, so it keeps its value into later iterations; it
            // is only assigned in the non-block branch.
            ClosedLoop potentialFrame = null;
            Model model = importFile.ImportModel;

            List<CategorisedModel> catModels = new List<CategorisedModel>();
            // With blocks imported separately, each block becomes its own categorised model, and
            // everything outside blocks forms one more model, added last. Otherwise all geometry
            // is categorised as a single model.
            if (importFile.ImportBlockSeparately)
            {
                catModels.AddRange(model.GetCategorisedBlockModels(importFile.LayerSettings));
                catModels.Add(model.GetCategorisedModelNonBlockGeometry(importFile.LayerSettings));
            }
            else
            {
                catModels.Add(model.GetCategorisedModelAllGeometry(importFile.LayerSettings));
            }

            foreach (CategorisedModel cm in catModels)
	        {
                // Per-model working lists: open pieces waiting to be joined, and finished closed
                // loops.
                ImportSubset importSet = new ImportSubset();

                foreach (Spline spline in cm._cutGeometry._splines)
                {
                    // Converted splines arrive already fitted. Closed ones become polygons and go
                    // straight to the loops; open ones become a single JoinedPath so they can be
                    // chained with other open pieces.
                    ImportedItem item = ConvertSpline(spline);
                    if (item is Polygon)
                    {
                        importSet._closedLoops.Add(item as Polygon);
                    }
                    else if (item is OpenLoop)
                    {
                        importSet._joinedPaths.Add(new JoinedPath(item));
                    }

                    ct.ThrowIfCancellationRequested();
                }
                foreach (Ellipse ellipse in cm._cutGeometry._ellipses)
                {
                    // Ellipses follow the same split as splines: a full ellipse becomes a closed
                    // polygon, and part of one becomes an open path.
                    ImportedItem item = ConvertEllipse(ellipse);
                    if (item is Polygon)
                    {
                        importSet._closedLoops.Add(item as Polygon);
                    }
                    else if (item is OpenLoop)
                    {
                        importSet._joinedPaths.Add(new JoinedPath(item));
                    }

                    ct.ThrowIfCancellationRequested();
                }
                foreach (Primitive p in cm._cutGeometry._linesAndArcs)
                {
                    // Every loose line or arc starts as its own one-primitive JoinedPath, which
                    // JoinPaths later chains with its neighbours.
                    importSet._joinedPaths.Add(new JoinedPath(p.Clone()));
                }
                foreach (OpenLoop path in cm._cutGeometry._paths)
                {
                    importSet._joinedPaths.Add(new JoinedPath(path.Clone()));
                }
                foreach (ClosedLoop loop in cm._cutGeometry._loops)
                {
                    ClosedLoop newLoop = loop.Clone();
                    if (newLoop is Polygon)
                    {
                        //Ensure that the loop is going anti-clockwise to allow Contains detection
                        Polygon poly = newLoop as Polygon;

                        // A negative signed area means the points run the other way; reversing
                        // gives every polygon a positive area, the same orientation that the
                        // converters and CreatePolygons produce.
                        if (poly.GetArea() < 0)
                        {
                            poly.Reverse();
                        }
                    }

                    // Closed loops that are not polygons, such as circles, are added as they are,
                    // without an orientation check.
                    importSet._closedLoops.Add(newLoop);
                }

                ct.ThrowIfCancellationRequested();

                // Joins the open paths and turns closed chains into polygons in
                // importSet._closedLoops. Pieces that never close stay in importSet._joinedPaths
                // and later become unused geometry.
                MakePrimitivesIntoPolygons(importSet, ct);

                //Look for a potential frame: the largest loop
                if (!cm._bIsBlock)
                {
                    // Starting at 0 means only loops with positive area can be chosen. The scan
                    // runs backwards with a strict comparison, so among loops of equal area the
                    // one with the highest index wins.
                    double maxArea = 0;
                    for (int i = importSet._closedLoops.Count - 1; i > -1; i--)
                    {
                        ClosedLoop cl = importSet._closedLoops[i];
                        double area = cl.GetArea();
                        if (area > maxArea)
                        {
                            maxArea = area;
                            potentialFrame = cl;
                        }
                    }
                    if (potentialFrame != null)
                    {
                        if (potentialFrame is Polygon)
                        {
                            Polygon pol = (potentialFrame as Polygon);
                            //only a four sided polygon can be a frame
                            if (pol._primitives.Count == 4)
                            {//if the frame is axis-aligned, then we can consider all frame sides to be horizontal/vertical
                                //otherwise must bail out of frame removal
                                for (int iP = 0; iP < 4; iP++)
                                {
                                    if (pol._primitives[iP] is Line)
                                    {
                                        Line edge = (pol._primitives[iP] as Line);

                                        // if line is axis aligned
                                        double edgeX = Math.Abs(edge.Start._x - edge.End._x);
                                        double edgeY = Math.Abs(edge.Start._y - edge.End._y);

                                        // The allowed off-axis offset is 1/500 of the edge length.
                                        // For an edge from (0,0) to (100,1), eps is about 0.2 and
                                        // both extents exceed it, so the candidate is rejected. An
                                        // edge from (0,0) to (100,0.1) has edgeY 0.1, below eps,
                                        // and passes.
                                        double eps = Math.Sqrt(edgeX * edgeX + edgeY * edgeY) / 500;
                                        // An edge is rejected only when edgeX is at least eps and
                                        // edgeY exceeds eps, that is, when it runs noticeably
                                        // diagonally.
                                        if (!(edgeX < eps) && (edgeY > eps))
                                        {
                                            potentialFrame = null;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                potentialFrame = null;
                            }
                        }
                        else
                        {
                            potentialFrame = null;
                        }
                    }
                }
                // Builds this model's parts from its closed loops, dropping the frame only when
                // its certainty check passes.
                List<Part> subset = MakeLoopsIntoParts(importSet, potentialFrame, ct, out bFrameRemoved);
                ct.ThrowIfCancellationRequested();
                // Attach items are matched only against this model's parts, so a block's
                // annotations cannot attach to parts from another model. The call also rewrites
                // cm._attachGeometry in place.
                AttachToParts(cm._attachGeometry, subset, ct);

                // Whatever JoinPaths and CreatePolygons could not close is reported as unused
                // geometry rather than dropped.
                foreach (JoinedPath path in importSet._joinedPaths)
                {
                    pm.UnusedGeometry.AddRange(path._primitives);
                }
                //Name the blocks after their Block names, if present
                if (cm._bIsBlock)
                {
                    // A block that yields one part takes the block name unchanged; several parts
                    // are numbered from 1. For example, block Bracket with three parts gives
                    // Bracket_1, Bracket_2 and Bracket_3. Named parts are skipped by
                    // AssignPartNames.
                    int iName = 1;
                    foreach (Part part in subset)
                    {
                        if (subset.Count == 1)
                        {
                            part.Name = cm._blockName;
                        }
                        else
                        {
                            part.Name = cm._blockName + "_" + iName;
                        }
                        iName++;
                    }
                }
                parts.AddRange(subset);
            }

            // Sorts with the largest external area first. AssignPartNames then numbers unnamed
            // parts in this order, so the largest unnamed part gets the plain file name.
            parts.Sort(new PartAreaComparer());
            AssignPartNames(parts, importFile);

            pm.SettingsUsedToImport = importFile.LayerSettings.Clone();
            pm.Parts.AddRange(parts);

            if (bFrameRemoved)
            {
                // When the last model's frame was dropped, its outline is kept as unused geometry
                // instead of being lost.
                pm.UnusedGeometry.AddRange(potentialFrame.GetPrimitivesAndCircles());

                //Deselect all parts except the first (largest) one
                for (int i = 1; i < pm.Parts.Count; i++)
                {
                    pm.Parts[i].IsSelected = false;
                }
            }
            ct.ThrowIfCancellationRequested();

            return pm;
        }

        /// <summary>
        /// Replaces each polygon in the subset with a line-only refit of its own points at
        /// tolerance 0.01. The refit is reoriented to positive area and carries the original's
        /// layer, line type and colour. Non-polygon loops, and polygons whose GetPoints returns
        /// null, are left as they are. The list is updated by index, so its length and order do not
        /// change.
        /// </summary>
        private static void SimplifyPolygons(ImportSubset importSet, CancellationToken ct)
        {
            SplineCreator splineCreator = new SplineCreator();
            for (int j = 0; j < importSet._closedLoops.Count; j++)
            {
                Polygon poly = importSet._closedLoops[j] as Polygon;
                if (poly != null)
                {
                    List<SplinePoint> lPoints = poly.GetPoints();
                    if (lPoints != null)
                    {
                        // Passing false disables arc fitting, so every resulting primitive is a
                        // Line.
                        List<Primitive> lPrimitives = LineArcFitting(lPoints, 0.01, false);
                        Polygon newPoly = new Polygon();
                        foreach (Primitive p in lPrimitives)
                        {
                            p.LayerName = poly.LayerName;
                            p.LineType = poly.LineType;
                            p.Color = new Colour(poly.Color.A, poly.Color.R, poly.Color.G, poly.Color.B);
                            newPoly.AddPrimitive(p);
                        }
                        if (newPoly.GetArea() < 0)
                        {
                            newPoly.Reverse();
                        }
                        newPoly.LayerName = poly.LayerName;
                        newPoly.LineType = poly.LineType;
                        newPoly.Color = new Colour(poly.Color.A, poly.Color.R, poly.Color.G, poly.Color.B);
                        importSet._closedLoops[j] = newPoly;
                    }
                }
            }
        }

        /// <summary>
        /// Sets SourceFile on every part, and gives each part that still has no name one built from
        /// the file name and its attached text. Parts already named, such as block parts, keep
        /// their names and do not advance the counter.
        /// </summary>
        private static void AssignPartNames(List<Part> parts, ImportFile importFile)
        {
            string fileName = "";
            // Strips the text after the last dot: plate.dxf gives plate, a.b.dxf gives a.b, and a
            // name with no dot is used whole.
            int lastStop = importFile.FileName.LastIndexOf('.');
            if (lastStop < 0)
            {
                fileName = importFile.FileName;
            }
            else
            {
                fileName = importFile.FileName.Substring(0, lastStop);
            }
            // The key is always the stripped file name, so the counter effectively counts unnamed
            // parts: the first gets plate, the second plate(2), the third plate(3). It advances
            // for every unnamed part, even where a text label ends up as the name.
            Dictionary<string, int> nameCounter = new Dictionary<string, int>();
            foreach (Part part in parts)
            {
                part.SourceFile = importFile.FileName;
                if (string.IsNullOrEmpty(part.Name))
                {
                    List<string> lLabels = new List<string>();
                    foreach (ImportedItem item in part.AttachedItems)
                    {
                        if (item is Text)
                        {
                            Text text = item as Text;
                            // Only the first line of each attached text is used as a label, in the
                            // order the texts were attached.
                            lLabels.Add(text._lines[0]);
                        }
                    }

                    string name = fileName;
                    string num = "";
                    if (nameCounter.ContainsKey(name))
                    {
                        nameCounter[name]++;
                        num = "(" + nameCounter[name].ToString(CultureInfo.InvariantCulture) + ")";
                    }
                    else
                    {
                        nameCounter.Add(name, 1);
                    }

                    // PREFER_LABEL puts the file-based name first, so it becomes Name and the text
                    // labels follow it. LABEL puts it last, so the first text label becomes Name,
                    // and the file-based name is used only when no text is attached.
                    if (importFile.PartNameType == ImportFile.DefaultPartName.PREFER_LABEL)
                    {
                        lLabels.Insert(0, name + num);
                    }
                    else if (importFile.PartNameType == ImportFile.DefaultPartName.LABEL)
                    {
                        lLabels.Add(name + num);
                    }
                    else if (importFile.PartNameType == ImportFile.DefaultPartName.BLOCK)
                    {
                        throw new NotImplementedException("Block naming not implemented");
                    }
                    // Name is the first entry of the label list, and Labels keeps the whole list.
                    part.Name = lLabels[0];
                    part.Labels = lLabels;
                }
            }
        }

        /// <summary>
        /// Splines and ellipses are first converted into loops and paths on attachModel itself,
        /// which changes the passed model. Each item goes to the last part whose outer outline
        /// strictly contains one of its test points; a part inside another's hole comes after it,
        /// so the innermost part wins. Failing that, it goes to the first part within a squared
        /// distance of 1, which is a distance of 1. Items matching neither are not attached. Parts
        /// are in model order at this point, not sorted by area.
        /// </summary>
        private static void AttachToParts(Model attachModel, List<Part> parts, CancellationToken ct)
        {
            //Convert the splines and ellipses into Closed and Open loops, and then add them to the paths/loops lists, so they can be attached
            foreach (Spline spline in attachModel._splines)
            {
                ImportedItem item = ConvertSpline(spline);
                if (item is Polygon)
                {
                    attachModel._loops.Add(item as Polygon);
                }
                else if (item is OpenLoop)
                {
                    attachModel._paths.Add(item as OpenLoop);
                }

                ct.ThrowIfCancellationRequested();
            }
            // Clearing leaves each converted spline or ellipse represented only once, as the loop
            // or path added above.
            attachModel._splines.Clear();
            foreach (Ellipse ellipse in attachModel._ellipses)
            {
                ImportedItem item = ConvertEllipse(ellipse);
                if (item is Polygon)
                {
                    attachModel._loops.Add(item as Polygon);
                }
                else if (item is OpenLoop)
                {
                    attachModel._paths.Add(item as OpenLoop);
                }

                ct.ThrowIfCancellationRequested();
            }
            attachModel._ellipses.Clear();

            foreach (Point point in attachModel._points)
            {
                //Only attach a point to one part
                bool found = false;
                // Enumerable.Reverse is called explicitly because parts.Reverse() would bind to
                // List<T>.Reverse, which reverses the list in place and returns nothing. Here the
                // sequence is walked backwards and parts keeps its order.
                foreach (Part part in Enumerable.Reverse(parts))
                {
                    if (PointInsideHelper.PointInsideLoop(part.ExternalLoop, point, false) > 0)
                    {
                        found = true;
                        part.AttachedItems.Add(point);
                        break;
                    }
                    ct.ThrowIfCancellationRequested();
                }
                if (!found)
                {
                    //It's on an edge somewhere, so see if it's within tolerance of a loop
                    foreach (Part part in parts)
                    {
                        // This fallback search runs forwards, so an item lying on an edge shared
                        // by two parts goes to the earlier part in the list.
                        if (PointOnHelper.PointOnPart(part, point, ATTACH_TOLERANCE_SQR))
                        {
                            found = true;
                            part.AttachedItems.Add(point);
                            break;
                        }
                    }
                    ct.ThrowIfCancellationRequested();
                }
            }
            foreach (Primitive prim in attachModel._linesAndArcs)
            {
                bool found = false;
                // A line or arc is tested at its start, end and midpoint, so one that only partly
                // enters a part still attaches if any of these points is inside.
                Point mid = prim.GetMidPoint();
                foreach (Part part in Enumerable.Reverse(parts))
                {
                    if (PointInsideHelper.PointInsideLoop(part.ExternalLoop, prim.Start, false) > 0 || PointInsideHelper.PointInsideLoop(part.ExternalLoop, prim.End, false) > 0 || PointInsideHelper.PointInsideLoop(part.ExternalLoop, mid, false) > 0)
                    {
                        found = true;
                        part.AttachedItems.Add(prim);
                        break;
                    }
                    ct.ThrowIfCancellationRequested();
                }
                if (!found)
                {
                    //It's on an edge somewhere, so see if it's within tolerance of a loop
                    foreach (Part part in parts)
                    {
                        if (PointOnHelper.PointOnPart(part, prim.Start, ATTACH_TOLERANCE_SQR) || PointOnHelper.PointOnPart(part, prim.End, ATTACH_TOLERANCE_SQR) || PointOnHelper.PointOnPart(part, mid, ATTACH_TOLERANCE_SQR))
                        {
                            found = true;
                            part.AttachedItems.Add(prim);
                            break;
                        }
                    }
                    ct.ThrowIfCancellationRequested();
                }
            }
            foreach (OpenLoop loop in attachModel._paths)
            {
                // An open path is tested at its first start, its last end and a middle point. With
                // one primitive, the middle point is that primitive's midpoint; otherwise it is
                // the start of the primitive at index Count/2, for example index 2 of 5.
                Point start = loop._primitives[0].Start;
                Point end = loop._primitives[loop._primitives.Count - 1].End;
                Point mid = null;
                if (loop._primitives.Count < 2)
                {
                    mid = loop._primitives[0].GetMidPoint();
                }
                else
                {
                    mid = loop._primitives[loop._primitives.Count / 2].Start;
                }
                bool found = false;
                foreach (Part part in Enumerable.Reverse(parts))
                {
                    if (PointInsideHelper.PointInsideLoop(part.ExternalLoop, start, false) > 0 || PointInsideHelper.PointInsideLoop(part.ExternalLoop, end, false) > 0 || PointInsideHelper.PointInsideLoop(part.ExternalLoop, mid, false) > 0)
                    {
                        part.AttachedItems.Add(loop);
                        found = true;
                        break;
                    }
                    ct.ThrowIfCancellationRequested();
                }
                if (!found)
                {
                    //It's on an edge somewhere, so see if it's within tolerance of a loop
                    foreach (Part part in parts)
                    {
                        if (PointOnHelper.PointOnPart(part, start, ATTACH_TOLERANCE_SQR) || PointOnHelper.PointOnPart(part, end, ATTACH_TOLERANCE_SQR) || PointOnHelper.PointOnPart(part, mid, ATTACH_TOLERANCE_SQR))
                        {
                            part.AttachedItems.Add(loop);
                            found = true;
                            break;
                        }
                    }
                    ct.ThrowIfCancellationRequested();
                }
            }
            foreach (ClosedLoop loop in attachModel._loops)
            {
                List<Point> testPoints = new List<Point>();
                // Circles are tested only at their centre and polygons at every vertex. Any other
                // loop type gets no test points, so it is never attached.
                if (loop is Circle)
                {
                    testPoints.Add((loop as Circle)._centre);
                }
                else if (loop is Polygon)
                {
                    foreach (Primitive prim in (loop as Polygon)._primitives)
                    {
                        testPoints.Add(prim.Start);
                    }
                }

                bool found = false;
                foreach (Part part in Enumerable.Reverse(parts))
                {
                    foreach (Point point in testPoints)
                    {
                        if (PointInsideHelper.PointInsideLoop(part.ExternalLoop, point, false) > 0)
                        {
                            part.AttachedItems.Add(loop);
                            found = true;
                            break;
                        }
                        ct.ThrowIfCancellationRequested();
                    }
                    // The inner break only leaves the point loop; this check also stops the part
                    // loop, so a loop attaches to a single part.
                    if (found)
                    {
                        break;
                    }
                }
                if (!found)
                {
                    //It's on an edge somewhere, so see if it's within tolerance of a loop
                    foreach (Part part in parts)
                    {
                        foreach (Point point in testPoints)
                        {
                            if (PointOnHelper.PointOnPart(part, point, ATTACH_TOLERANCE_SQR))
                            {
                                part.AttachedItems.Add(loop);
                                found = true;
                                break;
                            }
                            ct.ThrowIfCancellationRequested();
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                }
            }
            foreach (Text text in attachModel._texts)
            {
                //Only attach a Text to one part
                bool found = false;
                foreach (Part part in Enumerable.Reverse(parts))
                {
                    // Text is placed by its insertion point alone, however far the text itself
                    // extends.
                    if (PointInsideHelper.PointInsideLoop(part.ExternalLoop, text._insertionPoint, false) > 0)
                    {
                        found = true;
                        part.AttachedItems.Add(text);
                        break;
                    }
                    ct.ThrowIfCancellationRequested();
                }
                if (!found)
                {
                    //It's on an edge somewhere, so see if it's within tolerance of a loop
                    foreach (Part part in parts)
                    {
                        if (PointOnHelper.PointOnPart(part, text._insertionPoint, ATTACH_TOLERANCE_SQR))
                        {
                            found = true;
                            part.AttachedItems.Add(text);
                            break;
                        }
                        ct.ThrowIfCancellationRequested();
                    }
                }
            }
        }

        //Converts a spline from the basic import model into fitted lines and arcs, as a closed polygon or an open path.
        public static ImportedItem ConvertSpline(Spline spline)
        {
            SplineCreator splineCreator = new SplineCreator();

            // Sampling density passed to SplineCreator.GetPoints, which also reports the sampled
            // length through totalLength.
            double linesPerUnit = 1;
            double arcToleranceSqr = ArcTolSqr;
            double totalLength = 0;
            List<SplinePoint> pPoints = splineCreator.GetPoints(spline, linesPerUnit, out totalLength);
            // Copies are built from x, y and z only, and are then fitted exactly like sampled
            // points.
            if (pPoints.Count == 0)
            {//fallback on the fitting points.
                foreach (SplinePoint p in spline._fitPoints)
                {
                    pPoints.Add(new SplinePoint(p._x, p._y, p._z));
                }
            }
            // Curves under 200 units long are fitted ten times tighter, 0.001 against 0.01, so
            // small features keep their shape. Longer curves accept coarser fits, whose windows
            // can grow further before failing.
            if (totalLength < 200)
            {
                arcToleranceSqr = 0.001;
            }
            List<Primitive> primitives = LineArcFitting(pPoints, arcToleranceSqr);

            // A closed spline is returned as a polygon with positive signed area. Each primitive
            // and the polygon itself get the spline's layer and line type, plus a new Colour built
            // from the spline's ARGB values.
            if (spline._bClosed)
            {
                Polygon poly = new Polygon();
                foreach (Primitive prim in primitives)
                {
                    prim.LayerName = spline.LayerName;
                    prim.LineType = spline.LineType;
                    prim.Color = new Colour(spline.Color.A, spline.Color.R, spline.Color.G, spline.Color.B);
                    poly.AddPrimitive(prim);
                }
                if (poly.GetArea() < 0)
                {
                    poly.Reverse();
                }
                poly.LayerName = spline.LayerName;
                poly.LineType = spline.LineType;
                poly.Color = new Colour(spline.Color.A, spline.Color.R, spline.Color.G, spline.Color.B);
                return poly;
            }
            else
            {
                OpenLoop path = new OpenLoop();
                foreach (Primitive prim in primitives)
                {
                    prim.LayerName = spline.LayerName;
                    prim.LineType = spline.LineType;
                    prim.Color = new Colour(spline.Color.A, spline.Color.R, spline.Color.G, spline.Color.B);
                    path.AddPrimitive(prim);
                }
                path.LayerName = spline.LayerName;
                path.LineType = spline.LineType;
                path.Color = new Colour(spline.Color.A, spline.Color.R, spline.Color.G, spline.Color.B);
                return path;
            }
        }

        /// <summary>
        /// Samples the ellipse in parametric steps of one degree, unrotated about its centre, and
        /// fits lines and arcs to the samples. The result is then rotated about the centre by
        /// _angle. It is returned as a polygon when the sampled ends meet, otherwise as an open
        /// path.
        /// </summary>
        public static ImportedItem ConvertEllipse(Ellipse ellipse)
        {
            double fitTolerance = ArcTol;

            List<SplinePoint> fitPoints = new List<SplinePoint>();
            double stepAngle = Math.PI / 180.0;
            double current = ellipse._startAngle;
            double end = ellipse._endAngle;
            // A negative sweep wraps by a full turn. With angles in radians, a start of 350
            // degrees and an end of 10 degrees give a sweep of 20 degrees, and end becomes 370
            // degrees so the loop below can count upwards. Equal angles give a zero sweep, so no
            // samples are taken before the end point.
            double angle = end - current;
            if (angle < 0)
            {
                angle += 2 * Math.PI;
                end = current + angle;
            }

            // For a sweep of a full turn this produces about 360 samples, with rounding deciding
            // the last one; the exact end point is appended after the loop.
            while (current < end)
            {
                double x = ellipse._centre._x + ellipse._xLength * Math.Cos(current);
                double y = ellipse._centre._y + ellipse._yLength * Math.Sin(current);

                fitPoints.Add(new SplinePoint(x, y, 0));

                current += stepAngle;
            }

            //Ensure we get the exact end point if the chosen step size didn't divide into the sweep.
            double lastX = ellipse._centre._x + ellipse._xLength * Math.Cos(end);
            double lastY = ellipse._centre._y + ellipse._yLength * Math.Sin(end);
            SplinePoint endP = new SplinePoint(lastX, lastY, 0);
            fitPoints.Add(endP);

            // Length of the sampled polyline, measured before the end point is snapped.
            double totalLength = 0;
            for (int i = 0; i < fitPoints.Count - 1; i++)
            {
                totalLength += fitPoints[i].DistanceTo(fitPoints[i + 1]);
            }

            //Treat as a full ellipse if the ends meet
            bool wasFullCircle = false;
            // The closure test uses ArcTol (0.01) before fitTolerance may be tightened below, so
            // these two steps must stay in this order.
            if (fitPoints[0].DistanceToPoint(endP) < fitTolerance)
            {
                //Force the join to be really close
                endP._x = fitPoints[0]._x;
                endP._y = fitPoints[0]._y;
                wasFullCircle = true;
            }

            // Ellipses shorter than 200 units are fitted with 0.001 instead of 0.01.
            if (totalLength < 200)
            {
                fitTolerance = 0.001;
            }
            List<Primitive> primitives = LineArcFitting(fitPoints, fitTolerance);

            if (wasFullCircle)
            {
                Polygon poly = new Polygon();
                foreach (Primitive prim in primitives)
                {
                    prim.LayerName = ellipse.LayerName;
                    prim.LineType = ellipse.LineType;
                    prim.Color = new Colour(ellipse.Color.A, ellipse.Color.R, ellipse.Color.G, ellipse.Color.B);
                    poly.AddPrimitive(prim);
                }
                if (poly.GetArea() < 0)
                {
                    poly.Reverse();
                }

                //Apply rotation to polygon now
                if (ellipse._angle != 0)
                {
                    // The samples were generated without rotation, so rotating the fitted
                    // primitives about the centre gives their final position; a zero angle skips
                    // the call.
                    poly.Rotate(ellipse._centre._x, ellipse._centre._y, ellipse._angle);
                }
                poly.LayerName = ellipse.LayerName;
                poly.LineType = ellipse.LineType;
                poly.Color = new Colour(ellipse.Color.A, ellipse.Color.R, ellipse.Color.G, ellipse.Color.B);
                return poly;
            }
            else
            {
                OpenLoop path = new OpenLoop();
                foreach (Primitive prim in primitives)
                {
                    prim.LayerName = ellipse.LayerName;
                    prim.LineType = ellipse.LineType;
                    prim.Color = new Colour(ellipse.Color.A, ellipse.Color.R, ellipse.Color.G, ellipse.Color.B);
                    path.AddPrimitive(prim);
                }

                //Apply rotation to path now
                if (ellipse._angle != 0)
                {
                    path.Rotate(ellipse._centre._x, ellipse._centre._y, ellipse._angle);
                }
                path.LayerName = ellipse.LayerName;
                path.LineType = ellipse.LineType;
                path.Color = new Colour(ellipse.Color.A, ellipse.Color.R, ellipse.Color.G, ellipse.Color.B);
                return path;
            }
        }

        /// <summary>
        /// Greedily covers the points with lines and, when allowed, three-point arcs. A window from
        /// iCurrentLowIndex to iCurrentHighIndex grows one point at a time while its points still
        /// fit. When a window fails, the last fit that succeeded is emitted and a new window starts
        /// at the previous end point. A knot point ending a fitting window forces a split there. A
        /// single point gives an empty list.
        /// </summary>
        private static List<Primitive> LineArcFitting(List<SplinePoint> points, double tolerance, bool bAllowArcs = true)
        {
            List<Primitive> lFitted = new List<Primitive>();

            int iCurrentLowIndex = 0;
            int iCurrentHighIndex = 1;
            int iMaxIndex = points.Count - 1;

            Primitive lastFit = null;
            bool bIsLine = true;
            bool bIsArc = true;

            // Stops once a knot split has moved the window start onto the last point; otherwise
            // the loop ends through the break below, when the window passes the end.
            while (iCurrentLowIndex != iMaxIndex)
            {
                //Extract the relevant points
                List<SplinePoint> lInterestingPoints = new List<SplinePoint>();
                for (int i = iCurrentLowIndex; i <= iCurrentHighIndex; i++)
                {
                    lInterestingPoints.Add(points[i]);
                }
                int iNPoints = lInterestingPoints.Count - 1;
                bool bKnotPoint = lInterestingPoints[iNPoints].m_bIsKnot;//used for splitting reliably, for example on corners.

                //Try fitting a line
                if (bIsLine)
                {
                    // The candidate line joins the window's first and last points, and each
                    // interior point must lie within tolerance of it. Once a window fails as a
                    // line, bIsLine stays false and lines are not retried until the window
                    // restarts.
                    Line tryLine = new Line(lInterestingPoints[0]._x, lInterestingPoints[0]._y, 0, lInterestingPoints[iNPoints]._x, lInterestingPoints[iNPoints]._y, 0);

                    for (int i = 1; i < iNPoints; i++)
                    {
                        if (tryLine.DistToPoint(new Point(lInterestingPoints[i]._x, lInterestingPoints[i]._y, 0)) > tolerance)
                        {
                            bIsLine = false;
                            break;
                        }
                    }
                    if (bIsLine)
                    {
                        //then the line is good
                        lastFit = tryLine;
                    }
                }

                //Try fitting an arc
                if (bAllowArcs && (!bIsLine) && lInterestingPoints.Count > 2)
                {
                    // Each interior point in turn is tried as the arc's middle point, with the
                    // window's ends as the arc's ends. The first arc that passes every interior
                    // point is kept, and an arc whose radius is NaN is rejected.
                    for (int midPointIndex = 1; midPointIndex < iNPoints; midPointIndex++)
                    {
                        bIsArc = true;
                        Arc tryArc = new Arc(lInterestingPoints[0]._x, lInterestingPoints[0]._y, lInterestingPoints[0]._z, lInterestingPoints[midPointIndex]._x, lInterestingPoints[midPointIndex]._y, lInterestingPoints[midPointIndex]._z, lInterestingPoints[iNPoints]._x, lInterestingPoints[iNPoints]._y, lInterestingPoints[iNPoints]._z);
                        if (!Double.IsNaN(tryArc._radius))
                        {
                            for (int j = 1; j < iNPoints; j++)
                            {
                                if (tryArc.DistToPoint(lInterestingPoints[j]) > tolerance)
                                {
                                    bIsArc = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            bIsArc = false;
                        }
                        if (bIsArc)// if this one worked, then try others midsegments
                        {
                            lastFit = tryArc;
                            break;
                        }
                    }
                }
                else { bIsArc = false; }

                // Neither shape fits this window, so the previous window's fit is emitted. The new
                // window keeps iCurrentHighIndex and starts one point back, so it holds two points
                // and always fits as a line. For example, if points 0 to 4 fit a line but point 5
                // breaks both shapes, the line from 0 to 4 is emitted and fitting restarts on
                // points 4 and 5.
                if ((!bIsLine) && (!bIsArc))
                {
                    lFitted.Add(lastFit);
                    iCurrentLowIndex = iCurrentHighIndex - 1;//New start point is the previous end point.
                    bIsLine = true;
                    bIsArc = true;
                    lastFit = null;
                }
                else if (bKnotPoint)
                {
                    // The window ends on a knot and still fits, so its fit is emitted and the next
                    // window starts at the knot, which keeps corners as primitive boundaries.
                    lFitted.Add(lastFit);
                    iCurrentLowIndex = iCurrentHighIndex;
                    iCurrentHighIndex = iCurrentLowIndex + 1;
                    bIsLine = true;
                    bIsArc = true;
                    lastFit = null;
                }
                else
                {
                    // The window still fits, so it is extended; passing the last point emits the
                    // current fit and ends fitting.
                    iCurrentHighIndex++;
                    if (iCurrentHighIndex == points.Count)
                    {
                        lFitted.Add(lastFit);
                        break;
                    }
                }
            }

            return lFitted;
        }

        /// <summary>
        /// Runs JoinPaths with squared tolerances 0.0001, 0.001, 0.01, 0.1 and about 1, so the
        /// closest endpoint matches are joined before looser ones get a chance. The loop stops once
        /// the next value, about 10, exceeds toleranceMax. Closure then uses a squared tolerance of
        /// 1.1, a distance of about 1.05.
        /// </summary>
        private static void MakePrimitivesIntoPolygons(ImportSubset subImport, CancellationToken ct)
        {
            double toleranceMax = 1.1;
            for (double i = 0.0001; i <= toleranceMax; i *= 10)
            {
                JoinPaths(subImport, i, ct);
            }
            CreatePolygons(subImport, toleranceMax, ct);
        }

        /// <summary>
        /// For each path i, scans the others for an endpoint near either of its ends and appends
        /// the match, reversing paths as needed so the chain stays continuous. After every join the
        /// matched path is removed and the scan restarts, so one path can absorb several in turn.
        /// Distances are squared and compared strictly with toleranceSqr; a non-zero gap is closed
        /// by moving the matched endpoint onto the chain's endpoint.
        /// </summary>
        private static void JoinPaths(ImportSubset subImport, double toleranceSqr, CancellationToken ct)
        {
            for (int i = 0; i < subImport._joinedPaths.Count; i++)
            {
                ct.ThrowIfCancellationRequested();

                JoinedPath join = subImport._joinedPaths[i];
                for (int j = 0; j < subImport._joinedPaths.Count; j++)
                {
                    ct.ThrowIfCancellationRequested();
                    if (j != i)
                    {
                        JoinedPath test = subImport._joinedPaths[j];
                        // At join's end, only the nearer of test's two ends is considered. If that
                        // end is outside tolerance, the start-side checks below still run.
                        double endStartSqr = join.End.DistanceSqrToPoint(test.Start);
                        double endEndSqr = join.End.DistanceSqrToPoint(test.End);
                        if (endStartSqr < endEndSqr)
                        {
                            //if the closest point is just the other way round, we don't want to try this
                            if (endStartSqr < toleranceSqr)
                            {
                                //join
                                if (endStartSqr != 0)
                                {
                                    // Snaps test's first point onto join's last point, so the
                                    // appended primitives connect exactly.
                                    test.Start = join.End.Clone();
                                }
                                join._primitives.AddRange(test._primitives);
                                // Removing j shifts later entries down. When j < i, join itself
                                // moved down one place, so i is decremented to keep pointing at
                                // it. Setting j to -1 makes the loop's increment restart the scan
                                // at 0.
                                subImport._joinedPaths.RemoveAt(j);
                                if (j < i)//then the next item is one lower than we thought
                                {
                                    i--;
                                }
                                j = -1;
                                continue;
                            }
                        }
                        else if (endEndSqr < toleranceSqr)
                        {
                            //reverse the test path
                            if (endEndSqr != 0)
                            {
                                test.End = join.End.Clone();
                            }
                            // Reversing test turns its snapped end into its start, so its
                            // primitives can follow join's end in order.
                            test.Reverse();
                            join._primitives.AddRange(test._primitives);
                            subImport._joinedPaths.RemoveAt(j);
                            if (j < i)//then the next item is one lower than we thought
                            {
                                i--;
                            }
                            j = -1;
                            continue;
                        }

                        //okay, now try distantce between the joins
                        double startStartSqr = join.Start.DistanceSqrToPoint(test.Start);
                        // Matches at join's start are handled by reversing join, so its start
                        // becomes its end and the matched path is still appended at the back.
                        double startEndSqr = join.Start.DistanceSqrToPoint(test.End);

                        if (startStartSqr < startEndSqr)
                        {
                            //if the closest point is just the other way round, we don't want to try this
                            if (startStartSqr < toleranceSqr)
                            {
                                if (startStartSqr != 0)
                                {
                                    test.Start = join.Start.Clone();
                                }
                                // Start meets start: join is reversed so its old start comes last,
                                // and test then follows from its snapped start.
                                join.Reverse();
                                join._primitives.AddRange(test._primitives);
                                subImport._joinedPaths.RemoveAt(j);
                                if (j < i)//then the next item is one lower than we thought
                                {
                                    i--;
                                }
                                // There is no continue here, but the loop body ends, so the
                                // increment still restarts the scan at 0.
                                j = -1;
                            }
                        }
                        else
                        {
                            if (startEndSqr < toleranceSqr)
                            {
                                //reverse the test path
                                if (startEndSqr != 0)
                                {
                                    test.End = join.Start.Clone();
                                }
                                // Start meets end: both paths are reversed, which turns join's
                                // start and test's end into the meeting end and start.
                                join.Reverse();
                                test.Reverse();
                                join._primitives.AddRange(test._primitives);
                                subImport._joinedPaths.RemoveAt(j);
                                if (j < i)//then the next item is one lower than we thought
                                {
                                    i--;
                                }
                                j = -1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns each joined path whose ends lie within the squared tolerance into a polygon with
        /// positive area, and removes it from the open list. Iterating backwards lets RemoveAt(i)
        /// leave the unvisited entries in place. A single primitive is never closed here, even if
        /// its own ends meet.
        /// </summary>
        private static void CreatePolygons(ImportSubset subImport, double toleranceSqr, CancellationToken ct)
        {
            for (int i = subImport._joinedPaths.Count - 1; i > -1; i--)
            {
                ct.ThrowIfCancellationRequested();

                JoinedPath join = subImport._joinedPaths[i];
                if (join._primitives.Count >= 2)//Need at least two primitives to make a polygon
                {
                    double endStartSqr = join.End.DistanceSqrToPoint(join.Start);
                    if (endStartSqr < toleranceSqr)
                    {
                        if (endStartSqr != 0)
                        {
                            // Snaps the last point onto the first, so the polygon closes exactly.
                            join.End = join.Start.Clone();
                        }

                        Polygon polygon = new Polygon();
                        foreach (Primitive prim in join._primitives)
                        {
                            polygon.AddPrimitive(prim);
                        }
                        if (polygon.GetArea() < 0)
                        {
                            polygon.Reverse();
                        }
                        subImport._closedLoops.Add(polygon);
                        subImport._joinedPaths.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Works out which loops contain which, drops a confirmed frame and the stray loops around
        /// it, then builds a containment tree. Each top-level loop becomes a part outline with its
        /// direct children as internal loops. Loops nested inside those children become parts of
        /// their own, so nesting levels alternate between outlines and holes. The returned parts
        /// are in tree order, each parent before the parts promoted from inside it.
        /// </summary>
        private static List<Part> MakeLoopsIntoParts(ImportSubset importSet, ClosedLoop potentialFrame, CancellationToken ct, out bool bFrameRemoved)
        {
            List<ClosedLoop> loops = importSet._closedLoops;
            ContainsContained frame = null;

            List<ContainsContained> containsInfo = new List<ContainsContained>();

            foreach (ClosedLoop loop in loops)
            {
                ContainsContained single = new ContainsContained(loop);
                containsInfo.Add(single);
                // A reference comparison: the frame is the same loop object chosen in BuildParts.
                if (loop == potentialFrame)
                {
                    frame = single;
                }
            }

            // Every ordered pair is tested, so n loops cost n×(n−1) Contains calls, and each
            // containment is stored in both directions.
            for (int i = 0; i < containsInfo.Count; i++)
            {
                ContainsContained outer = containsInfo[i];
                for (int j = 0; j < containsInfo.Count; j++)
                {
                    if (i != j)
                    {
                        ContainsContained inner = containsInfo[j];
                        ct.ThrowIfCancellationRequested();

                        if (Contains(outer.Loop, inner.Loop))
                        {
                            outer.Contains.Add(inner);
                            inner.ContainedBy.Add(outer);
                        }
                    }
                }
            }

            bFrameRemoved = false;
            // Frame handling runs only when a candidate exists and the leftover open lines support
            // it.
            if ((frame != null) && CalculateFrameCertainty(frame.Loop, importSet._joinedPaths))
            {
                //Remove any loops outside the frame that are small compared to it, or polygons starting within its bounds
                double areaLimit = frame.Loop.GetArea() * AREA_REMOVAL_FACTOR;
                List<ContainsContained> loopsToRemove = new List<ContainsContained>();
                for (int i = containsInfo.Count - 1; i > -1; i--)
                {
                    ContainsContained single = containsInfo[i];
                    if (single != frame)
                    {
                        if (!single.ContainedBy.Contains(frame))
                        {
                            // Small loops outside the frame are treated as stray marks and
                            // dropped; they are neither made into parts nor added to unused
                            // geometry.
                            if (single.Loop.GetArea() < areaLimit)
                            {
                                loopsToRemove.Add(single);
                            }
                            else
                            {
                                //does it start within the frame's bounds?
                                if (single.Loop is Polygon)
                                {
                                    Polygon pol = (single.Loop as Polygon);
                                    // The first primitive's start is tested against the frame's
                                    // bounding box widened by 1 on every side, for example x
                                    // strictly between -1 and 1001 for a frame running from 0 to
                                    // 1000.
                                    if ((pol._primitives[0].Start._x > (frame.Loop.MinX - 1)) && (pol._primitives[0].Start._x < (frame.Loop.MaxX + 1)) && (pol._primitives[0].Start._y > (frame.Loop.MinY - 1)) && (pol._primitives[0].Start._y < (frame.Loop.MaxY + 1)))
                                    {
                                        loopsToRemove.Add(single);
                                    }
                                }
                                else
                                {
                                    // A large loop outside the frame that is not a polygon cancels
                                    // all removals and ends the scan. Nothing is removed, and the
                                    // frame stays, because that loop is still outside it.
                                    loopsToRemove.Clear();
                                    break;
                                }
                            }
                        }
                    }
                }
                foreach (ContainsContained single in loopsToRemove)
                {
                    // Removal is by reference from this working list only; the dropped loops
                    // remain in importSet._closedLoops.
                    containsInfo.Remove(single);
                }

                // The frame is dropped only if every remaining loop is inside it. For example, a
                // frame with 3 parts inside and 1 stray removed leaves 4 entries, and 3 equals 4 −
                // 1.
                if (frame.Contains.Count == (containsInfo.Count - 1))
                {
                    //Then it's just the frame at the top level now
                    foreach (ContainsContained inner in frame.Contains)
                    {
                        //Remove from inner so that GetContainsTree will work
                        inner.ContainedBy.Remove(frame);
                    }
                    containsInfo.Remove(frame);
                    bFrameRemoved = true;
                }
            }

            //Arrange into a containment tree - the 'Child' loops stay with their parent as its internal loops.
            ContainsTreeNode root = GetContainsTree(containsInfo);
            ct.ThrowIfCancellationRequested();

            List<ContainsTreeNode> allNodes = new List<ContainsTreeNode>();

            //We only care about the Children of the top level parts - all non-top level loops should have
            //been absorbed back into these parts
            allNodes.AddRange(root.Children);

            //Promote any loops inside a child loop to be parts of their own
            for (int iContain = 0; iContain < allNodes.Count; iContain++)
            {
                // allNodes grows while it is scanned, so promoted loops are visited too and their
                // own grandchildren are promoted in turn. For example, a plate whose hole holds a
                // washer, which has a hole of its own, gives two parts: the plate with one hole
                // and the washer with one hole.
                List<ContainsTreeNode> lChildList = allNodes[iContain].Children;
                foreach (ContainsTreeNode c in lChildList)
                {
                    if (c.Children.Count > 0)
                    {
                        allNodes.AddRange(c.Children);
                        c.Children.Clear();//these are now held in allNodes
                    }
                }
            }

            List<Part> parts = new List<Part>();
            foreach (ContainsTreeNode ext in allNodes)
            {
                // Parts start unnamed; BuildParts and AssignPartNames fill in names later.
                Part part = new Part("", ext.Loop);
                foreach (ContainsTreeNode pr in ext.Children)
                {
                    part.AddInternal(pr.Loop);
                }
                parts.Add(part);
            }

            return parts;
        }

        /// <summary>
        /// Looks for evidence of a frame in the open geometry left after joining. Vertical lines
        /// with an end on the candidate's top or bottom edge, and horizontal lines with an end on
        /// its left or right edge, are seeds. Lines touching the detected set are added until
        /// nothing changes, and the frame counts as confirmed when at least two lines are found.
        /// The closed loop is used only for its bounding box.
        /// </summary>
        private static bool CalculateFrameCertainty(ClosedLoop closedLoop, List<JoinedPath> paths)
        {
            //Extract all the perfectly horiz or verti lines from the original geometry
            List<Line> horizLines = new List<Line>();
            List<Line> vertiLines = new List<Line>();

            foreach (JoinedPath path in paths)
            {
                foreach (Primitive prim in path._primitives)
                {
                    if (prim is Line)
                    {
                        Line line = prim as Line;
                        // A line counts as vertical when its x values differ by less than 0.2, and
                        // otherwise as horizontal when its y values do. A line short in both
                        // directions counts as vertical, and arcs and sloping lines are ignored.
                        if (Math.Abs(line.Start._x - line.End._x) < 0.2)//0.2mm tolerance
                        {
                            vertiLines.Add(line);
                        }
                        else if (Math.Abs(line.Start._y - line.End._y) < 0.2)
                        {
                            horizLines.Add(line);
                        }
                    }
                }
            }

            //Extract the lines that definitely make up the outer edge
            List<Line> detectedHorizLines = new List<Line>();
            List<Line> detectedVertiLines = new List<Line>();
            // Backwards iteration lets RemoveAt(i) move a seed out of the list without skipping
            // entries.
            for (int i = vertiLines.Count - 1; i > -1; i--)
            {
                Line vertiLine = vertiLines[i];
                // Example with a frame from (0,0) to (1000,500): a vertical line at x 300 running
                // from y 500 to 520 lies in the x range, and its lower end is within 1 of MaxY, so
                // it becomes a seed.
                if ((vertiLine.MinX + 1) > closedLoop.MinX && (vertiLine.MinX - 1) < closedLoop.MaxX)
                {
                    //then we potentially have a vertical line on the LHS or RHS
                    if (Math.Abs(vertiLine.MinY - closedLoop.MinY) < 1 || Math.Abs(vertiLine.MaxY - closedLoop.MinY) < 1)
                    {
                        detectedVertiLines.Add(vertiLine);
                        vertiLines.RemoveAt(i);
                    }
                    else if (Math.Abs(vertiLine.MaxY - closedLoop.MaxY) < 1 || Math.Abs(vertiLine.MinY - closedLoop.MaxY) < 1)
                    {
                        detectedVertiLines.Add(vertiLine);
                        vertiLines.RemoveAt(i);
                    }
                }
            }
            for (int i = horizLines.Count - 1; i > -1; i--)
            {
                Line horizLine = horizLines[i];

                if ((horizLine.MinY + 1) > closedLoop.MinY && (horizLine.MinY - 1) < closedLoop.MaxY)
                {
                    //then we potentially have a horizontal line on the top or bottom
                    if (Math.Abs(horizLine.MinX - closedLoop.MinX) < 1 || Math.Abs(horizLine.MaxX - closedLoop.MinX) < 1)
                    {
                        detectedHorizLines.Add(horizLine);
                        horizLines.RemoveAt(i);
                    }
                    else if (Math.Abs(horizLine.MaxX - closedLoop.MaxX) < 1 || Math.Abs(horizLine.MinX - closedLoop.MaxX) < 1)
                    {
                        detectedHorizLines.Add(horizLine);
                        horizLines.RemoveAt(i);
                    }
                }
            }

            //Iterate round them, looking for more touching
            bool addingLines = true;
            // Each pass moves lines that touch the detected set into it, and passes repeat until
            // one adds nothing, so chains of touching lines are followed to any depth.
            while (addingLines)
            {
                addingLines = false;
                for (int i = vertiLines.Count - 1; i > -1; i--)
                {
                    Line vertiLine = vertiLines[i];
                    bool touch = false;//verti lines get moved to horiz when (any of) their endpoint(s) touches a horiz line
                    foreach (Line detectedHorizLine in detectedHorizLines)
                    {
                        if (DoLinesTouchVerti(vertiLine, detectedHorizLine))
                        {
                            touch = true;
                            break;
                        }
                    }
                    if (touch)
                    {
                        vertiLines.RemoveAt(i);
                        detectedVertiLines.Add(vertiLine);
                        addingLines = true;
                    }
                }

                for (int i = horizLines.Count - 1; i > -1; i--)
                {
                    Line horizLine = horizLines[i];
                    bool touch = false;
                    foreach (Line detectedVertiLine in detectedVertiLines)
                    {
                        if (DoLinesTouchHoriz(horizLine, detectedVertiLine))
                        {
                            touch = true;
                            break;
                        }
                    }
                    if (touch)
                    {
                        horizLines.RemoveAt(i);
                        detectedHorizLines.Add(horizLine);
                        addingLines = true;
                    }
                }
            }

            //Assume frame if more than one edge line was found
            if (detectedHorizLines.Count + detectedVertiLines.Count > 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True when the vertical line's x range strictly overlaps the horizontal line's x range
        /// and one of its ends lies within 1 of the horizontal line's MinY.
        /// </summary>
        private static bool DoLinesTouchVerti(Line vertiLine, Line detectedHorizLine)
        {
            if (vertiLine.MaxX > detectedHorizLine.MinX && vertiLine.MinX < detectedHorizLine.MaxX)//is vertiLine within the horiz range?
            {
                if (Math.Abs(vertiLine.Start._y - detectedHorizLine.MinY) < 1 || Math.Abs(vertiLine.End._y - detectedHorizLine.MinY) < 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the horizontal line's y range strictly overlaps the vertical line's y range
        /// and one of its ends lies within 1 of the vertical line's MinX.
        /// </summary>
        private static bool DoLinesTouchHoriz(Line horizLine, Line detectedVertiLine)
        {
            if (horizLine.MaxY > detectedVertiLine.MinY && horizLine.MinY < detectedVertiLine.MaxY)//is horizLine within the verti range?
            {
                if (Math.Abs(horizLine.Start._x - detectedVertiLine.MinX) < 1 || Math.Abs(horizLine.End._x - detectedVertiLine.MinX) < 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Containment is decided entirely by PointInsideHelper.LoopInsideLoop.
        /// </summary>
        private static bool Contains(ClosedLoop outer, ClosedLoop other)
        {
            return PointInsideHelper.LoopInsideLoop(outer, other);
        }

        /// <summary>
        /// Builds the tree recursively from the two-way containment lists. Loops with any container
        /// are dropped from this level, and each remaining loop is detached from the loops it
        /// contains, which are passed down as the next level. Example: A contains B and C, and B
        /// contains C. At the top only A has no container; detaching A leaves B with none and C
        /// with B, so the next call keeps B and the one after keeps C. The result is the chain A,
        /// B, C. The method removes entries from the list it is given and from ContainedBy lists.
        /// </summary>
        private static ContainsTreeNode GetContainsTree(List<ContainsContained> containsInfo)
        {
            // The root has a null loop and only holds the top-level nodes.
            ContainsTreeNode root = new ContainsTreeNode(null);

            //Remove any from the top level that NEED to be inside something
            for (int i = containsInfo.Count - 1; i > -1; i--)
            {
                // If two loops each list the other as a container, both are dropped at this level
                // and neither reaches the tree.
                if (containsInfo[i].ContainedBy.Count > 0)
                {
                    containsInfo.RemoveAt(i);
                }
            }

            //Now a list of top level loops remains
            for (int i = 0; i < containsInfo.Count; i++)
            {
                List<ContainsContained> lNextLevel = new List<ContainsContained>();
                foreach (ContainsContained loop in containsInfo[i].Contains)
                {
                    // This removal is what lets the recursive call find the next level. Without it
                    // every child would still show this loop as a container, would be removed by the
                    // recursive call's first loop, and the subtree would come out empty.
                    loop.ContainedBy.Remove(containsInfo[i]);  //Not necessary for this point onwards, only for sorting for the next level
                    lNextLevel.Add(loop);
                }

                //Make this loop into a node
                ContainsTreeNode mainNode = new ContainsTreeNode(containsInfo[i].Loop);

                //Add the children to it
                ContainsTreeNode subNode = GetContainsTree(lNextLevel);
                // The recursive call returns its own root; only that root's children are copied,
                // so no extra null-loop level appears.
                foreach (ContainsTreeNode child in subNode.Children)
                {
                    mainNode.Children.Add(child);
                }

                //Add it to the tree
                root.Children.Add(mainNode);
            }

            return root;
        }

        /// <summary>
        /// Compares the second part against the first, giving descending order by external loop
        /// area: areas 50, 200 and 10 sort to 200, 50, 10.
        /// </summary>
        internal class PartAreaComparer : IComparer<Part>
        {
            public int Compare(Part p1, Part p2)
            {
                return p2.ExternalLoop.GetArea().CompareTo(p1.ExternalLoop.GetArea());
            }
        }

        private class ImportSubset
        {
            internal List<JoinedPath> _joinedPaths = new List<JoinedPath>();
            internal List<ClosedLoop> _closedLoops = new List<ClosedLoop>();
        }

        /// <summary>
        /// A chain of primitives treated as one open path. Start and End read and write the first
        /// and last primitive directly, so setting them moves those primitives' endpoints.
        /// </summary>
        private class JoinedPath
        {
            internal Point Start
            {
                get { return _primitives[0].Start; }
                set { _primitives[0].Start = value; }
            }

            internal Point End
            {
                get { return _primitives[_primitives.Count - 1].End; }
                set { _primitives[_primitives.Count - 1].End = value; }
            }

            internal List<Primitive> _primitives = new List<Primitive>();

            /// <summary>
            /// An OpenLoop's primitives are added by reference, so joining and reversing act on
            /// those same primitive objects.
            /// </summary>
            internal JoinedPath(ImportedItem item)
            {
                if (item is Primitive)
                {
                    _primitives.Add(item as Primitive);
                }
                else if (item is OpenLoop)
                {
                    OpenLoop loop = item as OpenLoop;
                    _primitives.AddRange(loop._primitives);
                }
                else
                {
                    throw new ArgumentException("Not a Primitive or OpenLoop");
                }
            }

            /// <summary>
            /// Reversing each primitive and then the list order turns the chain end to end; doing
            /// only one of the two would leave the primitives pointing against the chain's order.
            /// </summary>
            internal void Reverse()
            {
                foreach (Primitive prim in _primitives)
                {
                    prim.Reverse();
                }
                _primitives.Reverse();
            }
        }

        /// <summary>
        /// Containment record for one loop: Contains lists the loops inside it and ContainedBy the
        /// loops around it, at any depth, not just direct neighbours.
        /// </summary>
        private class ContainsContained
        {
            private ClosedLoop _loop;
            public ClosedLoop Loop { get { return _loop; } }
            public List<ContainsContained> Contains { get { return _contains; } }
            public List<ContainsContained> ContainedBy { get { return _containedBy; } }
            private List<ContainsContained> _contains = new List<ContainsContained>();
            private List<ContainsContained> _containedBy = new List<ContainsContained>();

            internal ContainsContained(ClosedLoop loop)
            {
                this._loop = loop;
            }
        }

        /// <summary>
        /// A node of the containment tree; a null loop marks a root.
        /// </summary>
        private class ContainsTreeNode
        {
            private ClosedLoop _loop;
            public ClosedLoop Loop { get { return _loop; } }
            public List<ContainsTreeNode> Children { get { return _children; } }
            private List<ContainsTreeNode> _children = new List<ContainsTreeNode>();

            internal ContainsTreeNode(ClosedLoop loop)
            {
                this._loop = loop;
            }
        }
    }
}
