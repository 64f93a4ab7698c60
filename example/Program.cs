/*
 * Builds one window with a row for each box kind: a name label, the box, and a label showing
 * whether the box's IsComplete holds. The state label is set once at start and again on every
 * TextChanged. Rows sit 30 pixels apart from y = 10, and Application.Run shows the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace StringBox
{
    static class Program
    {
        // One form with one box of each kind, each beside its name and whether it is complete.
        [STAThread]
        static void Main()
        {
            var boxes = new StringBox[]
            {
                new StringIPv4(), new StringPort(), new StringIPv4Port(), new StringEmailAddress(),
                new StringIPv6(), new StringNANPPhoneNumber(), new StringBox { Pattern = "[a-z]{0,8}" }
            };
            // The height gives 30 pixels per row plus 20, so seven boxes need 230.
            var form = new Form { Text = "StringBox example", ClientSize = new Size(500, 20 + 30 * boxes.Length) };
            var y = 10;
            foreach (var box in boxes)
            {
                // The plain StringBox's type name says nothing, so its pattern is shown instead.
                var name = box.GetType() == typeof(StringBox) ? "StringBox " + box.Pattern : box.GetType().Name;
                var state = new Label { Location = new Point(400, y + 3), AutoSize = true };
                EventHandler update = (sender, e) => state.Text = box.IsComplete() ? "complete" : "incomplete";
                // Called once before subscribing so the label shows a state before any edit.
                update(box, EventArgs.Empty);
                box.TextChanged += update;
                box.SetBounds(170, y, 220, 24);
                form.Controls.Add(new Label { Text = name, Location = new Point(10, y + 3), AutoSize = true });
                form.Controls.Add(box);
                form.Controls.Add(state);
                y += 30;
            }
            Application.Run(form);
        }
    }
}
