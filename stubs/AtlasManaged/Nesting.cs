// Stand-in for the AtlasManaged nesting engine: the nesting problem, its result, and a plain
// nesting call that puts the parts' bounding boxes onto the sheets in shelves. It does not rotate,
// mirror or fill holes, and draws no previews.
using System;
using System.Collections.Generic;

namespace AtlasManaged
{
    /// <summary>
    /// A part or a sheet as read from a job.
    /// </summary>
    public class ImportedGeometryInfo
    {
        public bool _bSheet;
        public string Name { get; set; }
        public LayeredGeometry LayeredGeometry { get; set; }
        public LayeredSheet LayeredSheet { get; set; }
    }

    public class LayeredGeometry
    {
        public ManagedGeometry NestGeometry { get; private set; }
        public Point ExtRefPoint { get; set; }
        public bool IsMirrored { get; set; }

        public LayeredGeometry(ManagedGeometry geometry)
        {
            NestGeometry = geometry;
        }

        /// <summary>
        /// A copy moved by (x, y) together with its reference point.
        /// </summary>
        public LayeredGeometry MovedCopy(double x, double y)
        {
            var copy = new LayeredGeometry(NestGeometry.Clone()) { IsMirrored = IsMirrored };
            copy.NestGeometry.Translate(x, y);
            if (ExtRefPoint != null)
                copy.ExtRefPoint = new Point(ExtRefPoint.X + x, ExtRefPoint.Y + y);
            return copy;
        }
    }

    public class LayeredSheet
    {
        private List<LayeredGeometry> _parts = new List<LayeredGeometry>();

        public ManagedGeometry Sheet { get; private set; }
        public Point ExtRefPoint { get; set; }
        public int NestQuantity { get; set; }
        public List<LayeredGeometry> Parts { get { return _parts; } }

        public LayeredSheet(ManagedGeometry geometry)
        {
            Sheet = geometry;
            NestQuantity = 1;
        }

        public LayeredSheet Clone()
        {
            var clone = new LayeredSheet(Sheet.Clone()) { ExtRefPoint = ExtRefPoint, NestQuantity = NestQuantity };
            clone._parts = _parts.ConvertAll(p => p.MovedCopy(0, 0));
            return clone;
        }
    }

    public class Result
    {
        private List<LayeredSheet> _layouts = new List<LayeredSheet>();
        private List<LayeredGeometry> _unplacedParts = new List<LayeredGeometry>();

        public List<LayeredSheet> Layouts { get { return _layouts; } }
        public List<LayeredGeometry> UnplacedParts { get { return _unplacedParts; } }
        public int Rank { get; set; }

        public int TotalPlacedCount
        {
            get
            {
                int count = 0;
                foreach (LayeredSheet layout in _layouts)
                    count += layout.Parts.Count * layout.NestQuantity;
                return count;
            }
        }

        public int TotalUnplacedCount
        {
            get
            {
                int count = 0;
                foreach (LayeredGeometry part in _unplacedParts)
                    count += part.NestGeometry.Quantity;
                return count;
            }
        }

        /// <summary>
        /// The placed parts' area over the used sheets' area, in percent.
        /// </summary>
        public double StraightLineUtilisation
        {
            get
            {
                double partArea = 0, sheetArea = 0;
                foreach (LayeredSheet layout in _layouts)
                {
                    sheetArea += layout.Sheet.Area * layout.NestQuantity;
                    foreach (LayeredGeometry part in layout.Parts)
                        partArea += part.NestGeometry.Area * layout.NestQuantity;
                }
                return sheetArea > 0 ? 100 * partArea / sheetArea : 0;
            }
        }

        public Result Clone()
        {
            var clone = new Result { Rank = Rank };
            clone._layouts = _layouts.ConvertAll(l => l.Clone());
            clone._unplacedParts = _unplacedParts.ConvertAll(p => p.MovedCopy(0, 0));
            return clone;
        }

        /// <summary>
        /// The stand-in makes no nests within nests, so there is nothing to expand.
        /// </summary>
        public static void ExpandNests(Result result)
        {
        }
    }

    public class NestProblem
    {
        private List<ImportedGeometryInfo> _parts = new List<ImportedGeometryInfo>();
        private List<ImportedGeometryInfo> _sheets = new List<ImportedGeometryInfo>();

        public List<ImportedGeometryInfo> Parts { get { return _parts; } }
        public List<ImportedGeometryInfo> Sheets { get { return _sheets; } }

        /// <summary>
        /// Previews belong to the engine's renderer, which the stand-in does not have.
        /// </summary>
        public void UpdatePreviews(int size)
        {
        }

        /// <summary>
        /// Places each part as often as its quantity, in the job's order, in shelves of bounding
        /// boxes from each sheet's minimum corner, keeping the spacing between parts and the edge
        /// spacing from the sheet's edges. Sheets are used in the job's order, each as often as its
        /// quantity; what does not fit is unplaced with the quantity left.
        /// </summary>
        public Result Nest(double spacing, double edgeSpacing)
        {
            var result = new Result { Rank = 1 };
            var left = new int[_parts.Count];
            for (int i = 0; i < _parts.Count; i++)
                left[i] = _parts[i].LayeredGeometry.NestGeometry.Quantity;

            foreach (ImportedGeometryInfo sheet in _sheets)
            {
                for (int copy = 0; copy < sheet.LayeredSheet.Sheet.Quantity; copy++)
                {
                    LayeredSheet layout = new LayeredSheet(sheet.LayeredSheet.Sheet.Clone()) { ExtRefPoint = sheet.LayeredSheet.ExtRefPoint };
                    FillSheet(layout, left, spacing, edgeSpacing);
                    if (layout.Parts.Count == 0)
                        break;
                    result.Layouts.Add(layout);
                }
            }

            for (int i = 0; i < _parts.Count; i++)
            {
                if (left[i] > 0)
                {
                    LayeredGeometry unplaced = _parts[i].LayeredGeometry.MovedCopy(0, 0);
                    unplaced.NestGeometry.Quantity = left[i];
                    result.UnplacedParts.Add(unplaced);
                }
            }
            return result;
        }

        private void FillSheet(LayeredSheet layout, int[] left, double spacing, double edgeSpacing)
        {
            ManagedGeometry sheet = layout.Sheet;
            double maxX = sheet.MaxX - edgeSpacing, maxY = sheet.MaxY - edgeSpacing;
            double x = sheet.MinX + edgeSpacing, y = sheet.MinY + edgeSpacing, shelfHeight = 0;

            for (int i = 0; i < _parts.Count; i++)
            {
                LayeredGeometry part = _parts[i].LayeredGeometry;
                ManagedGeometry geom = part.NestGeometry;
                double width = geom.MaxX - geom.MinX, height = geom.MaxY - geom.MinY;
                while (left[i] > 0)
                {
                    if (x + width > maxX && shelfHeight > 0)
                    {
                        x = sheet.MinX + edgeSpacing;
                        y += shelfHeight + spacing;
                        shelfHeight = 0;
                    }
                    if (x + width > maxX || y + height > maxY)
                        break;
                    layout.Parts.Add(part.MovedCopy(x - geom.MinX, y - geom.MinY));
                    left[i]--;
                    x += width + spacing;
                    shelfHeight = Math.Max(shelfHeight, height);
                }
            }
        }
    }
}
