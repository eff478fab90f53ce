/*
 * Holds a text item in one of two forms, single-line text or multi-line MText, chosen by the
 * constructor and recorded in _bMText. It also converts strings with backslash formatting codes to
 * plain text. Translate, Rotate and Scale move the insertion point and, when present, the
 * alignment point before calling the base class, and Rotate and Scale also adjust the rotation and
 * the height. The XML form stores position, size, angles, alignment and flags as attributes, with
 * one child element per text line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Import
{
    public class Text : ImportedItem
    {
        /// <summary>
        /// XML stores this enum by member name (ToString) and reads it back with case-sensitive
        /// Enum.Parse. Renaming a member therefore breaks reading files already written, while the
        /// numeric values do not affect the XML.
        /// </summary>
        public enum HorizontalTextAlignment
        {
            Left = 0,
            Center = 1,
            Right = 2,
            // Not supported by autocad
            Middle = 3,
            Aligned = 4,
            Fit = 5
        }

        /// <summary>
        /// Stored in XML by member name in the same way as the horizontal alignment.
        /// </summary>
        public enum VerticalTextAlignment
        {
            Bottom = 0,
            Baseline = 1,
            Center = 2,
            Top = 3,
            // Only MTEXT, 4 = MText, Paragraph Alignment
            MText = 4
        }

        /// <summary>
        /// Not part of the XML written by WriteXml.
        /// </summary>
        public enum AttachmentPoint
        {
            TopLeft = 0,
            TopCenter = 1,
            TopRight = 2,
            MiddleLeft = 3,
            MiddleCenter = 4,
            MiddleRight = 5,
            BottomLeft = 6,
            BottomCenter = 7,
            BottomRight = 8
        }

        public enum DrawingDirection
        {
            // ReSharper disable InconsistentNaming
            BottomToTop = 0,
            ByStyle = 1,
            LeftToRight = 2,
            RightToLeft = 3,
            TopToBottom = 4
            // ReSharper restore InconsistentNaming
        }

        public enum LineSpacingStyle
        {
            AtLeast = 0,
            Exact = 1,
            None = 2
        }

        /// <summary>
        /// The insertion point must be non-null for the constructors, the transforms and WriteXml.
        /// The alignment point may be null, and every method in this class then skips it.
        /// </summary>
        public Point _insertionPoint; // NON MTEXT
        public Point _textAlignmentPoint; // NON MTEXT
        public VerticalTextAlignment _verticalAlignment = VerticalTextAlignment.Baseline; // NON MTEXT
        public HorizontalTextAlignment _horizontalAlignment;
        public double _height = 1.0;
        /// <summary>
        /// Same units as Rotation's angle, radians since Rotation passes it to Math.Cos; Rotate
        /// adds to it.
        /// </summary>
        public double _rotation;
        public double _widthFactor = 1.0; // (default = 1.0) (optional) NON MTEXT
        public double _obliqueAngle; // (optional) NON MTEXT
        public double _lineSpacingFactor = 1.0; // Only MTEXT (optional, default = 1.0) (at least .25% to 4%)
        public DrawingDirection _drawingDirection = DrawingDirection.LeftToRight; // Only MTEXT
        public bool _bIsUpsideDown;
        public bool _bIsBackwards;
        public double _referenceRectangleWidth = 1.0; // Only MTEXT
        public double _referenceRectangleHeight = 1.0; // Only MTEXT
        public LineSpacingStyle _lineSpacingStyle = LineSpacingStyle.Exact; // Only MTEXT
        public double _thickness = 1.0; // Only MTEXT

        /// <summary>
        /// False from the single-line constructor, true from the MText constructor, and left false
        /// by the parameterless constructor.
        /// </summary>
        public bool _bMText;
        public AttachmentPoint _attachmentPoint; // Only MTEXT
        /// <summary>
        /// Vector3D is a struct, so these hold their own values and default to zero components.
        /// </summary>
        public Vector3D _zAxis; // Only MTEXT
        public Vector3D _xAxis; // Only MTEXT
        public string _rtfText; // Only MTEXT
        /// <summary>
        /// The parameterless constructor creates an empty list, while the other constructors store
        /// the caller's list as given.
        /// </summary>
        public List<string> _lines; // Not in all implementations

        public Text()
        {
            _lines = new List<string>();
        }

        /// <summary>
        /// Non MText Constructor
        /// </summary>
        /// <param name="leftBaseLinePosition">Point</param>
        /// <param name="textAlignmentPoint">Point</param>
        /// <param name="horizontalAlignment">HorizontalTextAlignment</param>
        /// <param name="verticalAlignment">VerticalTextAlignment</param>
        /// <param name="height">double</param>
        /// <param name="lines">List(string)</param>
        /// <param name="rotation">double</param>
        /// <param name="obliqueAngle">double</param>
        /// <param name="widthFactor">double</param>
        /// <param name="bIsBackwards">bool</param>
        /// <param name="bIsUpsideDown">bool</param>
        public Text(Point leftBaseLinePosition, Point textAlignmentPoint, HorizontalTextAlignment horizontalAlignment, VerticalTextAlignment verticalAlignment, double height, List<string> lines, double rotation, double obliqueAngle, double widthFactor, bool bIsBackwards, bool bIsUpsideDown)
        {
            // Cloned, so later changes to the caller's Point do not move this text. A null
            // insertion point throws here, while a null alignment point is allowed.
            _insertionPoint = leftBaseLinePosition.Clone();
            if (textAlignmentPoint != null)
            {
                _textAlignmentPoint = textAlignmentPoint.Clone();
            }
            _horizontalAlignment = horizontalAlignment;
            _verticalAlignment = verticalAlignment;
            _height = height;
            _lines = lines;
            _rotation = rotation;
            _widthFactor = widthFactor;
            _obliqueAngle = obliqueAngle;
            _bIsBackwards = bIsBackwards;
            _bIsUpsideDown = bIsUpsideDown;
            _bMText = false;
        }

        /// <summary>
        /// MText Constructor
        /// </summary>
        /// <param name="insertionPoint">Point</param>
        /// <param name="attachmentPoint">AttachmentPoint</param>
        /// <param name="drawingDirection">DrawingDirection</param>
        /// <param name="height">double</param>
        /// <param name="lineSpacingFactor">double</param>
        /// <param name="lineSpacingStyle">LineSpacingStyle</param>
        /// <param name="thickness">double</param>
        /// <param name="referenceRectangleWidth">double</param>
        /// <param name="referenceRectangleHeight">double</param>
        /// <param name="xAxis">Vector3D</param>
        /// <param name="zAxis">Vector3D</param>
        /// <param name="rtfText">string</param>
        /// <param name="lines">List(string)</param>
        /// <param name="rotation">double</param>
        /// <param name="obliqueAngle">double</param>
        /// <param name="widthFactor">double</param>
        /// <param name="bIsBackwards">bool</param>
        /// <param name="bIsUpsideDown">bool</param>
        public Text(Point insertionPoint,
            AttachmentPoint attachmentPoint,
            DrawingDirection drawingDirection,
            double height,
            double lineSpacingFactor,
            LineSpacingStyle lineSpacingStyle,
            double thickness,
            double referenceRectangleWidth,
            double referenceRectangleHeight,
            Vector3D xAxis, Vector3D zAxis, string rtfText, List<string> lines, double rotation, double obliqueAngle, double widthFactor, bool bIsBackwards, bool bIsUpsideDown)
        {
            // Only the insertion point is cloned. The axes are struct copies, and the lines list
            // is shared with the caller.
            _insertionPoint = insertionPoint.Clone();
            _attachmentPoint = attachmentPoint;
            _drawingDirection = drawingDirection;
            _height = height;
            _lineSpacingFactor = lineSpacingFactor;
            _lineSpacingStyle = lineSpacingStyle;
            _thickness = thickness;
            _referenceRectangleWidth = referenceRectangleWidth;
            _referenceRectangleHeight = referenceRectangleHeight;
            _xAxis = xAxis;
            _zAxis = zAxis;
            _rtfText = rtfText;
            _lines = lines;
            _rotation = rotation;
            _widthFactor = widthFactor;
            _obliqueAngle = obliqueAngle;
            _bIsBackwards = bIsBackwards;
            _bIsUpsideDown = bIsUpsideDown;
            _bMText = true;
        }

        public Text(Text other)
        {
            _insertionPoint = other._insertionPoint.Clone();

            _height = other._height;
            _horizontalAlignment = other._horizontalAlignment;
            _verticalAlignment = other._verticalAlignment;
            _height = other._height;
            _rotation = other._rotation;
            _widthFactor = other._widthFactor;
            _obliqueAngle = other._obliqueAngle;
            _bIsBackwards = other._bIsBackwards;
            _bIsUpsideDown = other._bIsUpsideDown;
            _bMText = other._bMText;
            _attachmentPoint = other._attachmentPoint;
            _drawingDirection = other._drawingDirection;
            _lineSpacingFactor = other._lineSpacingFactor;
            _lineSpacingStyle = other._lineSpacingStyle;
            _thickness = other._thickness;
            _referenceRectangleWidth = other._referenceRectangleWidth;
            _referenceRectangleHeight = other._referenceRectangleHeight;
            // The axes are written component by component into this object's own struct fields,
            // which already exist with zero components.
            _xAxis.X = other._xAxis.X;
            _xAxis.Y = other._xAxis.Y;
            _xAxis.Z = other._xAxis.Z;
            _zAxis.X = other._zAxis.X;
            _zAxis.Y = other._zAxis.Y;
            _zAxis.Z = other._zAxis.Z;
            _rtfText = other._rtfText;

            // The list is rebuilt so the copy's lines can be edited separately; other's insertion
            // point and lines must be non-null.
            _lines = new List<string>();
            foreach (string otherLine in other._lines)
            {
                _lines.Add(otherLine);
            }

            CloneBaseProperties(other);
        }

        public Text Clone()
        {
            return new Text(this);
        }

        public override void Translate(double xTrans, double yTrans, double zTrans)
        {

            _insertionPoint.Translate(xTrans, yTrans, zTrans);
            if (_textAlignmentPoint != null)
            {
                _textAlignmentPoint.Translate(xTrans, yTrans, zTrans);
            }

            base.Translate(xTrans, yTrans, zTrans);
        }

        public override void Rotate(Rotation rotation)
        {
            _insertionPoint.Rotate(rotation);
            // ReSharper disable once CompareNonConstrainedGenericWithNull
            if (_textAlignmentPoint != null)
            {
                _textAlignmentPoint.Rotate(rotation);
            }
            // Wrapped by subtracting 2π once when the sum reaches 2π: 5.5 plus 1.0 gives 6.5,
            // stored as about 0.217. A negative sum is left as it is.
            _rotation += rotation._angle;
            if (_rotation >= (Math.PI * 2))
            {
                _rotation -= (Math.PI * 2);
            }
            base.Rotate(rotation);
        }

        public override void Scale(double scale)
        {
            _insertionPoint.Scale(scale);
            // ReSharper disable once CompareNonConstrainedGenericWithNull
            if (_textAlignmentPoint != null)
            {
                _textAlignmentPoint.Scale(scale);
            }
            // Height follows the scale factor, while the width factor and oblique angle stay as
            // they are.
            _height *= scale;

            base.Scale(scale);
        }

        public override void FlipX(double aboutX)
        {
            throw new NotImplementedException("Text.FlipX Not Tested");
        }

        public override void Reverse()
        {
            // You can't reverse text
        }

        public override double GetArea()
        {
            return (0.0);
        }

        /// <summary>
        /// An enclosing pair of braces is dropped, the text is split at every ';' (the separators
        /// are not kept), and each piece is copied with its codes handled by ProcessRTFCommand.
        /// E.g. \fArial;Hello\PWorld gives Hello, a newline and World, because the font piece is
        /// dropped whole and \P becomes Environment.NewLine.
        /// </summary>
        internal static string RTFToPlainText(string text)
        {
            // Strip out codes
            if (text.StartsWith("{"))
            {
                // Only the first and last characters are removed, so the closing brace is taken to
                // be the last character.
                text = text.Remove(0, 1);// Remove First {
                text = text.Remove(text.Length - 1, 1); // Remove Last }
            }
            string result = "";
            // Split into separate lines
            string[] splitLines = text.Split(new[] { ";" }, StringSplitOptions.None);
            foreach (string line in splitLines)
            {
                string temp = line;
                // Each pass consumes the start of temp: a command, an escaped backslash, or plain
                // text up to the next backslash.
                while (temp != "")
                {
                    // A lone backslash starts a code; a doubled one is a literal backslash handled
                    // below, which is why this test excludes it.
                    if (temp.StartsWith(@"\") && !temp.StartsWith(@"\\")) // A RTF command?
                    {
                        ProcessRTFCommand(ref temp);
                    }
                    else if (temp.StartsWith(@"\\"))
                    {
                        result += @"\";
                        temp = temp.Remove(0, 2);
                    }
                    else
                    {
                        int posn = temp.IndexOf(@"\");
                        if (posn == -1)
                        {
                            // No backslash remains, so the rest is plain text and this piece is
                            // finished.
                            result += temp;
                            break;
                        }
                        result += temp.Substring(0, posn);
                        temp = temp.Remove(0, posn);
                    }
                }
            }
            return (result);
        }

        /// <summary>
        /// Removes the backslash and acts on the following letter, leaving in temp what the caller
        /// should keep parsing. f, C and H discard the rest of the piece (up to the next ';'). o,
        /// l, O and L drop only their letter, and P becomes a newline. Any other letter stays as
        /// text, so \Abc yields Abc.
        /// </summary>
        private static void ProcessRTFCommand(ref string temp)
        {
            temp = temp.Remove(0, 1); // Step over leading "\"
            // Process commands
            if (temp.Length == 0)
            {
                // A trailing backslash leaves nothing to parse.
                return;
            }
            string t = temp.Substring(0, 1);
            switch (t)
            {
                    // ReSharper disable StringLiteralTypo
                case "f": // Font
                    // ReSharper restore StringLiteralTypo
                    temp = "";
                    break;
                case "C":
                    temp = "";
                    break;
                // ReSharper disable StringLiteralTypo
                case "H": // Height
                    // ReSharper restore StringLiteralTypo
                    temp = "";
                    break;
                // ReSharper disable StringLiteralTypo
                case "o": // Over Line (Ignored)
                    // ReSharper restore StringLiteralTypo
                    temp = temp.Remove(0, 1);
                    break;
                // ReSharper disable StringLiteralTypo
                case "l": // Under Line (Ignored)
                    // ReSharper restore StringLiteralTypo
                    temp = temp.Remove(0, 1);
                    break;
                // ReSharper disable StringLiteralTypo
                case "O": // Ignore?
                    // ReSharper restore StringLiteralTypo
                    temp = temp.Remove(0, 1);
                    break;
                // ReSharper disable StringLiteralTypo
                case "L": // Ignore?
                    // ReSharper restore StringLiteralTypo
                    temp = temp.Remove(0, 1);
                    break;
                // ReSharper disable StringLiteralTypo
                case "P": // New Paragraph
                    // ReSharper restore StringLiteralTypo
                    temp = temp.Remove(0, 1);
                    // The newline contains no backslash, so the caller copies it as plain text.
                    temp = temp.Insert(0, Environment.NewLine);
                    break;
            }
        }

        /// <summary>
        /// Numbers use the invariant culture so files read back the same under any locale. Only x
        /// and y of the points are written, and the MText-only fields are not part of this element.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Text");
            writer.WriteAttributeString("V", "1");
            WriteBaseAttributes(writer);
            writer.WriteAttributeString("PosX", _insertionPoint._x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("PosY", _insertionPoint._y.ToString(CultureInfo.InvariantCulture));
            // ReSharper disable once CompareNonConstrainedGenericWithNull
            if (_textAlignmentPoint != null)
            {
                // Written only when an alignment point exists; ReadXml builds the alignment point
                // only when AlignX is present.
                writer.WriteAttributeString("AlignX", _textAlignmentPoint._x.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("AlignY", _textAlignmentPoint._y.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteAttributeString("Height", _height.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Rotation", _rotation.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("WidthFactor", _widthFactor.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ObliqueAngle", _obliqueAngle.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineSpacingFactor", _lineSpacingFactor.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("HorizAlign", _horizontalAlignment.ToString());
            writer.WriteAttributeString("VertiAlign", _verticalAlignment.ToString());
            // bool.ToString writes True or False, which bool.Parse in ReadXml accepts.
            writer.WriteAttributeString("UpsideDown", _bIsUpsideDown.ToString());
            writer.WriteAttributeString("Backwards", _bIsBackwards.ToString());
            writer.WriteStartElement("Lines");
            foreach (string line in _lines)
            {
                // Each line becomes its own Line element under Lines, in list order.
                writer.WriteElementString("Line", line);
            }
            writer.WriteEndElement();// Finish Lines
            writer.WriteEndElement(); // Finish Text
        }

        /// <summary>
        /// All attributes are read first because GetAttribute needs the reader on the Text element,
        /// and the Reads that follow move into the Lines content. Values are parsed only after the
        /// children are consumed. A missing PosX, PosY, Height, Rotation, WidthFactor,
        /// ObliqueAngle, HorizAlign, VertiAlign, UpsideDown or Backwards attribute makes its Parse
        /// call throw.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // The version attribute is read but not used.
            reader.GetAttribute("V");
            ReadBaseAttributes(reader);
            string posXStr = reader.GetAttribute("PosX");
            string posYStr = reader.GetAttribute("PosY");
            string alignXStr = reader.GetAttribute("AlignX");
            string alignYStr = reader.GetAttribute("AlignY");
            string heightStr = reader.GetAttribute("Height");
            string rotationStr = reader.GetAttribute("Rotation");
            string widthFactorStr = reader.GetAttribute("WidthFactor");
            string obliqueAngleStr = reader.GetAttribute("ObliqueAngle");
            string lineSpaceFactorStr = reader.GetAttribute("LineSpacingFactor");

            string horizontalStr = reader.GetAttribute("HorizAlign");
            string verticalStr = reader.GetAttribute("VertiAlign");
            string upsideDownStr = reader.GetAttribute("UpsideDown");
            string backwardsStr = reader.GetAttribute("Backwards");

            reader.Read();
            // An empty <Lines/> has no end element, so the reader stays on it.
            if (!reader.IsEmptyElement)
                reader.Read(); // Finish this node

            // All children in reader
            while (reader.Name != "Lines")
            {
                if (reader.Name == "Line")
                {
                    // ReadElementContentAsString consumes the whole Line element and leaves the
                    // reader on the next node, so this branch needs no extra Read.
                    string line = reader.ReadElementContentAsString();
                    _lines.Add(line);
                }
                else
                    reader.Read();
            }
            // Steps past the Lines node the loop stopped on.
            reader.Read();

            double posX = double.Parse(posXStr, CultureInfo.InvariantCulture);
            double posY = double.Parse(posYStr, CultureInfo.InvariantCulture);
            // z is always 0 because only x and y are stored.
            _insertionPoint = new Point(posX, posY, 0);
            if (string.IsNullOrEmpty(alignXStr) == false)
            {
                double algnX = double.Parse(alignXStr, CultureInfo.InvariantCulture);
                // AlignY must be present whenever AlignX is.
                double algnY = double.Parse(alignYStr, CultureInfo.InvariantCulture);
                _textAlignmentPoint = new Point(algnX, algnY, 0);
            }

            _height = double.Parse(heightStr, CultureInfo.InvariantCulture);
            _rotation = double.Parse(rotationStr, CultureInfo.InvariantCulture);
            _widthFactor = double.Parse(widthFactorStr, CultureInfo.InvariantCulture);
            _obliqueAngle = double.Parse(obliqueAngleStr, CultureInfo.InvariantCulture);
            _lineSpacingFactor = 1.0;
            // Condition used for files created prior to this field being used. This constraint is only in place for backward file compatibility
            if (lineSpaceFactorStr != null)
            {
                _lineSpacingFactor = double.Parse(lineSpaceFactorStr, CultureInfo.InvariantCulture);
            }

            // Case-sensitive parse of the member name written by WriteXml; an unknown name throws.
            _horizontalAlignment = (HorizontalTextAlignment)
                Enum.Parse(typeof(HorizontalTextAlignment), horizontalStr, false);
            _verticalAlignment = (VerticalTextAlignment)Enum.Parse(typeof(VerticalTextAlignment), verticalStr, false);
            _bIsUpsideDown = bool.Parse(upsideDownStr);
            _bIsBackwards = bool.Parse(backwardsStr);
        }

        protected override void CalculateBounds()
        {
            throw new NotImplementedException();
        }
    }
}
