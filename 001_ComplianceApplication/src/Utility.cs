/*
 * Central helper for a WinForms app that reads connection settings from an INI file and runs SQL
 * Server commands. getConnectionString and getEntityConnection both call ReadINIFile, which reads
 * Belreren.ini in the folder named by the AppPath app setting. ReadINIFile returns "key=value;"
 * fragments that the callers concatenate. The static query helpers open a fresh SqlConnection per
 * call using the cached connStr. Failures in the INI readers and loggers are written by
 * ErrorLogger to a daily text file and never rethrown. The class also has Enter-key focus
 * navigation and a masking routine for trailing digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using Telerik.WinControls.UI;
using System.Data.SqlClient;
using System.IO;

namespace ComplianceApplication
{
    public class Utility
    {
        private SqlConnection Con;
        /// <summary>
        /// Computed once when the type is first used; every static query helper reads this value,
        /// so an INI change is picked up only when a Utility instance is constructed and reassigns
        /// it.
        /// </summary>
        private static string connStr = getConnectionString();
        public Utility()
        {
            // Re-reads the INI on each construction and overwrites the shared static string, which
            // affects all later static calls.
            connStr = getConnectionString();
            Con = new SqlConnection(connStr);
        }

        public static string getConnStr()
        {
            return connStr;
        }

        /// <summary>
        /// Runs a parameterless statement on its own connection and returns ExecuteNonQuery's
        /// affected-row count; the 900-second timeout is set only here, so the other helpers keep
        /// the provider default.
        /// </summary>
        public static int executeSqlCommand(string commandText, CommandType commandType)
        {
            int result = 0;
            using (var conn = new SqlConnection(connStr))
            {
                using (var cmd = new SqlCommand(commandText, conn))
                {
                    cmd.CommandType = commandType;
                    cmd.CommandTimeout = 900;
                    conn.Open();
                    result = cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens and closes the connection itself when it is closed, so no
        /// explicit Open is needed; omitting parameters gives an empty params array, and the null
        /// check only covers an explicit null.
        /// </summary>
        public static DataTable executeSqlDatatable(string commandText, CommandType commandType, params SqlParameter[] parameters)
        {
            DataTable result = new DataTable();
            using (var conn = new SqlConnection(connStr))
            {
                using (var cmd = new SqlCommand(commandText, conn))
                {
                    cmd.CommandType = commandType;
                    if (parameters != null)
                        cmd.Parameters.AddRange(parameters);
                    SqlDataAdapter adap = new SqlDataAdapter(cmd);
                    adap.Fill(result);
                    conn.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Same flow as executeSqlDatatable, but Fill adds one table to the DataSet per result set
        /// returned by the command.
        /// </summary>
        public static DataSet executeSqlDataset(string commandText, CommandType commandType, params SqlParameter[] parameters)
        {
            DataSet result = new DataSet();
            using (var conn = new SqlConnection(connStr))
            {
                using (var cmd = new SqlCommand(commandText, conn))
                {
                    cmd.CommandType = commandType;
                    if (parameters != null)
                        cmd.Parameters.AddRange(parameters);
                    SqlDataAdapter adap = new SqlDataAdapter(cmd);
                    adap.Fill(result);
                    conn.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Appends an entry to Logs\dd-MM-yyyy.txt under the executable's folder, creating the
        /// folder on first use; each day gets its own file. Each entry is prefixed with HH:mm:ss
        /// and followed by a blank line. Any I/O error is swallowed, so logging never interrupts
        /// the caller.
        /// </summary>
        public static void ErrorLogger(string Message, string user, string Page, string functionName)
        {
            try
            {
                string message = string.Empty;
                message = "User : " + user + Environment.NewLine +
                      "Message : " + Message + Environment.NewLine +
                      "Details : " + Environment.NewLine +
                      "Location :" + Page + "|" + functionName;

                string folderPath = Path.Combine(Application.StartupPath, "Logs");
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);

                string filePath = Path.Combine(folderPath, DateTime.Now.ToString("dd-MM-yyyy") + ".txt");

                File.AppendAllText(filePath, DateTime.Now.ToString("HH:mm:ss") + "-" + message + Environment.NewLine + Environment.NewLine);
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Exception overload; a null exception gives empty Message and Details. Details holds the
        /// full ToString of the inner exception only, not the outer stack trace.
        /// </summary>
        public static void ErrorLogger(Exception ex, string user, string Page, string functionName)
        {
            try
            {
                string message = string.Empty;
                string exMessage = ex == null ? "" : ex.Message;
                string exInnerMessage = ex == null || ex.InnerException == null ? "" : ex.InnerException.ToString();
                message = "User : " + user + Environment.NewLine +
                      "Message : " + exMessage + Environment.NewLine +
                      "Details : " + exInnerMessage + Environment.NewLine +
                      "Location :" + Page + "|" + functionName;

                string folderPath = Path.Combine(Application.StartupPath, "Logs");
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);

                string filePath = Path.Combine(folderPath, DateTime.Now.ToString("dd-MM-yyyy") + ".txt");

                File.AppendAllText(filePath, DateTime.Now.ToString("HH:mm:ss") + "-" + message + Environment.NewLine + Environment.NewLine);
            }
            catch
            { }
        }

        /// <summary>
        /// Acts only on Enter and walks the container's tab order recursively. It skips controls
        /// that are not one of the listed types, and those that are hidden, disabled or have
        /// TabStop off. Handled is set only when focus actually moves, so the keypress is otherwise
        /// left unhandled.
        /// </summary>
        public static void SetFocusOnNextControl(Control container, Control activeControl, KeyPressEventArgs e, bool wrapped = false)
        {
            try
            {
                if (e.KeyChar == (char)Keys.Enter)
                {
                    Control nextControl = container.GetNextControl(activeControl, true);
                    if (nextControl != null)
                    {
                        if (nextControl is TextBox || nextControl is ComboBox || nextControl is MaskedTextBox
                            || nextControl is CheckBox || nextControl is RadioButton || nextControl is ListBox
                            || nextControl is DateTimePicker || nextControl is Button || nextControl is RadTextBox
                            || nextControl is RadButton)
                        {
                            if (nextControl.Visible && nextControl.Enabled && nextControl.TabStop)
                            {
                                nextControl.Focus();
                                e.Handled = true;
                            }
                            else
                                Utility.SetFocusOnNextControl(container, nextControl, e, wrapped);
                        }
                        else
                            Utility.SetFocusOnNextControl(container, nextControl, e, wrapped);
                    }
                    else if (!wrapped)
                        Utility.SetFocusOnNextControl(container, null, e, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Masks the last five characters only when they parse as an int. For example, "ABC12345"
        /// gives a length of 8 and a tail of "12345", so the result is "ABC*****". "AB12x45" is
        /// returned unchanged, as is any string of five characters or fewer. A null input throws on
        /// Length.
        /// </summary>
        public static string maskedString(string inputString)
        {
            string outputString;
            if (inputString.Length <= 5)
            {
                return inputString;
            }
            int maskLength = 5;
            // Despite the name, this is the length of the unmasked prefix (length minus 5); the
            // tail always starts there.
            int rightPartLength = inputString.Length - 5;
            string rightPart = inputString.Substring(rightPartLength, inputString.Length - rightPartLength);
            int number = 0;
            bool isNumber = int.TryParse(rightPart, out number);
            if (isNumber)
                outputString =
                     inputString.Substring(0, rightPartLength) + new string('*', maskLength);
            else
                return inputString;

            return outputString;
        }

        /// <summary>
        /// Wraps the same fragments as getConnectionString in an Entity Framework metadata string
        /// and adds MARS. Each fragment already ends in ';', so plain concatenation gives valid
        /// syntax. It returns an empty string when the INI cannot be read.
        /// </summary>
        public static string getEntityConnection()
        {
            string strConnection = string.Empty;
            string strServer = string.Empty;
            string strDatabase = string.Empty;
            string strIntSecurity = string.Empty;
            string strUser = string.Empty;
            string strPassword = string.Empty;

            if (ReadINIFile(ref strServer, ref strDatabase, ref strIntSecurity, ref strUser, ref strPassword))
            {
                strConnection = "metadata=res://*/ComplianceAppModel.csdl|res://*/ComplianceAppModel.ssdl|res://*/ComplianceAppModel.msl;provider=System.Data.SqlClient;provider connection string='" + strServer + strDatabase + strIntSecurity + strUser + strPassword + "MultipleActiveResultSets=True;App=EntityFramework'";
            }
            return strConnection;
        }

        public static string getConnectionString()
        {
            string strConnection = string.Empty;
            string strServer = string.Empty;
            string strDatabase = string.Empty;
            string strIntSecurity = string.Empty;
            string strUser = string.Empty;
            string strPassword = string.Empty;

            if (ReadINIFile(ref strServer, ref strDatabase, ref strIntSecurity, ref strUser, ref strPassword))
            {
                // Example: Host=SRV1, DatabaseName=Comp and UseWindowsAuth=1 give
                // "server=SRV1;database=Comp;integrated security=True;".
                strConnection = strServer + strDatabase + strIntSecurity + strUser + strPassword;
            }
            return strConnection;
        }

        /// <summary>
        /// Fills the ref fragments from the INI and returns true once the file is read and the auth
        /// rules are applied. A missing directory or file, or a matched line without '=', throws
        /// inside the try and is logged, and the method then returns false. Fragments assigned
        /// before the failure stay set in the caller's variables.
        /// </summary>
        public static bool ReadINIFile(ref string strServer, ref string strDatabase, ref string strIntSecurity, ref string strUser, ref string strPassword)
        {
            bool bRetVal = false;
            string strINIPath = System.Configuration.ConfigurationManager.AppSettings["AppPath"].ToString();

            bool bUseWindowsAuth = false;
            string strCon = string.Empty;

            DirectoryInfo dirInfo = new DirectoryInfo(strINIPath);

            try
            {
                if (!dirInfo.Exists)
                {
                    throw new System.IO.DirectoryNotFoundException("App directory does not exist or could not be found: " + strINIPath);
                }

                string iniFilePath = Path.Combine(strINIPath, "Belreren.ini");

                FileInfo fi = new FileInfo(iniFilePath);

                string testText = string.Empty;
                using (StreamReader oSR = new StreamReader(fi.OpenRead()))
                {
                    // Lines are matched by lowercase substring in this priority order, and a later
                    // matching line overwrites an earlier one. For example, "DatabaseName=myhost"
                    // contains "host" and is therefore taken as the server.
                    while (oSR.Peek() != -1)
                    {
                        testText = oSR.ReadLine();
                        if (testText.ToLower().Contains("host"))
                        {
                            string[] parts = testText.Split('=');
                            // Only the text between the first and second '=' is kept, and
                            // surrounding spaces are preserved.
                            strServer = "server=" + parts[1].ToString() + ";";
                        }
                        else if (testText.ToLower().Contains("databasename"))
                        {
                            string[] parts = testText.Split('=');
                            strDatabase = "database=" + parts[1].ToString() + ";";
                        }
                        else if (testText.ToLower().Contains("usewindowsauth"))
                        {
                            bUseWindowsAuth = true;
                            string[] parts = testText.Split('=');

                            // Only the exact value "0" means SQL authentication; any other value,
                            // including "false", turns integrated security on.
                            strCon = parts[1].ToString().Equals("0") ? "False" : "True";
                            strIntSecurity = "integrated security=" + strCon + ";";
                        }
                        else if (testText.ToLower().Contains("username"))
                        {
                            string[] parts = testText.Split('=');
                            strUser = "Uid=" + parts[1].ToString() + ";";
                        }
                        else if (testText.ToLower().Contains("password"))
                        {
                            // Split is limited to two parts here so a password that contains '='
                            // survives intact.
                            string[] parts = testText.Split(new char[] { '=' }, 2);
                            strPassword = "Pwd=" + parts[1].ToString() + ";";
                        }
                    }
                }

                // With integrated security on, any user and password read are discarded. With it
                // off, a fixed SQL login is used only when either credential is missing. When the
                // UseWindowsAuth line is absent, the fixed login replaces whatever credentials the
                // file supplied.
                if (bUseWindowsAuth)
                {

                    if (strCon.Equals("True"))
                    {

                        strUser = string.Empty;
                        strPassword = string.Empty;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(strUser) || string.IsNullOrEmpty(strPassword))
                        {
                            strIntSecurity = "integrated security=False;";
                            strUser = "Uid=sa;";
                            strPassword = "Pwd=PLACEHOLDER_PASSWORD;";

                        }
                    }
                }
                else
                {

                    strIntSecurity = "integrated security=False;";
                    strUser = "Uid=sa;";
                    strPassword = "Pwd=PLACEHOLDER_PASSWORD;";

                }

                bRetVal = true;
            }
            catch (Exception ex)
            {
                bRetVal = false;
                Utility.ErrorLogger(ex, "all", "Utility", "ReadINIFile");
            }

            return bRetVal;
        }

        /// <summary>
        /// Scans the same INI file for a line containing "storagepath". The last such line wins,
        /// and the value runs from after the first '=' up to any next '='. Any failure is logged,
        /// and the method returns an empty string, which is also the result when no such line
        /// exists.
        /// </summary>
        public static string getRecordingsStoragePath()
        {
            string recordingStoragePath = string.Empty;
            string strINIPath = System.Configuration.ConfigurationManager.AppSettings["AppPath"].ToString();
            DirectoryInfo dirInfo = new DirectoryInfo(strINIPath);
            try
            {
                if (!dirInfo.Exists)
                {
                    throw new System.IO.DirectoryNotFoundException("App directory does not exist or could not be found: " + strINIPath);
                }

                string iniFilePath = Path.Combine(strINIPath, "Belreren.ini");

                FileInfo fi = new FileInfo(iniFilePath);

                string testText = string.Empty;
                using (StreamReader oSR = new StreamReader(fi.OpenRead()))
                {
                    while (oSR.Peek() != -1)
                    {
                        testText = oSR.ReadLine();
                        if (testText.ToLower().Contains("storagepath"))
                        {
                            string[] parts = testText.Split('=');
                            recordingStoragePath = parts[1].ToString();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Utility.ErrorLogger(ex, "all", "Utility", "Get Recording Storage Path");
            }
            return recordingStoragePath;
        }

    }
}
