/*
 * Base for every imported drawing item, holding layer name, colour, line type and a lazily
 * computed axis-aligned bounding box. The four bound fields use NaN for not yet computed: the MinX
 * to MaxY getters call the subclass's CalculateBounds on demand, InvalidateBounds resets them,
 * Translate and Scale shift a cached box in place, and Rotate and FlipX clear it. Subclasses move
 * their own points first and then call these base methods. ReadFromXml picks the concrete type
 * from an element name.
 */
using System.Globalization;
using System.Xml;

namespace Import
{
    public abstract class ImportedItem
    {
        public abstract void Reverse();
        public abstract double GetArea();
        protected abstract void CalculateBounds();
        public abstract void WriteXml(XmlWriter writer);
        public abstract void ReadXml(XmlReader reader);

        public string LayerName { get; set;  }
        private Colour _color = new Colour();
        public Colour Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }

        public string LineType { get; set; }
        
        /// <summary>
        /// NaN means the box must be recomputed; CalculateBounds sets all four together and
        /// InvalidateBounds clears all four.
        /// </summary>
        protected double _minX = double.NaN;
        protected double _minY = double.NaN;
        protected double _maxX = double.NaN;
        protected double _maxY = double.NaN;

        /// <summary>
        /// Copies the colour byte by byte into this item's own Colour so the two items never share
        /// one object, and carries over the cached bounds.
        /// </summary>
        protected void CloneBaseProperties( ImportedItem other )
        {
            _color.A = other._color.A;
            _color.R = other._color.R;
            _color.G = other._color.G;
            _color.B = other._color.B;
            LayerName = other.LayerName;
            LineType = other.LineType;
            _minX = other._minX;
            _minY = other._minY;
            _maxX = other._maxX;
            _maxY = other._maxY;
        }
        /// <summary>
        /// Shifting moves the box without changing its size, so a cached box is moved rather than
        /// recomputed; an uncomputed one stays NaN.
        /// </summary>
        public virtual void Translate(double xTrans, double yTrans, double zTrans)
        {
            if (double.IsNaN(_minX)) 
                return;

            _minX += xTrans;
            _maxX += xTrans;

            _minY += yTrans;
            _maxY += yTrans;
        }
        /// <summary>
        /// The axis-aligned box of a rotated shape is not the rotated box, so it is cleared and
        /// recomputed on the next read.
        /// </summary>
        public virtual void Rotate(Rotation rotation)
        {
            InvalidateBounds();
        }
        public virtual void Scale(double scale)
        {
            if (double.IsNaN(_minX))
            {
                return;
            }

            _minX *= scale;
            _maxX *= scale;

            _minY *= scale;
            _maxY *= scale;
        }
        public virtual void FlipX(double aboutX)
        {
            InvalidateBounds();
        }

        /// <summary>
        /// Each getter checks only its own field, relying on CalculateBounds to fill all four at
        /// once.
        /// </summary>
        public double MinX
        {
            get
            {
                if (double.IsNaN(_minX)) CalculateBounds();
                return _minX;
            }
        }
        public double MinY
        {
            get
            {
                if (double.IsNaN(_minY)) CalculateBounds();
                return _minY;
            }
        }
        public double MaxX
        {
            get
            {
                if (double.IsNaN(_maxX)) CalculateBounds();
                return _maxX;
            }
        }
        public double MaxY
        {
            get
            {
                if (double.IsNaN(_maxY)) CalculateBounds();
                return _maxY;
            }
        }
        protected void InvalidateBounds()
        {
            _minX = double.NaN;
            _minY = double.NaN;
            _maxX = double.NaN;
            _maxY = double.NaN;
        }

        /// <summary>
        /// Alpha is not written, only red, green and blue.
        /// </summary>
        protected void WriteBaseAttributes(XmlWriter writer)
        {
            writer.WriteAttributeString("Layer", LayerName);
            writer.WriteAttributeString("LineType", LineType);
            writer.WriteAttributeString("ColorR", _color.R.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ColorG", _color.G.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ColorB", _color.B.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Missing or non-numeric colour attributes become 0 through TryParse, and alpha keeps its
        /// current value, 255 for a new item.
        /// </summary>
        protected void ReadBaseAttributes(XmlReader reader)
        {
            LayerName = reader.GetAttribute("Layer");
            LineType = reader.GetAttribute("LineType");

            string r = reader.GetAttribute("ColorR");
            string g = reader.GetAttribute("ColorG");
            string b = reader.GetAttribute("ColorB");

            byte rb;
            byte gb;
            byte bb;

            byte.TryParse(r, out rb);
            byte.TryParse(g, out gb);
            byte.TryParse(b, out bb);
            _color.R = rb;
            _color.G = gb;
            _color.B = bb;
        }
        
        /// <summary>
        /// Convenience overload that builds a Rotation from the three values and applies the
        /// virtual Rotate.
        /// </summary>
        internal void Rotate(double aboutX, double aboutY, double angle)
        {
            Rotate(new Rotation(aboutX, aboutY, angle));
        }

        /// <summary>
        /// Dispatches on the current element's name to the matching type, which reads its own
        /// attributes; an unknown name throws an XmlException naming it.
        /// </summary>
        internal static ImportedItem ReadFromXml(XmlReader reader)
        {
            if ((reader.Name == "Line") || (reader.Name == "Arc"))
            {
                return Primitive.ReadFromXml(reader);
            }
            else if (reader.Name == "OpenPath")
            {
                OpenLoop l = new OpenLoop();
                l.ReadXml(reader);
                return l;
            }
            else if ((reader.Name == "Circle") || (reader.Name == "Polygon"))
            {
                return ClosedLoop.ReadFromXml(reader);
            }
            else if (reader.Name == "Shape")
            {
                Shape l = new Shape();
                l.ReadXml(reader);
                return l;
            }
            else if (reader.Name == "Text")
            {
                Text text = new Text();
                text.ReadXml(reader);
                return text;
            }
            else if (reader.Name == "Point")
            {
                Point p = new Point();
                p.ReadXml(reader);
                return p;
            }
            else
            {
                throw new XmlException("Invalid Primitive : Node = " + reader.Name);
            }
        }
    }
}
