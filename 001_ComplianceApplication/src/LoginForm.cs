/*
 * Shows a sign-in form that checks a typed user name and password against tbl_login, then admits
 * the user only if a per-machine session rule and a licence count in tbl_system allow it. A click
 * on the login button reads both boxes, fetches the matching row, requires usertype 1 and a
 * matching PBKDF2 hash, then calls IsConcurrentLoginAllowed. On success it inserts a
 * tbl_connections row for this PC, hides itself and opens ComplianceMainPage. The single entity
 * context in db serves both the login query and the session check. Themes come from the ThemeID
 * app setting when the form loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using ComplianceApplication;
using Telerik.WinControls.UI;

namespace ComplianceApplication
{
    public partial class LoginForm : Form
    {
        private RadTextBox txtPassword;
        private RadTextBox txtUserName;
        private RadButton btnLogin;
        private RadPanel radPanel1;
        private Telerik.WinControls.Themes.BreezeTheme breezeTheme1;
        private Telerik.WinControls.Themes.Office2010BlueTheme office2010BlueTheme1;
        private Telerik.WinControls.RoundRectShape roundRectShape1;
        private RadButton btnCancel;
        private Telerik.WinControls.Themes.TelerikMetroTouchTheme telerikMetroTouchTheme1;
        private Telerik.WinControls.Themes.VisualStudio2012LightTheme visualStudio2012LightTheme1;
        private Telerik.WinControls.Themes.TelerikMetroTheme telerikMetroTheme1;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel5;
        private Panel panel3;
        private Panel panel4;
        private RadPanel radPanel2;
        private RadPanel radPanel3;

        /// <summary>
        /// Set from the text boxes on each login click and kept afterwards; the user name is passed
        /// on to ComplianceMainPage.
        /// </summary>
        public string strPassword = string.Empty;
        public string strUserName = string.Empty;

        /// <summary>
        /// One entity context lives as long as the form and is shared by the login lookup and
        /// IsConcurrentLoginAllowed.
        /// </summary>
        belrerenEntities db = new belrerenEntities();

        private System.ComponentModel.IContainer components = null;

        public LoginForm()
        {
            InitializeComponent();
            // Focus starts on the login button rather than on a text box.
            this.ActiveControl = btnLogin;
        }

        private void LoginForm_Load(object sender, EventArgs e)
        {
            ApplyTheme();
        }

        /// <summary>
        /// Maps the numeric ThemeID app setting to a Telerik theme name and sets it on the two text
        /// boxes and two buttons only; the panels and the form keep their own look.
        /// </summary>
        public void ApplyTheme()
        {
            var themeList = new[] 
                                {
                                    new ApplyThemes(1, "Office2007Black"), 
                                    new ApplyThemes(2, "Office2007Silver"), 
                                    new ApplyThemes(3, "Office2010Black"),
                                    new ApplyThemes(4, "Office2010Blue"), 
                                    new ApplyThemes(5, "Office2010Silver"), 
                                    new ApplyThemes(6, "Office2013Dark"),
                                    new ApplyThemes(7, "Office2013Light"),
                                    new ApplyThemes(8, "Office2010Silver"),
                                    new ApplyThemes(9, "TelerikMetro"),
                                    new ApplyThemes(10, "TelerikMetroBlue"),
                                    new ApplyThemes(11, "TelerikMetroTouch"),
                                    new ApplyThemes(12, "VisualStudio2012Dark"),
                                    new ApplyThemes(13, "VisualStudio2012Light"),
                                    new ApplyThemes(14, "Windows7"),
                                    new ApplyThemes(15, "Windows8"),
                                    new ApplyThemes(16, "MaterialTeal"),
                                    new ApplyThemes(17, "MaterialBlueGrey"),
                                    new ApplyThemes(18, "Material"),
                                    new ApplyThemes(19, "HighContrastBlack"),
                                    new ApplyThemes(20, "FluentDark"),
                                    new ApplyThemes(21, "Fluent"),
                                    new ApplyThemes(22, "Desert"),
                                    new ApplyThemes(23, "Breeze"),
                                    new ApplyThemes(24, "Aqua"),
                                    
                                };
            // A missing ThemeID key throws NullReferenceException at ToString and a non-numeric
            // one throws FormatException; neither is caught in this method.
            int iTheme = Convert.ToInt32(ConfigurationManager.AppSettings["ThemeID"].ToString());
            string iThemeName = string.Empty;

            // IDs in the table are unique, so SingleOrDefault finds at most one; an ID outside
            // 1..24, such as 0 or 25, falls back to VisualStudio2012Light.
            var selectedTheme = themeList.SingleOrDefault(item => item.ThemeID == iTheme);
            if (selectedTheme != null)
            {
                iThemeName = selectedTheme.ThemeName;
            }
            else
            {
                iThemeName = "VisualStudio2012Light";
            }

            txtUserName.ThemeName = iThemeName;
            txtPassword.ThemeName = iThemeName;
            btnLogin.ThemeName = iThemeName;
            btnCancel.ThemeName = iThemeName;

        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            // The button stays disabled for the whole attempt, so further clicks are ignored until
            // it finishes; both the normal path and the catch re-enable it.
            btnLogin.Enabled = false;

            try
            {
                strUserName = txtUserName.Text;
                strPassword = txtPassword.Text;
                string strError = string.Empty;
                // Checks run in order and the first failure wins: empty fields, no row with that
                // name, usertype not 1, wrong password, then the session and licence rule, whose
                // own message arrives through strError.
                if (!string.IsNullOrEmpty(strUserName) && !string.IsNullOrEmpty(strPassword))
                {
                    // If several rows share the name, only the first one is examined below.
                    var query = from T1 in db.tbl_login where (T1.name == strUserName) select T1;
                    var login = query.Select(T1 => new { T1.id, T1.name, T1.pass, T1.usertype }).ToList();

                    if (login != null && login.Count > 0)
                    {
                        // usertype is compared as text, so only a value whose string form is
                        // exactly "1" may sign in.
                        if (login.First().usertype.ToString().Equals("1"))
                        {
                            // The name is compared again with ordinal, case-sensitive equality,
                            // whatever rule the database used to match the row, before the
                            // password hash is checked.
                            if (login.First().name.Equals(strUserName) && VerifyPassword(strPassword, login.First().pass))
                            {
                                #region"Concurrent Access check to the Application"

                                string PCName = System.Environment.MachineName.ToString();
                                int productType = 0;
                                // ProductType keeps session counts apart for each product sharing
                                // tbl_connections; a missing or non-numeric setting throws and
                                // ends in the catch below.
                                productType = Convert.ToInt32(ConfigurationManager.AppSettings["ProductType"].ToString());
                                bool bAllowed = IsConcurrentLoginAllowed(PCName, productType, ref strError);
                                if (bAllowed)
                                {
                                    // Records this session with the server's clock; single quotes
                                    // in the PC name are doubled so it stays one SQL string
                                    // literal, and productType is an int, so it is written as a
                                    // plain number.
                                    string query1 = string.Format(@"Insert into tbl_connections(pc_name, lastupdate, product_type) values ('{0}', GETDATE(), {1})", PCName.Replace("'", "''"), productType);
                                    Utility.executeSqlCommand(query1, CommandType.Text);
                                    // The login form is hidden, not closed, because Program passes
                                    // it to Application.Run; closing it would end the message loop
                                    // and take the main page with it.
                                    this.Hide();
                                    ComplianceMainPage cmainpage = new ComplianceMainPage(strUserName, PCName);
                                    cmainpage.Show();
                                }

                                #endregion
                            }
                            else
                                strError = "Username and Password do not match.";
                        }
                        else
                            strError = "User not authorized to login.";
                    }
                    else
                        strError = "Invalid User!";
                }
                else
                    strError = "Please enter the Username and Password!";

                // strError stays empty only on success, since every refusal in
                // IsConcurrentLoginAllowed sets it; otherwise the reason is logged under the typed
                // user name and shown.
                if (!string.IsNullOrEmpty(strError))
                {
                    Utility.ErrorLogger("Login Failed! " + strError, txtUserName.Text, "Login", "SignIn");
                    MessageBox.Show("Login Failed! " + strError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                btnLogin.Enabled = true;
            }
            catch (Exception ex)
            {
                // Any thrown error, including a malformed stored hash or a missing app setting,
                // gets a generic message, while the exception itself goes to the log.
                MessageBox.Show("Login Failed! Please try again", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Utility.ErrorLogger(ex, txtUserName.Text, "Login", "SignIn");
                btnLogin.Enabled = true;
            }

        }

        /// <summary>
        /// The form tbl_login.pass holds a password in: a salted PBKDF2 (SHA-256) hash, "salt:hash" in
        /// Base64. With no salt given, a new random one is made.
        /// </summary>
        public static string HashPassword(string password, byte[] salt = null)
        {
            // VerifyPassword passes in the salt taken from the stored value, so the same input
            // reproduces the same hash; a null salt is only for creating a new stored password.
            if (salt == null)
            {
                salt = new byte[16];
                using (var rng = RandomNumberGenerator.Create())
                    rng.GetBytes(salt);
            }
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000, HashAlgorithmName.SHA256))
            {
                // Example sizes: a 16-byte salt encodes to 24 Base64 characters and the 32-byte
                // key to 44, so a stored value is 69 characters counting the colon.
                return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }

        /// <summary>
        /// Splits the stored value at its first colon, decodes the salt before it, rehashes the
        /// typed password with that salt and compares the whole result with the stored string.
        /// </summary>
        private static bool VerifyPassword(string password, string storedPass)
        {
            // A null stored value is treated as empty, and a value without a colon fails at once;
            // salt text that is not Base64 throws FormatException to the caller.
            int colon = (storedPass ?? string.Empty).IndexOf(':');
            if (colon < 0)
                return false;
            string computed = HashPassword(password, Convert.FromBase64String(storedPass.Substring(0, colon)));
            // The length difference and every shared character are XORed into diff with no early
            // exit, so the loop runs the full shorter length; any nonzero bit means a mismatch.
            int diff = computed.Length ^ storedPass.Length;
            for (int i = 0; i < Math.Min(computed.Length, storedPass.Length); i++)
                diff |= computed[i] ^ storedPass[i];
            return diff == 0;
        }

        /// <summary>
        /// Decides whether this PC may open another session for productType, using rows in
        /// tbl_connections and the licence count in tbl_system; it returns false with strError set
        /// on every refusal or error.
        /// </summary>
        public bool IsConcurrentLoginAllowed(string PCName, int productType, ref string strError)
        {
            try
            {
                var query = from T1 in db.tbl_connections where (T1.product_type == productType) select T1;

                if (query != null)
                {
                    int cc1 = 0;
                    // Rows for this PC last updated more than 15 minutes ago count as expired;
                    // they are gathered by id and deleted in one statement.
                    cc1 = query.ToList().Where(b => b.pc_name == PCName && Convert.ToDateTime(b.lastupdate) < DateTime.Now.AddMinutes(-15)).Count();
                    if (cc1 > 0)
                    {
                        var crem = query.ToList().Where(b => b.pc_name == PCName && Convert.ToDateTime(b.lastupdate) < DateTime.Now.AddMinutes(-15));
                        var lrem = crem.ToList();
                        var ctrem = new List<int>();
                        foreach (var r in lrem)
                        {
                            ctrem.Add(r.connections_id);
                        }
                        var ctString = string.Join(",", ctrem);
                        // The ids are ints, so the joined list holds only digits and commas, such
                        // as "4,9,12".
                        string query_remove = string.Format(@"Delete from tbl_connections where connections_id in ({0})", ctString);
                        Utility.executeSqlCommand(query_remove, CommandType.Text);
                        // The query is rebuilt and run again after the delete; if no rows remain
                        // for this product, login is allowed without checking the licence count.
                        query = from T1 in db.tbl_connections where (T1.product_type == productType) select T1;
                        if (query.ToList().Count == 0)
                            return true;
                    }

                    int cc = 0;
                    // A row for this PC updated within the last 15 minutes is taken as a live or
                    // unexpired session and blocks the login.
                    cc = query.ToList().Where(b => b.pc_name == PCName && Convert.ToDateTime(b.lastupdate) > DateTime.Now.AddMinutes(-15)).Count();
                    if (cc > 0)
                    {
                        strError = "Active connection/unexpired sessions exist. Please close the existing connection or wait for around 15 minutes for unexpired sessions to clear!";
                        return false;
                    }

                    double iMaxAllowed = 0;
                    // The licence count lives in the tbl_system row whose field is
                    // ComplianceLicCount; only the first such row is read.
                    var queryAllowed = from n in db.tbl_system where n.field.ToString().Equals("ComplianceLicCount") select n;
                    var lstAllowed = queryAllowed.ToList();

                    int ccAllowed = 0;
                    if (lstAllowed != null && lstAllowed.Count > 0)
                    {
                        var strAllowed = lstAllowed.First().value.ToString();

                        int r = 0;

                        var isNum = Int32.TryParse(strAllowed, out r);

                        if (isNum)
                        {
                            iMaxAllowed = Convert.ToDouble(lstAllowed.First().value.ToString());
                            // Derives the limit from the stored integer: 248 gives (248 - 8) / 24
                            // - 7 = 3, so three rows for the product are allowed; 250 gives a
                            // fraction and 176 gives 0, and both count as bad configuration.
                            iMaxAllowed = ((iMaxAllowed - 8) / 24) - 7;
                            if (iMaxAllowed > 0 && iMaxAllowed % 1 == 0)
                            {
                                // Rows for the product from every PC count here; with a limit of
                                // 3, a fourth concurrent login is refused.
                                if (query.ToList().Count >= Convert.ToInt32(iMaxAllowed))
                                {
                                    strError = "Maximum allowed limit of concurrent accesses to the Application reached. Please close the existing connections and try aagain.";
                                    return false;
                                }
                                else
                                    return true;
                            }
                            else
                                ccAllowed++;
                        }
                        else
                            ccAllowed++;
                    }
                    else
                        ccAllowed++;

                    // ccAllowed is raised when the row is missing, is not an integer or yields no
                    // positive whole limit; each case gives the configuration message.
                    if (ccAllowed > 0)
                    {
                        strError = "Configuration Settings for the Application missing/incorrect.";
                        return false;
                    }

                    return true;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                // The exception message becomes the reason the caller shows after "Login Failed!".
                strError = ex.Message;
                Utility.ErrorLogger(ex, txtUserName.Text, "Login", "Authorize");

                return false;
            }

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void LoginForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 27 is Escape, which closes the form just as Cancel does.
            if (e.KeyChar == (char)27)
                this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
