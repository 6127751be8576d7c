/*
 * Checks that AvoidControlFlicker counts freezes by counting Paint events of a shown panel. Also
 * checks that a UIRowsLayout whose rows are wider than itself shows and refreshes without
 * throwing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace QuavaVex.Tests
{
    public class ControlTests
    {
        [Fact]
        public void FreezePaintingRepaintsOnlyOnTheLastPendingUnfreeze()
        {
            using (var form = new Form())
            {
                var panel = new Panel { Dock = DockStyle.Fill };
                var hidden = new Panel { Visible = false };
                form.Controls.Add(panel);
                form.Controls.Add(hidden);
                form.Show();
                var paints = 0;
                panel.Paint += (s, e) => paints++;
                // Pending messages and invalidations are flushed before the count is reset and
                // again after the action. This way only painting caused by the action is counted.
                Func<Action, bool> repaints = action =>
                {
                    Application.DoEvents();
                    panel.Update();
                    paints = 0;
                    action();
                    Application.DoEvents();
                    panel.Update();
                    return paints > 0;
                };
                var flicker = new AvoidControlFlicker();

                // Two freezes and one unfreeze leave one freeze pending, so no repaint is
                // expected.
                Assert.False(repaints(() =>
                {
                    flicker.FreezePainting(panel, true);
                    flicker.FreezePainting(panel, true);
                    flicker.FreezePainting(panel, false);
                }));
                // The unfreeze that ends the last pending freeze repaints.
                Assert.True(repaints(() => flicker.FreezePainting(panel, false)));

                // An unfreeze with none pending and a freeze of a hidden control count nothing.
                Assert.True(repaints(() =>
                {
                    // If this stray unfreeze had made the count negative, or the hidden panel's
                    // freeze had counted, the final unfreeze would not end the last pending freeze
                    // and no repaint would occur.
                    flicker.FreezePainting(panel, false);
                    flicker.FreezePainting(hidden, true);
                    flicker.FreezePainting(panel, true);
                    flicker.FreezePainting(panel, false);
                }));
            }
        }

        [Fact]
        public void RowsLayoutHandlesItsMessagesWithRowsWiderThanItself()
        {
            using (var form = new Form { ClientSize = new Size(200, 100) })
            {
                var rows = new UIRowsLayout { Dock = DockStyle.Fill };
                for (var i = 0; i < 10; i++)
                    rows.Controls.Add(new Label { Text = "Row " + i, Width = 400, Top = i * 30 });
                form.Controls.Add(rows);
                form.Show();
                Application.DoEvents();
                // Refresh paints at once. The test passes when nothing throws and the handle
                // exists.
                rows.Refresh();
                Assert.True(rows.IsHandleCreated);
            }
        }
    }
}
