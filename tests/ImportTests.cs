using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Import;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The caller's part of an import: builds a Model, with one LayerColorItem per layer, colour
    /// and line type, and hands it to the ImportFile.
    /// </summary>
    internal class DrawingHandler : IExternalFileHandler
    {
        private readonly Action<Model> _draw;

        public DrawingHandler(Action<Model> draw)
        {
            _draw = draw;
        }

        public bool GetModel(ImportFile file)
        {
            Model model = new Model();
            _draw(model);
            AddLayerItems(model, model);
            file.ImportModel = model;
            return true;
        }

        private static void AddLayerItems(Model root, Model model)
        {
            IEnumerable<ImportedItem> items = model._texts.Cast<ImportedItem>().Concat(model._linesAndArcs).Concat(model._loops).Concat(model._ellipses);
            foreach (ImportedItem item in items)
            {
                LayerColorItem lci = new LayerColorItem { LayerName = item.LayerName, Color = item.Color, LineType = item.LineType };
                if (!root._layerColourItems.Contains(lci))
                    root._layerColourItems.Add(lci);
            }
            foreach (Model block in model._blocks)
                AddLayerItems(root, block);
        }
    }

    internal class RecordingThirdPartyModel : IThirdPartyModel
    {
        public List<LayerColorItem> Updated;

        public void UpdateVisibilities(List<LayerColorItem> updateSet)
        {
            Updated = updateSet;
        }
    }

    public class ImportTests
    {
        public ImportTests()
        {
            ImportController.UIContext = new SynchronizationContext();
        }

        private static T On<T>(string layer, T item) where T : ImportedItem
        {
            item.LayerName = layer;
            item.LineType = "Solid";
            return item;
        }

        private static void Rect(Model model, string layer, double x, double y, double w, double h)
        {
            model._linesAndArcs.Add(On(layer, new Line(x, y, 0, x + w, y, 0)));
            model._linesAndArcs.Add(On(layer, new Line(x + w, y, 0, x + w, y + h, 0)));
            model._linesAndArcs.Add(On(layer, new Line(x + w, y + h, 0, x, y + h, 0)));
            model._linesAndArcs.Add(On(layer, new Line(x, y + h, 0, x, y, 0)));
        }

        private static Text Label(string layer, string text, double x, double y)
        {
            return On(layer, new Text(new Point(x, y), null, Text.HorizontalTextAlignment.Left, Text.VerticalTextAlignment.Baseline,
                2.5, new List<string> { text }, 0, 0, 1, false, false));
        }

        /// <summary>A plate 100 x 50 with a round hole, and a text on the layer Text inside it.</summary>
        private static void Plate(Model model)
        {
            Rect(model, "Cut", 0, 0, 100, 50);
            model._loops.Add(On("Cut", new Circle(20, 25, 0, 5)));
            model._texts.Add(Label("Text", "P-1", 50, 25));
        }

        private static ImportFile Generate(string fileName, Action<Model> draw, UserLayerManagement learned = null)
        {
            var done = new TaskCompletionSource<ImportFile>();
            ImportProcesses.GenerateImportFileAsync(Convert.ToBase64String(new byte[] { 0 }), learned ?? new UserLayerManagement(),
                fileName, new DrawingHandler(draw), "session", "file", true,
                (file, session, id) => { done.TrySetResult(file); return true; },
                (session, id, e) => { done.TrySetException(e); return true; });
            Assert.True(done.Task.Wait(10000));
            return done.Task.Result;
        }

        private static LayerColorSettings Assign(ImportFile file, params object[] layersAndTypes)
        {
            var settings = new LayerColorSettings();
            foreach (LayerColorItem lci in file.LayerSettings.LayerColorItems)
            {
                LayerColorItem item = lci.Clone();
                for (int i = 0; i < layersAndTypes.Length; i += 2)
                {
                    if ((string)layersAndTypes[i] == item.LayerName)
                        item.LayerAssignment = (LayerColorItem.LayerType)layersAndTypes[i + 1];
                }
                settings.AddItem(item);
            }
            return settings;
        }

        private static List<Part> Identify(ImportFile file, params object[] layersAndTypes)
        {
            var done = new TaskCompletionSource<bool>();
            ImportProcesses.RunPartFactoryAsync(file, Assign(file, layersAndTypes), "session", "file",
                (f, session, id) => { done.TrySetResult(true); return true; });
            Assert.True(done.Task.Wait(10000));
            Assert.True(file.IsValid);
            return file.PartsModel.Parts;
        }

        private static LayerColorItem.LayerType? AssignmentOf(ImportFile file, string layer)
        {
            return file.LayerSettings.LayerColorItems.Single(l => l.LayerName == layer).LayerAssignment;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void GenerateImport_OneLayerIsCut_SeveralLayersTakeOnlyLearnedAssignments()
        {
            ImportFile single = Generate("single.dxf", m => Rect(m, "Outline", 0, 0, 10, 10));
            Assert.Equal(LayerColorItem.LayerType.Cut, AssignmentOf(single, "Outline"));
            Assert.Equal(ImportFile.FileExtension.DXF, single.FileType);

            var learned = new UserLayerManagement();
            learned.UpdateWithLayerAssignment(new LayerColorItem { LayerName = "Text", Color = new Colour(), LayerAssignment = LayerColorItem.LayerType.Attach });
            ImportFile several = Generate("plate.dxf", Plate, learned);
            Assert.Equal(LayerColorItem.LayerType.Attach, AssignmentOf(several, "Text"));
            Assert.Null(AssignmentOf(several, "Cut"));
        }

        [Fact]
        public void Identify_PartWithHole_AndLoopInsideHoleIsPartOfItsOwn()
        {
            ImportFile file = Generate("nest.dxf", m =>
            {
                Plate(m);
                Rect(m, "Cut", 40, 10, 50, 30);
                Rect(m, "Cut", 50, 15, 10, 10);
            });
            List<Part> parts = Identify(file, "Cut", LayerColorItem.LayerType.Cut, "Text", LayerColorItem.LayerType.Ignore);

            Assert.Equal(2, parts.Count);
            Assert.Equal(100, parts[0].XDim, 6);
            Assert.Equal(50, parts[0].YDim, 6);
            Assert.Equal(2, parts[0].InternalLoops.Count);
            Assert.Equal(10, parts[1].XDim, 6);
            Assert.Empty(parts[1].InternalLoops);
            Assert.Equal(new[] { "nest", "nest(2)" }, parts.Select(p => p.Name));
            Assert.Empty(file.PartsModel.UnusedGeometry);
            Assert.Equal(ImportFile.ImportStatus.PARTS_IDENTIFIED, file.Status);
        }

        [Fact]
        public void Identify_AttachedTextNamesPart_UnlessFileNameIsPreferred()
        {
            ImportFile file = Generate("plate.dxf", Plate);
            Part part = Identify(file, "Cut", LayerColorItem.LayerType.Cut, "Text", LayerColorItem.LayerType.Attach).Single();
            Assert.Equal("P-1", part.Name);
            Assert.Equal(new[] { "P-1", "plate" }, part.Labels);
            Assert.IsType<Text>(part.AttachedItems.Single());

            ImportFile preferred = Generate("plate.dxf", Plate);
            preferred.PartNameType = ImportFile.DefaultPartName.PREFER_LABEL;
            part = Identify(preferred, "Cut", LayerColorItem.LayerType.Cut, "Text", LayerColorItem.LayerType.Attach).Single();
            Assert.Equal("plate", part.Name);
            Assert.Equal(new[] { "plate", "P-1" }, part.Labels);

            Part copy = part.Clone();
            Assert.Equal("plate", copy.Name);
            Assert.Equal(part.Labels, copy.Labels);
            Assert.Equal(part.AttachedItems, copy.AttachedItems);

            ImportFile nested = Generate("nested.dxf", m =>
            {
                Rect(m, "Cut", 0, 0, 100, 50);
                Rect(m, "Cut", 40, 10, 50, 30);
                Rect(m, "Cut", 50, 15, 10, 10);
                m._texts.Add(Label("Text", "OUT", 10, 40));
                m._texts.Add(Label("Text", "IN", 55, 20));
            });
            List<Part> parts = Identify(nested, "Cut", LayerColorItem.LayerType.Cut, "Text", LayerColorItem.LayerType.Attach);
            Assert.Equal(new[] { "OUT", "IN" }, parts.Select(p => p.Name));
            Assert.Equal(new[] { 2, 2 }, parts.Select(p => p.Labels.Count));
        }

        [Fact]
        public void Identify_EllipseTurnsWithTheModelAboutTheRotationOrigin()
        {
            ImportFile file = Generate("ellipse.dxf", m =>
            {
                m._ellipses.Add(On("Cut", new Ellipse(100, 0, 0, 20, 10, 0, 2 * Math.PI, 0)));
                m.Rotate(0, 0, Math.PI / 2);
            });
            Part part = Identify(file, "Cut", LayerColorItem.LayerType.Cut).Single();

            Assert.Equal(new[] { -10.0, 80.0, 10.0, 120.0 }, new[] { part.MinX, part.MinY, part.MaxX, part.MaxY }.Select(v => Math.Round(v, 2)));
        }

        [Fact]
        public void Identify_FailureIsHeldInTheFilesErrorMessage()
        {
            ImportFile file = Generate("plate.dxf", Plate);
            file.PartNameType = ImportFile.DefaultPartName.BLOCK;
            var done = new TaskCompletionSource<bool>();
            ImportProcesses.RunPartFactoryAsync(file, Assign(file, "Cut", LayerColorItem.LayerType.Cut), "session", "file",
                (f, session, id) => { done.TrySetResult(true); return true; });
            Assert.True(done.Task.Wait(10000));
            Assert.Equal("Block naming not implemented", file.ErrorMessage);
            Assert.False(file.IsValid);

            file.ErrorMessage = null;
            new ImportController(new SynchronizationContext()).AddItem(file);
            file.IsMM = false;
            WaitUntil(() => file.HasError);
            Assert.False(file.IsValid);
        }

        [Fact]
        public void Identify_FrameWithBorderLinesIsRemovedAndOtherPartsDeselected()
        {
            ImportFile file = Generate("sheet.dxf", m =>
            {
                Rect(m, "Cut", 0, 0, 400, 300);
                m._linesAndArcs.Add(On("Cut", new Line(300, 0, 0, 300, 40, 0)));
                m._linesAndArcs.Add(On("Cut", new Line(300, 40, 0, 400, 40, 0)));
                Rect(m, "Cut", 20, 100, 100, 50);
                Rect(m, "Cut", 150, 100, 40, 40);
            });
            List<Part> parts = Identify(file, "Cut", LayerColorItem.LayerType.Cut);

            Assert.Equal(new[] { 100.0, 40.0 }, parts.Select(p => p.XDim));
            Assert.Equal(new[] { true, false }, parts.Select(p => p.IsSelected));
            Assert.Equal(6, file.PartsModel.UnusedGeometry.Count);

            ImportFile plain = Generate("sheet.dxf", m =>
            {
                Rect(m, "Cut", 0, 0, 400, 300);
                Rect(m, "Cut", 20, 100, 100, 50);
            });
            Assert.Equal(400, Identify(plain, "Cut", LayerColorItem.LayerType.Cut).Single().XDim, 6);
        }

        [Fact]
        public void Identify_BlocksTakenSeparatelyAreNamedAfterTheirBlock()
        {
            ImportFile file = Generate("blocks.dxf", m =>
            {
                Rect(m, "Cut", 0, 0, 100, 100);
                var bracket = new Model(m) { _name = "Bracket" };
                Rect(bracket, "Cut", 200, 0, 30, 20);
                var tabs = new Model(m) { _name = "Tab" };
                Rect(tabs, "Cut", 300, 0, 10, 10);
                Rect(tabs, "Cut", 320, 0, 5, 5);
                m._blocks.Add(bracket);
                m._blocks.Add(tabs);
            });
            file.ImportBlockSeparately = true;
            List<Part> parts = Identify(file, "Cut", LayerColorItem.LayerType.Cut);
            Assert.Equal(new[] { "Bracket", "Tab_1", "Tab_2", "blocks" }, parts.Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void Controller_UnitsAndScaleChangesImportAgain_AndSelectionsMerge()
        {
            var controller = new ImportController(new SynchronizationContext());
            ImportFile file = Generate("plate.dxf", Plate);
            Identify(file, "Cut", LayerColorItem.LayerType.Cut);
            controller.AddItem(file);

            file.IsMM = false;
            Assert.False(file.IsValid);
            WaitUntil(() => file.IsValid);
            Assert.Equal(2540, file.PartsModel.Parts[0].XDim, 6);

            file.SetScaleRatio(1, 2);
            WaitUntil(() => file.IsValid);
            Assert.Equal(5080, file.PartsModel.Parts[0].XDim, 6);

            ImportFile other = Generate("other.dxf", Plate);
            Identify(other, "Cut", LayerColorItem.LayerType.Cut, "Text", LayerColorItem.LayerType.Attach);
            file.IsSelected = other.IsSelected = true;
            controller.AddItem(other);
            LayerColorSettings merged = controller.GetSuperSetSelected();
            Assert.Equal(new LayerColorItem.LayerType?[] { LayerColorItem.LayerType.Cut, null }, merged.LayerColorItems.Select(l => l.LayerAssignment));
            Assert.Equal(2, merged.RelatedImportFiles.Count);

            var both = new List<ImportFile> { file, other };
            Assert.Null(ImportController.GetUnitSuperSet(both).IsMM);
            Assert.Equal("", ImportController.GetScaleText(both));
            Assert.False(ImportController.GetUnitSuperSet(new List<ImportFile> { file, null }).IsMM);
            Assert.Equal((1.0).ToString() + ":" + (2.0).ToString(), ImportController.GetScaleText(new List<ImportFile> { file }));

            controller.RemoveItem(other);
            Assert.Single(controller.GetSuperSetSelected().RelatedImportFiles);
        }

        [Fact]
        public void Assignments_SavedAndLoadedIntoAnotherController_TieGivesNull()
        {
            var controller = new ImportController(new SynchronizationContext());
            ImportFile file = Generate("plate.dxf", Plate);
            Identify(file, "Cut", LayerColorItem.LayerType.Cut);
            controller.AddItem(file);

            var store = new MemoryStream();
            controller.SaveAssignments(store);

            var loaded = new ImportController(new SynchronizationContext());
            loaded.LoadAssignments(new MemoryStream(store.ToArray()));
            var cut = new LayerColorItem { LayerName = "Cut", Color = new Colour() };
            var text = new LayerColorItem { LayerName = "Text", Color = new Colour() };
            Assert.Equal(LayerColorItem.LayerType.Cut, loaded._userLayerManagement.GetLayerAssignment(cut));
            Assert.Null(loaded._userLayerManagement.GetLayerAssignment(text));

            // Cut 2, Attach 2, Ignore 0: a tie at the top.
            foreach (var type in new[] { LayerColorItem.LayerType.Cut, LayerColorItem.LayerType.Ignore, LayerColorItem.LayerType.Cut, LayerColorItem.LayerType.Attach })
            {
                text.LayerAssignment = type;
                loaded._userLayerManagement.UpdateWithLayerAssignment(text);
            }
            Assert.Null(loaded._userLayerManagement.GetLayerAssignment(text));
        }

        [Fact]
        public void LayerVisibility_ReachesTheThirdPartyModel()
        {
            ImportFile file = Generate("plate.dxf", Plate);
            var drawing = new RecordingThirdPartyModel();
            file.ThirdPartyModel = drawing;
            LayerColorSettings hidden = Assign(file);
            foreach (LayerColorItem lci in hidden.LayerColorItems)
                lci.IsVisible = false;

            var done = new TaskCompletionSource<bool>();
            ImportProcesses.UpdateLayerVisibilityAsync(file, hidden, "session", "file", (f, s, id) => { done.TrySetResult(true); return true; });
            Assert.True(done.Task.Wait(10000));
            Assert.Same(hidden.LayerColorItems, drawing.Updated);
            Assert.All(file.LayerSettings.LayerColorItems, l => Assert.False(l.IsVisible));
        }

        [Fact]
        public void PartsXml_ReadsBackPartByPart()
        {
            ImportFile file = Generate("plate.dxf", m =>
            {
                Plate(m);
                m._linesAndArcs.Add(On("Cut", new Line(200, 0, 0, 300, 0, 0)));
                m._linesAndArcs.Add(On("Cut", new Arc(250, 0, 0, 0, Math.PI, 50)));
            });
            List<Part> parts = Identify(file, "Cut", LayerColorItem.LayerType.Cut, "Text", LayerColorItem.LayerType.Attach);

            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
                file.PartsModel.WriteXml(writer);

            var read = new List<Part>();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                while (reader.ReadToFollowing("Part"))
                {
                    var part = new Part();
                    part.ReadXml(reader, false);
                    read.Add(part);
                }
            }

            Assert.Equal(parts.Select(p => p.Name), read.Select(p => p.Name));
            for (int i = 0; i < parts.Count; i++)
            {
                Assert.Equal(parts[i].AllLoops.Select(l => l.GetType()), read[i].AllLoops.Select(l => l.GetType()));
                Assert.Equal(parts[i].AllLoops.Select(l => Math.Round(l.GetArea(), 6)), read[i].AllLoops.Select(l => Math.Round(l.GetArea(), 6)));
                Assert.Equal(parts[i].MaxY, read[i].MaxY, 6);
                Assert.Equal(parts[i].AttachedItems.Count, read[i].AttachedItems.Count);
            }
            Assert.Equal("P-1", ((Text)read.Single(p => p.Name == "P-1").AttachedItems[0])._lines[0]);

            Text blank = Label("Text", "", 0, 0);
            blank._lines.Clear();
            var written = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(written))
                blank.WriteXml(writer);
            var readBack = new Text();
            XmlReader textReader = XmlReader.Create(new StringReader(written.ToString()));
            textReader.ReadToFollowing("Text");
            Assert.True(Task.Run(() => readBack.ReadXml(textReader)).Wait(10000));
            Assert.Empty(readBack._lines);
            Assert.Equal("Text", textReader.Name);
        }
    }
}
