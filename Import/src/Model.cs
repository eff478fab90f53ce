/*
 * Holds imported drawing geometry and turns it into the parts used after import. A Model keeps
 * typed lists of items plus child Models as blocks. Translate, Rotate and Scale walk every list
 * and recurse into the blocks. The cut and attach queries copy matching item references into new
 * flat Models, which CategorisedModel wraps. Part groups one external ClosedLoop, internal loops
 * and attached items, writes and reads them as nested XML, and posts change notices through
 * ImportController.UIContext. PartsModel holds the parts. Point, OpenLoop and Polygon are the item
 * types: the two paths pass each transform to their primitives and then to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace Import
{
    // A model containing lines, circles, arcs, points and texts
    public class Model
    {

        /// <summary>
        /// Null for a root model; AddUnknown follows this chain upwards to find the model that
        /// collects unknown strings.
        /// </summary>
        public Model _parent;
        public 		List<Point>		_points = new List<Point>();
		public 		List<Text>		_texts = new List<Text>();
        /// <summary>
        /// Lines and arcs share one list because both are Primitives; splines and ellipses have
        /// their own lists.
        /// </summary>
        public      List<Primitive> _linesAndArcs = new List<Primitive>();
        public      List<Spline>    _splines = new List<Spline>();
        public      List<Ellipse>   _ellipses = new List<Ellipse>();
        public      List<OpenLoop>  _paths = new List<OpenLoop>();
        public 		List<ClosedLoop> _loops = new List<ClosedLoop>();
        public      List<Shape>     _shapes = new List<Shape>();
        /// <summary>
        /// Nested models; every transform recurses into them, and the cut and attach queries
        /// flatten them into their output when asked to.
        /// </summary>
        public      List<Model>     _blocks = new List<Model>();
        /// <summary>
        /// Only filled through AddUnknown, which adds to the root of the _parent chain and skips
        /// duplicates.
        /// </summary>
        public      List<string>    _unknown = new List<string>();
        public      List<LayerColorItem> _layerColourItems = new List<LayerColorItem>();
        /// <summary>
        /// Copied into CategorisedModel._blockName by GetCategorisedBlockModels.
        /// </summary>
        public      string          _name = "";

		/// <summary>
		/// Leaving parent null makes this model a root, so AddUnknown stores its strings here.
		/// </summary>
		public		Model(Model parent=null)
		{
            _parent = parent;
		}

        /// <summary>
        /// Each typed list is offset first, then every block moves by the same amount, so block
        /// contents stay in place relative to the model.
        /// </summary>
        public void Translate(double xTrans, double yTrans, double zTrans)
        {
            Translate(xTrans, yTrans, zTrans, _points);
            Translate(xTrans, yTrans, zTrans, _texts);
            Translate(xTrans, yTrans, zTrans, _linesAndArcs);
            Translate(xTrans, yTrans, zTrans, _splines);
            Translate(xTrans, yTrans, zTrans, _ellipses);
            Translate(xTrans, yTrans, zTrans, _paths);
            Translate(xTrans, yTrans, zTrans, _loops);
            Translate(xTrans, yTrans, zTrans, _shapes);

            foreach (Model model in _blocks)
            {
                model.Translate(xTrans, yTrans, zTrans);
            }
        }
        /// <summary>
        /// IEnumerable&lt;T&gt; is covariant, so this one helper accepts List&lt;Point&gt;,
        /// List&lt;Text&gt; and the other typed lists.
        /// </summary>
        private static void Translate(double xTrans, double yTrans, double zTrans, IEnumerable<ImportedItem> list)
        {
            foreach (ImportedItem shape in list)
            {
                shape.Translate(xTrans, yTrans, zTrans);
            }
        }

        /// <summary>
        /// One Rotation object is built here and shared by all items of this model; each block
        /// builds its own from the same three arguments.
        /// </summary>
        public void Rotate(double aboutX, double aboutY, double angle)
        {
            Rotation rotation = new Rotation(aboutX, aboutY, angle);
            Rotate(rotation, _points);
            Rotate(rotation, _texts);
            Rotate(rotation, _linesAndArcs);
            Rotate(rotation, _splines);
            Rotate(rotation, _ellipses);
            Rotate(rotation, _paths);
            Rotate(rotation, _loops);
            Rotate(rotation, _shapes);

            foreach (Model model in _blocks)
            {
                model.Rotate(aboutX, aboutY, angle);
            }
        }
        private static void Rotate(Rotation rotation, IEnumerable<ImportedItem> list)
        {
            foreach (ImportedItem shape in list)
            {
                shape.Rotate(rotation);
            }
        }
        /// <summary>
        /// Items receive the bare factor with no centre argument, and blocks are scaled by the same
        /// factor recursively.
        /// </summary>
        public void Scale(double scale)
        {
            Scale(scale, _points);
            Scale(scale, _texts);
            Scale(scale, _linesAndArcs);
            Scale(scale, _splines);
            Scale(scale, _ellipses);
            Scale(scale, _paths);
            Scale(scale, _loops);
            Scale(scale, _shapes);

            foreach (Model model in _blocks)
            {
                model.Scale(scale);
            }
        }

        private static void Scale(double scale, IEnumerable<ImportedItem> list)
        {
            foreach (ImportedItem shape in list)
            {
                shape.Scale(scale);
            }
        }
        /// <summary>
        /// Climbs to the topmost model so that strings from blocks at any depth end up in one list;
        /// for example "X" added twice from a block two levels down appears once in the root's
        /// _unknown.
        /// </summary>
        public void AddUnknown(string unknownStr)
        {
            Model thisOrParentModel = this;
            while (thisOrParentModel._parent != null)
                thisOrParentModel = thisOrParentModel._parent;

            if (!thisOrParentModel._unknown.Contains(unknownStr))
            {
                thisOrParentModel._unknown.Add(unknownStr);
            }
        }

        /// <summary>
        /// The result is a new root model with no name and no blocks; its lists hold the same item
        /// objects as the source, not copies, so moving them moves the source geometry too.
        /// </summary>
        internal Model GetCutGeometry(LayerColorSettings layerColorSettings, bool bIncludeBlocks)
        {
            Model cutGeometry = new Model();
            GetCutGeometry(this, cutGeometry, layerColorSettings, bIncludeBlocks);
            return cutGeometry;
        }

        /// <summary>
        /// Works on inputModel and outputModel rather than this, which lets
        /// GetCategorisedBlockModels run it on a block. With bIncludeBlocks set, items from nested
        /// blocks at every depth are added to the same flat output.
        /// </summary>
        private void GetCutGeometry(Model inputModel, Model outputModel, LayerColorSettings layerColorSettings, bool bIncludeBlocks)
        {
            foreach (LayerColorItem layer in layerColorSettings.LayerColorItems)
            {
                if (layer.LayerAssignment == LayerColorItem.LayerType.Cut)
                {
                    GetForLayerColor(inputModel, outputModel, layer);
                }
            }
            if (bIncludeBlocks)
            {
                foreach (Model innerModel in inputModel._blocks)
                {
                    GetCutGeometry(innerModel, outputModel, layerColorSettings, bIncludeBlocks);
                }
            }
        }

        /// <summary>
        /// Same as GetCutGeometry but for entries assigned to Attach; the local variable name is
        /// reused from that method.
        /// </summary>
        internal Model GetAttachGeometry(LayerColorSettings layerColorSettings, bool bIncludeBlocks)
        {
            Model cutGeometry = new Model();
            GetAttachGeometry(this, cutGeometry, layerColorSettings, bIncludeBlocks);
            return cutGeometry;
        }

        /// <summary>
        /// Mirrors the cut walk above. Only LayerAssignment decides which settings entries are
        /// used, so an entry of any other type contributes to neither result.
        /// </summary>
        private void GetAttachGeometry(Model inputModel, Model outputModel, LayerColorSettings layerColorSettings, bool bIncludeBlocks)
        {
            foreach (LayerColorItem layer in layerColorSettings.LayerColorItems)
            {
                if (layer.LayerAssignment == LayerColorItem.LayerType.Attach)
                {
                    GetForLayerColor(inputModel, outputModel, layer);
                }
            }
            if (bIncludeBlocks)
            {
                foreach (Model innerModel in inputModel._blocks)
                {
                    GetAttachGeometry(innerModel, outputModel, layerColorSettings, bIncludeBlocks);
                }
            }
        }



        /// <summary>
        /// An item matches only when its layer name, colour (via Equals) and line type all equal
        /// the entry's. If the settings hold two equal entries, matching items are added once per
        /// entry. Blocks and unknown strings are not copied.
        /// </summary>
        private void GetForLayerColor(Model inputModel, Model outputModel, LayerColorItem layerColorItem)
        {
            outputModel._points.AddRange(inputModel._points.Where(
                s => s.LayerName == layerColorItem.LayerName && s.Color.Equals(layerColorItem.Color) && s.LineType == layerColorItem.LineType));
            outputModel._texts.AddRange(inputModel._texts.Where(
                s => s.LayerName == layerColorItem.LayerName && s.Color.Equals(layerColorItem.Color) && s.LineType == layerColorItem.LineType));
            outputModel._linesAndArcs.AddRange(inputModel._linesAndArcs.Where(
                s => s.LayerName == layerColorItem.LayerName && s.Color.Equals(layerColorItem.Color) && s.LineType == layerColorItem.LineType));
            outputModel._splines.AddRange(inputModel._splines.Where(
                s => s.LayerName == layerColorItem.LayerName && s.Color.Equals(layerColorItem.Color) && s.LineType == layerColorItem.LineType));
            outputModel._ellipses.AddRange(inputModel._ellipses.Where(
                s => s.LayerName == layerColorItem.LayerName && s.Color.Equals(layerColorItem.Color) && s.LineType == layerColorItem.LineType));
            outputModel._paths.AddRange(inputModel._paths.Where(
                s => s.LayerName == layerColorItem.LayerName && s.Color.Equals(layerColorItem.Color) && s.LineType == layerColorItem.LineType));
            outputModel._loops.AddRange(inputModel._loops.Where(
                s => s.LayerName == layerColorItem.LayerName && s.Color.Equals(layerColorItem.Color) && s.LineType == layerColorItem.LineType));
            outputModel._shapes.AddRange(inputModel._shapes.Where(
                s => s.LayerName == layerColorItem.LayerName && s.Color.Equals(layerColorItem.Color) && s.LineType == layerColorItem.LineType));
        }

        /// <summary>
        /// Makes one CategorisedModel per direct child block, each holding that block's geometry
        /// with its own nested blocks flattened in; this model's top-level items are not included,
        /// and no blocks gives an empty list.
        /// </summary>
        internal IEnumerable<CategorisedModel> GetCategorisedBlockModels(LayerColorSettings layerColorSettings)
        {
            List<CategorisedModel> models = new List<CategorisedModel>();
            foreach (Model block in this._blocks)
            {
                CategorisedModel catModel = new CategorisedModel();

                Model cutModel = new Model();
                GetCutGeometry(block, cutModel, layerColorSettings, true);
                Model attachModel = new Model();
                GetAttachGeometry(block, attachModel, layerColorSettings, true);
                catModel._cutGeometry = cutModel;
                catModel._attachGeometry = attachModel;
                catModel._bIsBlock = true;
                catModel._blockName = block._name;
                models.Add(catModel);
            }
            return models;
        }

        /// <summary>
        /// Cut and attach sets cover this model and all blocks at every depth, merged into one flat
        /// model each.
        /// </summary>
        internal CategorisedModel GetCategorisedModelAllGeometry(LayerColorSettings layerColorSettings)
        {
            return new CategorisedModel()
            {
                _cutGeometry = GetCutGeometry(layerColorSettings, true),
                _attachGeometry = GetAttachGeometry(layerColorSettings, true),
                _bIsBlock = false
            };
        }

        /// <summary>
        /// Only this model's own lists are filtered; geometry inside blocks is left out.
        /// </summary>
        internal CategorisedModel GetCategorisedModelNonBlockGeometry(LayerColorSettings layerColorSettings)
        {
            return new CategorisedModel()
            {
                _cutGeometry = GetCutGeometry(layerColorSettings, false),
                _attachGeometry = GetAttachGeometry(layerColorSettings, false),
                _bIsBlock = false
            };
        }
    }

    /// <summary>
    /// An ordered chain of primitives that is not closed; the order of _primitives is the order in
    /// which the path is traced.
    /// </summary>
    public class OpenLoop : ImportedItem
	{
        public List<Primitive> _primitives = new List<Primitive>();

		public void AddLine(Line line)
		{
			_primitives.Add(line);
		}

		public void AddArc(Arc arc)
		{
			_primitives.Add(arc);
		}

        public void AddPrimitive(Primitive primitive)
        {
            _primitives.Add(primitive);
        }

        /// <summary>
        /// Primitives are cloned one by one, so transforming the copy leaves this path unchanged.
        /// </summary>
        public OpenLoop Clone()
        {
            OpenLoop copy = new OpenLoop();
            foreach (Primitive p in _primitives)
            {
                copy._primitives.Add(p.Clone());
            }
            copy.CloneBaseProperties(this);
            return copy;
        }

        public override void Translate(double xTrans, double yTrans, double zTrans)
        {
            foreach (Primitive s in _primitives)
            {
                s.Translate(xTrans, yTrans, zTrans);
            }
            base.Translate(xTrans, yTrans, zTrans);
        }

        public override void Rotate(Rotation rotation)
        {
            foreach (Primitive s in _primitives)
            {
                s.Rotate(rotation);
            }
            base.Rotate(rotation);
        }

        public override void Scale(double scale)
        {
            foreach (Primitive s in _primitives)
            {
                s.Scale(scale);
            }
            base.Scale(scale);
        }

        public override void FlipX(double aboutX)
        {
            foreach (Primitive s in _primitives)
            {
                s.FlipX(aboutX);
            }
            base.FlipX(aboutX);
        }

        /// <summary>
        /// Each segment is flipped and then the list order is reversed; both are needed, so A→B,
        /// B→C becomes C→B, B→A. Reversing only the order would leave every segment pointing the
        /// old way.
        /// </summary>
        public override void Reverse()
        {
            foreach (Primitive s in _primitives)
            {
                s.Reverse();
            }
            // Reverse order of segments
            _primitives.Reverse();
        }

        /// <summary>
        /// Adds up each primitive's own area value; no closing segment is added for the open ends.
        /// </summary>
        public override double GetArea()
        {
            double total = 0.0;
            foreach (Primitive s in _primitives)
            {
                total += s.GetArea();
            }
            return total;
        }

        /// <summary>
        /// Each primitive writes its own child element inside OpenPath, which ReadXml reads back in
        /// the same order.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("OpenPath");
            writer.WriteAttributeString("V", "1");
            WriteBaseAttributes(writer);

            foreach (Primitive p in _primitives)
            {
                p.WriteXml(writer);
            }
            writer.WriteEndElement();

        }

        /// <summary>
        /// The reader must start on the OpenPath start element. Primitives are read until the
        /// reader reaches a node named OpenPath again, the closing tag, where it is left for the
        /// caller.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            string str = reader.GetAttribute("V");
            ReadBaseAttributes(reader);

            // Read start element
            reader.Read();

            while (reader.Name != "OpenPath")
            {
                // Read start element, or end path element
                Primitive prim = Primitive.ReadFromXml(reader);
                _primitives.Add(prim);
                // Either go to start of new inner line, or to end of path
                reader.Read();
            }
        }

        /// <summary>
        /// Folds the bounds of the primitives into one box; with no primitives the minima stay at
        /// +infinity and the maxima at -infinity.
        /// </summary>
        protected override void CalculateBounds()
        {
            double minX = double.PositiveInfinity;
            double minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double maxY = double.NegativeInfinity;

            foreach (Primitive prim in _primitives)
            {
                if (prim.MinX < minX) minX = prim.MinX;
                if (prim.MinY < minY) minY = prim.MinY;
                if (prim.MaxX > maxX) maxX = prim.MaxX;
                if (prim.MaxY > maxY) maxY = prim.MaxY;
            }

            // After looping round all primitives
            _minX = minX;
            _minY = minY;
            _maxX = maxX;
            _maxY = maxY;
        }

        /// <summary>
        /// Returns a new list, so callers can add to it without changing _primitives.
        /// </summary>
        internal IEnumerable<ImportedItem> GetPrimitivesAndCircles()
        {
            List<ImportedItem> items = new List<ImportedItem>();
            foreach (Primitive prim in _primitives)
            {
                items.Add(prim);
            }
            return items;
        }
    }

    /// <summary>
    /// A part is bounded by one external loop; its size and position come from that loop alone.
    /// Name, Labels and IsSelected raise PropertyChanged when set.
    /// </summary>
    public class Part : System.ComponentModel.INotifyPropertyChanged
    {
        private string _sourceFile = "";
        private string _name = "";
        private List<string> _labels = new List<string>();

        /// <summary>
        /// Must be set before the bounds, size, Scale, Translate or WriteXml are used; only
        /// AllLoops and GetPrimitivesAndCircles check it for null.
        /// </summary>
        private ClosedLoop _external;

        private List<ClosedLoop> _internals = new List<ClosedLoop>();
        private List<ImportedItem> _attachedItems = new List<ImportedItem>();
        /// <summary>
        /// Parts start selected, including those created by the parameterless constructor.
        /// </summary>
        private bool _bSelected = true;

        public Part()
        {
            // Used by XML Deserialize
        }

        /// <summary>
        /// New parts get two default labels; the parameterless constructor leaves the list empty.
        /// </summary>
        internal Part(string sourceFile, ClosedLoop externalLoop)
        {
            _sourceFile = sourceFile;
            _external = externalLoop;
            _labels.Add("Label 1");
            _labels.Add("Label 2");
        }

        /// <summary>
        /// Loops are deep-copied, so moving the copy leaves the source part unchanged. The name,
        /// labels and attached items are copied too; the attached items themselves are shared.
        /// </summary>
        public Part(Part other)
        {
            _sourceFile = other._sourceFile;
            _name = other._name;
            _labels = new List<string>(other._labels);
            _attachedItems.AddRange(other._attachedItems);
            _bSelected = other._bSelected;
            // other must have an external loop here, because Clone is called on it without a null
            // check.
            _external = other._external.Clone();
            foreach (ClosedLoop internalLoop in other._internals)
            {
                _internals.Add(internalLoop.Clone());
            }
        }

        internal void AddInternal(ClosedLoop internalLoop)
        {
            _internals.Add(internalLoop);
        }

        internal void AddAttached(ImportedItem attached)
        {
            _attachedItems.Add(attached);
        }

        /// <summary>
        /// Writes Part &gt; External &gt; loop, then Internals &gt; Internal &gt; loop for each
        /// internal loop, then AttachedItems &gt; AttachedItem &gt; item. Each wrapper marks where
        /// ReadXml stops. Labels and the selection flag are not written, so a read part keeps its
        /// constructor values for them.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Part");
            writer.WriteAttributeString("V", "1");
            writer.WriteAttributeString("Name", _name);
            writer.WriteAttributeString("File", _sourceFile);
            writer.WriteStartElement("External");
            _external.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("Internals");
            foreach (ClosedLoop loop in _internals)
            {
                writer.WriteStartElement("Internal");
                loop.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteStartElement("AttachedItems");
            foreach (ImportedItem attachedItem in _attachedItems)
            {
                writer.WriteStartElement("AttachedItem");
                attachedItem.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Steps through the layout written by WriteXml node by node and throws XmlException when
        /// an expected name is missing. It compares Name after each Read, so whitespace nodes
        /// between elements would break the checks. The reader ends on the AttachedItems end tag,
        /// or on the empty element, and the Part end tag is left to the caller.
        /// </summary>
        public void ReadXml(XmlReader reader, bool bFirstRead = true)
        {
            // Read start element... If start point file, then this will already
            // have been read, in which case, no need for read call.
            if (bFirstRead)
                reader.Read();
            if (reader.Name != "Part") throw new XmlException("XML Format Incorrect");
            // The version attribute is read but does not change how the rest is parsed.
            var s = reader.GetAttribute("V"); // Version
            _name = reader.GetAttribute("Name");
            _sourceFile = reader.GetAttribute("File");
            reader.Read();
            if (reader.Name != "External") throw new XmlException("XML Format Incorrect");
            reader.Read();
            // The reader was moved onto the loop element first; the two reads after it must land
            // on the Internals element, which the next check enforces.
            _external = ClosedLoop.ReadFromXml(reader);
            reader.Read();
            reader.Read();
            if (reader.Name != "Internals") throw new XmlException("XML Format Incorrect");
            // A part with no internal loops is written as an empty Internals element, which has no
            // end tag, so the loop is skipped.
            if (!reader.IsEmptyElement)
            {
                // Eg. <Internals><Internal>...</Internal><Internal>...</Internal></Internals>
                reader.Read();
                // The outer loop runs once per Internal wrapper until the closing Internals tag;
                // the inner loop reads loops until the closing Internal tag, so a wrapper may hold
                // more than one loop.
                while (reader.Name != "Internals")
                {
                    // E.g. Shape start element
                    reader.Read();
                    while (reader.Name != "Internal")
                    {
                        // Read internal loop element
                        ClosedLoop internalLoop = ClosedLoop.ReadFromXml(reader);
                        _internals.Add(internalLoop);

                        // Next start element
                        reader.Read();
                    }
                    // Eg. </shape>
                    reader.Read();
                }
            }
            // Eg. </internals>
            reader.Read();

            // Attached items follow the same wrapper pattern as the internal loops;
            // ImportedItem.ReadFromXml picks the item type from the element.
            if (reader.Name != "AttachedItems") throw new XmlException("XML Format Incorrect");
            if (!reader.IsEmptyElement)
            {
                // Eg. <AttachedItems><AttachedItem>...</AttachedItem><AttachedItem>...</AttachedItem></AttachedItems>
                reader.Read();
                while (reader.Name != "AttachedItems")
                {
                    // E.g. Shape start element
                    reader.Read();
                    while (reader.Name != "AttachedItem")
                    {
                        // Read attached item
                        ImportedItem attachedItem = ImportedItem.ReadFromXml(reader);
                        _attachedItems.Add(attachedItem);

                        // Next start element
                        reader.Read();
                    }
                    // Eg. </shape>
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Only the loops are scaled; attached items keep their size.
        /// </summary>
        public void Scale(double scale)
        {
            _external.Scale(scale);
            foreach (ClosedLoop internalLoop in _internals)
            {
                internalLoop.Scale(scale);
            }
        }

        /// <summary>
        /// A zero offset skips the loops entirely; attached items are never moved here, and z is
        /// always offset by 0.
        /// </summary>
        public void Translate(double x, double y)
        {
            if (x != 0.0 || y != 0.0)
            {
                _external.Translate(x, y, 0.0);
                foreach (ClosedLoop loop in _internals)
                {
                    loop.Translate(x, y, 0.0);
                }
            }
        }

        public Part Clone()
        {
            return new Part(this);
        }

        public string SourceFile 
        { 
            get { return _sourceFile; } 
            set { _sourceFile = value; }
        }

        /// <summary>
        /// Setting Name raises PropertyChanged; setting SourceFile does not.
        /// </summary>
        public string Name { 
            get { return _name; }
            set { _name = value; 
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Assigning a new list raises PropertyChanged, but adding to the returned list does not.
        /// </summary>
        public List<string> Labels
        {
            get { return _labels; }
            set { _labels = value;
            NotifyPropertyChanged("Labels");
            }
        }

        /// <summary>
        /// XDim and YDim give the same values as Length and Height further down.
        /// </summary>
        public double XDim { get { return MaxX - MinX; } }
        public double YDim { get { return MaxY - MinY; } }

		/// <summary>
		/// A new list on each call, with the external loop first when present and then the internal
		/// loops in order.
		/// </summary>
		public List<ClosedLoop> AllLoops
		{
			get {
                List<ClosedLoop> allLoops = new List<ClosedLoop>();
                if (_external!= null)
                {
                    allLoops.Add(_external);
                }
                allLoops.AddRange(_internals);
				return allLoops;
			}
		}

		public ClosedLoop ExternalLoop
		{
			set { _external = value; }
			get { return _external; }
		}

        /// <summary>
        /// Returns the live list, so adding to it changes the part directly.
        /// </summary>
        public List<ClosedLoop> InternalLoops
		{
			set { _internals = value; }
			get { return _internals; }
		}

        public List<ImportedItem> AttachedItems
        {
            set { _attachedItems = value; }
            get { return _attachedItems; }
        }


		public bool IsSelected
		{
			get { return _bSelected; }
			set { 
                _bSelected = value; 
                NotifyPropertyChanged("IsSelected");
            }
		}

        /// <summary>
        /// Bounds come from the external loop only, so internal loops and attached items never
        /// widen them.
        /// </summary>
        public double MinX { get { return _external.MinX; } }
        public double MinY { get { return _external.MinY; } }
        public double MaxX { get { return _external.MaxX; } }
        public double MaxY { get { return _external.MaxY; } }
        public double Length { get { return MaxX - MinX; } }
        public double Height { get { return MaxY - MinY; } }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised through ImportController.UIContext rather than on the calling
        /// thread. The handler is checked again when the posted callback runs, since subscribers
        /// may have gone by then.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                ImportController.UIContext.Post(msg => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)), null);
            }
        }
 
        /// <summary>
        /// Flattens the part into single items: the primitives of the external and internal loops,
        /// then attached items, with ClosedLoop and OpenLoop items expanded into their primitives
        /// and any other item added as it is.
        /// </summary>
        public List<ImportedItem> GetPrimitivesAndCircles()
        {
            var items = new List<ImportedItem>();
            if (_external != null)
            {
                items.AddRange(_external.GetPrimitivesAndCircles());
            }
            foreach (ClosedLoop internalLoop in _internals)
            {
                items.AddRange(internalLoop.GetPrimitivesAndCircles());
            }
            foreach (var item in _attachedItems)
            {
                if (item is ClosedLoop)
                {
                    var cl = item as ClosedLoop;
                    items.AddRange(cl.GetPrimitivesAndCircles());
                }
                else if (item is OpenLoop)
                {
                    var ol = item as OpenLoop;
                    items.AddRange(ol.GetPrimitivesAndCircles());
                }
                else
                    items.Add(item);
            }
            return items;
        }
    }

    // Holds multiple loops and item info.
    public class PartsModel
    {
        /// <summary>
        /// The parts are the only content WriteXml writes; unused geometry and the import settings
        /// are held in memory only.
        /// </summary>
        private List<Part> _parts = new List<Part>();
        private List<ImportedItem> _unusedGeometry = new List<ImportedItem>();

        /// <summary>
        /// Kept for callers to read back; nothing in this class uses it.
        /// </summary>
        private LayerColorSettings _settingsUsedToImport;

        public List<Part> Parts
        {
            get { return _parts; }
            set { _parts = value; }
        }

        public List<ImportedItem> UnusedGeometry
        {
            get { return _unusedGeometry; }
            set { _unusedGeometry = value; }
        }

        public LayerColorSettings SettingsUsedToImport
        {
            get { return _settingsUsedToImport; }
            set { _settingsUsedToImport = value; }

        }

        /// <summary>
        /// Writes a root element holding a Parts element with each part in list order; ReadXml on
        /// Part expects those Part elements.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("GarnonoImport");
            writer.WriteAttributeString("Version", "1");

            writer.WriteStartElement("Parts");
            foreach (Part part in _parts)
            {
                part.WriteXml(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Spans the external loops of all parts; every part must have one. With no parts the
        /// minima stay at +infinity and the maxima at -infinity.
        /// </summary>
        public void GetBounds(out double minX, out double minY, out double maxX, out double maxY)
        {
            minX = double.PositiveInfinity;
            minY = double.PositiveInfinity;
            maxX = double.NegativeInfinity;
            maxY = double.NegativeInfinity;
            foreach(Part part in Parts)
            {
                if (part.ExternalLoop.MinX < minX)
                {
                    minX = part.ExternalLoop.MinX;
                }
                if (part.ExternalLoop.MinY < minY)
                {
                    minY = part.ExternalLoop.MinY;
                }
                if (part.ExternalLoop.MaxX > maxX)
                {
                    maxX = part.ExternalLoop.MaxX;
                }
                if (part.ExternalLoop.MaxY > maxY)
                {
                    maxY = part.ExternalLoop.MaxY;
                }
            }
        }
    }

    /// <summary>
    /// A point in 3D that is also an importable item, so it carries the shared base properties and
    /// takes part in the transforms.
    /// </summary>
    public class Point : ImportedItem
    {
        public double _x;
        public double _y;
        public double _z;

        public Point(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public Point(double x, double y) : this(x, y, 0.0) {}

        /// <summary>
        /// Polar form with angle in radians: centre (1, 2), dist 2, angle π/2 gives about (1, 4),
        /// since cos π/2 is only nearly 0. z is always 0.
        /// </summary>
        public Point(double centreX, double centreY, double dist, double angle)
        {
            _x = centreX + (dist * Math.Cos(angle));
            _y = centreY + (dist * Math.Sin(angle));
            _z = 0.0;
        }

        /// <summary>
        /// Copies the base properties as well as the coordinates, which Clone depends on.
        /// </summary>
        public Point(Point other)
        {
            _x = other._x;
            _y = other._y;
            _z = other._z;
            CloneBaseProperties(other);
        }

        internal Point() {}

        public Point Clone()
        {
            return new Point(this);
        }

        /// <summary>
        /// (0,0,0) to (3,4,0) gives 5; DistanceSqrToPoint gives 25 and skips the square root when
        /// only comparing distances.
        /// </summary>
        public double DistanceToPoint(Point other)
        {
            double x = _x - other._x;
            double y = _y - other._y;
            double z = _z - other._z;
            return Math.Sqrt(x * x + y * y + z * z);
        }

        public double DistanceSqrToPoint(Point other)
        {
            double x = _x - other._x;
            double y = _y - other._y;
            double z = _z - other._z;
            return x * x + y * y + z * z;
        }

        /// <summary>
        /// Angle from this point towards other in the XY plane, in radians within (-π, π], with z
        /// ignored; (0,0) to (0,1) gives π/2.
        /// </summary>
        public double AngleToPoint(Point other)
        {
            double x = other._x - _x;
            double y = other._y - _y;
            return Math.Atan2(y, x);
        }

        public override void Translate(double xTrans, double yTrans, double zTrans)
        {
            _x += xTrans;
            _y += yTrans;
            _z += zTrans;
            base.Translate(xTrans, yTrans, zTrans);
        }

        public override void Rotate(Rotation rotation)
        {
            rotation.RotatePoint(this);
            base.Rotate(rotation);
        }

        /// <summary>
        /// Scales about the origin in x and y only; z is left as it is. (2, 3) with scale 2 becomes
        /// (4, 6).
        /// </summary>
        public override void Scale(double scale)
        {
            _x *= scale;
            _y *= scale;
            base.Scale(scale);
        }

        /// <summary>
        /// Mirrors across the vertical line x = aboutX: x 5 about 2 gives diff 3 and a new x of -1,
        /// with y unchanged.
        /// </summary>
        public override void FlipX(double aboutX)
        {
            double diff = _x - aboutX;
            _x = aboutX - diff;
            base.FlipX(aboutX);
        }

        /// <summary>
        /// A single point has no direction, so there is nothing to reverse.
        /// </summary>
        public override void Reverse()
        {

        }

        public override double GetArea()
        {
            return 0.0;
        }

        /// <summary>
        /// Only X and Y are written and ReadXml sets z to 0, so a round trip drops any z value.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Point");
            writer.WriteAttributeString("V", "1");
            WriteBaseAttributes(writer);
            writer.WriteAttributeString("X", _x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Y", _y.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        public override void ReadXml(XmlReader reader)
        {
            string str = reader.GetAttribute("V"); // Version
            ReadBaseAttributes(reader);
            string xStr = reader.GetAttribute("X");
            string yStr = reader.GetAttribute("Y");
            string rStr = reader.GetAttribute("Radius");
            _x = double.Parse(xStr, CultureInfo.InvariantCulture);
            _y = double.Parse(yStr, CultureInfo.InvariantCulture);
            _z = 0.0;
        }

        /// <summary>
        /// A point's bounding box has zero size, with both corners at the point itself.
        /// </summary>
        protected override void CalculateBounds()
        {
            _minX = _x;
            _minY = _y;
            _maxX = _x;
            _maxY = _y;
        }

        /// <summary>
        /// Invariant culture keeps the decimal point as "." whatever the locale, so the commas
        /// between values stay unambiguous.
        /// </summary>
        public override string ToString()
        {
            return _x.ToString(CultureInfo.InvariantCulture) + "," + _y.ToString(CultureInfo.InvariantCulture) + "," + _z.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A closed loop built from primitives; it works like OpenLoop but writes and reads a Polygon
    /// element and can yield its corner points.
    /// </summary>
    public class Polygon : ClosedLoop
    {
        public List<Primitive> _primitives = new List<Primitive>();

        public void AddLine(Line line)
        {
            _primitives.Add(line);
        }

        public void AddArc(Arc arc)
        {
            _primitives.Add(arc);
        }

        public void AddPrimitive(Primitive primitive)
        {
            _primitives.Add(primitive);
        }

        /// <summary>
        /// Returns a Polygon holding cloned primitives and copied base properties, so the copy can
        /// be moved on its own.
        /// </summary>
        public Polygon Clone()
        {
            Polygon copy = new Polygon();
            foreach (Primitive p in _primitives)
            {
                copy._primitives.Add(p.Clone());
            }
            copy.CloneBaseProperties(this);
            return copy;
        }

        public override void Translate(double xTrans, double yTrans, double zTrans)
        {
            foreach (Primitive s in _primitives)
            {
                s.Translate(xTrans, yTrans, zTrans);
            }
            base.Translate(xTrans, yTrans, zTrans);
        }

        public override void Rotate(Rotation rotation)
        {
            foreach (Primitive s in _primitives)
            {
                s.Rotate(rotation);
            }
            base.Rotate(rotation);
        }

        public override void Scale(double scale)
        {
            foreach (Primitive s in _primitives)
            {
                s.Scale(scale);
            }
            base.Scale(scale);
        }

        public override void FlipX(double aboutX)
        {
            foreach (Primitive s in _primitives)
            {
                s.FlipX(aboutX);
            }
            base.FlipX(aboutX);
        }

        /// <summary>
        /// As in OpenLoop, each segment is flipped and the list order reversed so the loop is
        /// traced the other way.
        /// </summary>
        public override void Reverse()
        {
            foreach (Primitive s in _primitives)
            {
                s.Reverse();
            }
            // Reverse order of segments
            _primitives.Reverse();
        }

        /// <summary>
        /// The loop's area is the sum of the values each primitive gives; no extra closing segment
        /// is added.
        /// </summary>
        public override double GetArea()
        {
            double total = 0.0;
            foreach(Primitive s in _primitives) 
			{
                total += s.GetArea();
			}
			return total;
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Polygon");
            writer.WriteAttributeString("V", "1");
            WriteBaseAttributes(writer);

            foreach (Primitive p in _primitives)
            {
                p.WriteXml(writer);
            }
            writer.WriteEndElement();

        }

        /// <summary>
        /// The reader must start on the Polygon start element and is left on its closing tag.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            string str = reader.GetAttribute("V");
            ReadBaseAttributes(reader);

            // Read start element
            reader.Read();

            while (reader.Name != "Polygon")
            {
                // Read start element, or end path element
                Primitive prim = Primitive.ReadFromXml(reader);
                _primitives.Add(prim);
                // Either go to start of new inner line, or to end of path
                reader.Read();
            }
        }

        /// <summary>
        /// With no primitives the bounds stay at +infinity for the minima and -infinity for the
        /// maxima.
        /// </summary>
        protected override void CalculateBounds()
        {
            double minX = double.PositiveInfinity;
            double minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double maxY = double.NegativeInfinity;

            foreach (Primitive prim in _primitives)
            {
                if (prim.MinX < minX) minX = prim.MinX;
                if (prim.MinY < minY) minY = prim.MinY;
                if (prim.MaxX > maxX) maxX = prim.MaxX;
                if (prim.MaxY > maxY) maxY = prim.MaxY;
            }

            // After looping round all primitives
            _minX = minX;
            _minY = minY;
            _maxX = maxX;
            _maxY = maxY;
        }

        /// <summary>
        /// Returns null as soon as any arc is found, so only straight-sided polygons yield points.
        /// Otherwise each primitive gives its start point and the last one also its end, so n
        /// primitives give n+1 points. No primitives makes Last throw InvalidOperationException.
        /// </summary>
        internal List<SplinePoint> GetPoints()
        {
            List<SplinePoint> points = new List<SplinePoint>();
            foreach (Primitive primitive in _primitives)
            {
                if (primitive is Arc)
                {
                    // Reject
                    return null;
                }
                points.Add(new SplinePoint(primitive.Start._x, primitive.Start._y, 0.0));
            }
            var lastPrim = _primitives.Last();
            points.Add(new SplinePoint(lastPrim.End._x, lastPrim.End._y, 0.0));
            return points;
        }
    }
}
