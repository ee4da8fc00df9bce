/*
 * Holds three connection strings in static fields and wraps ADO.NET calls against SQL Server. The
 * GetConnectionString methods read named config entries and cache each one only while its field is
 * shorter than five characters, so the first real value sticks. RunSQL with one argument,
 * getScalarData and both execute methods read connString1, so GetConnectionStringByName1 must run
 * before them. Most helpers log exceptions and return an empty default, while the two execute
 * methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

namespace VRParserICall
{
    class myData
    {
        /// <summary>
        /// Empty until a GetConnectionString call fills it; the length tests treat anything under
        /// five characters as unset.
        /// </summary>
        public static string connString1 = "";
        public static string connString2 = "";
        public static string galnotecConnString = "";
        public static string GetConnectionStringByName1(string name)
        {
            string returnValue = ConfigurationManager.ConnectionStrings[name].ToString();
            // Only the first value of five or more characters is kept; a later call with another
            // name returns its own string but leaves connString1 unchanged.
            // ConnectionStrings[name] is null for an unknown name, so ToString throws to the
            // caller.
            if (connString1.Length < 5) connString1 = returnValue;
            return returnValue;
        }

        public static string GetConnectionStringByName2(string name)
        {
            string returnValue = ConfigurationManager.ConnectionStrings[name].ToString();
            if (connString2.Length < 5) connString2 = returnValue;
            return returnValue;
        }

        /// <summary>
        /// Same caching rule as GetConnectionStringByName1, for galnotecConnString.
        /// </summary>
        public static string GetGalnotecConnectionString(string name)
        {
            string returnValue = ConfigurationManager.ConnectionStrings[name].ToString();
            if (galnotecConnString.Length < 5) galnotecConnString = returnValue;
            return returnValue;
        }

        /// <summary>
        /// Returns the ExecuteNonQuery count, which is -1 for statements that are not inserts,
        /// updates or deletes, or 0 after a failure. On failure the query text is logged before the
        /// exception.
        /// </summary>
        public static int RunSQL(string strQuery)
        {
            int returnValue = 0;
            try
            {

                using (SqlConnection connection = new SqlConnection())
                {
                    connection.ConnectionString = connString1;
                    SqlCommand objCommand = new SqlCommand(strQuery, connection);
                    // 300 seconds, compared with the 30-second default.
                    objCommand.CommandTimeout = 300;
                    connection.Open();
                    returnValue = objCommand.ExecuteNonQuery();
                    connection.Close();
                }

            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(strQuery);
                myAppLogs.WriteLog(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Same as the single-argument RunSQL but on the given connection string, and only the
        /// exception is logged, not the query.
        /// </summary>
        public static int RunSQL(string strQuery, string conString)
        {
            int returnValue = 0;
            try
            {

                using (SqlConnection connection = new SqlConnection())
                {
                    connection.ConnectionString = conString;
                    SqlCommand objCommand = new SqlCommand(strQuery, connection);
                    objCommand.CommandTimeout = 300;
                    connection.Open();
                    returnValue = objCommand.ExecuteNonQuery();
                    connection.Close();
                }

            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the first column of the first row as text, using the default timeout. No rows, a
        /// failure, and a DBNull value (whose ToString is empty) all yield "".
        /// </summary>
        public static string getScalarData(string strQuery)
        {
            string returnValue = "";
            try
            {

                using (SqlConnection connection = new SqlConnection())
                {
                    connection.ConnectionString = connString1;
                    connection.Open();
                    SqlCommand objCommand = new SqlCommand(strQuery, connection);
                    var result = objCommand.ExecuteScalar();
                    if (result != null)
                        returnValue = result.ToString();
                }

            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Finds the first occurrence of Field anywhere in Rec by plain substring search, then
        /// returns the text between the next '&gt;' and the next "&lt;/Field". Example: Field "id"
        /// and Rec "&lt;a&gt;&lt;id&gt;42&lt;/id&gt;&lt;/a&gt;" give idx 4, so Rec becomes
        /// "id&gt;42&lt;/id&gt;&lt;/a&gt;"; '&gt;' is at 2 and "&lt;/id" at 5, so the result is
        /// Substring(3, 2) = "42". Null input or a bad range is logged and yields "".
        /// </summary>
        public static string GetXMLElementData(string Field, string Rec)
        {
            try
            {
                int idx = Rec.IndexOf(Field);
                if (idx == -1) return "";

                Rec = Rec.Substring(idx, Rec.Length - idx);

                idx = Rec.IndexOf(">");
                int endStr = Rec.IndexOf("</" + Field);
                if (endStr == -1) return "";
                return Rec.Substring(idx + 1, endStr - idx - 1);
            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
                return "";
            }
        }

        /// <summary>
        /// Fill opens and closes the connection itself, with a 900-second timeout. On failure the
        /// error is logged and the returned table may be empty.
        /// </summary>
        public static DataTable getSqlData(string sql, string connectionstring)
        {
            DataTable returnValue = new DataTable();
            try
            {

                using (SqlConnection connection = new SqlConnection())
                {
                    connection.ConnectionString = connectionstring;

                    SqlCommand objCommand = new SqlCommand(sql, connection);
                    objCommand.CommandTimeout = 900;
                    SqlDataAdapter objDA = new SqlDataAdapter(objCommand);
                    objDA.Fill(returnValue);
                }

            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Locked sections are left untouched. Otherwise ProtectSection encrypts with Windows
        /// DPAPI, and ForceSave writes the file even when no change was made, e.g. encrypt true on
        /// an already protected section.
        /// </summary>
        public static void EncryptConnectionString(bool encrypt)
        {
            Configuration configFile = null;
            string exepath = Process.GetCurrentProcess().MainModule.FileName;
            try
            {
                configFile = ConfigurationManager.OpenExeConfiguration(exepath);

                ConnectionStringsSection section = configFile.GetSection("connectionStrings") as ConnectionStringsSection;
                if (!(section.ElementInformation.IsLocked || section.SectionInformation.IsLocked))
                {
                    if (encrypt && !section.SectionInformation.IsProtected)
                    {
                        // Encrypt the segment.
                        section.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    }
                    if (!encrypt && section.SectionInformation.IsProtected)
                    {
                        // Remove encryption.
                        section.SectionInformation.UnprotectSection();
                    }
                    section.SectionInformation.ForceSave = true;
                    // Save the current configuration.
                    configFile.Save();
                }

            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
            }
        }

        /// <summary>
        /// Exceptions are not caught here and reach the caller. Fill opens the connection itself,
        /// and a null parameters array is skipped.
        /// </summary>
        public static DataTable executeSqlDatatable(string commandText,
           CommandType commandType,
           params SqlParameter[] parameters)
        {
            DataTable dataTable = new DataTable();
            using (SqlConnection connection = new SqlConnection(myData.connString1))
            {
                using (SqlCommand command = new SqlCommand(commandText, connection))
                {
                    command.CommandType = commandType;
                    if (parameters != null)
                        command.Parameters.AddRange(parameters);
                    SqlDataAdapter da1 = new SqlDataAdapter(command);
                    da1.Fill(dataTable);
                    connection.Close();
                }
            }
            return dataTable;
        }
        public static string executeSqlScalar(string commandText,
            CommandType commandType,
            params SqlParameter[] parameters)
        {
            string returnValue = "";
            using (SqlConnection connection = new SqlConnection(myData.connString1))
            {
                using (SqlCommand command = new SqlCommand(commandText, connection))
                {
                    command.CommandType = commandType;
                    // AddRange throws on a null array. Results that are null or render as empty
                    // text, including DBNull, both yield "".
                    command.Parameters.AddRange(parameters);
                    connection.Open();
                    object result = command.ExecuteScalar();
                    if (result != null && result.ToString() != "")
                    {
                        returnValue = result.ToString();
                    }
                }
            }
            return returnValue;
        }

    }
}
