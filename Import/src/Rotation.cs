/*
 * Rotates points in place about a fixed pivot in the XY plane. The cosine and sine of the angle
 * are cached once, in radians as passed to Math.Cos, so each call only multiplies and adds.
 */
using System;

namespace Import
{
    public class Rotation
    {
        internal double _aboutX;
        internal double _aboutY;
        internal double _cosAngle;
        internal double _sinAngle;
        internal double _angle;

        public Rotation(double aboutX, double aboutY, double angle)
        {
            _aboutX = aboutX;
            _aboutY = aboutY;
            _cosAngle = Math.Cos(angle);
            _sinAngle = Math.Sin(angle);
            _angle = angle;
        }

        public void RotatePoint(Point point)
        {
            // Expands to (x−ax)cos − (y−ay)sin + ax and (x−ax)sin + (y−ay)cos + ay, a
            // counter-clockwise turn that leaves z untouched. E.g. (1,0) about (0,0) by π/2 gives
            // (0,1).
            double newX = ((point._x * _cosAngle) + ((point._y * -_sinAngle) - (_aboutX * _cosAngle)) + (_aboutY * _sinAngle)) + _aboutX;
            double newY = ((point._x * _sinAngle) + ((point._y * _cosAngle) - (_aboutX * _sinAngle) - (_aboutY * _cosAngle))) + _aboutY;
            point._x = newX;
            point._y = newY;
        }
    }
}
