/*
 * Draws rounded rectangles with soft drop shadows and measures text using GDI+.
 * DrawRoundedRectShadow builds a rounded path and has the nested ShadowRenderer fill a translated
 * copy of it into a padded bitmap. The renderer then blurs that bitmap's alpha channel. The bitmap
 * is drawn at the shape's expanded and offset position, and PaintPath paints the shape over it.
 * Both the bitmap padding and the drawing position inflate by twice the shadow size on each side,
 * which keeps the shadow centred under the shape; GetShadowBounds applies the same expansion to
 * report the area such a drawing covers. No state is shared between calls.
 */
#pragma warning disable CS1591

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using PenCore;

namespace Drawing.Helpers
{
    internal static class GraphicsHelper
    {
        /// <summary>
        /// GetDC with a zero window handle returns the device context of the whole screen; every
        /// such context must be handed back through ReleaseDC.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("User32.dll")]
        private static extern bool ReleaseDC(IntPtr hwnd, IntPtr hdc);

        /// <summary>
        /// 获取扩展Rect
        /// </summary>
        /// <param name="rt">初始矩形</param>
        /// <param name="pen">画笔</param>
        /// <param name="offsetWidth">宽度变化</param>
        /// <param name="offsetX">X偏移</param>
        /// <param name="offsetY">Y偏移</param>
        /// <returns>扩展矩形</returns>
        public static Rectangle GetShadowBounds(Rectangle rt, PenWrapper pen = null, int offsetWidth = 0, int offsetX = 0, int offsetY = 0)
        {
            // With a pen, the outline's extent is added first, so the shadow area grows around the
            // stroked shape rather than the bare rectangle.
            if (pen != null)
            {
                rt = pen.InflateBounds(rt);
            }

            // ExpandRect inflates by twice offsetWidth per side. For example, rt (10,10,100,50)
            // with offsetWidth 3 becomes (4,4,112,62), and an offset of (2,2) moves it to
            // (6,6,112,62).
            Rectangle offsetRect = ShadowRenderer.ExpandRect(rt, offsetWidth);
            offsetRect.Offset(offsetX, offsetY);
            // The union keeps the unshifted shape inside the result even when a large offset
            // pushes the shadow away from it; in the example above the union is (6,6,112,62).
            return Rectangle.Union(rt, offsetRect);
        }

        /// <summary>
        /// 计算字符串宽度和高度
        /// </summary>
        /// <param name="s">字符串</param>
        /// <param name="f">字体Font</param>
        /// <param name="textWidth">指示宽度参数，如大于0则按指定宽度换行计算</param>
        /// <param name="format">文本格式化方式</param>
        /// <returns>字符宽高的大小</returns>
        public static SizeF MeasureText(string s, Font f, int textWidth = 0, StringFormat format = null)
        {
            // A positive width gives a layout box of that width and a very tall height, so text
            // wraps only at the width. Otherwise the size is 0×0, which GDI+ treats as no layout
            // limit, so lines break only at explicit newlines.
            return MeasureTextSize(s, f, new SizeF(textWidth, textWidth > 0 ? 999999 : 0), format);
        }

        public static SizeF MeasureTextSize(string s, Font f, SizeF layoutArea, StringFormat format = null)
        {
            IntPtr hdc = IntPtr.Zero;
            Graphics g = null;
            try
            {
                // Measuring against the screen context gives sizes at screen resolution without
                // needing a control or an image.
                hdc = GetDC(IntPtr.Zero);
                g = Graphics.FromHdc(hdc);
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                return g.MeasureString(s, f, layoutArea, format);
            }
            finally
            {
                // The Graphics is disposed before the context is released because it draws through
                // that context; the null and zero checks cover a failure in GetDC or FromHdc.
                if (g != null)
                {
                    g.Dispose();
                }
                if (hdc != IntPtr.Zero)
                {
                    ReleaseDC(IntPtr.Zero, hdc);
                }
            }
        }

