/*
 * Base for the line and arc pieces of an outline, holding the shared start and end points. Setting
 * either endpoint keeps an arc's derived geometry and the cached bounds in step. Clone,
 * ReadFromXml and GetMidPoint choose their behaviour by testing whether the object is a Line or an
 * Arc, so any other subclass makes them throw.
 */
using System;
using System.Xml;

namespace Import
{
    public abstract class Primitive : ImportedItem
    {
        protected Point _start; // required for line, arc, elliptic, spline
        protected Point _end; // required for line, arc, elliptic, spline

        public Point Start
        {
            get
            {
                return _start;
            }

            set
            {
                // On the first assignment the field is still null, so the arc rebuild is skipped;
                // InvalidateBounds runs on every assignment.
                bool bWasNull = (_start == null);
                _start = value;
                // ReSharper disable pb.1 TestNotInstanceOfType
                if ((bWasNull == false) && (this is Arc))
                {
                    ((Arc)this).RebuildArc();
                }
                InvalidateBounds();
            }
        }

        public Point End
        {
            get
            {
                return _end;
            }

            set
            {
                // Same rule as Start: no arc rebuild when the previous value was null, and bounds
                // are always invalidated.
                bool bWasNull = (_end == null);
                _end = value;
                // ReSharper disable pb.1 TestNotInstanceOfType
                if ((bWasNull == false) && (this is Arc))
                {
                    ((Arc)this).RebuildArc();
                }

                InvalidateBounds();
            }
        }

        /// <summary>
        /// Each concrete type clones itself through its own method; a Primitive that is neither
        /// Line nor Arc throws NotSupportedException.
        /// </summary>
        public Primitive Clone()
        {
            if (this is Line)
            {
                return ((Line)this).CloneAsLine();
            }
            if (this is Arc)
            {
                return ((Arc)this).CloneAsArc();
            }

            throw (new NotSupportedException());
        }

        /// <summary>
        /// The reader must be on the element itself. A zero-valued Line or Arc is created and then
        /// filled by its own ReadXml; any other element name throws XmlException.
        /// </summary>
        public static Primitive ReadFromXml(XmlReader reader)
        {
            if (reader.Name == "Line")
            {
                Line line = new Line(0, 0, 0, 0, 0, 0);
                line.ReadXml(reader);
                return line;
            }
            if (reader.Name == "Arc")
            {
                Arc arc = new Arc(0, 0, 0, 0, 0, 0);
                arc.ReadXml(reader);
                return arc;
            }

            throw (new XmlException("Invalid Primitive : Node = " + reader.Name));
        }

        internal Point GetMidPoint()
        {
            if (this is Line)
            {
                // Averages x and y of the endpoints with z set to 0, e.g. (0,0) and (4,2) give
                // (2,1,0).
                return (new Point((End._x + Start._x) / 2, (End._y + Start._y) / 2, 0));
            }
            if (this is Arc)
            {
                Arc arc = this as Arc;
                // Half of OffsetAngle is added to the start angle, e.g. start angle 0 with
                // OffsetAngle π gives π/2. The point is built from the centre, the radius and that
                // angle.
                double inc = arc.OffsetAngle / 2;
                return (new Point(arc._centre._x, arc._centre._y, arc._radius, arc.GetStartAngle() + inc));
            }
            throw new XmlException("Primitive Not Supported - Mid Point");
        }
    }
}
