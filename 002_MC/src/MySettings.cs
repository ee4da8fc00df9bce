/*
 * Builds one label and editor row per setting name, picking the editor from the type of the stored
 * value, and writes every editor back into the application settings when OK is clicked; Cancel
 * closes without writing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MC
{
    /// <summary>
    /// Edits the player's settings, one row a setting, and saves them on OK.
    /// </summary>
    public class MySettings : Form
    {
        /// <summary>
        /// Each entry must be a setting name; the order sets the rows from top to bottom.
        /// </summary>
        private static readonly string[] names = { "PixelsPerSecond", "CuttingWindowSize", "AutoScroll", "SpectrumForeColor", "RulerForeColor", "SliderForeColor", "WindowForeColor", "NoteForeColor", "SaveDir" };
        private readonly Control[] editors = new Control[names.Length];

        public MySettings()
        {
            Text = "Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // 30 pixels a row plus room for the buttons: nine rows give a height of 320.
            ClientSize = new Size(320, 30 * names.Length + 50);
            for (int i = 0; i < names.Length; i++)
            {
                Controls.Add(new Label { Text = names[i], Location = new Point(10, 13 + 30 * i), AutoSize = true });
                editors[i] = Editor(Properties.Settings.Default[names[i]]);
                editors[i].Location = new Point(150, 10 + 30 * i);
                editors[i].Width = 160;
                Controls.Add(editors[i]);
            }
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 30 * names.Length + 15) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 30 * names.Length + 15) };
            // Enter also clicks this through AcceptButton, so Save runs before the dialog closes
            // with OK.
            ok.Click += (s, e) => Save();
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static Control Editor(object value)
        {
            // Only 1 to 1000 can be entered.
            if (value is int)
                return new NumericUpDown { Minimum = 1, Maximum = 1000, Value = (int)value };
            if (value is bool)
                return new CheckBox { Checked = (bool)value };
            if (value is Color)
            {
                // The colour is held as the button's background and read back from there by Save.
                Button pick = new Button { BackColor = (Color)value };
                pick.Click += (s, e) =>
                {
                    using (ColorDialog dialog = new ColorDialog { Color = pick.BackColor })
                        if (dialog.ShowDialog() == DialogResult.OK)
                            pick.BackColor = dialog.Color;
                };
                return pick;
            }
            // Any other type is shown as its text.
            return new TextBox { Text = Convert.ToString(value) };
        }

        private void Save()
        {
            for (int i = 0; i < names.Length; i++)
            {
                Control editor = editors[i];
                // The editor's kind decides the type written: int, bool, Color, or otherwise the
                // text as a string.
                if (editor is NumericUpDown)
                    Properties.Settings.Default[names[i]] = (int)((NumericUpDown)editor).Value;
                else if (editor is CheckBox)
                    Properties.Settings.Default[names[i]] = ((CheckBox)editor).Checked;
                else if (editor is Button)
                    Properties.Settings.Default[names[i]] = editor.BackColor;
                else
                    Properties.Settings.Default[names[i]] = editor.Text;
            }
            // Persists the values; without it they last only for this run.
            Properties.Settings.Default.Save();
        }
    }
}
