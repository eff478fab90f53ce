/*
 * Base for shapes that form closed boundaries, with dispatch helpers that only know Circle and
 * Polygon: cloning, reading from XML by element name, and flattening into items.
 */
using System.Collections.Generic;
using System.Xml;
using System;

namespace Import
{
    public abstract class ClosedLoop : ImportedItem
    {
        public ClosedLoop Clone()
        {
            if (this is Circle)
                return (this as Circle).Clone();
            else if (this is Polygon)
                return (this as Polygon).Clone();
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Picks the type from the current element's name, so the reader must be on a Circle or
        /// Polygon element; the zero Circle is only a placeholder that ReadXml overwrites.
        /// </summary>
        public static new ClosedLoop ReadFromXml(XmlReader reader)
        {
            if (reader.Name == "Circle")
            {
                Circle c = new Circle(0, 0, 0, 0);
                c.ReadXml(reader);
                return c;
            }
            else if (reader.Name == "Polygon")
            {
                Polygon c = new Polygon();
                c.ReadXml(reader);
                return c;
            }
            else
            {
                throw new XmlException("Invalid ClosedLoop : Node = " + reader.Name);
            }
        }

        /// <summary>
        /// A circle comes back as itself, a polygon as its own primitives in order, the same
        /// objects rather than copies.
        /// </summary>
        internal IEnumerable<ImportedItem> GetPrimitivesAndCircles()
        {
            List<ImportedItem> items = new List<ImportedItem>();

            if (this is Circle)
            {
                Circle c = this as Circle;
                items.Add(c);
            }
            else if (this is Polygon)
            {
                Polygon p = this as Polygon;
                foreach (Primitive prim in p._primitives)
                {
                    items.Add(prim);
                }
            }
            else
                throw new NotSupportedException();

            return items;
        }
    }
}
