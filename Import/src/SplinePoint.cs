/*
 * A Point carrying a knot flag, with the small arithmetic SplineCreator uses to blend control
 * points. scale returns a new scaled point, and add changes this point in place.
 */
namespace Import
{
    public class SplinePoint : Point
    {
        /// <summary>
        /// Set by SplineCreator.GetPoints for samples taken exactly at a knot, and read by
        /// LineArcFitting to end a primitive there. Clone and scale do not copy it.
        /// </summary>
        internal bool m_bIsKnot;

        public SplinePoint()
            : base(0, 0, 0)
        {
        }

        public SplinePoint(double x, double y, double z)
            : base(x, y, z)
        {
        }

        public SplinePoint Clone()
        {
            return (new SplinePoint(_x, _y, _z));
        }

        internal SplinePoint scale(double d)
        {
            return (new SplinePoint(_x * d, _y * d, _z * d));
        }

        internal void add(SplinePoint other)
        {
            _x += other._x;
            _y += other._y;
            _z += other._z;
        }

        internal void set(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        internal double DistanceTo(SplinePoint splinePoint)
        {
            double dx = _x - splinePoint._x;
            double dy = _y - splinePoint._y;
            // Distance in the XY plane only; z is ignored.
            return (System.Math.Sqrt((dx * dx) + (dy * dy)));
        }
    }
}
