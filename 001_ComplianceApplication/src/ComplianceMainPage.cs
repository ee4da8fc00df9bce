/*
 * Shows the user and PC names it is given and, when the window closes, deletes the tbl_connections
 * row for this PC and the configured product type, then exits the whole application. The
 * constructor's name and PC values are kept in fields for that delete and for error logging.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace ComplianceApplication
{
    public class ComplianceMainPage : Form
    {
        private Label lblUser;
        private Label lblPC;

        private string strUserName = string.Empty;
        private string strPCName = string.Empty;

        public ComplianceMainPage(string userName, string pcName)
        {
            strUserName = userName;
            strPCName = pcName;
            // Creates the labels, so it must run before their Text is set below.
            InitializeComponent();
            lblUser.Text = "User : " + userName;
            lblPC.Text = "PC : " + pcName;
        }

        private void InitializeComponent()
        {
            this.lblUser = new Label();
            this.lblPC = new Label();
            this.SuspendLayout();
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(20, 20);
            this.lblUser.Name = "lblUser";
            this.lblPC.AutoSize = true;
            this.lblPC.Location = new System.Drawing.Point(20, 50);
            this.lblPC.Name = "lblPC";
            this.ClientSize = new System.Drawing.Size(640, 400);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.lblPC);
            this.Name = "ComplianceMainPage";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Compliance";
            this.FormClosed += new FormClosedEventHandler(this.ComplianceMainPage_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void ComplianceMainPage_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // A missing or non-numeric ProductType setting throws here, skipping the delete
                // and landing in the log call.
                int productType = Convert.ToInt32(ConfigurationManager.AppSettings["ProductType"].ToString());
                using (var conn = new SqlConnection(Utility.getConnStr()))
                {
                    using (var cmd = new SqlCommand("Delete from tbl_connections where pc_name = @pc_name and product_type = @product_type", conn))
                    {
                        cmd.Parameters.AddWithValue("@pc_name", strPCName);
                        cmd.Parameters.AddWithValue("@product_type", productType);
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ErrorLogger(ex, strUserName, "ComplianceMainPage", "Close");
            }
            // Reached after either the delete or a logged failure.
            Application.Exit();
        }
    }
}
