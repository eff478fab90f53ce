/*
 * A region made of closed loops. Clone, the transforms and the bounds all walk the loop list, and
 * the transforms then pass the same call to the base class. The area treats the first loop as the
 * one the others are subtracted from. In the XML form each loop's own output sits in a Loop
 * element inside a Loops element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Import
{
    public class Shape : ImportedItem
    {
        public List<ClosedLoop> _loops = new List<ClosedLoop>();

        public Shape Clone()
        {
            // Each loop is cloned, so the copy shares no loop objects with this shape.
            Shape shape = new Shape();
            foreach (ClosedLoop closedLoop in _loops)
            {
                shape._loops.Add(closedLoop.Clone());
            }
            shape.CloneBaseProperties(this);
            return (shape);
        }

        public override void Translate(double xTrans, double yTrans, double zTrans)
        {
            foreach (ClosedLoop closedLoop in _loops)
            {
                closedLoop.Translate(xTrans, yTrans, zTrans);
            }
            base.Translate(xTrans, yTrans, zTrans);
        }

        public override void Rotate(Rotation rotation)
        {
            foreach (ClosedLoop closedLoop in _loops)
            {
                closedLoop.Rotate(rotation);
            }
            base.Rotate(rotation);
        }

        public override void Scale(double scale)
        {
            foreach (ClosedLoop closedLoop in _loops)
            {
                closedLoop.Scale(scale);
            }
            base.Scale(scale);
        }

        public override void FlipX(double aboutX)
        {
            foreach (ClosedLoop closedLoop in _loops)
            {
                closedLoop.FlipX(aboutX);
            }
            base.FlipX(aboutX);
        }

        public override void Reverse()
        {
            throw new NotImplementedException();
        }

        public override double GetArea()
        {
            // The first loop's area minus each later loop's area, e.g. 100 with later loops of 10
            // and 5 gives 85. An empty list throws when index 0 is read.
            double area = _loops[0].GetArea();
            for (int index = 1; index < _loops.Count; index++)
            {
                area -= _loops[index].GetArea();
            }
            return (area);
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Shape");
            writer.WriteAttributeString("V", "1");
            // Layout written: Shape (V=1 plus base attributes) containing Loops, which holds one
            // Loop element per loop, whose content comes from ClosedLoop.WriteXml.
            WriteBaseAttributes(writer); writer.WriteStartElement("Loops");
            foreach (ClosedLoop loop in _loops)
            {
                writer.WriteStartElement("Loop");
                loop.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public override void ReadXml(XmlReader reader)
        {
            // The version attribute is read but not used.
            reader.GetAttribute("V");
            // These Reads step off the Shape start element before any loop is parsed. Inside, each
            // node reached before one named Loop is passed to ClosedLoop.ReadFromXml and added,
            // and the outer loop repeats until the reader is on a node named Loops.
            ReadBaseAttributes(reader); reader.Read();

            reader.Read();
            while (reader.Name != "Loops") // "Loops"
            {
                reader.Read();
                while(reader.Name != "Loop")
                {
                    ClosedLoop closedLoop = ClosedLoop.ReadFromXml(reader);
                    _loops.Add(closedLoop);
                    reader.Read();
                }

                reader.Read();
            }
        }

        protected override void CalculateBounds()
        {
            // Starting from the infinities lets the first loop set every bound. With no loops the
            // minima stay at +∞ and the maxima at −∞.
            double minX = double.PositiveInfinity;
            double minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double maxY = double.NegativeInfinity;

            foreach (ClosedLoop closedLoop in _loops)
            {
                if (closedLoop.MinX < minX)
                {
                    minX = closedLoop.MinX;
                }
                if (closedLoop.MinY < minY)
                {
                    minY = closedLoop.MinY;
                }
                if (closedLoop.MaxX > maxX)
                {
                    maxX = closedLoop.MaxX;
                }
                if (closedLoop.MaxY > maxY)
                {
                    maxY = closedLoop.MaxY;
                }
            }

            _minX = minX;
            _minY = minY;
            _maxX = maxX;
            _maxY = maxY;
        }
    }
}
