/*
 * Shows a Windows Forms window whose rows come from ExampleConfig settings, and a badge in a
 * separate LayeredWindow beside it. Settings are loaded from the default file, and they are saved
 * when loading fails. When the form first shows, the rows are added while painting is frozen. The
 * badge bitmap is drawn by DrawBadge and placed at the form's right edge, level with its top.
 * Closing the form closes the popup.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace QuavaVex.Example
{
    [Description("QuavaVex example settings")]
    public class ExampleConfig : XmlConfig<ExampleConfig>
    {
        [Description("How many rows the window shows")]
        public int Rows { get; set; } = 8;

        [Description("Text of each row")]
        public string RowText { get; set; } = "A row from ExampleConfig.xml";
    }

    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // Settings come from ExampleConfig.xml beside the program, which is written on the first start.
            var config = ExampleConfig.Current;
            // Load returns false for a missing or unreadable file, and in that case the settings
            // are left as they were. The defaults are then saved, so the next start finds a file.
            if (!config.Load(null))
                config.Save(null);

            var form = new Form { Text = "QuavaVex example", ClientSize = new Size(360, 160) };
            var rows = new UIRowsLayout { Dock = DockStyle.Fill };
            form.Controls.Add(rows);
            // popup stays null until Shown runs, and the ?. in FormClosed allows for that.
            LayeredWindow popup = null;

            form.Shown += (s, e) =>
            {
                var flicker = new AvoidControlFlicker();
                // Freezing before the loop and unfreezing after it lets all the labels appear with
                // one repaint rather than one per Add.
                flicker.FreezePainting(rows, true);
                for (var i = 0; i < config.Rows; i++)
                    rows.Controls.Add(new Label { Text = (i + 1) + ". " + config.RowText, Top = i * 24, AutoSize = true });
                flicker.FreezePainting(rows, false);

                popup = new LayeredWindow(DrawBadge()) { Location = new Point(form.Right, form.Top) };
                popup.Show();
            };
            form.FormClosed += (s, e) => popup?.Close();

            Application.Run(form);
        }

        private static Bitmap DrawBadge()
        {
            var bitmap = new Bitmap(120, 40);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // A 119 by 39 ellipse stays inside the 120 by 40 bitmap. An alpha of 200 out of
                // 255 makes the fill partly see-through.
                g.FillEllipse(new SolidBrush(Color.FromArgb(200, Color.SteelBlue)), 0, 0, 119, 39);
                g.DrawString("QuavaVex", SystemFonts.DefaultFont, Brushes.White, 30, 13);
            }

            return bitmap;
        }
    }
}
