/*
 * A mutable value type of three doubles; ToString joins them with commas in the invariant culture,
 * e.g. 1.5,0,-2.
 */
using System.Globalization;

namespace Import
{
    public struct Vector3D
    {
        public double X;
        public double Y;
        public double Z;

        public override string ToString()
        {
            return (X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture) + "," + Z.ToString(CultureInfo.InvariantCulture));
        }
    }
}
