// Stand-in for the AtlasManaged nesting engine: the scene, the geometry cleaner that joins loose
// lines and arcs into closed outlines, and the id counter, with only the members that LorlaNia calls.
using System;
using System.Collections.Generic;

namespace AtlasManaged
{
    public class CadScene
    {
        private Dictionary<string, List<ManagedGeometry>> _layers = new Dictionary<string, List<ManagedGeometry>>();
        private List<ManagedGeometry> _nonLayeredGeometry = new List<ManagedGeometry>();

        public List<ManagedGeometry> NonLayeredGeometry { get { return _nonLayeredGeometry; } }

        public void AddLayerGeometry(string layer, ManagedGeometry geometry, bool bVisible)
        {
            if (!_layers.ContainsKey(layer))
                _layers.Add(layer, new List<ManagedGeometry>());
            _layers[layer].Add(geometry);
        }

        /// <summary>
        /// A new list of the geometry on every layer.
        /// </summary>
        public List<ManagedGeometry> GetAllLayerGeometry()
        {
            var all = new List<ManagedGeometry>();
            foreach (List<ManagedGeometry> layer in _layers.Values)
                all.AddRange(layer);
            return all;
        }

        public void AddGeometry(ManagedGeometry geometry)
        {
            _nonLayeredGeometry.Add(geometry);
        }
    }

    public static class GeometryCleaner
    {
        /// <summary>
        /// Joins lines and arcs whose ends meet within the tolerance into closed outlines, which go
        /// into cleaned. Pieces that close no outline go into cleaned as they are, and into shapes.
        /// Other geometry goes into cleaned unchanged.
        /// </summary>
        public static void CleanGeometry(List<ManagedGeometry> geometry, ref List<ManagedGeometry> cleaned, ref List<ManagedGeometry> shapes, double tolerance)
        {
            var loose = new List<ManagedSegment>();
            foreach (ManagedGeometry geom in geometry)
            {
                if (geom is ManagedSegment)
                    loose.Add((ManagedSegment)geom);
                else
                    cleaned.Add(geom);
            }

            while (loose.Count > 0)
            {
                var chain = new List<ManagedSegment> { loose[0] };
                var used = new List<ManagedSegment> { loose[0] };
                loose.RemoveAt(0);
                bool bClosed = false;
                while (!bClosed)
                {
                    ManagedSegment last = chain[chain.Count - 1];
                    if (chain.Count > 1 && Distance(last.X2, last.Y2, chain[0].X1, chain[0].Y1) <= tolerance)
                    {
                        bClosed = true;
                        break;
                    }
                    int next = -1;
                    bool bReverse = false;
                    double best = double.MaxValue;
                    for (int i = 0; i < loose.Count; i++)
                    {
                        double toStart = Distance(last.X2, last.Y2, loose[i].X1, loose[i].Y1);
                        double toEnd = Distance(last.X2, last.Y2, loose[i].X2, loose[i].Y2);
                        if (toStart <= tolerance && toStart < best)
                        {
                            next = i;
                            bReverse = false;
                            best = toStart;
                        }
                        if (toEnd <= tolerance && toEnd < best)
                        {
                            next = i;
                            bReverse = true;
                            best = toEnd;
                        }
                    }
                    if (next < 0)
                        break;
                    used.Add(loose[next]);
                    chain.Add(bReverse ? loose[next].Reversed() : loose[next]);
                    loose.RemoveAt(next);
                }

                if (bClosed)
                {
                    cleaned.Add(new ManagedProfile(chain));
                }
                else
                {
                    cleaned.AddRange(used);
                    shapes.AddRange(used);
                }
            }
        }

        private static double Distance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
        }
    }

    public static class GeomIDFactory
    {
        private static int _lastGeomID;

        /// <summary>
        /// One rising counter for sheets and parts alike, so ids never repeat.
        /// </summary>
        public static int GetNextGeomID()
        {
            return System.Threading.Interlocked.Increment(ref _lastGeomID);
        }
    }
}