        /// <summary>
        /// 取得圆角矩形图形
        /// </summary>
        /// <param name="rect">矩形</param>
        /// <param name="radius">角角半径</param>
        /// <returns>矩形图形</returns>
        private static GraphicsPath CreateRoundedPath(Rectangle rect, int radius)
        {
            // The radius is clamped to half the shorter side so that opposite corner arcs never
            // overlap. For example, a 40×20 rectangle with radius 15 uses radius 10.
            radius = Math.Min(radius, Math.Min(rect.Width, rect.Height) / 2);

            GraphicsPath gp = new GraphicsPath();

            // Zero, negative or clamped-away radii, including rectangles thinner than 2 pixels,
            // fall back to a plain rectangle.
            if (radius < 1)
            {
                gp.AddRectangle(rect);
                return gp;
            }

            var d = radius * 2;

            Rectangle arcRect = new Rectangle(rect.X, rect.Y, d, d);
            // Each arc is a quarter circle inside a d×d box placed in one corner; GraphicsPath
            // joins consecutive arcs with straight edges, which form the sides.
            gp.AddArc(arcRect, 180, 90);//左上圆

            arcRect.X = rect.X + rect.Width - d;
            gp.AddArc(arcRect, 270, 90);//右上圆

            arcRect.Y = rect.Y + rect.Height - d;
            gp.AddArc(arcRect, 0, 90);//右下圆

            arcRect.X = rect.X;
            gp.AddArc(arcRect, 90, 90);//左下圆
            gp.CloseFigure();

            return gp;
        }

        /// <summary>
        /// 绘制带阴影的圆角矩形，阴影使用图片实现
        /// </summary>
        /// <param name="g">Device Context</param>
        /// <param name="rt">矩形</param>
        /// <param name="brush">填充画刷</param>
        /// <param name="pen">边框画笔</param>
        /// <param name="radius">圆角半径</param>
        /// <param name="color">阴影颜色</param>
        /// <param name="shadow">阴影大小</param>
        /// <param name="offsetX">X偏移</param>
        /// <param name="offsetY">Y偏移</param>
        public static void DrawRoundedRectShadow(Graphics g, Rectangle rt, Brush brush, PenWrapper pen, int radius, Color color, int shadow = 0, int offsetX = 0, int offsetY = 0)
        {
            // A fully transparent colour, or a shadow with no blur and no offset, would be
            // invisible or hidden under the shape, so only the shape is painted.
            if (color.A == 0 || (shadow == 0 && offsetX == 0 && offsetY == 0))
            {
                FillRoundedRect(g, rt, brush, pen, radius);
                return;
            }
            GraphicsPath gp = null;
            Bitmap shBitmap = null;
            try
            {
                gp = CreateRoundedPath(rt, radius);
                shBitmap = ShadowRenderer.RenderShadowBitmap(gp, color, shadow);
                // This inflates by the same 2×shadow margin that ComputeShadowRect gives the
                // bitmap, so the bitmap's top-left lands exactly that far above and left of the
                // shape before the offset is applied.
                Rectangle rect = ShadowRenderer.ExpandRect(rt, shadow);
                rect.Offset(offsetX, offsetY);
                g.DrawImageUnscaled(shBitmap, rect.Location);
                // The shape is painted after the shadow image so that it covers the shadow.
                PaintPath(g, gp, brush, pen);
            }
            finally
            {
                if (gp != null) gp.Dispose();
                if (shBitmap != null) shBitmap.Dispose();
            }
        }

        /// <summary>
        /// 画圆角矩形
        /// </summary>
        /// <param name="g">Device Context</param>
        /// <param name="rt">矩形</param>
        /// <param name="brush">画刷</param>
        /// <param name="pen">画笔</param>
        /// <param name="radius">角角半径</param>
        public static void FillRoundedRect(Graphics g, Rectangle rt, Brush brush = null, PenWrapper pen = null, int radius = 0)
        {
            using (var path = CreateRoundedPath(rt, radius))
            {
                PaintPath(g, path, brush, pen);
            }
        }

        public static void PaintPath(Graphics g, GraphicsPath path, Brush brush = null, PenWrapper pen = null)
        {
            // An enabled pen is drawn before the fill, so the fill covers the inner half of the
            // stroke. A disabled pen is drawn after the fill, so its whole width stays visible on
            // top.
            if (pen != null && PenWrapper.IsVisible(pen) && pen.Enabled)
            {
                g.DrawPath(pen.Pen, path);
            }

            if (brush != null)
            {
                g.FillPath(brush, path);
            }

            if (pen != null && PenWrapper.IsVisible(pen) && !pen.Enabled)
            {
                g.DrawPath(pen.Pen, path);
            }
        }

