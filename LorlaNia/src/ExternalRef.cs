/*
 * Holds a name, an integer GeomID and an X/Y reference pair, set once by the constructor and
 * exposed through read-only properties.
 */
namespace LorlaNia
{
    public class ExternalRef
    {
        public string Name { get { return _name; } }
        public int GeomID { get { return _geomID; } }
        public double RefX { get { return _refX; } }
        public double RefY { get { return _refY; } }

        /// <summary>
        /// The only constructor overwrites all four fields, so these initial values never survive
        /// construction.
        /// </summary>
        private string _name = "";
        private int _geomID = -1;
        private double _refX = -9.999999999e+9;
        private double _refY = -9.999999999e+9;

        public ExternalRef(string name, int geomID, double refX, double refY)
        {
            _name = name;
            _geomID = geomID;
            _refX = refX;
            _refY = refY;
        }
    }
}
