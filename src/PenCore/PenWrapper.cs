/*
 * Wraps a GDI+ Pen so a stroke is painted as one band half as wide as the pen, placed across the
 * width by PenMode through the pen's compound array. The constructor doubles the pen width so that
 * band keeps the original width, and HalfWidth reads and writes width in those terms.
 * InflateBounds grows a rectangle by as much as the band reaches past the path.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PenCore
{
    internal class PenWrapper : IDisposable
    {
        private float[] compoundArray;
        private readonly Pen pen;
        private PenMode compoundStyle;
        private bool enabled;

        /// <summary>
        /// Reuses one two-element array. Its pair gives the band's start and end as fractions of
        /// pen width: 左斜笔触 paints 0.5–1.0, 右斜笔触 paints 0–0.5, and anything else paints the middle
        /// 0.25–0.75.
        /// </summary>
        private float[] GetCompoundArray()
        {
            if (compoundArray == null)
            {
                compoundArray = new float[2];
            }

            switch (compoundStyle)
            {
                case PenMode.左斜笔触:
                    compoundArray[0] = 0.5f;
                    compoundArray[1] = 1.0f;
                    break;
                case PenMode.右斜笔触:
                    compoundArray[0] = 0.0f;
                    compoundArray[1] = 0.5f;
                    break;
                case PenMode.直笔触:
                default:
                    compoundArray[0] = 0.25f;
                    compoundArray[1] = 0.75f;
                    break;
            }

            return compoundArray;
        }

        public Pen Pen => pen;

        public int HalfWidth
        {
            get
            {
                // The cast comes before the division, so width 7.0 gives 3.
                return (int)Pen.Width / 2;
            }

            set
            {
                Pen.Width = value * 2;
            }
        }

        public Color PenColor
        {
            get
            {
                return Pen.Color;
            }

            set
            {
                Pen.Color = value;
            }
        }

        public PenMode Mode
        {
            get
            {
                return compoundStyle;
            }

            set
            {
                if (compoundStyle != value)
                {
                    compoundStyle = value;
                    // Only runs when the mode changes.
                    Pen.CompoundArray = GetCompoundArray();
                }
            }
        }

        public bool Enabled { get => enabled; set => enabled = value; }

        public Rectangle InflateBounds(Rectangle r)
        {
            // 左斜笔触 adds no inflation, and the rectangle comes back unchanged.
            if (IsVisible() && compoundStyle != PenMode.左斜笔触)
            {
                int inflateValue = HalfWidth;

                if (compoundStyle == PenMode.直笔触)
                {
                    // Only the middle half is painted, so a HalfWidth of 5 inflates by 3.
                    inflateValue = (int)Math.Ceiling(HalfWidth / 2.0);
                }

                r.Inflate(inflateValue, inflateValue);
            }

            return r;
        }

        public PenWrapper(Pen pen) : this(pen, true) { }

        protected PenWrapper(Pen pen, bool clone)
        {
            this.pen = clone ? (Pen)pen.Clone() : pen;
            Pen.Alignment = PenAlignment.Center;

            // Doubles the width and rounds it, so width 3 becomes 6 and HalfWidth reports 3.
            Pen.Width = Convert.ToInt32(Pen.Width * 2);

            Pen.CompoundArray = GetCompoundArray();
        }

        public bool IsVisible()
        {
            // A solid pen with zero alpha counts as invisible. Any other pen type counts as
            // visible once it has width.
            return HalfWidth > 0 && (Pen.PenType != PenType.SolidColor || PenColor.A > 0);
        }

        public static bool IsVisible(PenWrapper wrapper)
        {
            return wrapper != null && wrapper.IsVisible();
        }

        public void Dispose()
        {
            if (Pen != null)
            {
                // Disposes the pen even when the protected constructor was given clone = false and
                // the caller passed it in.
                Pen.Dispose();
            }
        }
    }
}