        private static class ShadowRenderer
        {
            /// <summary>
            /// 获取用于绘制阴影图片的矩形
            /// </summary>
            /// <param name="path">图形</param>
            /// <param name="shadow">阴影大小</param>
            /// <param name="pathBounds">图形的边界矩形</param>
            /// <param name="offsetWidth">偏移宽度</param>
            /// <returns>阴影图片的矩形</returns>
            public static Rectangle ComputeShadowRect(GraphicsPath path, int shadow, out Rectangle pathBounds, out int offsetWidth)
            {
                // The float bounds are rounded outward to whole pixels. The result gains 2×shadow
                // on every side, so 100×50 bounds with shadow 5 give a 140×90 bitmap; this padding
                // leaves room for the blur to spread.
                Rectangle rectResult = pathBounds = Rectangle.Ceiling(path.GetBounds());
                offsetWidth = shadow * 2;
                rectResult.Inflate(offsetWidth, offsetWidth);
                return rectResult;
            }

            public static Rectangle ExpandRect(Rectangle rect, int width)
            {
                int offset = width * 2;
                rect.Inflate(offset, offset);
                return rect;
            }

            public static Bitmap RenderShadowBitmap(GraphicsPath path, Color color, int shadow = 5)
            {
                Rectangle pathBounds;
                int offsetWidth;
                Rectangle rt = ComputeShadowRect(path, shadow, out pathBounds, out offsetWidth);
                // A new Bitmap starts fully transparent in 32-bit ARGB, so an invisible colour
                // yields an empty image of the right size.
                Bitmap bitmap = new Bitmap(rt.Width, rt.Height);
                if (color.A == 0)
                {
                    return bitmap;
                }

                Graphics g = null;
                SolidBrush brush = null;
                GraphicsPath shadowPath = null;
                Matrix matrix = null;
                try
                {
                    matrix = new Matrix();
                    // The translation moves the path's bounds corner to (offsetWidth,
                    // offsetWidth), which centres the shape inside the padded bitmap.
                    matrix.Translate(-pathBounds.X + offsetWidth, -pathBounds.Y + offsetWidth);
                    // A clone is transformed, so the caller's path keeps its coordinates and can
                    // still be painted afterwards.
                    shadowPath = (GraphicsPath)path.Clone();
                    shadowPath.Transform(matrix);
                    brush = new SolidBrush(color);
                    g = Graphics.FromImage(bitmap);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.FillPath(brush, shadowPath);
                }
                finally
                {
                    if (g != null) g.Dispose();
                    if (brush != null) brush.Dispose();
                    if (shadowPath != null) shadowPath.Dispose();
                    if (matrix != null) matrix.Dispose();
                }

                // With no blur the bitmap is a hard-edged silhouette, which still serves as an
                // offset shadow.
                if (shadow <= 0) return bitmap;

                BitmapData bmpData = null;
                try
                {
                    bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                    // Two box-blur passes in a row produce a smoother, tent-shaped falloff than a
                    // single wider pass. Each pass needs the bitmap to be at least 2×shadow+1
                    // pixels on each side, which the 4×shadow padding guarantees.
                    ApplyBlur(bmpData, shadow, color);
                    ApplyBlur(bmpData, shadow, color);
                    return bitmap;
                }
                finally
                {
                    // The bits are unlocked in the finally block, so they are written back even
                    // though the return comes first.
                    bitmap.UnlockBits(bmpData);
                }
            }

