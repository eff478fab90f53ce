/*
 * Reads a nesting job from an XML file into a NestProblem of sheets and parts, and writes finished
 * nest results back out as XML. The constructor calls ReadXML, which scans to the root element,
 * picks an import routine from the root's ID attribute, then resets every angle and records each
 * item's reference-point offset. The import routines read setting attributes, optional metadata,
 * sheets and clusters, and build outlines through MakeGeometry, ReadLine, ReadArc and FindParts.
 * Every imported sheet and part gets a fresh GeomID, and an ExternalRef under that key.
 * ExportToVendor later uses those dictionaries to turn placed geometry back into external names
 * and sheet-relative positions. The static _arcOffsetModifier is shared by all instances and is
 * set during each read before ReadArc uses it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AtlasManaged;

namespace LorlaNia
{
    /// <summary>
    /// This class deals with reading xml files provided you know the structure of the xml file and which xml tags exist in each file type
    /// </summary>
    public class MyNestingXML
    {
        /// <summary>
        /// Filled from the NestingMode attribute by Enum.TryParse, which yields Normal when the
        /// attribute is missing or not recognised.
        /// </summary>
        public enum NestingModeChoice { Normal, SinglePartFillSheet, SinglePartFillSheetWith180 };
        /// <summary>
        /// Filled from the NestRepeats attribute by Enum.TryParse, which yields NotSet when the
        /// attribute is missing or not recognised.
        /// </summary>
        public enum NestRepeats { NotSet, BestEfficiency, BalancedRepeats, PreferRepeats };

        /// <summary>
        /// Kept as the vendor ID when the root element has no ID attribute, and written as the
        /// Vendor attribute of every export.
        /// </summary>
        public const string NoVendor = "No_Vendor";
        private string _vendorID = NoVendor;
        /// <summary>
        /// Holds the whole file text, read before the XML parse starts.
        /// </summary>
        private string _importedJob;
        /// <summary>
        /// Vendor-specific root attributes; only CadCamImport adds entries.
        /// </summary>
        private Dictionary<string, string> _vendorParams = new Dictionary<string, string>();

        /// <summary>
        /// Assigned only once an import has run to the end.
        /// </summary>
        private NestProblem _problem;
        
        private bool _startNesting;
        private bool _suppressImportErrors;
        private bool _saveXMLOnExit;
        /// <summary>
        /// Parsed with the invariant culture, so a decimal point is always expected.
        /// </summary>
        private double _nestingEfficiencyToReach;
        /// <summary>
        /// Radians, as read; DefaultImport uses it as the tilt of any cluster without its own Tilt
        /// attribute.
        /// </summary>
        private double _globalTilt;
        /// <summary>
        /// Radians, as read; DefaultImport uses it as the rotation of any cluster without its own
        /// Angle attribute.
        /// </summary>
        private double _globalRotation;
        /// <summary>
        /// Stored as read, with no unit conversion anywhere in this class.
        /// </summary>
        private double _nestingDirection;
        private bool _saveAllResults;
        private NestingModeChoice _nestingMode;
        private NestRepeats _nestRepeats;

        /// <summary>
        /// Only the single-result export overload reads this flag.
        /// </summary>
        private bool _indentResultsXML;
        /// <summary>
        /// Inner XML of the Metadata element; the exports write it back unescaped.
        /// </summary>
        private string _extMetadata;
        private bool _bDisableMirrorOption;

        /// <summary>
        /// Set to 1 when the file gives no InitialSpacing.
        /// </summary>
        private double _initialSpacing;
        private double _minSpacingValue;
        /// <summary>
        /// Falls back to the initial spacing when the file gives no EdgeSpacing.
        /// </summary>
        private double _initialEdgeSpacing;
        private string _units;
        private bool _bExitAfterBuy;

        /// <summary>
        /// Keyed by GeomID, holding the negated reference point of each part and sheet once its
        /// angle is reset to 0. Parts and sheets share this one dictionary, so their IDs must not
        /// repeat.
        /// </summary>
        private Dictionary<int, Point> _offsetToExternallySetRefPoints = new Dictionary<int, Point>();
        /// <summary>
        /// Keyed by the GeomID given to each imported sheet; WriteResult uses it to name sheets in
        /// the output.
        /// </summary>
        private Dictionary<int, ExternalRef> _extSheetRefs = new Dictionary<int, ExternalRef>();
        /// <summary>
        /// Keyed by the GeomID given to each imported part; WriteResult writes only parts whose
        /// GeomID is a key here.
        /// </summary>
        private Dictionary<int, ExternalRef> _extPartRefs = new Dictionary<int, ExternalRef>();
        /// <summary>
        /// When non-empty, it names sheets that are not in _extSheetRefs and measures their
        /// placements from the sheet's minimum corner.
        /// </summary>
        private string _specialSheetName = "";

        private bool _offerDXFSave = true;
        /// <summary>
        /// Stays -1 when the file has no NestingTimeMaxSeconds attribute.
        /// </summary>
        private int _nestingTimeMaxSeconds = -1;
        /// <summary>
        /// When true, WriteResult expands nests on a clone before counting and listing placements.
        /// </summary>
        private bool _expandNests = true;
        
        /// <summary>
        /// Stays 0 until an export writes a file, then becomes 1.
        /// </summary>
        private int _returnCode;
        /// <summary>
        /// Static, so the value from the latest read applies to every instance. ReadArc multiplies
        /// each Offset by it, so -1 turns every arc sweep the other way.
        /// </summary>
        private static int _arcOffsetModifier=1;

        /// <summary>
        /// All reading happens here. A missing file or malformed numbers end in an exception from
        /// the constructor.
        /// </summary>
        public MyNestingXML(string filePath)
        {
            ReadXML(filePath);
        }
        
        /// <summary>
        /// Writes every result into one file, with no writer settings, so the output is never
        /// indented. Returns false only for a null or empty file name; otherwise it returns true
        /// after the file is written.
        /// </summary>
        public bool ExportToVendor(string fileName, Result[] results)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                using (XmlWriter writer = XmlWriter.Create(fileName))
                {

                    writer.WriteStartElement("MyNestingResult");
                    writer.WriteAttributeString("Version", "1.0");
                    writer.WriteAttributeString("Vendor", _vendorID);

                    // Always written empty, whatever text was imported.
                    writer.WriteElementString("ImportedJob", "");
                    writer.WriteStartElement("Metadata");
                    // WriteRaw copies the stored fragment unchanged, so the output only parses
                    // when that fragment is well-formed.
                    writer.WriteRaw(_extMetadata);
                    writer.WriteEndElement();

                    // With three results the loop writes indexes 2, 1, 0.
                    for (int i = results.Length - 1; i > -1; i--) // results are written in reverse order
                    {
                        WriteResult(writer, results[i]);
                    }

                    writer.WriteEndElement();
                    _returnCode = 1;
                    return true;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Same output as the array overload for one result, but this overload honours
        /// IndentResultsXML through the writer settings.
        /// </summary>
        public bool ExportToVendor(string fileName, Result result)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            if(_indentResultsXML)
                settings.Indent = true;
            
            if (!string.IsNullOrEmpty(fileName))
            {
                using (XmlWriter writer = XmlWriter.Create(fileName,settings))
                {

                    writer.WriteStartElement("MyNestingResult");
                    writer.WriteAttributeString("Version", "1.0");
                    writer.WriteAttributeString("Vendor", _vendorID);

                    writer.WriteElementString("ImportedJob", "");
                    writer.WriteStartElement("Metadata");
                    writer.WriteRaw(_extMetadata);
                    writer.WriteEndElement();

                    WriteResult(writer, result);
                    writer.WriteEndElement();
                    _returnCode = 1;
                    return true;
                }
            }
            else
                return false;
        }
     
        /// <summary>
        /// Writes one NestResult element: summary attributes, then a Sheet element per layout with
        /// its placements, then the unplaced parts. Counts and placements come from the expanded
        /// copy when _expandNests is set; Rank always comes from the result as passed.
        /// </summary>
        private void WriteResult(XmlWriter writer, Result result)
        {
            writer.WriteStartElement("NestResult");
            
            Result expandedResult = result;
            // Cloning first leaves the caller's result unexpanded.
            if (_expandNests)
            {
                expandedResult = result.Clone();
                Result.ExpandNests(expandedResult);
            }
            
            // The invariant culture keeps the number format the same on any machine.
            writer.WriteAttributeString("SheetsNested", expandedResult.Layouts.Count.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            writer.WriteAttributeString("PartsNested", expandedResult.TotalPlacedCount.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            writer.WriteAttributeString("PartsUnplaced", expandedResult.TotalUnplacedCount.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            // The "f1" format keeps one decimal, so 87.46 is written as 87.5.
            writer.WriteAttributeString("Util", expandedResult.StraightLineUtilisation.ToString("f1", System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            writer.WriteAttributeString("Rank", result.Rank.ToString());

            writer.WriteStartElement("NestedSheets");
            
            foreach (LayeredSheet retSheet in expandedResult.Layouts)
            {
                writer.WriteStartElement("Sheet");
                string extName = "";
                // Only sheets created during import are keys here. Any other sheet gets an empty
                // Name unless _specialSheetName is set.
                if (_extSheetRefs.ContainsKey(retSheet.Sheet.GeomID))
                {
                    extName = _extSheetRefs[retSheet.Sheet.GeomID].Name;
                }
                else
                {
                    if (!string.IsNullOrEmpty(_specialSheetName))
                    {
                        // The layout's own reference point becomes its minimum corner, so the
                        // placement X and Y below are measured from that corner. This changes the
                        // layout that is being written.
                        retSheet.ExtRefPoint = new Point(retSheet.Sheet.MinX, retSheet.Sheet.MinY);
                        extName = _specialSheetName;
                    }
                }
                writer.WriteAttributeString("Name", extName);
                writer.WriteAttributeString("Quantity",
                    retSheet.NestQuantity.ToString(System.Globalization.CultureInfo.InvariantCulture));

                // Placements are grouped by external part in the dictionary's enumeration order
                // rather than by their order in the layout. Parts that were not imported are left
                // out.
                foreach (int prtKey in _extPartRefs.Keys)
                {
                    foreach (LayeredGeometry retPart in retSheet.Parts)
                    {
                        if (retPart.NestGeometry.GeomID == prtKey)
                        {
                            writer.WriteStartElement("Placement");

                            writer.WriteAttributeString("Name", _extPartRefs[prtKey].Name);

                            // Positions are relative to the sheet's reference point: a part at
                            // (150, 40) on a sheet at (100, 0) gives X=50, Y=40.
                            var x = retPart.ExtRefPoint.X - retSheet.ExtRefPoint.X;
                            var y = retPart.ExtRefPoint.Y - retSheet.ExtRefPoint.Y;
                            writer.WriteAttributeString("X",x.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                            writer.WriteAttributeString("Y",y.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                    
                            writer.WriteAttributeString("Angle", retPart.NestGeometry.Angle.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                            // Boolean ToString gives "True" or "False".
                            writer.WriteAttributeString("Mirrored", retPart.IsMirrored.ToString());
                            writer.WriteEndElement();
                        }
                    }
                }

                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("UnplacedParts");
            // For each external part, only the first matching unplaced entry is written, because
            // of the break. Its Quantity comes from that entry's geometry.
            foreach (int prtKey in _extPartRefs.Keys)
            {
                foreach (LayeredGeometry retPart in expandedResult.UnplacedParts)
                {
                    if (retPart.NestGeometry.GeomID == prtKey)
                    {
                        writer.WriteStartElement("Unplaced");
                        writer.WriteAttributeString("Name", _extPartRefs[prtKey].Name);
                        writer.WriteAttributeString("Quantity",
                            retPart.NestGeometry.Quantity.ToString(System.Globalization.CultureInfo.InvariantCulture
                                .NumberFormat));
                        writer.WriteEndElement();
                        break;
                    }
                }
            }
            // Closes UnplacedParts; the next call closes NestResult.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
     
        /// <summary>
        /// Loads the file twice: first as raw text, then through an XmlReader. Setting _problem and
        /// recording reference-point offsets happen only after the vendor routine has finished.
        /// </summary>
        private void ReadXML(string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // Ignoring whitespace and comments matters, because the import routines step with a
            // fixed number of Read calls and expect each step to land on markup.
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            NestProblem newProblem = new NestProblem();

            using (System.IO.TextReader stringReader = new System.IO.StreamReader(path))
            {
                _importedJob = stringReader.ReadToEnd();
            }

            using (XmlReader reader = XmlReader.Create(path, settings))
            {

                // Skips forward to the root element. Any other element names before it are
                // ignored. If the file has no such element, Read hits the end and nothing is
                // imported.
                while (!reader.Name.StartsWith("MyNestingData"))
                    if (!reader.Read())
                        break;
                // A missing or empty ID skips every import routine, so the problem stays empty and
                // the vendor stays NoVendor.
                string strVendorID = reader.GetAttribute("ID");

                // Reset on each read because the field is static; otherwise an earlier SheetCam
                // read would reverse the arcs of a later file.
                _arcOffsetModifier = 1;
                if (!string.IsNullOrEmpty(strVendorID))
                {
                    switch (strVendorID)
                    {
                        // SheetCam files go through their own routine, which reads fewer settings,
                        // and their arc offsets are negated.
                        case "SheetCam01":
                            _vendorID = strVendorID;
                            _arcOffsetModifier = -1;
                            SheetCamImport(ref newProblem, reader, true);
                            break;
                        // CadCam files store two extra root attributes and then use the default
                        // import.
                        case "CadCamTech01":
                            _vendorID = strVendorID;
                            CadCamImport(ref newProblem, reader, true);
                            break;
                        // Any other ID is recorded as it stands and imported with the default
                        // layout.
                        default:
                            _vendorID = strVendorID;
                            DefaultImport(ref newProblem, reader, true);
                            break;
                    }
                }
            }

            // An exception during the parse leaves _problem null.
            _problem = newProblem;

            // The angle is reset to 0 before the reference point is read, so each offset describes
            // unrotated geometry. A reference point of (12.5, -3) is stored as (-12.5, 3).
            foreach (ImportedGeometryInfo part in _problem.Parts)
            {
                part.LayeredGeometry.NestGeometry.Angle = 0;
                var offsetX =
                    0 - part.LayeredGeometry.NestGeometry.GetReferencePoint().X;
                var offsetY =
                    0 - part.LayeredGeometry.NestGeometry.GetReferencePoint().Y;
                _offsetToExternallySetRefPoints.Add(part.LayeredGeometry.NestGeometry.GeomID, new Point(offsetX, offsetY));
            }

            // Sheets go into the same offset dictionary as parts, under their own GeomIDs.
            foreach (ImportedGeometryInfo sheet in _problem.Sheets)
            {
                sheet.LayeredSheet.Sheet.Angle = 0;

                var offsetX =
                    0 - sheet.LayeredSheet.Sheet.GetReferencePoint().X;
                var offsetY =
                    0 - sheet.LayeredSheet.Sheet.GetReferencePoint().Y;
                _offsetToExternallySetRefPoints.Add(sheet.LayeredSheet.Sheet.GeomID, new Point(offsetX, offsetY));
            }

            _problem.UpdatePreviews(23);
        }

        /// <summary>
        /// Reads the default layout, starting with the reader on the root element: a settings
        /// element, an optional Metadata element, a run of Sheet elements, then a run of Cluster
        /// elements. Each fixed Read call assumes that layout, so one extra node shifts every later
        /// step. Only version "1.0" is imported; for any other Version the method returns with
        /// nothing read.
        /// </summary>
        private void DefaultImport(ref NestProblem temporaryNestProblem, XmlReader reader, bool bJoin)
        {
            string version = reader.GetAttribute("Version");
            if (String.IsNullOrEmpty(version))
                version = "1.0";

            if (version == "1.0")
            {
                // Steps from the root onto its first child, whose attributes hold the settings.
                reader.Read();
                string units = reader.GetAttribute("Units");
                string initialSpacing = reader.GetAttribute("InitialSpacing");
                string minSpacingValue = reader.GetAttribute("MinSpacing");
                string edgeSpacing = reader.GetAttribute("EdgeSpacing");
                string disableMirrorOption = reader.GetAttribute("DisableMirrorOption");
                string exitAfterBuy = reader.GetAttribute("ExitAfterBuy");
                string tilt = reader.GetAttribute("Tilt");
                string rotation = reader.GetAttribute("Rotation");
                string direction = reader.GetAttribute("NestingDirection");
                string expandNests = reader.GetAttribute("ExpandNests");
                string nestingMode = reader.GetAttribute("NestingMode");
                string nestRepeats = reader.GetAttribute("NestRepeats");

                string indentResultsXML = reader.GetAttribute("IndentResultsXML");

                // Boolean.Parse accepts only true or false, in any case, and throws on other text.
                // In contrast, DisableMirrorOption and ExitAfterBuy below fall back to false.
                if (reader.GetAttribute("OfferDXFSave") != null)
                    _offerDXFSave = Boolean.Parse(reader.GetAttribute("OfferDXFSave"));

                if (reader.GetAttribute("StartNesting") != null)
                    _startNesting = Boolean.Parse(reader.GetAttribute("StartNesting"));
                if (reader.GetAttribute("SuppressImportErrors") != null)
                    _suppressImportErrors = Boolean.Parse(reader.GetAttribute("SuppressImportErrors"));
                if (reader.GetAttribute("SaveXMLOnExit") != null)
                    _saveXMLOnExit = Boolean.Parse(reader.GetAttribute("SaveXMLOnExit"));
                // NumberStyles.Any also accepts signs, group separators and currency symbols, read
                // in invariant terms.
                if (reader.GetAttribute("NestingEfficiencyToReach") != null)
                    _nestingEfficiencyToReach = Double.Parse(reader.GetAttribute("NestingEfficiencyToReach"), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                // Parsed without a format provider, so the current culture applies.
                if (reader.GetAttribute("NestingTimeMaxSeconds") != null)
                    _nestingTimeMaxSeconds = int.Parse(reader.GetAttribute("NestingTimeMaxSeconds"));
                // A value that does not parse sets the field to 0 instead of keeping its previous
                // value.
                if (tilt != null)
                    Double.TryParse(tilt, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out _globalTilt);
                if (rotation != null)
                    Double.TryParse(rotation, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out _globalRotation);
                if (direction != null)
                    Double.TryParse(direction, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out _nestingDirection);

                if (reader.GetAttribute("SaveAllResults") != null)
                    _saveAllResults = Boolean.Parse(reader.GetAttribute("SaveAllResults"));
                if (expandNests != null)
                    _expandNests = Boolean.Parse(expandNests);
                if (indentResultsXML != null)
                    _indentResultsXML = Boolean.Parse(indentResultsXML);
                // Both parses also accept numeric text, so NestingMode="2" selects
                // SinglePartFillSheetWith180.
                Enum.TryParse(nestingMode, out _nestingMode);
                Enum.TryParse(nestRepeats, out _nestRepeats);
           
                reader.Read();

                // Metadata is optional. ReadInnerXml leaves the reader on the node after the
                // element's end tag.
                if (reader.Name == "Metadata")
                {
                    _extMetadata = reader.ReadInnerXml();
                }

                // Moves one more node forward so the sheet loop starts on the first element it
                // should test.
                reader.Read();
                // A missing spacing keeps the default of 1. The same holds for the minimum
                // spacing.
                _initialSpacing = 1;
                // Unparseable text gives 0 rather than the default of 1, for example
                // InitialSpacing="abc".
                if (initialSpacing != null)
                    Double.TryParse(initialSpacing, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out _initialSpacing);
                _units = units;
                _minSpacingValue = 1;
                if (minSpacingValue != null)
                    Double.TryParse(minSpacingValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out _minSpacingValue);
                // InitialSpacing="2.5" with no EdgeSpacing gives an edge spacing of 2.5.
                _initialEdgeSpacing = _initialSpacing;
                if (edgeSpacing != null)
                    Double.TryParse(edgeSpacing, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out _initialEdgeSpacing);
                _bDisableMirrorOption = false;
                // A missing or unparseable value leaves false.
                Boolean.TryParse(disableMirrorOption, out _bDisableMirrorOption);
                _bExitAfterBuy = false;
                Boolean.TryParse(exitAfterBuy, out _bExitAfterBuy);


                List<ManagedGeometry> sheets = new List<ManagedGeometry>();
                int sheetCount = 0;
                // MoveToContent stops on an end tag, which ends the sheet section. Elements with
                // other names are passed over one node at a time, so their children are also
                // tested as possible sheets.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.Name == "Sheet")
                    {
                        string name = reader.GetAttribute("Name");
                        string quantity = reader.GetAttribute("Quantity");
                        string x = reader.GetAttribute("X");
                        string y = reader.GetAttribute("Y");
                        // Priority is optional, unlike Quantity, X and Y, which int.Parse and
                        // double.Parse require.
                        string priority = reader.GetAttribute("Priority");
                        reader.Read();
                        List<ManagedGeometry> importedGeom = new List<ManagedGeometry>();
                        bool bSheetAdded = true;
                        while (reader.MoveToContent() == XmlNodeType.Element)
                        {
                            // The Read moves onto the first segment inside External, and
                            // MakeGeometry consumes the segments up to the closing tag.
                            if (reader.Name == "External")
                            {
                                reader.Read();
                                // Import error messages name the sheet, marked as External or
                                // Internal.
                                var geom = MakeGeometry(reader, name + "(External)", bJoin);
                                if (geom != null)
                                    importedGeom.Add(geom);
                                else
                                    bSheetAdded = false;
                            }
                            else if (reader.Name == "Internal")
                            {
                                reader.Read();
                                var geom = MakeGeometry(reader, name + "(Internal)", bJoin);
                                if (geom != null)
                                    importedGeom.Add(geom);
                            }
                            // Moves past the closing tag where MakeGeometry left the reader.
                            reader.Read();
                        }

                        // A sheet is kept only when every External produced geometry and at least
                        // one piece exists. One External with two Internals becomes a shape with
                        // three members.
                        if (bSheetAdded && importedGeom.Count > 0)
                        {
                            if (importedGeom.Count == 1)
                                sheets.Add(importedGeom[0]);
                            else
                            {
                                ManagedShape shape = new ManagedShape();
                                foreach (ManagedGeometry geom in importedGeom)
                                    shape.AddMember(geom);
                                sheets.Add(shape);
                            }

                            ImportedGeometryInfo info = new ImportedGeometryInfo();
                            info.LayeredSheet = new LayeredSheet(sheets[sheets.Count - 1]);
                            // A fresh ID per sheet keys both _extSheetRefs and the offset
                            // dictionary.
                            info.LayeredSheet.Sheet.GeomID = GeomIDFactory.GetNextGeomID();
                            info.LayeredSheet.Sheet.Quantity = int.Parse(quantity,
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                            if (!string.IsNullOrEmpty(priority))
                                info.LayeredSheet.Sheet.Priority = int.Parse(priority,
                                    System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                            info._bSheet = true;
                            info.Name = info.LayeredSheet.Sheet.Name = name;
                            info.LayeredSheet.Sheet.Filled = false;
                            var xdouble = double.Parse(x, 
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            var ydouble = double.Parse(y, 
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            // The file's own coordinates for the sheet; WriteResult subtracts them
                            // from the part positions.
                            info.LayeredSheet.ExtRefPoint = new Point(xdouble, ydouble);
                        
                            var extRef = new ExternalRef(name, info.LayeredSheet.Sheet.GeomID, xdouble, ydouble);
                            _extSheetRefs.Add(info.LayeredSheet.Sheet.GeomID, extRef);
                            temporaryNestProblem.Sheets.Add(info);
                            sheetCount++;
                        }
                    }
					// Moves past the closing Sheet tag, or one node into any element that is not a
					// sheet.
					reader.Read();
                }

                // These two steps leave the sheet section and enter the part section, again
                // assuming the layout described above.
                reader.Read();
                reader.Read();

                List<ManagedGeometry> parts = new List<ManagedGeometry>();
                int partCount = 0;

                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    // Each Cluster becomes one nestable part, built from its Part children and any
                    // loose lines.
                    if (reader.Name == "Cluster")
                    {
                        string name = reader.GetAttribute("Name");
                        string x = reader.GetAttribute("X");
                        string y = reader.GetAttribute("Y");
                        string angle = reader.GetAttribute("Angle");
                        string angleSetting = reader.GetAttribute("AngleSetting");
                        string canMirror = reader.GetAttribute("CanMirror");
                        string quantity = reader.GetAttribute("Quantity");
                        string clusterTilt = reader.GetAttribute("Tilt");
                        string priority = reader.GetAttribute("Priority");

                        // Cluster values in radians, taken from the global settings unless the
                        // cluster gives its own Angle or Tilt.
                        double rotationRadians = _globalRotation;
                        double tiltRadians = _globalTilt;
                        if (angle != null)
                            Double.TryParse(angle, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out rotationRadians);
                        if (clusterTilt != null)
                            Double.TryParse(clusterTilt,  System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out tiltRadians);
                        
                        reader.Read();

                        List<ManagedGeometry> importedGeom = new List<ManagedGeometry>();
                        List<ManagedGeometry> lines = new List<ManagedGeometry>();

                        while (reader.MoveToContent() == XmlNodeType.Element)
                        {
                            if (reader.Name == "Part")
                            {
                                string partName = reader.GetAttribute("Name");
                                reader.Read();
                                List<ManagedGeometry> subPart = new List<ManagedGeometry>();
                                bool bPartAdded = true;
                                while (reader.MoveToContent() == XmlNodeType.Element)
                                {
                                    if (reader.Name == "External")
                                    {
                                        reader.Read();
                                        // Error messages use the cluster's name, not the Part's.
                                        var geom = MakeGeometry(reader, name + "(External)", bJoin);
                                        if (geom != null)
                                            subPart.Add(geom);
                                        else
                                            bPartAdded = false;
                                    }
                                    else if (reader.Name == "Internal")
                                    {
                                        reader.Read();
                                        var geom = MakeGeometry(reader, name + "(Internal)", bJoin);
                                        if (geom != null)
                                            subPart.Add(geom);
                                    }
                                    else if (reader.Name == "Line")
                                    {
                                        // ReadLine reads only attributes; the Read at the end of
                                        // the loop moves past the element.
                                        ManagedLine line = ReadLine(reader);
                                        line.LineColour = ColourScheme.ColourScheme.GSPartOutline;
                                        lines.Add(line);
                                    }
                                    else if (reader.Name == "Arc")
                                    {
                                        ManagedArc arc = ReadArc(reader);
                                        arc.LineColour = ColourScheme.ColourScheme.GSPartOutline;
                                        lines.Add(arc);
                                    }
                                    reader.Read();
                                }
                                // A Part whose External failed is dropped, but the cluster's other
                                // Parts still count.
                                if (bPartAdded)
                                {
                                    if (subPart.Count > 0)
                                    {
                                        if (subPart.Count == 1)
                                            importedGeom.Add(subPart[0]);
                                        else
                                        {

                                            ManagedShape shape = new ManagedShape();
                                            foreach (ManagedGeometry geom in subPart)
                                                shape.AddMember(geom);
                                            importedGeom.Add(shape);
                                        }
                                    }
                                }
                            }
                            reader.Read();
                        }

                        // Loose lines alone do not make a part; at least one Part must have given
                        // geometry.
                        if (importedGeom.Count > 0)
                        {
                            // Appending the lines makes the count exceed one whenever lines exist,
                            // so such clusters always become a group.
                            importedGeom.AddRange(lines);
                            if (importedGeom.Count == 1)
                                parts.Add(importedGeom[0]);
                            else
                            {
                                ManagedGroup group = ManagedGeometricAlgorithms.CreateManagedGroup(importedGeom);
                                parts.Add(group);
                            }
                            ImportedGeometryInfo info = new ImportedGeometryInfo();
                            info.LayeredGeometry = new LayeredGeometry(parts[parts.Count - 1]);
                            info.LayeredGeometry.NestGeometry.GeomID = GeomIDFactory.GetNextGeomID();
                            info.LayeredGeometry.NestGeometry.Quantity = int.Parse(quantity,
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            // CanMirror is required, because Boolean.Parse throws when the
                            // attribute is missing.
                            info.LayeredGeometry.NestGeometry.Mirror = Boolean.Parse(canMirror);
                            // Radians become whole degrees: Angle="1.5708" gives 90.
                            info.LayeredGeometry.NestGeometry.AvailableAngles = Math.Round(360 * (rotationRadians / (2 * Math.PI)));
                            // Tilt="0.7854" gives 45 degrees.
                            info.LayeredGeometry.NestGeometry.TiltAngle = Math.Round(360 * (tiltRadians / (2 * Math.PI)));


                            if (priority != null)
                                info.LayeredGeometry.NestGeometry.Priority = int.Parse(priority,
                                    System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                            info.Name = info.LayeredGeometry.NestGeometry.Name = name;
                            
                            var xdouble = double.Parse(x, 
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            var ydouble = double.Parse(y, 
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            info.LayeredGeometry.ExtRefPoint = new Point(xdouble, ydouble);

                            // The match is exact and case-sensitive; any other value leaves
                            // FixedAngle as the geometry already had it.
                            if (angleSetting == "Absolute")
                            {
                                info.LayeredGeometry.NestGeometry.FixedAngle = true;
                            }
                            
                            // The external reference keeps the cluster name and the file's X and Y
                            // for this GeomID.
                            var extRef = new ExternalRef(name, info.LayeredGeometry.NestGeometry.GeomID, xdouble, ydouble);
                            _extPartRefs.Add(info.LayeredGeometry.NestGeometry.GeomID, extRef);
                            temporaryNestProblem.Parts.Add(info);
                            partCount++;
                        }
                    }
                    reader.Read();
                }
            }
        }


        /// <summary>
        /// Stores SecurityKey and Name under V_SecurityKey and VName when they are non-empty, then
        /// hands the same reader position to DefaultImport, which reads Version again. A version
        /// other than "1.0" imports nothing.
        /// </summary>
        private void CadCamImport(ref NestProblem temporaryNestProblem, XmlReader reader, bool bJoin)
        {
            string version = reader.GetAttribute("Version");
            if (String.IsNullOrEmpty(version))
                version = "1.0";

            if (version == "1.0")
            {
                string securityKey = reader.GetAttribute("SecurityKey");
                if (!String.IsNullOrEmpty(securityKey))
                    _vendorParams.Add("V_SecurityKey", securityKey);

                string vname = reader.GetAttribute("Name");
                if (!String.IsNullOrEmpty(vname))
                    _vendorParams.Add("VName", vname);

                DefaultImport(ref temporaryNestProblem, reader, bJoin);
            }
        }

        /// <summary>
        /// Follows the same node-stepping path as DefaultImport but reads only the spacing, units,
        /// mirror and exit settings; every other setting keeps its field default. Sheets and
        /// clusters here take no Priority or Tilt, and a cluster's Angle is required.
        /// </summary>
        private void SheetCamImport(ref NestProblem temporaryNestProblem, XmlReader reader, bool bJoin)
        {
            string version = reader.GetAttribute("Version");
            if (String.IsNullOrEmpty(version))
                version = "1.0";

            if (version == "1.0")
            {
                reader.Read();
                string units = reader.GetAttribute("Units");
                string initialSpacing = reader.GetAttribute("InitialSpacing");
                string minSpacingValue = reader.GetAttribute("MinSpacing");
                string edgeSpacing = reader.GetAttribute("EdgeSpacing");
                string disableMirrorOption = reader.GetAttribute("DisableMirrorOption");
                string exitAfterBuy = reader.GetAttribute("ExitAfterBuy");

                // From here on the same fixed steps as DefaultImport apply.
                reader.Read();

                if(reader.Name == "Metadata")
                {
                    _extMetadata = reader.ReadInnerXml();
                }

                reader.Read();
                _initialSpacing = 1;
                if (initialSpacing != null)
                    Double.TryParse(initialSpacing, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out _initialSpacing);
                _units = units;
                _minSpacingValue = 1;
                if (minSpacingValue != null)
                    Double.TryParse(minSpacingValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out _minSpacingValue);
                _initialEdgeSpacing = _initialSpacing;
                if (edgeSpacing != null)
                    Double.TryParse(edgeSpacing, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out _initialEdgeSpacing);
                _bDisableMirrorOption = false;
                Boolean.TryParse(disableMirrorOption, out _bDisableMirrorOption);
                _bExitAfterBuy = false;
                Boolean.TryParse(exitAfterBuy, out _bExitAfterBuy);


                List<ManagedGeometry> sheets = new List<ManagedGeometry>();
                int sheetCount = 0;
                // Stops at the end tag that closes the sheet section, as in DefaultImport.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.Name == "Sheet")
                    {
                        string name = reader.GetAttribute("Name");
                        string quantity = reader.GetAttribute("Quantity");
                        string x = reader.GetAttribute("X");
                        string y = reader.GetAttribute("Y");
                        reader.Read();
                        List<ManagedGeometry> importedGeom = new List<ManagedGeometry>();
                        bool bSheetAdded = true;
                        while (reader.MoveToContent() == XmlNodeType.Element)
                        {
                            if (reader.Name == "External")
                            {
                                reader.Read();
                                var geom = MakeGeometry(reader, name + "(External)", bJoin);
                                if (geom != null)
                                    importedGeom.Add(geom);
                                else
                                    bSheetAdded = false;
                            }
                            else if (reader.Name == "Internal")
                            {
                                reader.Read();
                                var geom = MakeGeometry(reader, name + "(Internal)", bJoin);
                                if (geom != null)
                                    importedGeom.Add(geom);
                            }
                            reader.Read();
                        }

                        // The rules for keeping a sheet match DefaultImport: every External must
                        // succeed and at least one piece must exist.
                        if (bSheetAdded && importedGeom.Count > 0)
                        {
                            if (importedGeom.Count == 1)
                                sheets.Add(importedGeom[0]);
                            else
                            {
                                ManagedShape shape = new ManagedShape();
                                foreach (ManagedGeometry geom in importedGeom)
                                    shape.AddMember(geom);
                                sheets.Add(shape);
                            }

                            ImportedGeometryInfo info = new ImportedGeometryInfo();
                            info.LayeredSheet = new LayeredSheet(sheets[sheets.Count - 1]);
                            info.LayeredSheet.Sheet.GeomID = GeomIDFactory.GetNextGeomID();
                            info.LayeredSheet.Sheet.Quantity = int.Parse(quantity,
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                            info._bSheet = true;
                            info.Name = info.LayeredSheet.Sheet.Name = name;
                            info.LayeredSheet.Sheet.Filled = false;
                            var xdouble = double.Parse(x, 
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            var ydouble = double.Parse(y, 
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            info.LayeredSheet.ExtRefPoint = new Point(xdouble, ydouble);
                        
                            var extRef = new ExternalRef(name, info.LayeredSheet.Sheet.GeomID, xdouble, ydouble);
                            _extSheetRefs.Add(info.LayeredSheet.Sheet.GeomID, extRef);
                            temporaryNestProblem.Sheets.Add(info);
                            sheetCount++;
                        }
                    }
					reader.Read();
                }

                // These two steps leave the sheet section and enter the cluster section.
                reader.Read();
                reader.Read();

                List<ManagedGeometry> parts = new List<ManagedGeometry>();
                int partCount = 0;

                // Clusters are read as in DefaultImport, with no Tilt or Priority.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.Name == "Cluster")
                    {
                        string name = reader.GetAttribute("Name");
                        string x = reader.GetAttribute("X");
                        string y = reader.GetAttribute("Y");
                        string angle = reader.GetAttribute("Angle");
                        string angleSetting = reader.GetAttribute("AngleSetting");
                        string canMirror = reader.GetAttribute("CanMirror");
                        string quantity = reader.GetAttribute("Quantity");
                        reader.Read();

                        List<ManagedGeometry> importedGeom = new List<ManagedGeometry>();
						
						List<ManagedGeometry> lines = new List<ManagedGeometry>();

                        while (reader.MoveToContent() == XmlNodeType.Element)
                        {
                            if (reader.Name == "Part")
                            {
								string partName = reader.GetAttribute("Name");
                                reader.Read();
                                List<ManagedGeometry> subPart = new List<ManagedGeometry>();
                                bool bPartAdded = true;
                                while (reader.MoveToContent() == XmlNodeType.Element)
                                {
                                    if (reader.Name == "External")
                                    {
                                        reader.Read();
                                        var geom = MakeGeometry(reader, name + "(External)", bJoin);
                                        if (geom != null)
                                            subPart.Add(geom);
                                        else
                                            bPartAdded = false;
                                    }
                                    else if (reader.Name == "Internal")
                                    {
                                        reader.Read();
                                        var geom = MakeGeometry(reader, name + "(Internal)", bJoin);
                                        if (geom != null)
                                            subPart.Add(geom);
                                    }
									else if(reader.Name == "Line")
									{
                                        ManagedLine line = ReadLine(reader);
                                        line.LineColour = ColourScheme.ColourScheme.GSPartOutline;
                                        lines.Add(line);
									}
									else if(reader.Name == "Arc")
									{
                                        ManagedArc arc = ReadArc(reader);
                                        arc.LineColour = ColourScheme.ColourScheme.GSPartOutline;
                                        lines.Add(arc);
									}
                                    reader.Read();
                                }
                                if (bPartAdded)
                                {
                                    if (subPart.Count > 0)
                                    {
                                        if (subPart.Count == 1)
                                            importedGeom.Add(subPart[0]);
                                        else
                                        {

                                            ManagedShape shape = new ManagedShape();
                                            foreach (ManagedGeometry geom in subPart)
                                                shape.AddMember(geom);
                                            importedGeom.Add(shape);
                                        }
                                    }
                                }
                            }
                            reader.Read();
                        }

                        if (importedGeom.Count > 0)
                        {
							importedGeom.AddRange(lines);
                            if (importedGeom.Count == 1)
                                parts.Add(importedGeom[0]);
                            else
                            {
                                ManagedGroup group = ManagedGeometricAlgorithms.CreateManagedGroup(importedGeom);
                                parts.Add(group);
                            }
                            ImportedGeometryInfo info = new ImportedGeometryInfo();
                            info.LayeredGeometry = new LayeredGeometry(parts[parts.Count - 1]);
                            info.LayeredGeometry.NestGeometry.GeomID = GeomIDFactory.GetNextGeomID();
                            info.LayeredGeometry.NestGeometry.Quantity = int.Parse(quantity,
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            info.LayeredGeometry.NestGeometry.Mirror = Boolean.Parse(canMirror);
                            // Angle is required here: a missing attribute makes double.Parse throw
                            // instead of falling back to a global rotation.
                            info.LayeredGeometry.NestGeometry.AvailableAngles = Math.Round(360 * (double.Parse(angle,
                                                                                              System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / (2 * Math.PI)));
                            info.Name = info.LayeredGeometry.NestGeometry.Name = name;
                            var xdouble = double.Parse(x, 
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            var ydouble = double.Parse(y, 
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            info.LayeredGeometry.ExtRefPoint = new Point(xdouble, ydouble);

                            // Only the exact value "Absolute" fixes the angle.
                            if (angleSetting == "Absolute")
                            {
                                info.LayeredGeometry.NestGeometry.FixedAngle = true;
                            }
                           
                            
                            var extRef = new ExternalRef(name, info.LayeredGeometry.NestGeometry.GeomID, xdouble, ydouble);
                            _extPartRefs.Add(info.LayeredGeometry.NestGeometry.GeomID, extRef);
                            temporaryNestProblem.Parts.Add(info);
                            partCount++;
                        }
                    }
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Collects the Line and Arc elements up to the enclosing end tag and skips any other
        /// element. Without joining it returns a group of the raw segments, even when there are
        /// none. With joining, fewer than two segments give null, which makes the caller drop a
        /// sheet or Part when the null comes from its External. Otherwise the segments must close
        /// into exactly one region.
        /// </summary>
        private ManagedGeometry MakeGeometry(XmlReader reader, string name, bool bJoin)
        {
            List<ManagedGeometry> geom = new List<ManagedGeometry>();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.Name == "Line")
                {
                    ManagedLine line = ReadLine(reader);
                    geom.Add(line);
                }
                else if (reader.Name == "Arc")
                {
                    ManagedArc arc = ReadArc(reader);
                    geom.Add(arc);
                }
                reader.Read();
            }
            if(!bJoin)
                return ManagedGeometricAlgorithms.CreateManagedGroup(geom);
           
            if (geom.Count <= 1) 
                return null;
            
            // The segments go into a scratch scene unfilled, so FindParts can clean and join them.
            CadScene cleanScene = new CadScene();
            foreach (var g in geom)
            {
                g.Filled = false;
                cleanScene.AddLayerGeometry("geom", g, true);
            }
            
            var part = FindParts(cleanScene);

            // Runs backwards so RemoveAt does not skip the next entry; regions with area below
            // 0.0001 are treated as noise.
            for (var i = part.Count - 1; i > -1; i--)
            {
                if (part[i].NestGeometry.Area < 0.0001)
                    part.RemoveAt(i);
            }

            // When there is not exactly one region, the message box blocks until closed unless
            // errors are suppressed. The raw segments are still returned as a group, so the item
            // is imported unjoined.
            if (part.Count != 1)
            {
                if (!_suppressImportErrors)
                    System.Windows.Forms.MessageBox.Show("Part Import Error - Name:" + name);
                return ManagedGeometricAlgorithms.CreateManagedGroup(geom);
            }
            return part[0].NestGeometry;
        }

        /// <summary>
        /// Cleans the scene's geometry at rising tolerances and keeps the result with the fewest
        /// leftover shapes. Ties go to the larger total area, and a pass with no leftovers ends the
        /// search. Each closed result is filled, coloured white, added to the scene and returned
        /// wrapped. For example, tolerance 0 leaving three loose shapes loses to a later pass
        /// leaving none.
        /// </summary>
        private List<LayeredGeometry> FindParts(CadScene scene)
        {
            scene.NonLayeredGeometry.Clear();

            List<LayeredGeometry> revParts = new List<LayeredGeometry>();
            List<ManagedGeometry> layerGeom = scene.GetAllLayerGeometry();

            // The index steps back after each removal so the entry that moves into place is
            // checked too.
            for (var i = 0; i < layerGeom.Count; i++)
            {
                if (layerGeom[i] is ManagedText)
                {
                    layerGeom.RemoveAt(i);
                    i--;
                }
            }

            var currentTol = 0.0;
            double maxArea = 0;
            // The large starting count makes the first pass always win.
            var bestCount = 100000000;
            var bestGeom = new List<ManagedGeometry>();
            // Tolerances start at 0 and rise by 0.1/3 per pass, never above 0.1.
            for (double tol = 0.1; currentTol <= tol; currentTol += tol / 3.0)
            {
                List<ManagedGeometry> cleaned = new List<ManagedGeometry>(), shapes = new List<ManagedGeometry>();
                GeometryCleaner.CleanGeometry(layerGeom, ref cleaned, ref shapes, currentTol);
                double currentArea = 0;
                foreach (var cl in cleaned) currentArea += cl.Area;
                if (shapes.Count < bestCount)
                {
                    maxArea = currentArea;
                    bestCount = shapes.Count;
                    bestGeom.Clear();
                    bestGeom.AddRange(cleaned);
                    if (shapes.Count == 0) break;
                }
                else if (shapes.Count <= bestCount && currentArea > maxArea)
                {
                    // same count, more area
                    maxArea = currentArea;
                    bestCount = shapes.Count;
                    bestGeom.Clear();
                    bestGeom.AddRange(cleaned);
                }
            }

            foreach (var geom in bestGeom)
            {
                // Open entities are left out, so only closed outlines become parts.
                if (geom.GetACDName() == "Line" || geom.GetACDName() == "Arc" || geom.GetACDName() == "Spline")
                    continue;
                geom.Filled = true;
                geom.LineColour = System.Drawing.Color.White;
                scene.AddGeometry(geom);
                revParts.Add(new LayeredGeometry(geom));
            }
            return revParts;
        }

        /// <summary>
        /// Builds an arc from its start point, centre and a signed sweep in radians, scaled by
        /// _arcOffsetModifier. The radius is the distance from start to centre, and the start angle
        /// is normalised to 0 to 2π. The final flag is true for a positive sweep. Start (10,0),
        /// centre (0,0) and Offset π/2 give radius 10 and an end near (0,10); under the SheetCam
        /// modifier the end is near (0,-10) and the flag is false.
        /// </summary>
        private static ManagedArc ReadArc(XmlReader reader)
        {
            string x1 = reader.GetAttribute("X1");
            string y1 = reader.GetAttribute("Y1");
            string cx = reader.GetAttribute("CX");
            string cy = reader.GetAttribute("CY");
            string offsetAngle = reader.GetAttribute("Offset");

            double x1double = double.Parse(x1, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double y1double = double.Parse(y1, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double cxDouble = double.Parse(cx, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double cyDouble = double.Parse(cy, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double offsetRad = _arcOffsetModifier * double.Parse(offsetAngle, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

            double diffX = x1double - cxDouble;
            double diffY = y1double - cyDouble;
            double rad = Math.Sqrt(diffX * diffX + diffY * diffY);
            
            double startAngle = Math.Atan2(diffY, diffX);
            if (startAngle < 0)
                startAngle += (2 * Math.PI);

            // A zero sweep becomes a tiny positive one, so the end point differs from the start
            // and the flag is true.
            if (offsetRad == 0)
                offsetRad = 0.00000000001;

            // Only values above 2π are wrapped. A negative result stays negative, which Cos and
            // Sin still handle.
            double endAngle = startAngle + offsetRad;
            if (endAngle > 2 * Math.PI)
                endAngle -= (2 * Math.PI);

            double x2double = cxDouble + rad * Math.Cos(endAngle);
            double y2double = cyDouble + rad * Math.Sin(endAngle);
            return new ManagedArc(x1double, y1double, x2double, y2double, cxDouble, cyDouble, rad, (offsetRad > 0));
        }

        /// <summary>
        /// All four coordinates are required; a missing one makes double.Parse throw.
        /// </summary>
        private static ManagedLine ReadLine(XmlReader reader)
        {
            string x1 = reader.GetAttribute("X1");
            string y1 = reader.GetAttribute("Y1");
            string x2 = reader.GetAttribute("X2");
            string y2 = reader.GetAttribute("Y2");
            
            double x1double = double.Parse(x1, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double y1double = double.Parse(y1, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double x2double = double.Parse(x2, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double y2double = double.Parse(y2, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            return new ManagedLine(x1double, y1double, x2double, y2double);
        }

        public int ReturnCode
        {
            get { return _returnCode;  }
        }
        
        public string VendorID
        {
            get { return _vendorID; }
        }

        public NestProblem Problem
        {
            get { return _problem; }
        }

        public double Spacing
        {
            get { return _initialSpacing; }
        }

        /// <summary>
        /// Never larger than the initial spacing: MinSpacing 3 with InitialSpacing 2 gives 2.
        /// </summary>
        public double MinSpacingAllowed
        {
            get { return Math.Min(_minSpacingValue, _initialSpacing); }
        }

        public double SheetEdgeSpacing
        {
            get { return _initialEdgeSpacing; }
        }

        public string Units
        {
            get { return _units; }
        }

        public bool DisableMirrorOption
        {
            get { return _bDisableMirrorOption; }
        }

        public bool ExitAfterBuy
        {
            get { return _bExitAfterBuy; }
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by a caller show up in later exports.
        /// </summary>
        public Dictionary<int, ExternalRef> ExtSheetRefs
        {
            get { return _extSheetRefs; }
        }

        public Dictionary<int, ExternalRef> ExtPartRefs
        {
            get { return _extPartRefs; }
        }

        public bool OfferDXFSave
        {
            get { return _offerDXFSave; }
        }

        public bool StartNesting
        {
            get { return _startNesting; }
        }

        public bool SuppressImportErrors
        {
            get { return _suppressImportErrors; }
        }

        public bool SaveXMLOnExit
        {
            get { return _saveXMLOnExit; }
        }

        public double NestingEfficiencyToReach
        {
            get { return _nestingEfficiencyToReach; }
        }

        /// <summary>
        /// -1 when the file gave no limit.
        /// </summary>
        public int NestingTimeMaxSeconds
        {
            get { return _nestingTimeMaxSeconds; }
        }

        /// <summary>
        /// Converts the stored radians to rounded degrees: 0.5236 gives 30.
        /// </summary>
        public double GlobalRotationDegrees
        {
            get { return Math.Round(360 * (_globalRotation / (2 * Math.PI))); }
        }

        public double GlobalTiltDegrees
        {
            get { return Math.Round(360 * (_globalTilt / (2 * Math.PI))); }
        }

        /// <summary>
        /// Returned exactly as read, unlike rotation and tilt, which are converted to degrees.
        /// </summary>
        public double NestingDirection
        {
            get { return _nestingDirection; }
        }

        public bool SaveAllResults
        {
            get { return _saveAllResults; }
        }

        public NestingModeChoice NestingMode
        {
            get { return _nestingMode; }
        }

        public NestRepeats NestRepeatsPreference
        {
            get { return _nestRepeats; }
        }
    }
}
