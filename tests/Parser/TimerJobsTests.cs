using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using Microsoft.Win32;
using VRParserICall;
using Xunit;

namespace Tests.Parser
{
    /// <summary>
    /// Each timer job of the parser, run by calling its handler as the timer does, against the SQL
    /// Server stand-in and recording files in a folder of the test's own.
    /// </summary>
    public class TimerJobsTests
    {
        /// <summary>
        /// today (yyyyMMdd) goes into recording names and archive folder names; dirDate (ddMMyyyy)
        /// names the output subfolder that files are moved to and is the date in TSF names. Both
        /// are fixed when the instance is built.
        /// </summary>
        readonly string vr, output, today = DateTime.Now.ToString("yyyyMMdd"), dirDate = DateTime.Now.ToString("ddMMyyyy");
        // Date columns hold the date as the parser writes it.
        static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        public TimerJobsTests()
        {
            SqlServerStandIn.EnsureStarted();
            // connString1 is the main database; galnotecConnString is the UCserver database that
            // Timer6 reads names and contacts from.
            myData.connString1 = SqlServerStandIn.ConnectionString();
            myData.galnotecConnString = SqlServerStandIn.ConnectionString("UCserver");
            // Every table a test here writes or a handler fills is emptied, so each test starts
            // with no rows and its Single() checks stay exact.
            foreach (string table in new[] { "tblvrcalls", "rawdata", "tmsdata", "tbl_trunk", "tbl_system", "tbl_trunkstatus", "tbl_ddistatus",
                "dialercurrentcalls", "tbl_extensions", "tbl_customer_contact", "tbl_ExcludedCli", "tbl_ddi", "tbl_departments", "tbl_RecordingPolicy" })
                Run("delete from " + table);
            // A fresh root per test keeps one test's recordings and moved files out of another's
            // folders.
            string root = Path.Combine(Path.GetTempPath(), "vrjobs-" + Guid.NewGuid().ToString("N"));
            // Both paths end with "/" because later paths are made by plain concatenation, as in
            // Recording(vr, name).
            vr = root + "/vr/";
            output = root + "/out/";
            // Calls\ holds the TSF files; tests reach inside it with vr + @"Calls\/".
            Directory.CreateDirectory(vr + @"Calls\");
            Directory.CreateDirectory(output);
            // EyeSDN-USB\Directory is the input folder that Timer2Timer logs as VrDirectory;
            // DAlarm\VrPath is the output folder it logs as VROutputDir.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Belreren\EyeSDN-USB"))
                key.SetValue("Directory", vr);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\JALBEVIA\DAlarm"))
            {
                key.SetValue("VrPath", output);
                // Optional values are removed so that one set by an earlier test, such as
                // strStrip, does not carry over; passing false means a missing value raises no
                // error.
                key.DeleteValue("strStrip", false);
                key.DeleteValue("SyncWithMondago", false);
                key.DeleteValue("VrParserQuickMode", false);
            }
            // Baseline settings: DefaultFileInterval 60, which Timer2Timer loads, trunk matching
            // on, and GDPR handling off until the GDPR tests switch it on.
            SetSystem("DefaultFileInterval", "60");
            SetSystem("UseTrunkMatching", "1");
            SetAppSetting("isGDPR", "0");
        }

        static void Run(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(myData.connString1))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Select() with no filter returns every row of the table that getSqlData filled.
        /// </summary>
        static DataRow[] Rows(string sql)
        {
            return myData.getSqlData(sql, myData.connString1).Select();
        }

        /// <summary>
        /// Deleting and then inserting leaves the field with exactly one row, whatever was there
        /// before.
        /// </summary>
        static void SetSystem(string field, string value)
        {
            Run("delete from tbl_system where field = @p0", field);
            Run("insert into tbl_system (field, value) values (@p0, @p1)", field, value);
        }

        /// <summary>
        /// Changes a setting in the configuration that Mono's ConfigurationManager holds in memory,
        /// which is where the parser reads it on each call (Mono's RefreshSection reloads nothing).
        /// </summary>
        static void SetAppSetting(string key, string value)
        {
            // The key must already exist in the test's configuration: the indexer gives null for a
            // missing key.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var config = (Configuration)system.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(system);
            config.AppSettings.Settings[key].Value = value;
        }

        /// <summary>
        /// Finds the static handler at any visibility. A handler with parameters gets null for both
        /// sender and event args, and a parameterless one gets no arguments. An exception inside
        /// comes out wrapped in TargetInvocationException.
        /// </summary>
        static void Fire(string handler)
        {
            MethodInfo method = typeof(Helper).GetMethod(handler, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            method.Invoke(null, method.GetParameters().Length == 0 ? null : new object[] { null, null });
        }

        /// <summary>
        /// Reads one of Helper's private static fields, such as a timer or a loaded setting.
        /// </summary>
        static object Field(string name)
        {
            return typeof(Helper).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        static string Log()
        {
            // The in-process parser writes its daily log under the test's base folder; ReadAllText
            // throws if no log has been written today.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Logs\" + myAppLogs.GetFilenameYYYMMDD("_LOG", ".log"));
            return File.ReadAllText(file);
        }

        /// <summary>
        /// Writes a zero-filled file of the given size and backdates it by ageMinutes, five by
        /// default, so the pass takes it. An age of 0 gives a file that must wait; size decides for
        /// TSF files (25000 bytes recorded, 100 deleted).
        /// </summary>
        static string Recording(string folder, string name, int size, double ageMinutes = 5)
        {
            string path = folder + name;
            File.WriteAllBytes(path, new byte[size]);
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-ageMinutes));
            return path;
        }

        /// <summary>A trunk mapped to VR device 1, trunk T1, and an SMDR row for a call on it.</summary>
        static void RawCall(int callId, int extno, string direction, string destcli, string port, int calltime, int duration)
        {
            // trunk_id 3 maps to VR device 1, trunk T1; the rawdata row's trunk column points at
            // it.
            Run("insert into tbl_trunk (trunk_id, vr_deviceid, vr_trunk) values (3, 1, 'T1')");
            // @p6 fills both direction and RAWdirection; calldate is today's date.
            Run("insert into rawdata (callid, extno, calldate, calltime, destcli, port, direction, RAWdirection, trunk, duration) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p6, 3, @p7)",
                callId, extno, DateTime.Now.Date, calltime, destcli, port, direction, duration);
        }

        /// <summary>
        /// Builds a C12 name in the parser's field layout. For example ("IN", "7700900123",
        /// "201234") gives &lt;today&gt;_A_B_01_T1_143000_X_IN_7700900123_201234_0$#_Y_TAGx.C12,
        /// and markers go just before _TAGx. The 143000 is 14:30:00, read back as calltime 52200
        /// (14×3600 + 30×60).
        /// </summary>
        string C12Name(string direction, string first, string second, string markers = "")
        {
            return today + "_A_B_01_T1_143000_X_" + direction + "_" + first + "_" + second + "_0$#_Y" + markers + "_TAGx.C12";
        }

        /// <summary>
        /// Timer2Timer comes first because it loads the folders and settings that the file pass in
        /// Timer1Timer reads.
        /// </summary>
        void Parse()
        {
            Fire("Timer2Timer");
            Fire("Timer1Timer");
        }

        string MovedFile(DataRow row)
        {
            // Where a recording ends up: the ddMMyyyy subfolder of the output folder, under its
            // callrecordid.
            return output + dirDate + @"\" + row["callrecordid"];
        }

        [Fact]
        public void Timer2_LoadsRegistryAndSettings_AndEnablesTimer1()
        {
            ((Timer)Field("Timer1")).Enabled = false;
            // Timer1 was switched off just before, so Enabled afterwards shows that Timer2Timer
            // turned it on.
            Fire("Timer2Timer");
            Assert.True(((Timer)Field("Timer1")).Enabled);
            // The 60 comes from tbl_system, set in the constructor; the field holds an int.
            Assert.Equal(60, Field("DefaultFileInterval"));
            Assert.Contains("VROutputDir=" + output, Log());
            Assert.Contains("VrDirectory=" + vr, Log());

            // A non-empty VROutputDir app setting must win over the registry's VrPath.
            SetAppSetting("VROutputDir", vr);
            try
            {
                Fire("Timer2Timer");
                Assert.Equal(vr, Field("VROutputDir"));
            }
            finally
            {
                // Reset to empty so that later tests get the folder from the registry again.
                SetAppSetting("VROutputDir", "");
            }

            // First start: neither key exists yet.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Belreren\EyeSDN-USB");
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\JALBEVIA\DAlarm");
            // Cleared so that the check below sees the value Timer2Timer sets, not one left from
            // earlier.
            typeof(Helper).GetField("VrDirectory", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            ((Timer)Field("Timer1")).Enabled = false;
            Fire("Timer2Timer");
            Assert.True(((Timer)Field("Timer1")).Enabled);
            // With both keys gone the default folder is used; the next test's constructor creates
            // the keys again.
            Assert.Equal(@"c:\belreren\vr\files\", Field("VrDirectory"));
        }

        [Fact]
        public void C12_Incoming_IsMovedAndRecordedWithItsCall()
        {
            // Call 555 on extension 201 from 07700900123, port P201234, at 52210 seconds, lasting
            // 30 seconds.
            RawCall(555, 201, "I", "07700900123", "P201234", 52210, 30);
            // The name carries the caller without its leading 0, and the DDI 201234 that the port
            // P201234 ends with.
            string file = Recording(vr, C12Name("IN", "7700900123", "201234"), 60000);

            Parse();

            // The recording has left the input folder.
            Assert.False(File.Exists(file));
            DataRow row = Rows("select * from tblvrcalls").Single();
            Assert.True(File.Exists(MovedFile(row)));
            Assert.Equal(DateTime.Now.Date, Convert.ToDateTime(row["calldate"]).Date);
            // calltime comes from the name's 143000 (52200), not from rawdata's 52210.
            Assert.Equal(52200, Convert.ToInt32(row["calltime"]));
            // The leading 0 comes back: 7700900123 in the name is stored as 07700900123.
            Assert.Equal("07700900123", row["callercli"]);
            Assert.Equal("201234", row["destcli"]);
            // Trunk and device come from the tbl_trunk row that maps trunk 3 to device 1, T1.
            Assert.Equal("T1", row["trunk"]);
            Assert.Equal(1, Convert.ToInt32(row["deviceid"]));
            // Duration, call id and agent all come from the rawdata row.
            Assert.Equal(30, Convert.ToInt32(row["duration"]));
            Assert.Equal("I", row["direction"]);
            // The name's last part, TAGx, is stored as TAG.
            Assert.Equal("TAG", row["calltag"]);
            Assert.Equal(555, Convert.ToInt32(row["smdr_call_id"]));
            Assert.Equal(201, Convert.ToInt32(row["agent_id"]));
        }

        [Fact]
        public void C12_Outgoing_MapsItsTrunkAsOutgoing_AndFindsItsCall()
        {
            // Trunk 4 exists but has no VR device or trunk yet.
            Run("insert into tbl_trunk (trunk_id) values (4)");
            // Outgoing call 600 from extension 202 to 07700900999 on trunk 4, thirty seconds after
            // the name's 14:30:00 (52230 − 52200).
            Run("insert into rawdata (callid, extno, calldate, calltime, destcli, port, direction, RAWdirection, trunk, duration) values (600, 202, @p0, 52230, '07700900999', 'P1', 'O', 'O', 4, 30)", DateTime.Now.Date);
            // For OUT, the name holds the extension first and the dialled number second.
            Recording(vr, C12Name("OUT", "202", "07700900999"), 60000);

            Parse();

            // The parse has filled trunk 4's mapping from the recording: device 1, T1.
            DataRow trunk = Rows("select vr_deviceid, vr_trunk from tbl_trunk where trunk_id = 4").Single();
            Assert.Equal(1, Convert.ToInt32(trunk["vr_deviceid"]));
            Assert.Equal("T1", trunk["vr_trunk"]);
            DataRow row = Rows("select * from tblvrcalls").Single();
            Assert.Equal("O", row["direction"]);
            // The dialled number keeps its leading 0, as it is written in the name.
            Assert.Equal("07700900999", row["destcli"]);
            Assert.Equal(600, Convert.ToInt32(row["smdr_call_id"]));
            Assert.Equal(202, Convert.ToInt32(row["agent_id"]));
        }

        [Fact]
        public void C12_WithoutDirectMatch_GetsItsCallFromRunDbUpdates_AndYoungFilesWait()
        {
            // The port does not fit the parse's own match; RunDbUpdates then matches on the number.
            RawCall(700, 203, "I", "07700900123", "P999", 52210, 30);
            // The same number an hour later is another call.
            Run("insert into rawdata (callid, extno, calldate, calltime, destcli, port, direction, trunk) values (900, 209, @p0, 55800, '07700900123', 'P999', 'I', 3)", DateTime.Now.Date);
            // At age 0 the file is too new for this pass, so it stays in the input folder.
            string young = Recording(vr, C12Name("IN", "7700900555", "201999"), 60000, 0);
            Recording(vr, C12Name("IN", "7700900123", "201234"), 60000);

            Parse();

            Assert.True(File.Exists(young));
            DataRow row = Rows("select * from tblvrcalls").Single();
            // Call 700 at 52210 matches; call 900 at 55800 is 3600 seconds after the name's 52200
            // and does not.
            Assert.Equal(700, Convert.ToInt32(row["smdr_call_id"]));
            Assert.Equal(203, Convert.ToInt32(row["agent_id"]));
            // The update path leaves this line in the log.
            Assert.Contains("Belreren-CALLID-ParserVR:", Log());
        }

        [Fact]
        public void Vaw_IsMovedAsVaw_NotTakenByTheC12Pass()
        {
            // A .vaw name follows another layout and must not be taken as a C12.
            string file = Recording(vr, "a-1-201-07700900123-T1-x-14.12.2026-14.30.00-OUT30.vaw", 60000);

            Parse();

            Assert.False(File.Exists(file));
            // GetFiles lists only the output folder's top level, so the .vaw lands there once, not
            // in the dated subfolder.
            Assert.Single(Directory.GetFiles(output), f => f.EndsWith(".vaw"));
        }

        [Fact]
        public void Timer1_ATickDuringAPass_LeavesTheFilesToIt()
        {
            Recording(vr, C12Name("IN", "7700900123", "201234"), 60000);
            Recording(vr, C12Name("IN", "7700900124", "201235"), 60000);
            // Loads the settings before the two passes, as Parse would.
            Fire("Timer2Timer");
            // The pass sleeps a second on its first file, which finds no call; the next tick comes then.
            typeof(Helper).GetField("blSleep", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
            // The first pass runs on its own thread, so this thread can fire the second tick while
            // that pass sleeps.
            var pass = new System.Threading.Thread(() => Fire("Timer1Timer"));
            pass.Start();
            // Waits up to 500 × 10 ms, five seconds, until the first pass has taken a file out of
            // the input folder.
            for (int i = 0; i < 500 && Directory.GetFiles(vr).Length == 2; i++)
                System.Threading.Thread.Sleep(10);
            // The second tick arrives while the first pass is still running.
            Fire("Timer1Timer");
            pass.Join();

            DataRow[] rows = Rows("select * from tblvrcalls");
            // Each file is recorded under its own id and found in its moved place, whatever the
            // second tick did.
            Assert.Equal(2, rows.Select(r => r["callrecordid"]).Distinct().Count());
            Assert.All(rows, r => Assert.True(File.Exists(MovedFile(r))));
        }

        [Fact]
        public void TSF_LargeFilesAreRecorded_SmallOnesDeleted()
        {
            // Starts at 14:30:00 and ends at 14:31:30 on dirDate, with 25000 bytes.
            Recording(vr + @"Calls\/", dirDate + "-143000_" + dirDate + "-143130_IN_201234_07700900123_T1_ALW_0_a_b_c_d_TAG.TSF", 25000);
            // A 100-byte TSF that is too small to record.
            string small = Recording(vr + @"Calls\/", dirDate + "-150000_" + dirDate + "-150010_IN_201234_07700900124_T1_ALW_0_a_b_c_d_TAG.TSF", 100);

            Parse();

            Assert.False(File.Exists(small));
            DataRow row = Rows("select * from tblvrcalls").Single();
            Assert.True(File.Exists(MovedFile(row)));
            Assert.EndsWith(".TSF", row["callrecordid"].ToString());
            // The start time 14:30:00 gives calltime 52200, and the end time 14:31:30 gives a
            // duration of 90 seconds.
            Assert.Equal(52200, Convert.ToInt32(row["calltime"]));
            Assert.Equal(90, Convert.ToInt32(row["duration"]));
            // For IN, the field after the direction is the DDI and the next one is the caller.
            Assert.Equal("07700900123", row["callercli"]);
            Assert.Equal("201234", row["destcli"]);
            // TSF calls are stored as device 5; this test has no tbl_trunk row.
            Assert.Equal(5, Convert.ToInt32(row["deviceid"]));
        }

        [Fact]
        public void TSF_Outgoing_DropsTheAccessCodeFromItsDdi()
        {
            // Sets 9 as the access code to strip; the next constructor deletes this value again.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\JALBEVIA\DAlarm"))
                key.SetValue("strStrip", "9");
            // In OUT with 907700900123, the leading 9 is the access code.
            Recording(vr + @"Calls\/", dirDate + "-143000_" + dirDate + "-143130_OUT_907700900123_x_T1_ALW_0_a_b_c_d_TAG.TSF", 25000);

            Parse();

            DataRow row = Rows("select * from tblvrcalls").Single();
            Assert.Equal("07700900123", row["callercli"]);
            // Stripping the 9 gives 07700900123 for both numbers.
            Assert.Equal("07700900123", row["destcli"]);
        }

        [Fact]
        public void TSF_Incoming_ShortCallerIsRecorded()
        {
            Recording(vr + @"Calls\/", dirDate + "-143000_" + dirDate + "-143130_IN_201234_123_T1_ALW_0_a_b_c_d_TAG.TSF", 25000);

            Parse();

            // The three-digit caller 123 is recorded with a leading 0, as 0123.
            Assert.Equal("0123", Rows("select * from tblvrcalls").Single()["callercli"]);
        }

        [Fact]
        public void V64_StatusFiles_WriteTrunkAndDdiStatus()
        {
            // An 80000-byte V64~ status file for an incoming call on trunk T1.
            Recording(vr, today + "_A_B_01_T1_143000_X_IN_7700900123_201234.V64~", 80000);

            Parse();

            DataRow trunk = Rows("select * from tbl_trunkstatus").First();
            Assert.Equal("T1", trunk["trunk"]);
            Assert.Equal(1, Convert.ToInt32(trunk["vrbox"]));
            Assert.Equal("I", trunk["direction"]);
            // cli is stored as written in the name, without the leading 0 that tblvrcalls gets.
            Assert.Equal("7700900123", trunk["cli"]);
            Assert.Equal("201234", trunk["ddi"]);
            Assert.Equal(10, Convert.ToInt32(trunk["duration"]));
            // The DDI also gets a row in tbl_ddistatus.
            Assert.Equal("201234", Rows("select * from tbl_ddistatus").First()["ddi"]);
        }

        [Fact]
        public void Timer3_LinksEarlierDaysCallsAndSetsTheirAgents()
        {
            DateTime yesterday = DateTime.Now.Date.AddDays(-1);
            // A call from yesterday with no SMDR link; calldate in tblvrcalls is text, so the date
            // goes in as yyyy-MM-dd.
            Run("insert into tblvrcalls (calldate, calltime, callercli, direction) values (@p0, 100, '07700900123', 'I')", yesterday.ToString("yyyy-MM-dd"));
            // The SMDR row comes ten seconds later (110 against 100), for the same number and
            // direction.
            Run("insert into tmsdata (calldate, calltime, extno, call_id, destcli, direction) values (@p0, 110, 204, 77, '07700900123', 'I')", yesterday);

            Fire("Timer3Timer");

            DataRow call = Rows("select smdr_call_id, agent_id from tblvrcalls").Single();
            Assert.Equal(77, Convert.ToInt32(call["smdr_call_id"]));
            Assert.Equal(204, Convert.ToInt32(call["agent_id"]));
        }

        [Fact]
        public void Timer4_MatchesTodaysCalls_AndPurgesOldRawData()
        {
            // Loads the settings first, as Parse does.
            Fire("Timer2Timer");
            Run("insert into tbl_trunk (trunk_id, vr_deviceid, vr_trunk) values (3, 1, 'T1')");
            // Today's call on device 1, T1, with smdr_call_id 0, still unmatched.
            Run("insert into tblvrcalls (calldate, calltime, callercli, direction, deviceid, trunk, smdr_call_id) values (@p0, 100, '07700900123', 'I', 1, 'T1', 0)", Today);
            // A tmsdata row ten seconds later: call 88 on extension 205.
            Run("insert into tmsdata (calldate, calltime, extno, call_id, destcli, direction) values (@p0, 110, 205, 88, '07700900123', 'I')", DateTime.Now.Date);
            // Raw rows three hours and one hour old; only the newer one must survive.
            Run("insert into rawdata (callid, calldate) values (1, @p0)", DateTime.Now.AddHours(-3));
            Run("insert into rawdata (callid, calldate) values (2, @p0)", DateTime.Now.AddHours(-1));
            // A dialer row three hours old, which must be removed.
            Run("insert into dialercurrentcalls (calldate) values (@p0)", DateTime.Now.AddHours(-3));

            Fire("Timer4Timer");

            DataRow row = Rows("select smdr_call_id, agent_id from tblvrcalls").Single();
            Assert.Equal(88, Convert.ToInt32(row["smdr_call_id"]));
            Assert.Equal(205, Convert.ToInt32(row["agent_id"]));
            Assert.Equal("2", string.Join(",", Rows("select callid from rawdata").Select(r => r["callid"].ToString())));
            Assert.Empty(Rows("select * from dialercurrentcalls"));
        }

        [Fact]
        public void Timer5_RunsAndDeletesSqlImports()
        {
            // The same folder that the service creates when it starts.
            Directory.CreateDirectory(@"C:\Belreren\SQLImports\");
            // Two statements, each ending in --, so the quote the importer appends to each piece
            // falls inside a comment: "…values (8) --" becomes "…values (8) --'".
            string import = @"C:\Belreren\SQLImports\/import.sql";
            // The importer joins the lines, splits them at ';' and closes each piece with a quote.
            File.WriteAllText(import, "insert into tbl_trunk (trunk_id) values (8) --;\r\ninsert into tbl_trunk (trunk_id) values (9) --;\r\n");
            // Backdated five minutes, as the recordings are.
            File.SetLastWriteTime(import, DateTime.Now.AddMinutes(-5));

            Fire("Timer5Timer");

            Assert.False(File.Exists(import));
            // Both statements ran, so trunk rows 8 and 9 exist.
            Assert.Equal(2, Rows("select * from tbl_trunk where trunk_id in (8, 9)").Length);
        }

        [Fact]
        public void Timer6_SyncsNamesAndContactsFromTheCtiServer()
        {
            string cti = myData.galnotecConnString;
            // Clears the CTI tables, which the constructor does not touch.
            myData.RunSQL("delete from Device", cti);
            myData.RunSQL("delete from Company", cti);
            myData.RunSQL("insert into Device (ShortName, Name) values ('201', 'Ann Agent')", cti);
            // The contact's number sits in the settings XML, written with spaces and brackets.
            myData.RunSQL("insert into Company (displayname, settings) values ('Acme', '<s><Phone1>01234 (567) 890</Phone1></s>')", cti);
            // Extension 201 exists but has no username yet.
            Run("insert into tbl_extensions (extno) values (201)");

            // Fired twice so that Single below shows the second sync did not add the contact
            // again.
            Fire("Timer6Timer");
            Fire("Timer6Timer");

            Assert.Equal("Ann Agent", Rows("select username from tbl_extensions where extno = 201").Single()["username"]);
            DataRow contact = Rows("select * from tbl_customer_contact").Single();
            Assert.Equal("Acme", contact["contactname"]);
            // Only the digits are kept: 01234 (567) 890 becomes 01234567890.
            Assert.Equal("01234567890", contact["contact_number"]);
        }

        [Fact]
        public void Cleanup_DeletesOldFiles_AndOnlyStatusFilesFromFiles()
        {
            // The test root: from .../vrjobs-<id>/out/, TrimEnd gives .../out, whose parent is
            // .../vrjobs-<id>, and "/" is added.
            string app = Path.GetDirectoryName(output.TrimEnd('/')) + "/";
            // MyAppPath is where the cleanup looks for files\ and files\web\.
            typeof(Helper).GetField("MyAppPath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, app);
            Directory.CreateDirectory(app + @"files\web\");
            Directory.CreateDirectory(app + @"files\");
            // 24 × 60 minutes makes a file one day old: page.htm is old and new.htm is fresh.
            string web = Recording(app + @"files\web\/", "page.htm", 1, 24 * 60);
            string freshWeb = Recording(app + @"files\web\/", "new.htm", 1, 0);
            // In files\ there are old .V64~ and .C12~ status files and an old plain .C12.
            string status = Recording(app + @"files\/", "a.V64~", 1, 24 * 60);
            string c12 = Recording(app + @"files\/", "b.C12~", 1, 24 * 60);
            string other = Recording(app + @"files\/", "c.C12", 1, 24 * 60);

            Helper.tmClearFilesTimer(null, null);

            // Old web files go and fresh ones stay; in files\ only the ~ status files are deleted,
            // and the plain .C12 stays.
            Assert.False(File.Exists(web));
            Assert.True(File.Exists(freshWeb));
            Assert.False(File.Exists(status));
            Assert.False(File.Exists(c12));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void Initialize_HangsTheCleanupOnTheTenMinuteTimer()
        {
            // Initialize starts the service's timers, so it runs in an application domain of its own.
            AppDomain domain = AppDomain.CreateDomain("initialize", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback runs inside the new domain and passes its result back as a string
                // through SetData and GetData.
                domain.DoCallBack(InitializeAndReadCleanupHandler);
                Assert.Equal("tmClearFilesTimer", domain.GetData("handler"));
            }
            finally
            {
                // Unloading the domain ends Initialize's timers along with it.
                AppDomain.Unload(domain);
            }
        }

        static void InitializeAndReadCleanupHandler()
        {
            Helper.Initialize();
            // Stops every Timer field that Helper holds, so no handler runs while the domain is
            // still loaded.
            foreach (FieldInfo field in typeof(Helper).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Timer)))
                ((Timer)field.GetValue(null)).Enabled = false;
            // Reads System.Timers.Timer's private onIntervalElapsed delegate on tmClearFiles to
            // find the method its Elapsed event calls.
            var handler = (ElapsedEventHandler)typeof(Timer).GetField("onIntervalElapsed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Field("tmClearFiles"));
            // Only the method name is passed out, since a string can cross into the test's domain.
            AppDomain.CurrentDomain.SetData("handler", handler.Method.Name);
        }

        /// <summary>
        /// The policy value picks the setup: 11 leaves out the SMDR row, 7 turns incoming calls off
        /// in the policy, 6 turns them off in the department, 4 excludes the caller, 5 whitelists
        /// the DDI, and 1 leaves everything allowing. Across these rows, archived goes with
        /// StatusId 5 or 9.
        /// </summary>
        [Theory]
        // marker in the name, what IsRecordCall says (set up below), final StatusId, archived
        [InlineData("", 1, 1, false)]
        [InlineData("", 5, 5, true)]
        [InlineData("", 11, 11, false)]
        [InlineData("$#8", 4, 4, false)]
        [InlineData("$#9", 4, 10, false)]
        [InlineData("$#8", 1, 9, true)]
        [InlineData("$#9", 6, 8, false)]
        [InlineData("$#8$#7", 5, 5, true)]
        [InlineData("$#8$#7", 6, 1, false)]
        [InlineData("$#8$#7", 7, 1, false)]
        public void Gdpr_ConsentAndPolicyGiveTheStatus(string marker, int policy, int status, bool archived)
        {
            // GDPR handling is on for this test only; finally turns it off again.
            SetAppSetting("isGDPR", "1");
            try
            {
                // Without the SMDR row the call has no agent, the case for which IsRecordCall
                // gives 11.
                if (policy != 11)
                    RawCall(555, 201, "I", "07700900123", "P201234", 52210, 30);
                // A bool binds as a bit, so incoming calls are off only for policy 7.
                Run("insert into tbl_RecordingPolicy (Record_OutboundCall, Record_IncomingCall) values (1, @p0)", policy != 7);
                Run("insert into tbl_departments (department, Record_OutboundCall, Record_InboundCall) values ('Sales', 1, @p0)", policy != 6);
                // Extension 201 joins the department just inserted.
                Run("insert into tbl_extensions (extno, dept_id) select 201, max(dept_id) from tbl_departments");
                if (policy == 4)
                    Run("insert into tbl_ExcludedCli (Excluded_cli) values ('07700900123')");
                if (policy == 5)
                    Run("insert into tbl_ddi (ddi, IsWhitelisted) values ('201234', 1)");
                // Rejected recordings are archived from VROutputDir, where they were moved.
                Recording(vr, C12Name("IN", "7700900123", "201234", marker), 60000);

                Parse();

                DataRow row = Rows("select * from tblvrcalls").Single();
                Assert.Equal(status, Convert.ToInt32(row["StatusId"]));
                // onDemand is 1 exactly when the last marker is $#7.
                Assert.Equal(marker.EndsWith("$#7") ? 1 : 0, Convert.ToInt32(row["onDemand"]));
                Assert.Equal(0, Convert.ToInt32(row["pause"]));
                // Archived recordings are gone from the dated output folder and are found instead
                // under Archive\<yyyyMMdd>_<ddMMyyyy>\.
                Assert.Equal(archived, !File.Exists(MovedFile(row)));
                string archive = output.TrimEnd('/') + @"\Archive\" + today + "_" + dirDate + @"\" + row["callrecordid"];
                Assert.Equal(archived, File.Exists(archive));
            }
            finally
            {
                SetAppSetting("isGDPR", "0");
            }
        }

        [Fact]
        public void Gdpr_UnallocatedCalls_AreReRatedOrArchivedAndMasked()
        {
            // Loads the settings, including the output folder, before the two handlers run.
            Fire("Timer2Timer");
            Run("insert into tbl_RecordingPolicy (Record_OutboundCall, Record_IncomingCall) values (1, 1)");
            Run("insert into tbl_departments (department, Record_OutboundCall, Record_InboundCall) values ('Sales', 1, 1)");
            Run("insert into tbl_extensions (extno, dept_id) select 201, max(dept_id) from tbl_departments");
            // Only DDI 201999 is whitelisted.
            Run("insert into tbl_ddi (ddi, IsWhitelisted) values ('201999', 1)");
            // a.C12 is from today, has agent 201 and is allowed everywhere; it is expected to end
            // at StatusId 1 with its caller intact.
            Run("insert into tblvrcalls (calldate, callercli, destcli, direction, agent_id, StatusId, vrfilename, callrecordid) values (@p0, '07700900123', '201234', 'I', 201, 11, 'd1', 'a.C12')", Today);
            // b.C12 is the same but on the whitelisted DDI; it is expected to get StatusId 5, a
            // masked caller and an archived file.
            Run("insert into tblvrcalls (calldate, callercli, destcli, direction, agent_id, StatusId, vrfilename, callrecordid) values (@p0, '07700900124', '201999', 'I', 201, 11, 'd1', 'b.C12')", Today);
            // c.C12 is 40 days old with no agent; it is expected to get StatusId 3, be masked and
            // be archived.
            Run("insert into tblvrcalls (calldate, callercli, direction, StatusId, vrfilename, callrecordid) values (@p0, '07700900125', 'I', 11, 'd2', 'c.C12')", DateTime.Now.AddDays(-40).ToString("yyyy-MM-dd"));
            // d.C12 is two days old with no agent; it stays at 11, unmasked.
            Run("insert into tblvrcalls (calldate, callercli, direction, StatusId, vrfilename, callrecordid) values (@p0, '07700900126', 'I', 11, 'd3', 'd.C12')", DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"));
            // Each file sits under the folder named by its vrfilename, inside the output folder.
            string old = Recording(output, @"d2\c.C12", 10);
            string rejected = Recording(output, @"d1\b.C12", 10);

            // UpdateUnallocatedCalls rates the calls first, then ArchiveUnallocatedFiles moves the
            // files; both are parameterless, so Fire passes no arguments.
            Fire("UpdateUnallocatedCalls");
            Fire("ArchiveUnallocatedFiles");

            string[] result = Rows("select callercli, StatusId from tblvrcalls order by callrecordid").Select(r => r[0] + ":" + r[1]).ToArray();
            // Rows are ordered by callrecordid a, b, c, d; masking keeps the first six characters
            // and stars the last five.
            Assert.Equal(new[] { "07700900123:1", "077009*****:5", "077009*****:3", "07700900126:11" }, result);
            Assert.False(File.Exists(old));
            // The archive folder is Archive\<today as yyyyMMdd>_<vrfilename>\.
            Assert.True(File.Exists(output.TrimEnd('/') + @"\Archive\" + today + @"_d2\c.C12"));
            Assert.False(File.Exists(rejected));
            Assert.True(File.Exists(output.TrimEnd('/') + @"\Archive\" + today + @"_d1\b.C12"));
        }
    }
}