            /// <summary>
            /// 模糊图片的透明度通道
            /// </summary>
            /// <param name="bmpData">图片数据, 算法直接更改此数据</param>
            /// <param name="blurLv">模糊级别，越大越模糊</param>
            /// <param name="color">透明像素使用的颜色</param>
            private static void ApplyBlur(BitmapData bmpData, int blurLv, Color color)
            {
                // Pixels are copied into a managed array, processed there, and copied back at the
                // end; in memory each 32bpp pixel is stored as blue, green, red, alpha.
                byte[] pixelBuffer = new byte[bmpData.Stride * bmpData.Height];
                Marshal.Copy(bmpData.Scan0, pixelBuffer, 0, pixelBuffer.Length);

                byte R = color.R;
                byte G = color.G;
                byte B = color.B;

                // Only alpha is blurred. Fully transparent pixels start as black, so they take the
                // shadow colour; once the blur gives them some alpha, they show that colour
                // instead of darkening.
                for (int i = 3; i < pixelBuffer.Length; i += 4)
                {
                    if (pixelBuffer[i] == 0)
                    {
                        pixelBuffer[i - 1] = R;
                        pixelBuffer[i - 2] = G;
                        pixelBuffer[i - 3] = B;
                    }
                }

                byte[] resultBuffer = new byte[pixelBuffer.Length];
                // The box window covers blurLv pixels on each side of the centre plus the centre
                // itself; a running sum adds the entering pixel and drops the leaving one, so each
                // output pixel costs constant time.
                int matrixSize = blurLv * 2 + 1;
                int stride = bmpData.Stride;
                int width = bmpData.Width;
                int height = bmpData.Height;

                for (int y = 0; y < height; y++)
                {
                    int ti = y * stride;
                    int li = ti;
                    int ri = ti + blurLv * 4;
                    int first = pixelBuffer[ti + 3];
                    int last = pixelBuffer[ti + stride - 1];
                    // Pixels beyond the left edge count as copies of the first pixel. The starting
                    // sum is the window centred one pixel before the row: blurLv+1 copies of the
                    // first value plus the row's first blurLv values.
                    int sum = (blurLv + 1) * first;

                    for (int j = 0; j < blurLv; j++)
                    {
                        sum += pixelBuffer[ti + j * 4 + 3];
                    }

                    // Worked example with blurLv 1 and row alphas 0,255,0,0: the sum starts at 0,
                    // becomes 255 (output 85), stays 255 (85), stays 255 after the middle loop
                    // adds 0 and drops 0 (85), and drops to 0 at the right edge (0).
                    for (int j = 0; j <= blurLv; j++)
                    {
                        sum += pixelBuffer[ri + 3] - first;
                        resultBuffer[ti + 3] = (byte)(sum / matrixSize);
                        ri += 4;
                        ti += 4;
                    }

                    for (int j = blurLv + 1; j < width - blurLv; j++)
                    {
                        sum += pixelBuffer[ri + 3] - pixelBuffer[li + 3];
                        resultBuffer[ti + 3] = (byte)(sum / matrixSize);
                        li += 4;
                        ri += 4;
                        ti += 4;
                    }

                    // Near the right edge the entering pixel is clamped to the last alpha in the
                    // row, mirroring the left-edge handling.
                    for (int j = width - blurLv; j < width; j++)
                    {
                        sum += last - pixelBuffer[li + 3];
                        resultBuffer[ti + 3] = (byte)(sum / matrixSize);
                        li += 4;
                        ti += 4;
                    }
                }

                // The vertical pass repeats the same running sum down each column of the
                // horizontal result, stepping by stride, and writes alpha back into pixelBuffer,
                // whose colour bytes are still in place.
                for (int x = 0; x < width; x++)
                {
                    int ti = x * 4;
                    int li = ti;
                    int ri = ti + blurLv * stride;
                    int first = resultBuffer[ti + 3];
                    int last = resultBuffer[ti + (height - 1) * stride + 3];
                    int sum = (blurLv + 1) * first;

                    for (int j = 0; j < blurLv; j++)
                    {
                        sum += resultBuffer[ti + j * stride + 3];
                    }

                    for (int j = 0; j <= blurLv; j++)
                    {
                        sum += resultBuffer[ri + 3] - first;
                        pixelBuffer[ti + 3] = (byte)(sum / matrixSize);
                        ri += stride;
                        ti += stride;
                    }

                    for (int j = blurLv + 1; j < height - blurLv; j++)
                    {
                        sum += resultBuffer[ri + 3] - resultBuffer[li + 3];
                        pixelBuffer[ti + 3] = (byte)(sum / matrixSize);
                        li += stride;
                        ri += stride;
                        ti += stride;
                    }

                    for (int j = height - blurLv; j < height; j++)
                    {
                        sum += last - resultBuffer[li + 3];
                        pixelBuffer[ti + 3] = (byte)(sum / matrixSize);
                        li += stride;
                        ti += stride;
                    }
                }

                // Integer division truncates, so each pass can lower an alpha by less than one
                // unit; the sums stay within 255×window and cannot overflow an int.
                Marshal.Copy(pixelBuffer, 0, bmpData.Scan0, pixelBuffer.Length);
            }
        }
    }
}
