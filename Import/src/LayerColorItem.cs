/*
 * Describes one combination of layer, colour and line type from a drawing, together with the
 * user's assignment for it and whether it is shown. Equality and ordering use only the layer name,
 * colour and line type, so the same combination in different files matches even when assignment or
 * visibility differs. Setters notify only on a real change. Two static comparers order items for
 * display with CONTINUOUS line types first. Items can be written to and read from XML, optionally
 * with their assignment.
 */
using System;
using System.Xml;

namespace Import
{
    public class LayerColorItem : System.ComponentModel.INotifyPropertyChanged, IComparable
    {
        // Enums
        public enum LayerType { Cut = 0, Attach, Ignore };

        // Events
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private LayerType? _layerType;
        /// <summary>
        /// Null means no assignment or, in a merged set, that the files disagree.
        /// </summary>
        public LayerType? LayerAssignment
        {
            get
            {
                return _layerType;
            }

            set
            {
                if (_layerType == value)
                    return;

                _layerType = value;
                NotifyPropertyChanged("LayerAssignment");
            }
        }

        private string _layerName;
        public string LayerName
        {
            get
            {
                return _layerName;
            }

            set
            {
                if (_layerName == value)
                    return;

                _layerName = value;
                NotifyPropertyChanged("LayerName");
            }
        }

        // The line type string contains values such as solid, dashed, dotted, etc.
        private string _lineType = "Solid";
        public string LineType
        {
            get
            {
                return _lineType;
            }

            set
            {
                if (_lineType == value)
                    return;

                _lineType = value;
                NotifyPropertyChanged("LineType");
            }
        }

        private Colour _color;
        public Colour Color
        {
            get
            {
                return _color;
            }

            set
            {
                // ColorHex and ColorName are derived from the colour, so their change is announced
                // too.
                if (_color == value)
                    return;

                _color = value;
                NotifyPropertyChanged("Color");
                NotifyPropertyChanged("ColorHex");
                NotifyPropertyChanged("ColorName");
            }
        }

        public string ColorHex { get { return _color.ToString(); } }

        public string ColorHexNoAlpha { get { return _color.ToStringNoAlpha(); } }

        public string ColorHexBlackAsWhite
        {
            get
            {
                // Pure white, with alpha ignored, is returned as "#000000"; every other colour
                // uses its ColorHex form.
                if (_color.R == 255 && _color.G == 255 && _color.B == 255)
                    return "#000000";

                return _color.ToString();
            }
        }

        public string ColorName { get { return string.Format("r={0}  g={1}  b={2}", _color.R, _color.G, _color.B); } }

        private bool _bVisible = true;
        public bool IsVisible
        {
            get
            {
                return _bVisible;
            }

            set
            {
                if (_bVisible == value)
                    return;

                _bVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #region Equality and comparing

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if ((obj is LayerColorItem) == false)
                return false;

            return this.Equals(obj as LayerColorItem);
        }

        public bool Equals(LayerColorItem lci)
        {
            // If parameter is null, return false.
            if (lci == null)
                return false;

            // Assignment and visibility are not compared, which lets LayerColorSettings and
            // ImportController match copies whose assignments differ.
            return (_layerName == lci._layerName && _color.Equals(lci._color) && _lineType == lci._lineType);
        }

        public override int GetHashCode()
        {
            // A constant hash stays consistent with Equals whatever the fields hold. Every item
            // lands in one bucket, so hashed collections compare items one by one with Equals.
            return 0;
        }

        public LayerColorItem Clone()
        {
            // The colour is rebuilt from its ARGB parts so the clone does not share it, and event
            // subscribers are not carried over.
            return new LayerColorItem {
                _color = new Colour(_color.A, _color.R, _color.G, _color.B),
                _layerName = _layerName,
                _lineType = _lineType,
                _layerType = _layerType,
                _bVisible = _bVisible
            };
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            LayerColorItem lci = obj as LayerColorItem;
            if (lci != null)
            {
                // Order is layer name, then colour, then line type; String.CompareTo compares
                // using the current culture.
                int result = _layerName.CompareTo(lci._layerName);
                if (result != 0)
                    return result;

                result = _color.CompareTo(lci._color);
                if (result != 0)
                    return result;

                result = _lineType.CompareTo(lci._lineType);
                return result;
            }
            else
                throw new ArgumentException("Object is not a LayerColorItem");
        }

        static public int SortByColourThenLayer(LayerColorItem x, LayerColorItem y)
        {
            int result = x._color.CompareTo(y._color);
            if (result != 0)
                return result;

            result = x._layerName.CompareTo(y._layerName);
            if (result != 0)
                return result;

            // Equal line types are checked first so that two CONTINUOUS items compare as 0.
            // Otherwise CONTINUOUS, matched exactly in upper case, sorts ahead: DASHED and
            // CONTINUOUS on the same layer and colour put CONTINUOUS first.
            if (x._lineType == y._lineType)
                return 0;

            // Force order so that CONTINUOUS is shown at the top
            if (x._lineType == "CONTINUOUS")
                return -1;

            if (y._lineType == "CONTINUOUS")
                return 1;

            result = x._lineType.CompareTo(y._lineType);
            return result;
        }

        static public int SortByLayerThenColour(LayerColorItem x, LayerColorItem y)
        {
            // Same as SortByColourThenLayer with the first two keys swapped;
            // ImportController.GetSuperSet sorts with this one.
            int result = x._layerName.CompareTo(y._layerName);
            if (result != 0)
                return result;

            result = x._color.CompareTo(y._color);
            if (result != 0)
                return result;

            if (x._lineType == y._lineType)
                return 0;

            // Force order so that CONTINUOUS is shown at the top
            if (x._lineType == "CONTINUOUS")
                return -1;

            if (y._lineType == "CONTINUOUS")
                return 1;

            result = x._lineType.CompareTo(y._lineType);
            return result;
        }

        #endregion

        #region XML In/Out

        internal void WriteXML(XmlWriter writer, bool bIsFeedback = false)
        {
            writer.WriteStartElement("LCI");
            writer.WriteAttributeString("Layer", _layerName);
            writer.WriteAttributeString("Color", ColorHex);
            writer.WriteAttributeString("Line", _lineType);

            // Assignment is written only for feedback output, as the enum name or as an empty
            // string when unassigned.
            if (bIsFeedback)
            {
                if (_layerType != null)
                    writer.WriteAttributeString("Assignment", _layerType.Value.ToString());
                else
                    writer.WriteAttributeString("Assignment", "");
            }

            writer.WriteEndElement();
        }

        internal void ReadXML(XmlReader reader, bool bIsFeedback = false)
        {
            string layer = reader.GetAttribute("Layer");
            string color = reader.GetAttribute("Color");
            string line = reader.GetAttribute("Line");

            // Fields are set directly, so reading raises no PropertyChanged.
            _layerName = layer;
            _lineType = line;
            _color = new Colour(color);

            if (bIsFeedback)
            {
                string assignment = reader.GetAttribute("Assignment");
                // An empty Assignment leaves the assignment null. Otherwise the name is parsed
                // ignoring case, matching the enum name WriteXML writes.
                if (assignment != "")
                    _layerType = (LayerType)Enum.Parse(typeof(LayerType), assignment, true);
            }

            // Advances the reader past this element so that the caller's loop sees the next node.
            reader.Read();
        }

        #endregion
    }
}
