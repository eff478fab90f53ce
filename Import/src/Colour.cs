/*
 * Mutable ARGB colour defaulting to opaque white, whose #AARRGGBB hex text from ToString is also
 * the basis of hashing and ordering.
 */
using System;
using System.Xml.Serialization;

namespace Import
{
    public class Colour : IComparable
    {
        // white is default
        private byte _a = 255;
        private byte _r = 255;
        private byte _g = 255;
        private byte _b = 255;

        public byte A
        {
            get
            {
                return _a;
            }
            set
            {
                _a = value;
            }
        }

        public byte R
        {
            get
            {
                return _r;
            }
            set
            {
                _r = value;
            }
        }

        public byte G
        {
            get
            {
                return _g;
            }
            set
            {
                _g = value;
            }

        }

        public byte B
        {
            get
            {
                return _b;
            }
            set
            {
                _b = value;
            }

        }

        public Colour()
        {

        }
        /// <summary>
        /// Skips the first character and reads the rest as hex, top byte alpha, so ToString output
        /// reads back unchanged. Example: "#80FF0000" gives A 128, R 255, G 0, B 0; a six-digit
        /// string leaves A at 0. Eight digits with the high bit set parse as a negative int, which
        /// the masks still split correctly.
        /// </summary>
        public Colour(string hexValue)
        {
            int value = Convert.ToInt32(hexValue.Substring(1), 16);
            _a = (byte)(value >> 24 & 0xFF);
            _r = (byte)(value >> 16 & 0xFF);
            _g = (byte)(value >> 8 & 0xFF);
            _b = (byte)(value & 0xFF);
        }
        
        public Colour(byte alpha, byte red, byte green, byte blue)
        {
            _a = alpha;
            _r = red;
            _g = green;
            _b = blue;
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", _a, _r, _g, _b);
        }

        public string ToStringNoAlpha()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", _r, _g, _b);
        }

        private string ToHexNumberString()
        {
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", _a, _r, _g, _b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Colour colourObj = obj as Colour;
            if (colourObj == null)
            {
                return false;
            }
            else
            {
                return _a == colourObj._a && _r == colourObj._r && _g == colourObj._g && _b == colourObj._b;
            }
        }

        public bool Equals(Colour colour)
        {
            if (colour == null)
            {
                return false;
            }

            return _a == colour._a && _r == colour._r && _g == colour._g && _b == colour._b;
        }

        /// <summary>
        /// Equals the four bytes packed as AARRGGBB, so equal colours share a hash; values with
        /// alpha 128 or more are negative.
        /// </summary>
        public override int GetHashCode()
        {
            return Convert.ToInt32(ToHexNumberString(), 16);
        }

        /// <summary>
        /// Null sorts first; otherwise the other colour's string is compared against this one's, so
        /// an ascending sort gives descending #AARRGGBB order.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            Colour colourObj = obj as Colour;
            if (colourObj != null)
            {
                return colourObj.ToString().CompareTo(ToString());
            }
            else
            {
                throw new ArgumentException("Object is not a Colour");
            }
        }

        /// <summary>
        /// One shared instance; since its properties can be set, a change to it is seen wherever it
        /// is used.
        /// </summary>
        public static Colour White = new Colour(255, 255, 255, 255);
    }
}
