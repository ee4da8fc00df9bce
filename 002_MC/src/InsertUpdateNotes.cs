/*
 * A modal note editor: the caller fills its public fields, shows it, and reads noteLabel and
 * DialogResult afterwards. On load it fills the category list from tbl_notes_category; on OK it
 * writes one tblvrnotes row over OLE DB, inserting for the last entry of notesPos and notesNo
 * unless update is set, in which case it rewrites the row with note_id. A database error is shown
 * in a message box and keeps the dialog open.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;

namespace MC
{
    /// <summary>
    /// Takes a note's category and text and, on OK, inserts it as a tblvrnotes row for the newest
    /// note of notesPos/notesNo, or with update set changes row note_id. noteLabel then holds the
    /// caption to show at the note.
    /// </summary>
    public class InsertUpdateNotes : Form
    {
        /// <summary>
        /// Set by the caller before the form loads; connectionString serves both the category read
        /// and the note write.
        /// </summary>
        public string callID, userID, fileName, connectionString, category, noteLabel;
        public ArrayList notesPos, notesNo, noteCaption;
        /// <summary>
        /// pixelPerSec turns the note's content pixel into the stored position.
        /// </summary>
        public int pixelPerSec, note_id;
        public bool update;
        public TextBox txtNote = new TextBox { Multiline = true, Location = new Point(10, 40), Size = new Size(300, 80) };
        public Button btnOk = new Button { Text = "&OK", Location = new Point(150, 130) };
        private Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 130) };
        private ComboBox cboCategory = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 10), Width = 300 };

        public InsertUpdateNotes()
        {
            Text = "Note";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 165);
            Controls.AddRange(new Control[] { cboCategory, txtNote, btnOk, btnCancel });
            CancelButton = btnCancel;
            Load += InsertUpdateNotes_Load;
            btnOk.Click += btnOk_Click;
        }

        private void InsertUpdateNotes_Load(object sender, EventArgs e)
        {
            try
            {
                DataTable categories = new DataTable();
                // The adapter opens and closes the connection itself.
                using (OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT category_id, description FROM tbl_notes_category", connectionString))
                    adapter.Fill(categories);
                cboCategory.DisplayMember = "description";
                cboCategory.ValueMember = "category_id";
                cboCategory.DataSource = categories;
                // Selects by description text, not by category_id.
                if (category != null)
                    cboCategory.Text = category;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Media Center: Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // The caption shown at the note is the full note text.
                noteLabel = txtNote.Text;
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    OleDbCommand com = new OleDbCommand("", connection);
                    // OLE DB parameters are positional: the Add calls follow the "?" marks.
                    if (update)
                    {
                        com.CommandText = "UPDATE tblvrnotes SET note=?, category_id=?, note_caption=? WHERE note_id=?";
                        com.Parameters.AddWithValue("@note", txtNote.Text);
                        com.Parameters.AddWithValue("@category_id", cboCategory.SelectedValue);
                        com.Parameters.AddWithValue("@note_caption", noteLabel);
                        com.Parameters.AddWithValue("@note_id", note_id);
                    }
                    else
                    {
                        // The note just added by the caller is taken to be the last entry; an
                        // empty list gives -1 and the read below throws into the error box.
                        int last = notesPos.Count - 1;
                        com.CommandText = "INSERT INTO tblvrnotes (call_id, user_id, filename, note, category_id, note_date, note_position, note_num, note_caption) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)";
                        com.Parameters.AddWithValue("@call_id", callID);
                        com.Parameters.AddWithValue("@user_id", userID);
                        com.Parameters.AddWithValue("@filename", fileName);
                        com.Parameters.AddWithValue("@note", txtNote.Text);
                        com.Parameters.AddWithValue("@category_id", cboCategory.SelectedValue);
                        com.Parameters.AddWithValue("@note_date", DateTime.Now);
                        // Integer division truncates to whole seconds: pixel 125 at 10 px/s stores
                        // 12.
                        com.Parameters.AddWithValue("@note_position", (int)notesPos[last] / pixelPerSec);
                        com.Parameters.AddWithValue("@note_num", notesNo[last]);
                        com.Parameters.AddWithValue("@note_caption", noteLabel);
                    }
                    connection.Open();
                    com.ExecuteNonQuery();
                }
                // Closes a dialog shown with ShowDialog and reports success to the caller.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // DialogResult stays unset, so the dialog stays open for another try or Cancel.
                MessageBox.Show(ex.Message, "Media Center: Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
