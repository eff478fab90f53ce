using System;
using System.IO;
using System.Threading;
using System.Xml;
using Import;

namespace DxfExample
{
    /// <summary>
    /// Imports a DXF drawing, applies the layer assignments given as LAYER=Cut|Attach|Ignore, and
    /// prints the layers, the parts found and the parts as XML.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: DxfExample <drawing.dxf> [LAYER=Cut|Attach|Ignore ...]");
                return 2;
            }
            ImportController.UIContext = new SynchronizationContext();

            ImportFile file = null;
            Exception error = null;
            var done = new ManualResetEvent(false);
            ImportProcesses.GenerateImportFileAsync(Convert.ToBase64String(File.ReadAllBytes(args[0])), new UserLayerManagement(),
                Path.GetFileName(args[0]), new DxfFileHandler(), "example", args[0],
                true, (imported, session, id) => { file = imported; done.Set(); return true; },
                (session, id, e) => { error = e; done.Set(); return true; });
            done.WaitOne();
            if (error != null)
            {
                Console.Error.WriteLine(error.InnerException ?? error);
                return 1;
            }

            var settings = new LayerColorSettings();
            foreach (LayerColorItem lci in file.LayerSettings.LayerColorItems)
            {
                LayerColorItem item = lci.Clone();
                foreach (string arg in args)
                {
                    if (arg.StartsWith(item.LayerName + "=", StringComparison.Ordinal))
                        item.LayerAssignment = (LayerColorItem.LayerType)Enum.Parse(typeof(LayerColorItem.LayerType), arg.Substring(item.LayerName.Length + 1), true);
                }
                settings.AddItem(item);
            }

            done.Reset();
            ImportProcesses.RunPartFactoryAsync(file, settings, "example", args[0], (imported, session, id) => { done.Set(); return true; });
            done.WaitOne();

            foreach (LayerColorItem lci in file.LayerSettings.LayerColorItems)
                Console.WriteLine("Layer {0} ({1}, {2}): {3}", lci.LayerName, lci.ColorHexNoAlpha, lci.LineType,
                    lci.LayerAssignment.HasValue ? lci.LayerAssignment.ToString() : "unassigned");
            if (file.PartsModel == null)
            {
                Console.Error.WriteLine("No parts could be identified.");
                return 1;
            }
            foreach (Part part in file.PartsModel.Parts)
                Console.WriteLine("Part {0}: {1:0.###} x {2:0.###}, {3} holes, {4} labels", part.Name, part.XDim, part.YDim,
                    part.InternalLoops.Count, part.Labels.Count);
            Console.WriteLine("Unused items: {0}", file.PartsModel.UnusedGeometry.Count);

            using (XmlWriter writer = XmlWriter.Create(Console.Out, new XmlWriterSettings { Indent = true }))
                file.PartsModel.WriteXml(writer);
            Console.WriteLine();
            return 0;
        }
    }
}
