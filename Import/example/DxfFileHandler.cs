using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Import;

namespace DxfExample
{
    /// <summary>
    /// The caller's part of an import: reads the LINE, ARC, CIRCLE and TEXT entities of an ASCII
    /// DXF file's ENTITIES section into a Model, with one LayerColorItem per layer, colour and line
    /// type found.
    /// </summary>
    public class DxfFileHandler : IExternalFileHandler
    {
        /// <summary>
        /// The seven standard colour numbers; any other number is drawn white.
        /// </summary>
        private static readonly byte[,] _standardColours =
        {
            { 255, 255, 255 }, { 255, 0, 0 }, { 255, 255, 0 }, { 0, 255, 0 }, { 0, 255, 255 }, { 0, 0, 255 }, { 255, 0, 255 }, { 255, 255, 255 }
        };

        public bool GetModel(ImportFile file)
        {
            var pairs = new List<KeyValuePair<int, string>>();
            using (var reader = new StreamReader(file.FileStream))
            {
                string code;
                while ((code = reader.ReadLine()) != null)
                    pairs.Add(new KeyValuePair<int, string>(int.Parse(code.Trim(), CultureInfo.InvariantCulture), (reader.ReadLine() ?? "").Trim()));
            }

            Model model = new Model();
            bool bInEntities = false;
            for (int i = 0; i < pairs.Count; i++)
            {
                if (pairs[i].Key == 2 && pairs[i].Value == "ENTITIES")
                    bInEntities = true;
                if (!bInEntities || pairs[i].Key != 0)
                    continue;
                if (pairs[i].Value == "ENDSEC")
                    break;

                // The entity's group codes run up to the next code 0.
                var values = new Dictionary<int, string>();
                for (int j = i + 1; j < pairs.Count && pairs[j].Key != 0; j++)
                    values[pairs[j].Key] = pairs[j].Value;
                AddEntity(model, pairs[i].Value, values);
            }

            file.ImportModel = model;
            return true;
        }

        private static void AddEntity(Model model, string entity, Dictionary<int, string> values)
        {
            ImportedItem item;
            switch (entity)
            {
                case "LINE":
                    item = new Line(Number(values, 10), Number(values, 20), Number(values, 30), Number(values, 11), Number(values, 21), Number(values, 31));
                    model._linesAndArcs.Add((Line)item);
                    break;
                case "ARC":
                    // DXF gives the angles in degrees; Arc takes radians.
                    item = new Arc(Number(values, 10), Number(values, 20), Number(values, 30),
                        Number(values, 50) * Math.PI / 180, Number(values, 51) * Math.PI / 180, Number(values, 40));
                    model._linesAndArcs.Add((Arc)item);
                    break;
                case "CIRCLE":
                    item = new Circle(Number(values, 10), Number(values, 20), Number(values, 30), Number(values, 40));
                    model._loops.Add((Circle)item);
                    break;
                case "TEXT":
                    string text;
                    values.TryGetValue(1, out text);
                    item = new Text(new Point(Number(values, 10), Number(values, 20)), null, Text.HorizontalTextAlignment.Left, Text.VerticalTextAlignment.Baseline,
                        Number(values, 40), new List<string> { text ?? "" }, Number(values, 50) * Math.PI / 180, 0, 1, false, false);
                    model._texts.Add((Text)item);
                    break;
                default:
                    model.AddUnknown(entity);
                    return;
            }

            string layer, lineType, colour;
            item.LayerName = values.TryGetValue(8, out layer) ? layer : "0";
            item.LineType = values.TryGetValue(6, out lineType) ? lineType : "Solid";
            int colourNumber = values.TryGetValue(62, out colour) ? int.Parse(colour, CultureInfo.InvariantCulture) : 7;
            if (colourNumber < 1 || colourNumber > 7)
                colourNumber = 7;
            item.Color = new Colour(255, _standardColours[colourNumber, 0], _standardColours[colourNumber, 1], _standardColours[colourNumber, 2]);

            var lci = new LayerColorItem { LayerName = item.LayerName, Color = item.Color, LineType = item.LineType };
            if (!model._layerColourItems.Contains(lci))
                model._layerColourItems.Add(lci);
        }

        private static double Number(Dictionary<int, string> values, int code)
        {
            string value;
            return values.TryGetValue(code, out value) ? double.Parse(value, CultureInfo.InvariantCulture) : 0.0;
        }
    }
}
