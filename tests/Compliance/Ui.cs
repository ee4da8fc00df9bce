using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ComplianceApplication;
using Xunit;

namespace Tests.Compliance
{
    // What the compliance tests share: the database, the log, message boxes and private members.
    static class Ui
    {
        // Belreren.ini is read from AppPath ("."): the program's folder, as when it is started there.
        public static void Start()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            SqlServerStandIn.EnsureStarted();
            // The program reads its connection string from Belreren.ini once, when it starts.
            Utility.getConnStr();
            KeepConfiguration();
        }

        private static bool modelLoaded;

        // The test host has System.Web loaded, so Entity Framework's first model load asks ASP.NET
        // for the web root, and Mono then swaps the test's configuration for a web one without the
        // app settings. The program itself has no System.Web loaded: load the model once here and
        // put the test's configuration back.
        private static void KeepConfiguration()
        {
            if (modelLoaded)
                return;
            FieldInfo field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            object system = field.GetValue(null);
            using (var db = new belrerenEntities())
                db.tbl_system.Any();
            field.SetValue(null, system);
            modelLoaded = true;
        }

        public static void Db(string sql, params object[] values)
        {
            using (var conn = new SqlConnection(SqlServerStandIn.ConnectionString()))
            using (var cmd = new SqlCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public static int Count(string where, params object[] values)
        {
            using (var conn = new SqlConnection(SqlServerStandIn.ConnectionString()))
            using (var cmd = new SqlCommand("select count(*) from tbl_connections where " + where, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        // Runs the action on a thread of its own, as the program's UI thread: Application.Exit
        // ends only that thread's loops.
        public static void OnOwnThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception ex) { error = ex; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "UI thread hung");
            if (error != null)
                throw new TargetInvocationException(error);
        }

        // Runs the action, closing each message box it opens; returns how many it closed and
        // what the action appended to the log file Logs/<dd-MM-yyyy>.txt.
        public static string Logged(Action action, out int boxes)
        {
            MakeQueue();
            string logFile = Path.Combine(Application.StartupPath, "Logs", DateTime.Now.ToString("dd-MM-yyyy") + ".txt");
            long before = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            int closed = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    f.Close();
                    closed++;
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); }
            boxes = closed;
            if (!File.Exists(logFile))
                return string.Empty;
            return File.ReadAllText(logFile).Substring((int)before);
        }

        // Mono's WinForms starts a timer only on a thread that has a message queue, which the
        // thread's first window handle makes.
        private static void MakeQueue()
        {
            using (var control = new Control())
                control.Handle.ToString();
        }

        // Changes an app setting in the configuration Mono holds in memory (RefreshSection reloads
        // nothing); returns the value it had.
        public static string Setting(string key, string value)
        {
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var config = (Configuration)system.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(system);
            string old = config.AppSettings.Settings[key].Value;
            config.AppSettings.Settings[key].Value = value;
            return old;
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(target, args);
        }

        // The program's main loop: runs until the main form closes; returns false when it had to be
        // stopped after some seconds.
        public static bool RunUntilClosed(Form mainForm, Action whileRunning)
        {
            MakeQueue();
            bool ended = true;
            Exception error = null;
            var start = new System.Windows.Forms.Timer { Interval = 300 };
            start.Tick += (s, e) =>
            {
                start.Stop();
                try { whileRunning(); }
                catch (Exception ex) { error = ex; Application.ExitThread(); }
            };
            var guard = new System.Windows.Forms.Timer { Interval = 10000 };
            guard.Tick += (s, e) => { guard.Stop(); ended = false; mainForm.Close(); };
            start.Start();
            guard.Start();
            Application.Run(mainForm);
            guard.Stop();
            if (error != null)
                throw new TargetInvocationException(error);
            return ended;
        }
    }
}
