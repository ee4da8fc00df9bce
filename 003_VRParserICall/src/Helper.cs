/*
 * Runs a timer-driven service that picks up call-recording files from a watched folder, moves each
 * into a per-day output folder, decodes call details from its file name and inserts a tblvrcalls
 * row, trying to link that row to a switch call record in rawdata or tmsdata to get a call id and
 * extension. Initialize wires every timer, but file parsing (Timer1) is only enabled at the end of
 * Timer2Timer, which loads folders and flags from the registry, app settings and tbl_system into
 * the static fields that the other methods read. Within one pass, the scan loops set ID,
 * vrfilename and NewVRFile before calling the per-format record builders, which read them to name
 * and locate the stored file. Other timers fill in unmatched links with bulk SQL updates, purge
 * old files and rows, run queued SQL import files, copy names and contacts from a second database
 * and, when isGDPR is set, reapply the recording policy to unallocated calls and archive or mask
 * them.
 */
using Ionic.Zip;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Timers;
using VRParserICall;

namespace VRParserICall
{
    /// <summary>
    /// Every member is static, so all timer callbacks share one set of fields, and System.Timers
    /// raises Elapsed on thread-pool threads, so different callbacks can run at the same time
    /// against that shared state.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Each timer is given its interval and handler in Initialize; Timer1 is the file-parsing
        /// loop and is not enabled there, only in Timer2Timer once the folders are known.
        /// </summary>
        private static Timer Timer1 = new Timer();
        private static Timer Timer2 = new Timer();
        private static Timer Timer3 = new Timer();
        private static Timer Timer4 = new Timer();
        private static Timer Timer5 = new Timer();
        private static Timer Timer6 = new Timer();
        /// <summary>
        /// Drives tmClearFilesTimer, which ages out files in the log and working folders.
        /// </summary>
        private static Timer tmClearFiles = new Timer();
        /// <summary>
        /// Runs ArchiveUnallocatedFiles once a day, and only when isGDPR is set.
        /// </summary>
        private static Timer Timer7 = new Timer();
        /// <summary>
        /// Runs UpdateUnallocatedCalls every minute, and only when isGDPR is set.
        /// </summary>
        private static Timer TimerUpdUnallocatedCalls = new Timer();
        /// <summary>
        /// VrDirectory is the folder that is scanned and VROutputDir the root of the per-day
        /// folders; strDirDate holds today's folder name (ddMMyyyy); ID, vrfilename and NewVRFile
        /// are set per file by the scan loops and read by the record builders, so they must be
        /// assigned before each builder call. AccessCode keeps the raw registry value, and
        /// strStripDigits may be a trimmed copy of it.
        /// </summary>
        private static string VrDirectory, VROutputDir,
                              SMDRTABLE, orderbyraw, orderbytms, strDirDate,
                              vrfilename, NewVRFile, strStripDigits,
                              SiteNameCode, ID, MyAppPath, AccessCode;
        /// <summary>
        /// DefaultFileInterval is the minimum file age in seconds before a file is parsed; iDDILen
        /// is how many trailing digits of an inbound number are kept; RecordID is the running
        /// counter behind ID.
        /// </summary>
        private static int iStripLen = 0, iForcedStripLen = 0,
                           iDDILen, RecordID, iVrChannels,
                           DefaultFileInterval;
        /// <summary>
        /// Most flags are loaded by Timer2Timer and stay false until it has run. blSleep is toggled
        /// between call-id lookups, and blrunDaily is toggled by Timer4Timer.
        /// </summary>
        private static bool blFullLog, blAddDur, blRunRev, bTelRad, blSleep, blMideDex, blrunDaily, blCustomProcessing, IsMultiSiteChild, isSIP, blIgnoreCallID, blAastra, blLG, quickMode, bParseOlny, blCCA;

        /// <summary>
        /// Must be called once, before any timer fires. Each call adds the handlers again, so a
        /// second call would make every tick run its handler twice.
        /// </summary>
        public static void Initialize()
        {
            blAastra = false;
            // RelativeSearchPath is often null, and concatenating null adds nothing, so MyAppPath
            // is then just the base directory.
            MyAppPath = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.RelativeSearchPath;

            // The folders are created before the timers start, because the cleanup and import
            // timers list them and Directory.GetFiles throws on a missing folder.
            EnsureDirectories();

            // Only the interval and handler are set here; Timer1 is enabled by Timer2Timer, so no
            // scan runs while VrDirectory is still null.
            Timer1.Interval = 2000;
            Timer1.Elapsed += new ElapsedEventHandler(Timer1Timer);

            // Timer2Timer disables itself on entry and sets 1,800,000 ms (30 minutes) when it
            // finishes. If it throws before that point, it stays disabled until Timer1Timer's
            // error path arms it again at 30 s.
            Timer2.Interval = 90000; // initially 90 sec, later replaced with 30 minutes
            Timer2.Elapsed += new ElapsedEventHandler(Timer2Timer);
            Timer2.Enabled = true;

            // 20,000,000 ms is about 5.6 hours between runs of Timer3Timer, which relinks the
            // previous days' recordings against tmsdata.
            Timer3.Interval = 20000000;
            Timer3.Elapsed += new ElapsedEventHandler(Timer3Timer);
            Timer3.Enabled = true;

            // 6,000,000 ms gives a Timer4Timer run every 100 minutes.
            Timer4.Interval = 6000000;
            Timer4.Elapsed += new ElapsedEventHandler(Timer4Timer);
            Timer4.Enabled = true;

            // Every 30 s, Timer5Timer runs any SQL files queued in the import folder.
            Timer5.Interval = 30000;
            Timer5.Elapsed += new ElapsedEventHandler(Timer5Timer);
            Timer5.Enabled = true;

            // The first sync runs after 2 minutes; Timer6Timer then sets a daily interval, and
            // Timer2Timer may switch this timer off from a registry value.
            Timer6.Interval = 120000;
            Timer6.Elapsed += new ElapsedEventHandler(Timer6Timer);
            Timer6.Enabled = true;

            tmClearFiles.Interval = 600000; // every 10 mins
            tmClearFiles.Elapsed += tmClearFilesTimer;
            tmClearFiles.Enabled = true;

            // A missing isGDPR key makes the indexer return null, so ToString throws, the empty
            // catch swallows it and the flag stays false.
            bool isGDPR = false;
            try
            {
                isGDPR = ConfigurationManager.AppSettings["isGDPR"].ToString() == "1";
            }
            catch { }

            if (isGDPR)
                myAppLogs.WriteLog("isGDPR is true, so the ArchiveUnallocatedFiles timer is running");
            // Timer that housekeeps the Unallocated recordings after 30 days and masks them.
            Timer7.Interval = 86400000; // 24 hrs
            Timer7.Elapsed += ArchiveUnallocatedFiles;
            // With a 24-hour interval, the first archive run happens one day after start-up, not
            // at start-up.
            Timer7.Enabled = isGDPR;

            //Timer that updates the status type of the Unallocated recordings those are older than configuration value.
            TimerUpdUnallocatedCalls.Interval = 60000; // 1 minute
            TimerUpdUnallocatedCalls.Elapsed += UpdateUnallocatedCalls;
            TimerUpdUnallocatedCalls.Enabled = isGDPR;
        }

        /// <summary>
        /// Builds a per-file ID from day, hour, minute and second plus the counter value before it
        /// is incremented. Example: the 3rd at 14:05:09 with RecordID 42 gives "03020509" + "42" =
        /// "0302050942", and RecordID becomes 43. "hh" is the 12-hour clock, so 02:05 and 14:05
        /// give the same prefix, and only the counter keeps them apart. The counter goes back to 0
        /// once it passes 10,000,000.
        /// </summary>
        private static void UpdateRecordID()
        {
            ID = DateTime.Now.ToString("ddhhmmss") + RecordID++;
            if (RecordID > 10000000) RecordID = 0;
        }

        /// <summary>
        /// Scans VrDirectory for files with the given extension. Each file old enough is moved to
        /// VROutputDir\strDirDate\ under the name ID + SiteNameCode + extension, and the original
        /// name is decoded into a tblvrcalls row. Names containing ".TSF" are skipped here because
        /// ParseTSFFile reads them from the Calls subfolder.
        /// </summary>
        private static void ParseFileType(string fileExtn, bool blC12)
        {
            bool isHansardFile = false;
            string[] files = Directory.GetFiles(VrDirectory);
            foreach (string fileShort in files)
            {
                FileInfo fi = new FileInfo(fileShort);
                // The check is case-sensitive and applies to the whole path, so ".tsf" in lower
                // case is not skipped by this test.
                if (fi.FullName.Contains(".TSF"))
                {
                    continue;
                }
                // The flag is set for every non-TSF entry in the folder, whether or not it is
                // processed. That alone is enough to trigger RunDbUpdates after the loop.
                isHansardFile = true;
                string fName = fi.Name;
                int iFileSize = 0;
                try
                {
                    // The cast from long is unchecked by default, so a length above int.MaxValue
                    // wraps instead of throwing.
                    iFileSize = (int)fi.Length;
                }
                catch (Exception ex)
                {
                    myAppLogs.WriteLog("Error file size : " + ex);
                }
                DateTime createdWhen = fi.CreationTime;
                // Age is measured from creation time, so a file younger than DefaultFileInterval
                // seconds is left for a later tick. When that setting could not be read it holds a
                // negative value, and every file passes the age test.
                double iTotSec = (DateTime.Now - createdWhen).TotalSeconds;
                // Names containing TOLL or V64, other extensions and files that are too young all
                // fall to the else branch below.
                if (fName.IndexOf("TOLL") == -1 && fName.IndexOf("V64") == -1 && fi.Extension.ToUpper() == fileExtn.ToUpper() && iTotSec > DefaultFileInterval)
                {
                    // A fresh ID is taken before the names are built, because PutRecord and
                    // C12PutRec read ID, vrfilename and NewVRFile from the static fields to fill
                    // callrecordid.
                    UpdateRecordID();
                    string strVRFile = VrDirectory + fName;
                    vrfilename = strDirDate;
                    // A null SiteNameCode (any site that is not a multi-site child) concatenates
                    // as empty, so the stored name is then ID plus extension, e.g.
                    // "0302050942.C12".
                    NewVRFile = SiteNameCode + fileExtn;
                    string MoveTo = VROutputDir + strDirDate + @"\" + ID + NewVRFile;
                    string strSql = "";

                    if (!blCustomProcessing)
                    {
                        // The move happens before parsing, and the builders decode the original
                        // name fName. File.Move throws if the target already exists; that
                        // exception leaves this method and ends the whole tick in Timer1Timer's
                        // catch.
                        File.Move(strVRFile, MoveTo);
                        if (blC12)
                        {
                            myAppLogs.WriteLog("Processing .c12 file " + fName);
                            strSql = C12PutRec(fName, iFileSize);
                        }
                        else
                            strSql = PutRecord(fName);
                    }
                    else if (blCustomProcessing)
                    {
                        // Takes the file through the folder under the C: drive, compresses it into
                        // a password-protected Deflate archive with a ".tol" extension, and puts
                        // that archive in the dated output folder in place of the recording.
                        FileInfo shortFile = new FileInfo(MoveTo);

                        string zipFile = @"C:\Belreren\Vr\Files\" + shortFile.Name;
                        // Both ".tol" names replace the last four characters, which fits the
                        // four-character ".mp3" and ".wav" extensions, e.g. "0302050942.wav"
                        // becomes "0302050942.tol".
                        string strzipFile = zipFile.Substring(0, zipFile.Length - 4) + ".tol";

                        string fzipfile = MoveTo.Substring(0, MoveTo.Length - 4) + ".tol";

                        // Leftovers with the same names are removed first, because File.Move
                        // throws when its target exists.
                        if (File.Exists(zipFile)) File.Delete(zipFile);
                        if (File.Exists(strzipFile)) File.Delete(strzipFile);

                        try
                        {
                            File.Move(strVRFile, zipFile);

                            using (ZipFile zip = new ZipFile())
                            {
                                zip.Password = "<zip-password>";
                                zip.CompressionMethod = CompressionMethod.Deflate;
                                // With preserveDirHierarchy false and an empty archive path, the
                                // recording is stored at the root of the archive.
                                zip.AddFiles(new List<string> { zipFile }, false, "");
                                zip.Save(strzipFile);
                            }

                            File.Move(strzipFile, fzipfile);
                        }
                        catch (Exception ex)
                        {
                            myAppLogs.WriteLog(ex);
                        }

                        // These deletes run whether or not the archiving above succeeded.
                        // File.Delete does nothing when the file is absent, and MoveTo is never
                        // created on this branch.
                        File.Delete(MoveTo);
                        File.Delete(zipFile);
                        NewVRFile = ".tol";

                        CustomProcess(fName);
                    }
                }
                else
                {
                    // The else branch covers any file with a "~" after its first character,
                    // including files that were only too young. V64PutRec writes status rows and
                    // does not move the file, so the file is seen again on later ticks while it
                    // stays in the folder.
                    if (fName.IndexOf("~") > 0)
                        V64PutRec(fName, iFileSize);
                }
            }//end for each file

            // RunDbUpdates runs once per scan instead of once per file, so the bulk relinking
            // happens after all of this pass's rows are inserted.
            if (isHansardFile) RunDbUpdates(); // Running this method from here ,instead of from each method for performance reason

        }

        private static void Timer1Timer(Object Sender, ElapsedEventArgs e)
        {
            // a pass still running keeps the next tick from parsing the same files beside it
            if (!System.Threading.Monitor.TryEnter(Timer1)) return;
            try
            {
                // The folder name is recomputed on every tick, so files picked up after midnight
                // go into the new day's folder; the scan loops copy it into vrfilename.
                strDirDate = DateTime.Now.ToString("ddMMyyyy");
                if (!Directory.Exists(VROutputDir + strDirDate))
                {
                    myAppLogs.WriteLog("Creating dir" + VROutputDir + strDirDate);
                    try
                    {
                        Directory.CreateDirectory(VROutputDir + strDirDate);
                        myAppLogs.WriteLog("New directory added OK");
                    }
                    catch (Exception err)
                    {
                        myAppLogs.WriteLog("ERROR0: " + err);
                    }
                }

                if (blCustomProcessing)
                {
                    ParseFileType(".mp3", false);
                    ParseFileType(".wav", false);
                }
                else
                {
                    // .C12 files go first, then the Calls\ subfolder; if ParseTSFFile throws (for
                    // example when that subfolder is missing), the .vaw scan below is skipped for
                    // this tick.
                    ParseFileType(".C12", true);
                    ParseTSFFile();
                }
                // this flag is set to ignore .vaw files
                if (!quickMode)
                {
                    ParseFileType(".vaw", false);
                }
            }
            catch (Exception err)
            {
                // Any exception ends this tick's remaining scans. Timer2 is then armed to reload
                // settings in 30 s, and Timer2Timer puts it back to 30 minutes on success.
                myAppLogs.WriteLog("Error1 : " + err);
                Timer2.Interval = 30000; // Not use smdr transfer for 30 secs
                Timer2.Enabled = true;
            }
            finally
            {
                System.Threading.Monitor.Exit(Timer1);
            }
        }

        /// <summary>
        /// Decodes a dash-separated name into a tblvrcalls insert and returns the SQL. Field 1
        /// carries the service, 2 the caller, 3 the destination, 4 the trunk, 6 the date as
        /// dd?MM?yyyy, 7 the time as HH?mm?ss, and 8 a direction word followed by the duration
        /// digits.
        /// </summary>
        private static string PutRecord(string FileName)
        {
            string strSQL, Calldate, Calltime, Destinationcli,
                    Callercli, Trunk, duration, Direction,
                    Service, DeviceID, Part;


            //parse file name
            FileName += "-0";

            // The array has 20 slots, so a name with more than 19 dashes of its own throws
            // IndexOutOfRangeException during the split.
            string[] sArray = new string[20];
            int i = 0, j = 0;
            while ((j = FileName.IndexOf("-")) > -1)
            { //* file name strings
                sArray[i] = FileName.Substring(0, j);
                FileName = FileName.Substring(j + 1, FileName.Length - j - 1);
                i++;
            }

            Calldate = sArray[6];
            // Characters 6-9, 3-4 and 0-1 are rearranged into yyyy-MM-dd, so field 6 "DD.MM.YYYY"
            // becomes "YYYY-MM-DD".
            Calldate = Calldate.Substring(6, 4) + "-" + Calldate.Substring(3, 2) + "-" + Calldate.Substring(0, 2);
            Calltime = sArray[7];

            // The time becomes seconds since midnight, e.g. "13:45:10" gives 3600*13 + 60*45 + 10
            // = 49510.
            int ctSecs = (3600 * Convert.ToInt32(Calltime.Substring(0, 2))) +
                         (60 * Convert.ToInt32(Calltime.Substring(3, 2))) +
                         Convert.ToInt32(Calltime.Substring(6, 2));
            Calltime = ctSecs.ToString();

            Destinationcli = sArray[3];
            Callercli = sArray[2];
            Trunk = sArray[4];
            Direction = sArray[8]; Direction = Direction.ToUpper();
            int IDur;
            // A field 8 beginning with "IN" is stored as direction O, with the caller set to the
            // destination; any other value is stored as I. In both cases the duration is the
            // field's digits, e.g. "IN125" gives "125".
            if (Direction.IndexOf("IN") == 0)
            {
                duration = new string(sArray[8].Where(char.IsDigit).ToArray());
                Direction = "O";
                // When iStripLen is set and strStripDigits occurs after the first position, the
                // first iStripLen characters are removed. For example, AccessCode "9" turns
                // "0912345" into "912345".
                if (iStripLen > 0)
                    if (Destinationcli.IndexOf(strStripDigits) > 0)
                        Destinationcli = Destinationcli.Substring(iStripLen, Destinationcli.Length - iStripLen);
                Callercli = Destinationcli;
            }
            else
            {
                duration = new string(sArray[8].Where(char.IsDigit).ToArray());
                Direction = "I";
                int iInd = Destinationcli.IndexOf("_");
                if (iInd > 0) Destinationcli = Destinationcli.Substring(0, iInd - 1);
                // Inbound destinations keep only their last 10 characters.
                if (Destinationcli.Length > 10) Destinationcli = Destinationcli.Substring(Destinationcli.Length - 10, 10);
            }
            if (blAddDur)
            {
                // With blAddDur, the stored time is the start plus the duration, e.g. 49510 + 125
                // = 49635.
                Calltime = (ctSecs + Convert.ToInt32(duration)).ToString();
            }
            // The service is the digits of field 1. An empty or out-of-range result makes
            // Convert.ToInt32 throw, so the service falls back to "1".
            Service = new string(sArray[1].Where(char.IsDigit).ToArray());
            try
            {
                IDur = Convert.ToInt32(Service);
            }
            catch (Exception) //'invalid character in name, etc.
            {
                myAppLogs.WriteLog(Service);
                Service = "1";
            } //end catch
            DeviceID = "1"; Part = "1";
            CheckOrCreateDataFile(Calldate.Substring(5, 2), Calldate.Substring(0, 4));

            // Substring(0, 3) throws on a number shorter than three characters, and that exception
            // ends the Timer1 tick.
            if (Destinationcli.Substring(0, 3) == "141")
                Destinationcli = Destinationcli.Substring(3, Destinationcli.Length - 3);
            // Numbers of fewer than two characters are stored as "Anonymous".
            if (Destinationcli.Length < 2) Destinationcli = "Anonymous";
            if (Callercli.Substring(0, 3) == "141")
                Callercli = Callercli.Substring(3, Callercli.Length - 3);
            if (Callercli.Length < 2) Callercli = "Anonymous";


            // This is a positional insert of 13 values with no column list. The first value is the
            // numeric ID without quotes, and callrecordid is ID + NewVRFile, the same name the
            // file was moved to, so the row points at the stored recording.
            strSQL = "INSERT INTO  tblvrcalls values (";
            strSQL += ID + ",'" + SqlText(Calldate) + "','" + Calltime + "','" + SqlText(Destinationcli) + "','" + SqlText(Callercli) + "','" + SqlText(Trunk) + "','";
            strSQL += duration + "','" + Direction + "','" + Service + "','1','" + vrfilename + "','" + ID + NewVRFile + "','1');";

            myData.RunSQL(strSQL);
            return strSQL;
        }

        /// <summary>
        /// Loads all settings, in this order: registry folders, registry flags, then app settings
        /// and tbl_system. Later sources override earlier ones. It ends by enabling Timer1 and
        /// arming itself for 30 minutes, so settings are reloaded while the service runs.
        /// </summary>
        private static void Timer2Timer(Object Sender, ElapsedEventArgs e)
        {
            blFullLog = true;
            Timer2.Enabled = false;
            try
            {
                // Read vr directory from registry
                List<string> items = new List<string>();

                try
                {
                    // If the key is absent, OpenSubKey returns null and GetValue throws. The catch
                    // then keeps any folder found earlier, or uses the default folder when none
                    // was ever read.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Belreren\EyeSDN-USB", false))
                    {
                        VrDirectory = (string)key.GetValue("Directory");
                        VROutputDir = VrDirectory;
                    }
                }
                catch (Exception ex)
                {
                    myAppLogs.WriteLog("Error:Reading registry" + ex);
                    if (VrDirectory == null || VrDirectory.Length < 2) VrDirectory = @"c:\belreren\vr\files\";
                    VROutputDir = VrDirectory;
                }

                myAppLogs.WriteLog("Reading registry complete");

                string resSql = "sense";
                blMideDex = false;

                // If this key is absent, each GetValue below throws and falls to its own default.
                // A value missing from an existing key reads as null: Convert.ToBoolean(null) is
                // false, casting null to int throws (default used), and casting null to string
                // gives null rather than the fallback.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\JALBEVIA\DAlarm", false))
                {
                    // VrPath replaces the output root whenever the key exists, even if VrPath
                    // itself is missing and comes back as null.
                    if (key != null) VROutputDir = (string)key.GetValue("VrPath");
                    iVrChannels = 0;

                    try
                    {
                        blAddDur = Convert.ToBoolean(key.GetValue("blAddDur"));
                    }
                    catch (Exception) { blAddDur = false; }

                    try
                    {
                        // This cast only works for a DWORD value; a string value throws
                        // InvalidCastException and the default 0 is used.
                        iForcedStripLen = (int)key.GetValue("iForcedStripLen");
                    }
                    catch (Exception) { iForcedStripLen = 0; }
                    try
                    {
                        blRunRev = Convert.ToBoolean(key.GetValue("blRunRev"));
                    }
                    catch (Exception) { blRunRev = false; }
                    try
                    {
                        bTelRad = Convert.ToBoolean(key.GetValue("TelRad"));
                    }
                    catch (Exception) { bTelRad = false; }
                    try
                    {
                        blAastra = Convert.ToBoolean(key.GetValue("Aastra"));
                    }
                    catch (Exception) { blAastra = false; }
                    try
                    {
                        quickMode = Convert.ToBoolean(key.GetValue("VrParserQuickMode"));
                    }
                    catch (Exception) { quickMode = false; }
                    try
                    {
                        SMDRTABLE = (string)key.GetValue("SMDRTABLE");
                    }
                    catch (Exception) { SMDRTABLE = "tmsdata"; }
                    try
                    {
                        bParseOlny = Convert.ToBoolean(key.GetValue("VRParseOlny"));
                    }
                    catch (Exception) { bParseOlny = false; }
                    try
                    {
                        blCCA = Convert.ToBoolean(key.GetValue("blCCA"));
                    }
                    catch (Exception) { blCCA = false; }
                    try
                    {
                        resSql = (string)key.GetValue("vrdb");
                    }
                    catch (Exception) { resSql = "sense"; }
                    try
                    {
                        blMideDex = Convert.ToBoolean(key.GetValue("blMideDex"));
                    }
                    catch (Exception) { blMideDex = false; }
                    try
                    {
                        blLG = Convert.ToBoolean(key.GetValue("LG"));
                    }
                    catch (Exception) { blLG = false; }
                    try
                    {
                        iDDILen = (int)key.GetValue("DDILength");
                    }
                    catch (Exception) { iDDILen = 6; }

                    try
                    {
                        // A missing key leaves Timer6 enabled.
                        Timer6.Enabled = Convert.ToBoolean(key.GetValue("SyncWithMondago"));
                    }
                    catch (Exception) { Timer6.Enabled = true; }

                    try
                    {
                        // AccessCode is cleared first, so a failed read leaves it empty and
                        // C12PutRec and TSFPutRec skip their prefix removal.
                        AccessCode = "";
                        AccessCode = (string)key.GetValue("strStrip");

                        strStripDigits = AccessCode;
                        iStripLen = strStripDigits.Length;
                        int stripInd = strStripDigits.IndexOf("*");
                        // When "*" sits after the first character, strStripDigits keeps the
                        // characters between position 1 and the star, while iStripLen keeps the
                        // full length. Example: "9123*" gives strStripDigits "123" and iStripLen
                        // 5.
                        if (stripInd > 0) strStripDigits = strStripDigits.Substring(1, stripInd - 1);
                    }
                    catch (Exception) { iStripLen = 0; }

                }

                blCustomProcessing = false;
                // This clause is appended to every rawdata candidate query in C12PutRec and
                // TSFPutRec, sorting the candidates by their timeDif column.
                orderbyraw = "order by timeDif";

                // A missing VrDirectory key makes ToString throw. That sends control to the outer
                // catch, so Timer1 is never enabled and Timer2 stays off.
                resSql = ConfigurationManager.AppSettings["VrDirectory"].ToString();
                if (resSql.Length > 1) VrDirectory = resSql;

                resSql = ConfigurationManager.AppSettings["VROutputDir"].ToString();
                if (resSql.Length > 1) VROutputDir = resSql;

                try
                {
                    // GetSQLResult returns "" when no row exists, and Convert.ToInt32("") throws.
                    // Each tbl_system read therefore falls back to its own default when the
                    // setting is absent.
                    blFullLog = Convert.ToInt32(GetSQLResult("select value as r from tbl_system where field like 'blNoLogs'", "r")) == 1;
                }
                catch (Exception) { blFullLog = false; }

                Timer5.Enabled = true;
                myAppLogs.WriteLog("Connected to db");

                try
                {
                    string sThisMultiSiteChild = GetSQLResult("select value as r from tbl_system where field like 'MultiSiteChild'", "r");
                    IsMultiSiteChild = sThisMultiSiteChild == "1";
                }
                catch (Exception) { IsMultiSiteChild = false; }

                if (IsMultiSiteChild)
                {
                    // The site code goes into every stored file name through NewVRFile.
                    SiteNameCode = GetSQLResult("select value as r from tbl_system where field like 'SiteCode'", "r");
                }

                if (!blAastra)
                {
                    try
                    {
                        //Get blAastra from database as well
                        blAastra = Convert.ToInt32(GetSQLResult("select value as r from tbl_system where field like 'UseTrunkMatching'", "r")) == 0;
                    }
                    catch (Exception) { blAastra = false; }
                }
                try
                {
                    // The fallback is negative, which makes the minimum-age test in ParseFileType
                    // always pass.
                    DefaultFileInterval = Convert.ToInt32(GetSQLResult("select value as r from tbl_system where field like 'DefaultFileInterval'", "r"));
                }
                catch (Exception) { DefaultFileInterval = -2012; }
                try
                {
                    blIgnoreCallID = Convert.ToInt32(GetSQLResult("select value as r from tbl_system where field like 'IgnoreCallID'", "r")) == 1;// because could have been 0 or 2
                }
                catch (Exception) { blIgnoreCallID = false; }

                // This is where parsing starts; from here on Timer1Timer sees the folders and
                // flags loaded above.
                Timer1.Enabled = true;
                Timer2.Interval = 1800000;
                // default timer duration of 30 minutes for details of whether parsing has failed, called again after this time
                Timer2.Enabled = true;

                myAppLogs.WriteLog("VROutputDir=" + VROutputDir);
                myAppLogs.WriteLog("VrDirectory=" + VrDirectory);
            }
            catch (Exception err)
            {
                myAppLogs.WriteLog(err);
            }
        }

        /// <summary>
        /// Links recordings from recent previous days that still have no smdr_call_id. It uses
        /// tmsdata rows on the same date and direction, whose calltime lies between 245 s before
        /// and 240 s after the recording's, and whose destcli contains the last 7 characters of
        /// callercli; the newest record_id wins. It then copies that row's extno into agent_id.
        /// </summary>
        private static void Timer3Timer(Object Sender, ElapsedEventArgs e)
        {
            try
            {
                // The SQL substring starts at len-6, e.g. callercli "01234567890" (11 characters)
                // matches on "4567890". Only rows dated after the date four days back and before
                // today are touched.
                string strSql = "UPDATE tblvrcalls SET smdr_call_id =(select top 1 call_id from tmsdata t where t.destcli like '%' + substring(tblvrcalls.callercli,len(tblvrcalls.callercli)-6,7)+'%' and t.direction=tblvrcalls.direction   and ( t.calltime > tblvrcalls.calltime - 245 and t.calltime < tblvrcalls.calltime + 240) and  convert(date,t.calldate) = convert(date,tblvrcalls.calldate) order by record_id desc )  where calldate > convert(date,getdate()-4) and  calldate < convert(date,getdate())  and (smdr_call_id=0 or smdr_call_id is null);";
                myData.RunSQL(strSql);

                string strSql1 = "UPDATE tblvrcalls SET agent_id =(select top 1 extno from tmsdata t where call_id =smdr_call_id and  convert(date,t.calldate) =convert(date,tblvrcalls.calldate) order by record_id desc ) where calldate > convert(date,getdate()-4) and  calldate < convert(date,getdate()) and agent_id is null;";
                myData.RunSQL(strSql1);
            }
            catch (Exception err)
            {
                myAppLogs.WriteLog(err);
            }

        }

        private static void CheckOrCreateDataFile(string month, string year)
        {
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null passes through and then concatenates as empty.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Decodes an underscore-separated .C12 name, matches the call against rawdata, applies the
        /// recording policy when isGDPR is set, and inserts the tblvrcalls row. Field 0 is
        /// yyyyMMdd, 3 the device id, 4 the trunk, 5 HHmmss, 7 "OUT" or inbound, 8-10 the numbers,
        /// and 12 the call tag.
        /// </summary>
        private static string C12PutRec(string fName, int iFileSize)
        {
            string strSql, strSQL, Calldate, Calltime, Destinationcli;
            string Callercli, Trunk, Direction, DeviceID;
            string agent_id = null;
            int blOnDemand = 0;
            string bFirst = "0";

            string shortFile = fName;
            // A "$#0" anywhere in the name sets bFirst, which the policy insert stores in the
            // pause column.
            if (fName.Contains("$#0"))
                bFirst = "1";

            // The cut stops one character before the first dot, so that character is dropped too,
            // and a name without a dot throws here. The added "_" lets the split loop store the
            // last field.
            fName = fName.Substring(0, fName.IndexOf(".") - 1) + "_";

            // With 19 slots, a name with more than 19 fields throws during the split; missing
            // fields stay null.
            string[] sArray = new string[19];
            int i = fName.IndexOf("_");
            int j = 0;
            while (i > -1)
            {
                sArray[j] = fName.Substring(0, i);
                fName = fName.Substring(i + 1, fName.Length - i - 1);
                i = fName.IndexOf("_");
                j++;
            }
            // VR COMMENT:  October 2010
            //Learning runs mode
            if (blRunRev)
            {
                // blRunRev swaps the direction field before anything reads it, so every later OUT
                // test sees the reversed value.
                if (sArray[7] == "OUT") sArray[7] = "IN"; else sArray[7] = "OUT";
            }

            //get the call id if it exists
            string CallID = "-1";
            if (sArray[10] != null && sArray[10].IndexOf("$#") > 0)
            {
                //add '$#' to end to counter data flush
                sArray[10] = sArray[10] + "$#";
                int ind = sArray[10].IndexOf("$#");
                while (ind > 0)
                {
                    string s = sArray[10].Substring(0, ind);
                    if (s.Length > 1)
                        CallID = s;
                    sArray[10] = sArray[10].Substring(ind + 1, sArray[10].Length - ind - 1);
                    ind = sArray[10].IndexOf("$#");
                }
                try
                {
                    Convert.ToInt32(CallID);
                }
                catch (Exception)// 'invalid character in CallID
                {
                    CallID = "-1";
                }
            }

            // Example: field 0 "20001231" becomes "2000-12-31", and field 5 "134510" becomes
            // 13*3600 + 45*60 + 10 = 49510 seconds.
            Calldate = sArray[0].Substring(0, 4) + "-" + sArray[0].Substring(4, 2) + "-" + sArray[0].Substring(6, 2);

            Calltime = sArray[5].Substring(0, 2) + ":" + sArray[5].Substring(2, 2) + ":" + sArray[5].Substring(4, 2);
            //In seconds
            int ih = Convert.ToInt32(sArray[5].Substring(0, 2)) * 3600;
            int im = Convert.ToInt32(sArray[5].Substring(2, 2)) * 60;
            int iss = Convert.ToInt32(sArray[5].Substring(4, 2));
            Calltime = (ih + im + iss).ToString();

            Direction = "O";
            Destinationcli = "Anonymous";
            Callercli = "Anonymous";
            DeviceID = sArray[3];

            // DeviceID is later placed without quotes in "vr_deviceid=" clauses, so a non-numeric
            // value is replaced by "00" to keep those queries valid.
            try
            {
                Convert.ToInt32(DeviceID);
            }
            catch (Exception) { DeviceID = "00"; }

            Trunk = sArray[4];

            // Outbound: the destination is field 9. The caller is field 10 when that destination
            // is longer than 5 characters, and field 8 otherwise. After the trimming below, the
            // caller is overwritten with the destination.
            if (sArray[7] == "OUT")
            {
                Destinationcli = sArray[9];
                if (Destinationcli.Length > 5)
                    Callercli = sArray[10];
                else
                    Callercli = sArray[8];
                if (Destinationcli.Length < 5) Destinationcli = Callercli;
                if (iForcedStripLen > 0)
                {
                    // iForcedStripLen N keeps the text from index N-1, e.g. N=2 turns "90123456"
                    // into "0123456".
                    Destinationcli = Destinationcli.Substring(iForcedStripLen - 1, Destinationcli.Length - iForcedStripLen + 1);
                }
                if (Destinationcli.IndexOf("~") > 0) Destinationcli = Destinationcli.Remove(Destinationcli.IndexOf("~"), 1);
                // A destination longer than 12 characters with a '0' after its first character is
                // cut to its last 11, e.g. "9900441234567890" becomes "41234567890".
                if (Destinationcli.Length > 12)
                {
                    int iInd1 = Destinationcli.IndexOf("0");
                    if (iInd1 > 0)
                        Destinationcli = Destinationcli.Substring(Destinationcli.Length - 11, 11);
                }
                Callercli = Destinationcli;
            }
            else
            {
                // Inbound: the destination (field 8) gets a leading 0 if it lacks one, and the
                // caller (field 9) keeps only its last iDDILen characters, e.g. with iDDILen 6,
                // "01234567890" becomes "567890".
                Direction = "I";
                Destinationcli = sArray[8];

                if (Destinationcli.Length > 0)
                {
                    if (Destinationcli.Substring(0, 1) != "0")
                        Destinationcli = "0" + Destinationcli;
                }

                Callercli = sArray[9];

                //Strip out the retained DDI integer length
                if (Callercli.Length > iDDILen)
                {
                    Callercli = Callercli.Substring(Callercli.Length - iDDILen, iDDILen);
                }
            }

            // VR COMMENT:  July 2010
            if (AccessCode != null && AccessCode.Length > 0)
            {
                // Substring(0, AccessCode.Length) throws when the destination is shorter than the
                // access code. When the prefix matches it is removed, e.g. AccessCode "9" turns
                // "901234567" into "01234567".
                if (Destinationcli.Substring(0, AccessCode.Length) == AccessCode)
                {
                    Destinationcli = Destinationcli.Substring(AccessCode.Length, Destinationcli.Length - AccessCode.Length);
                    if (sArray[7] == "OUT")
                        Callercli = Destinationcli;
                }
            }
            // The duration comes from integer division of the file size, e.g. 61,000 bytes gives
            // 30; the same value feeds the duration filters in the queries below.
            int duration1 = iFileSize / 2000;

            if (blAddDur) Calltime = (Convert.ToInt32(Calltime) + duration1).ToString();

            CallID = null;
            // Each Remove drops only the first "~" or "_" found after position 0; a mark at
            // position 0 or a second mark is kept.
            if (Destinationcli.IndexOf("~") > 0) Destinationcli = Destinationcli.Remove(Destinationcli.IndexOf("~"), 1);
            if (Callercli.IndexOf("~") > 0) Callercli = Callercli.Remove(Callercli.IndexOf("~"), 1);
            if (Destinationcli.IndexOf("_") > 0) Destinationcli = Destinationcli.Remove(Destinationcli.IndexOf("_"), 1);
            if (Callercli.IndexOf("_") > 0) Callercli = Callercli.Remove(Callercli.IndexOf("_"), 1);

            strSql = ""; strSQL = "";
            string strCall = "";

            // With bParseOlny, no lookup runs, so smdr_call_id is written as an empty string and
            // agent_id is left out of the insert.
            if (!bParseOlny)
            {
                // Runs before the lookup because the queries below join tbl_trunk on vr_deviceid
                // and vr_trunk, and CheckTrunkMap fills in that mapping when none exists yet.
                CheckTrunkMap(Calldate, Calltime, Callercli, Destinationcli, sArray[7] != "OUT", DeviceID, Trunk, duration1);

                if (sArray[7] != "OUT")
                {
                    // VR COMMENT:  October 2010
                    //DDI matching may increase/decrease time between SMDR & exchange clocks
                    //DDI should not be less than 3 digits
                    string ddiMatch = Destinationcli;
                    // "Anonymous" matches on an empty string, which turns "like '%'" into a match
                    // on any destcli; longer numbers use only their last 8 characters.
                    if (Destinationcli == "Anonymous") ddiMatch = "";
                    else
                    {
                        int sddi = ddiMatch.Length;
                        if (sddi > 8) ddiMatch = ddiMatch.Substring(sddi - 8, 8);
                    }

                    if (blCCA)
                    {
                        // With blCCA, inbound candidates have no time window: the date, destcli
                        // ending, RAWdirection 'IA' and the mapped trunk are the filters, and call
                        // ids already linked to other recordings that day are excluded.
                        strSql = "select callid as r,extno as e ,Abs( calltime-" + Calltime + ") as timeDif  from rawdata where convert(date,calldate) ='" + SqlText(Calldate) + "' and destcli like '%" + SqlText(ddiMatch) + "' and RAWdirection ='IA' ";
                        strSql = strSql + "and trunk = (select trunk_id from tbl_trunk where vr_deviceid=" + DeviceID + " and vr_trunk='" + SqlText(Trunk) + "')";
                        strSql = strSql + " and callid not in (select smdr_call_id from tblvrcalls where  smdr_call_id > 0 and calldate =  '" + SqlText(Calldate) + "')";
                    }
                    else
                    {
                        // Otherwise rawdata calltime must lie within 220 s either side of the
                        // recording. The port is matched on the caller's last 3 characters (blLG),
                        // on characters 3-6 or 0-3 (blAastra), or on the whole caller.
                        strSql = "select callid as r,extno as e, Abs( calltime-" + Calltime + ") as timeDif  from rawdata where convert(date,calldate) ='" + SqlText(Calldate) + "' and ( calltime > " + Calltime + " - 220 ) and ( calltime < " + Calltime + " + 220 ) and destcli like '%" + SqlText(ddiMatch) + "' ";
                        if (blLG)
                            strSql = strSql + " and '%' + port like '%" + SqlText(Callercli.Substring(Callercli.Length - 3, 3)) + "' and RAWdirection in ('I','C') ";
                        else
                            if (blAastra) strSql = strSql + " and (port like '%" + SqlText(Callercli.Substring(3, 4)) + "%' or port like '%" + SqlText(Callercli.Substring(0, 4)) + "%') and RAWdirection ='I' ";
                        else strSql = strSql + " and '%' + port like '%" + SqlText(Callercli) + "' and RAWdirection in ('I','C') ";
                        // The trunk clause is kept in strSQL, apart from strSql, so the first
                        // lookup can include it and the fallback can leave it out.
                        if (!blAastra) strSQL = "and trunk = (select trunk_id from tbl_trunk where vr_deviceid=" + DeviceID + " and vr_trunk='" + SqlText(Trunk) + "')";
                        // Unless blIgnoreCallID is set, call ids already stored on another
                        // recording of that date are excluded, so two recordings are not linked to
                        // one call.
                        if (!blIgnoreCallID) strSql = strSql + " and callid not in (select smdr_call_id from tblvrcalls where  smdr_call_id > 0 and calldate =  '" + SqlText(Calldate) + "')";
                    }
                }
                else
                {
                    if (blCCA)
                    {
                        // Outbound with blCCA matches on the first 11 characters of the
                        // destination within a window from 250 s before to 2020 s after;
                        // Substring(0, 11) throws on a shorter destination.
                        string ddiMatch = Destinationcli.Substring(0, 11) + "%";
                        strSql = "select callid as r,extno as e , Abs( calltime-" + Calltime + ") as timeDif from rawdata where convert(date,calldate) ='" + SqlText(Calldate) + "' and ( calltime > " + Calltime + " - 250 ) and ( calltime < " + Calltime + " + 2020 ) and destcli like '%" + SqlText(ddiMatch) + "' ";
                        strSql = strSql + " and direction ='O' and trunk = (select trunk_id from tbl_trunk where vr_deviceid=" + DeviceID + " and vr_trunk='" + SqlText(Trunk) + "')";
                        strSql = strSql + " and callid not in (select smdr_call_id from tblvrcalls where  smdr_call_id > 0 and calldate =  '" + SqlText(Calldate) + "')";
                    }
                    else
                    {
                        // The destination prefix is at most 11 characters; bTelRad turns it into
                        // "%", leaving the last-6-digit comparison and the duration filter to
                        // narrow the candidates.
                        string ddiMatch1 = Destinationcli + "%";
                        if (ddiMatch1.Length > 11) ddiMatch1 = Destinationcli.Substring(0, 11) + "%";
                        if (bTelRad) ddiMatch1 = "%";

                        strSql = "select callid as r,extno as e,Abs( calltime-" + Calltime + ") as timeDif from rawdata where convert(date,calldate) ='" + SqlText(Calldate) + "' and ( calltime > " + Calltime + " - 250 ) and ( calltime < " + Calltime + " + 220 ) ";
                        strSql = strSql + "     and (destcli like '%" + SqlText(ddiMatch1) + "' or Substring(destcli,len(destcli)-5,6) = '" + SqlText(Destinationcli.Substring(Destinationcli.Length - 6, 6)) + "') ";
                        // rawdata duration must lie strictly between duration1-25 and
                        // duration1+40, e.g. 30 allows 6 to 69.
                        strSql = strSql + " and duration < " + duration1 + "+40 and duration > " + duration1 + "-25 and direction ='O' ";
                        if (!blAastra) strSQL = "and trunk = (select trunk_id from tbl_trunk where vr_deviceid=" + DeviceID + " and vr_trunk='" + SqlText(Trunk) + "')";
                        if (!blIgnoreCallID) strSql = strSql + " and callid not in (select smdr_call_id from tblvrcalls where  smdr_call_id > 0 and calldate =  '" + SqlText(Calldate) + "')";
                    }
                }

                myAppLogs.WriteLog(strSql);

                string sql1 = strSql + strSQL + orderbyraw;

                // The first lookup includes the trunk clause. When it finds no row, a second
                // lookup drops that clause, and if that also finds nothing the call id becomes
                // "0".
                int count = GetCallIdAndExtNo(sql1, out strCall, out agent_id);
                if (count == 0)
                {
                    try
                    {
                        string sql2 = strSql + orderbyraw;
                        int iFound = GetCallIdAndExtNo(sql2, out strCall, out agent_id);
                        if (iFound == 0)
                        {
                            myAppLogs.WriteLog("Belreren-CALLID-ParserVR:" + strSql + "order by calltime desc");
                            strCall = "0";
                        }
                    }
                    catch (Exception)
                    {
                        myAppLogs.WriteLog(strSql);
                        strCall = "0";
                    }
                } //End if
                //On a busy PC reset timescale from updatelogEExtended if record for call is not found
                try
                {
                    // A result of 0 triggers one more lookup. If the previous recording was
                    // matched (blSleep true), the thread first waits 1 s and clears the flag, so
                    // only one wait happens between successes. A non-numeric strCall makes the
                    // conversion throw and becomes "0".
                    if (Convert.ToInt32(strCall) == 0)
                    {
                        if (blSleep)
                        {
                            System.Threading.Thread.Sleep(1000);
                            blSleep = false;
                        }
                        try
                        {
                            string sql2 = strSql + orderbyraw;
                            GetCallIdAndExtNo(sql2, out strCall, out agent_id);
                        }
                        catch (Exception ex)
                        { myAppLogs.WriteLog(ex); }
                    } //End if
                    else blSleep = true;
                }
                catch (Exception) { strCall = "0"; }
            }

            CheckOrCreateDataFile(Calldate.Substring(5, 2), Calldate.Substring(0, 4));

            // Unlike PutRecord, the "141" prefix is removed only from numbers longer than 3
            // characters, so short numbers cannot make Substring throw here.
            if (Destinationcli != null && Destinationcli.Length > 3 && Destinationcli.Substring(0, 3) == "141")
                Destinationcli = Destinationcli.Substring(3, Destinationcli.Length - 3);
            if (string.IsNullOrEmpty(Destinationcli) || Destinationcli.Length < 2)
                Destinationcli = "Anonymous";
            if (Callercli != null && Callercli.Length > 3 && Callercli.Substring(0, 3) == "141")
                Callercli = Callercli.Substring(3, Callercli.Length - 3);
            if (string.IsNullOrEmpty(Callercli) || Callercli.Length < 2)
                Callercli = "Anonymous";

            bool blIsGDPR = false;
            int consent = 0;
            try
            {
                // isGDPR is read again for every file, so changing it in the app settings applies
                // from the next file, without waiting for Timer2Timer.
                blIsGDPR = ConfigurationManager.AppSettings["isGDPR"].ToString() == "1";
            }
            catch { }

            if (blIsGDPR)
            {
                consent = 0;
                // getConsent's 2, 1 and 3 become 9, 8 and 7; getConsent may run up to three times
                // on the same name, always with the same result.
                if (getConsent(shortFile) == 2)
                    consent = 9;
                else if (getConsent(shortFile) == 1)
                    consent = 8;
                else if (getConsent(shortFile) == 3)
                    consent = 7;

                int statusId = -1;
                // The callee's scalar result is parsed as an int. Callercli is passed as the Ddi
                // argument and Destinationcli as Cli.
                statusId = Convert.ToInt32(IsRecordableGDPR(agent_id, Callercli, Destinationcli, Direction, 0));
                myAppLogs.WriteLog("status id received through policy: " + statusId + " File: " + shortFile);
                // The first matching rule wins: consent 8 keeps 4 and turns any other status into
                // 9; consent 9 turns 4 into 10 and any other into 8; consent 7 keeps 5 and turns 6
                // or 7 into 1. Any other combination keeps the status returned by the policy.
                if ((consent == 8) && (statusId == 4))
                    statusId = 4;
                else if ((consent == 9) && (statusId == 4))
                    statusId = 10;
                else if ((consent == 8) && (statusId != 4))
                    statusId = 9;
                else if ((consent == 9) && (statusId != 4))
                    statusId = 8;
                else if ((consent == 7) && (statusId == 5))
                    statusId = 5;
                else if ((consent == 7) && ((statusId == 6) || (statusId == 7)))
                    statusId = 1;
                else if ((consent == 0) && (statusId == 11))
                    statusId = 11;
                if (consent == 7)
                    blOnDemand = 1;
                myAppLogs.WriteLog("final status id " + statusId + " File: " + shortFile);

                // For statuses 5, 6, 7 and 9, the recording moved in this pass is relocated to the
                // Archive subfolder, using the path rebuilt from the same static fields. The row
                // is still inserted.
                if ((statusId == 5) || (statusId == 6) || (statusId == 7) || (statusId == 9))
                {
                    try
                    {
                        string strFileExtn = ID + NewVRFile;
                        string strVRFile = VROutputDir + vrfilename + @"\" + strFileExtn;
                        FileInfo lstFile = new FileInfo(strVRFile);
                        bool blArch = MoveFileToArchive(lstFile, "rejected");
                    }
                    catch (Exception ex)
                    {
                        myAppLogs.WriteLog(ex);
                    }
                }

                // Callercli goes into destcli and Destinationcli into callercli. agent_id is added
                // as a column only when a lookup returned an extension, and the policy form also
                // writes StatusId, pause (bFirst) and onDemand.
                strSQL = "INSERT INTO  tblvrcalls  (calltag,calldate, calltime, destcli, callercli, trunk, duration,direction, deviceid, service, vrfilename, callrecordid, part,smdr_call_id";
                if (agent_id != null) strSQL += ", agent_id";
                strSQL = strSQL + ", StatusId, pause, onDemand) values ( '" + SqlText(sArray[12]) + "', ";
                strSQL = strSQL + "'" + SqlText(Calldate) + "','" + Calltime + "','" + SqlText(Callercli) + "','" + SqlText(Destinationcli) + "','" + SqlText(Trunk) + "','" + duration1 + "','" + Direction + "','" + DeviceID + "','1','" + vrfilename + "','" + ID + NewVRFile + "','1','" + SqlText(strCall);
                if (agent_id != null) strSQL = strSQL + "','" + SqlText(agent_id);
                strSQL = strSQL + "','" + statusId + "','" + bFirst + "','" + blOnDemand + "');";
            }
            else
            {
                strSQL = "INSERT INTO  tblvrcalls  (calltag,calldate, calltime, destcli, callercli, trunk, duration,direction, deviceid, service, vrfilename, callrecordid, part,smdr_call_id";
                if (agent_id != null) strSQL += ", agent_id";
                strSQL = strSQL + ") values ( '" + SqlText(sArray[12]) + "', ";
                strSQL = strSQL + "'" + SqlText(Calldate) + "','" + Calltime + "','" + SqlText(Callercli) + "','" + SqlText(Destinationcli) + "','" + SqlText(Trunk) + "','" + duration1 + "','" + Direction + "','" + DeviceID + "','1','" + vrfilename + "','" + ID + NewVRFile + "','1','" + SqlText(strCall);
                if (agent_id != null) strSQL = strSQL + "','" + SqlText(agent_id);
                strSQL += "');";
            }

            // For multi-site children, LogSQL only rotates the site's SQL log file.
            if (IsMultiSiteChild) LogSQL(strSQL);
            myData.RunSQL(strSQL);

            string LogSql = ID + ",'" + Calldate + "','" + Calltime + "','" + Callercli + "','" + Destinationcli + "','" + Trunk + "','" + duration1 + "','" + Direction + "','" + DeviceID + "','1','" + vrfilename + "','" + ID + NewVRFile + "','1'";
            myAppLogs.WriteLog(LogSql);

            return strSQL;
        }

        /// <summary>
        /// Runs a query whose columns are aliased r and e, and returns how many rows it read. Each
        /// row overwrites the out values, so the last row read is the one returned. On an exception
        /// it logs the query and returns the count so far, with Callid "" and Extno null when no
        /// row was read.
        /// </summary>
        private static int GetCallIdAndExtNo(string sql, out string Callid, out string Extno)
        {
            int r = 0;
            Callid = "";
            Extno = null;
            try
            {

                using (var cnn = new SqlConnection())
                {
                    cnn.ConnectionString = myData.connString1;
                    using (var cmd = new SqlCommand(sql, cnn))
                    {
                        cnn.Open();
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            r++;
                            Callid = reader["r"].ToString();
                            Extno = reader["e"].ToString();
                        }
                        reader.Dispose();
                    }
                }
            }
            catch (Exception err)
            {
                myAppLogs.WriteLog(err);
                myAppLogs.WriteLog(sql);
            }
            return r;
        }

        /// <summary>
        /// Rotates the multi-site SQL log: an existing .tmp file is renamed to a .dat file named
        /// after today's ddMMyy date, unless that day's .dat already exists; otherwise nothing
        /// changes.
        /// </summary>
        private static void LogSQL(string SQL)
        {
            if (!Directory.Exists(MyAppPath + @"\MultiSite"))
            {
                Directory.CreateDirectory(MyAppPath + @"\MultiSite");
            }
            string strLog = MyAppPath + @"\MultiSite\VRParserSQLS.tmp";
            string strArc = MyAppPath + @"\MultiSite\VRParserSQLS_" + DateTime.Now.ToString("ddMMyy") + ".dat";

            if (File.Exists(strLog) && !File.Exists(strArc))
            {
                File.Move(strLog, strArc);
            }
        }

        /// <summary>
        /// Records a trunk and DDI status row from a name that is not moved or stored. The last
        /// five characters (e.g. ".V64~") are dropped, and the name is split on underscores with
        /// the same field positions as C12PutRec.
        /// </summary>
        private static void V64PutRec(string fName, int iFileSize)
        {
            string strSQL, Calldate, Calltime, Destinationcli;
            string Callercli, Trunk, Direction;

            fName = fName.Substring(0, fName.Length - 5) + "_";

            string[] sArray = new string[15];
            int i = fName.IndexOf("_");
            int j = 0;

            // The loop stops at an underscore in position 0, so an empty field (two underscores in
            // a row) leaves it and all later fields null.
            while(i > 0)
            {
                sArray[j] = fName.Substring(0, i);
                fName = fName.Substring(i + 1, fName.Length - i - 1);
                i = fName.IndexOf("_");
                j = j + 1;
            }

            // VR COMMENT:  October 2010
            //Learning runs mode
            if (blRunRev)
            {
                if (sArray[7] == "OUT")
                    sArray[7] = "IN";
                else
                    sArray[7] = "OUT";
            }

            Calldate = sArray[0].Substring(0, 4) + "-" + sArray[0].Substring(4, 2) + "-" + sArray[0].Substring(6, 2);
            Calltime = sArray[5].Substring(0, 2) + ":" + sArray[5].Substring(2, 2) + ":" + sArray[5].Substring(4, 2);
            //In seconds
            int ih = Convert.ToInt32(sArray[5].Substring(0, 2)) * 3600;
            int im = Convert.ToInt32(sArray[5].Substring(2, 2)) * 60;
            int iss = Convert.ToInt32(sArray[5].Substring(4, 2));
            Calltime = (ih + im + iss).ToString();

            // FORMAT IS Date_Time_direction_Cli_DDI_Port___.C12
            Direction = "O";
            Destinationcli = "Anonymous";
            Callercli = "Anonymous";
            string DeviceID = "0";
            try
            {
                DeviceID = sArray[3];
            }
            catch(Exception)
            {
                DeviceID = "0";
            }
            
            Trunk = sArray[4];

            // Outbound: the destination is field 9. The caller is also field 9 when that is longer
            // than 5 characters, and field 8 otherwise; a number shorter than 5 characters is
            // replaced by the other one.
            if (sArray[7] == "OUT")
            {
                Destinationcli = sArray[9];
                if (Destinationcli.Length > 5)
                    Callercli = sArray[9];
                else
                    Callercli = sArray[8];

                if (Destinationcli.Length < 5) Destinationcli = Callercli;
                if (Callercli.Length < 5) Callercli = Destinationcli;
            }
            else
            {
                Direction = "I";
                Destinationcli = sArray[8];
                Callercli = sArray[9];
            }

            // Integer division of the size gives the duration, e.g. 240,000 bytes gives 30.
            int iDur = iFileSize / 8000;

            if (AccessCode != null && AccessCode.Length > 0)
            {
                if (Destinationcli.Substring(0, AccessCode.Length) == AccessCode)
                    Destinationcli = Destinationcli.Substring(AccessCode.Length, Destinationcli.Length - AccessCode.Length);
            }

            CheckOrCreateDataFile(Calldate.Substring(5, 2), Calldate.Substring(0, 4));

            if (Destinationcli != null && Destinationcli.Length > 3 && Destinationcli.Substring(0, 3) == "141" && sArray[7] != "OUT")// != OUT to deal with calls bar 141
                Destinationcli = Destinationcli.Substring(3, Destinationcli.Length - 3);
            if (string.IsNullOrEmpty(Destinationcli) || Destinationcli.Length < 2)
                Destinationcli = "Anonymous";
            if (Callercli != null && Callercli.Length > 3 && Callercli.Substring(0, 3) == "141")
                Callercli = Callercli.Substring(3, Callercli.Length - 3);
            if (string.IsNullOrEmpty(Callercli) || Callercli.Length < 2)
                Callercli = "Anonymous";

            // The destination is written to the cli column and the caller to the ddi column with
            // status 1; inbound calls also add a tbl_ddistatus row for the caller number.
            strSQL = "INSERT INTO tbl_trunkstatus(trunk, vrbox, status,direction,cli,ddi,duration) " +
            "VALUES ('" + SqlText(Trunk) + "','" + SqlText(DeviceID) + "',1,'" + Direction + "','" + SqlText(Destinationcli) + "','" + SqlText(Callercli) + "','" + iDur + "');";
            myData.RunSQL(strSQL);
            if (Direction == "I")
                myData.RunSQL("INSERT INTO tbl_ddistatus(ddi, status)VALUES ('" + SqlText(Callercli) + "',1);");
        }

        /// <summary>
        /// Relinks today's recordings that still lack smdr_call_id, in a fixed order: stricter
        /// rawdata matches first, looser ones next, then agent_id from rawdata, then the same steps
        /// against tmsdata. Each statement only touches rows that are still unmatched, so a later
        /// rule never replaces an earlier match. If any RunSQL call throws, the statements after it
        /// are skipped for this pass.
        /// </summary>
        private static void RunDbUpdates()
        {
            try
            {
                // Stop if only parse only is set
                if (bParseOlny ) return;

                string strSql = "";
                string strSql1 = "", strSql2 = "", strSql3 = "", strSql4 = "", strSql5 = "", strSql6 = "", strSql7 = "";
                // Matches rawdata destcli containing characters 2-9 of callercli, same direction,
                // within 240 s either way, on the mapped trunk unless blAastra; the highest callid
                // wins. Example: "01234567890" matches on "12345678".
                strSql += "UPDATE tblvrcalls SET smdr_call_id =(select max( callid) from rawdata t where t.destcli like '%' + Substring(tblvrcalls.callercli,2,8)+'%' and t.direction=tblvrcalls.direction  ";
                strSql += " and ( t.calltime > tblvrcalls.calltime - 240 and t.calltime < tblvrcalls.calltime + 240)    ";
                if (!blAastra) strSql += " and trunk = (select trunk_id from tbl_trunk tk where tk.vr_deviceid=tblvrcalls.deviceid and tk.vr_trunk= tblvrcalls.trunk)";
                strSql += "and  convert(date,t.calldate) =convert(date,getdate()) ) ";
                strSql += "where calldate =convert(date,getdate()) and (smdr_call_id=0 or smdr_call_id is null);  ";
                myData.RunSQL(strSql);

                // For inbound calls with an anonymous caller, the rawdata port must end with the
                // last 3 characters of destcli, e.g. "567890" gives "890".
                strSql1 += "UPDATE tblvrcalls SET smdr_call_id =(select max( callid) from rawdata t where t.port like '%' + Substring(tblvrcalls.destcli,len(tblvrcalls.destcli)-2,3) and t.direction=tblvrcalls.direction  ";
                strSql1 += " and ( t.calltime > tblvrcalls.calltime - 240 and t.calltime < tblvrcalls.calltime + 240)    ";
                if (!blAastra) strSql1 += " and trunk = (select trunk_id from tbl_trunk tk where tk.vr_deviceid=tblvrcalls.deviceid and tk.vr_trunk= tblvrcalls.trunk)";
                strSql1 += "and  convert(date,t.calldate) =convert(date,getdate()) ) ";
                strSql1 += "where calldate =convert(date,getdate()) and direction='I' and callercli = 'Anonymous' and (smdr_call_id=0 or smdr_call_id is null);  ";
                myData.RunSQL(strSql1);

                // The first rule again without the trunk clause, plus a match for anonymous
                // callers on rawdata rows whose destcli is shorter than 2 characters.
                strSql2 += "UPDATE tblvrcalls SET smdr_call_id =(select max( callid) from rawdata t where (t.destcli like '%' + Substring(tblvrcalls.callercli,2,8)+'%' or ( len(t.destcli)<2 and tblvrcalls.callercli like 'Anonymous')) and t.direction=tblvrcalls.direction  ";
                strSql2 += " and ( t.calltime > tblvrcalls.calltime - 240 and t.calltime < tblvrcalls.calltime + 240)    ";
                strSql2 += "and  convert(date,t.calldate) =convert(date,getdate()) ) ";
                strSql2 += "where tblvrcalls.calldate =convert(date,getdate()) and (smdr_call_id=0 or smdr_call_id is null);  ";
                myData.RunSQL(strSql2);

                strSql3 += "UPDATE tblvrcalls SET smdr_call_id =(select max( callid) from rawdata t where t.port like '%' + Substring(tblvrcalls.destcli,len(tblvrcalls.destcli)-2,3)  and t.direction=tblvrcalls.direction  ";
                strSql3 += " and ( t.calltime > tblvrcalls.calltime - 240 and t.calltime < tblvrcalls.calltime + 240)    ";
                strSql3 += "and  convert(date,t.calldate) =convert(date,getdate())  ) ";
                strSql3 += "where tblvrcalls.calldate =convert(date,getdate()) and direction='I' and tblvrcalls.callercli like 'Anonymous' and (smdr_call_id=0 or smdr_call_id is null);  ";
                myData.RunSQL(strSql3);

                // Outbound recordings match when the last 6 characters of both numbers are equal.
                strSql4 += "UPDATE tblvrcalls SET smdr_call_id =(select max( callid) from rawdata t where Substring(t.destcli,len(t.destcli)-5,6)=Substring(tblvrcalls.callercli,len(tblvrcalls.callercli)-5,6) and t.direction=tblvrcalls.direction  ";
                strSql4 += " and ( t.calltime > tblvrcalls.calltime - 240 and t.calltime < tblvrcalls.calltime + 240)    ";
                if (!blAastra) strSql4 += " and trunk = (select trunk_id from tbl_trunk tk where tk.vr_deviceid=tblvrcalls.deviceid and tk.vr_trunk= tblvrcalls.trunk)";
                strSql4 += "and  convert(date,t.calldate) =convert(date,getdate()) ) ";
                strSql4 += "where calldate =convert(date,getdate()) and direction='O' and (smdr_call_id=0 or smdr_call_id is null);  ";
                myData.RunSQL(strSql4);

                // The extension is copied from the rawdata call that the rules above linked.
                strSql5 += "UPDATE tblvrcalls SET agent_id =(select top 1 extno from rawdata t where callid =smdr_call_id and convert(date,t.calldate) =convert(date,getdate()) order by callid desc,calltime desc)";
                strSql5 += "where calldate =convert(date,getdate()) and agent_id is null;";
                myData.RunSQL(strSql5);

                // The tmsdata rules run last, so they only fill rows that rawdata could not link;
                // the last 7 characters of callercli are matched and the newest record_id wins.
                strSql6 += "UPDATE tblvrcalls SET smdr_call_id =(select top 1 call_id from tmsdata t   ";
                strSql6 += " where t.destcli like '%' + Substring(tblvrcalls.callercli,len(tblvrcalls.callercli)-6,7)+'%' and t.direction=tblvrcalls.direction   ";
                strSql6 += "       and ( t.calltime > tblvrcalls.calltime - 245 and t.calltime < tblvrcalls.calltime + 240) ";
                strSql6 += " and  convert(date,t.calldate) = convert(date,tblvrcalls.calldate) order by record_id desc )  ";
                strSql6 += " where calldate = convert(date,getdate()) and (smdr_call_id=0 or smdr_call_id is null);   ";
                myData.RunSQL(strSql6);

                strSql7 += "UPDATE tblvrcalls SET agent_id =(select top 1 extno from tmsdata t where call_id =smdr_call_id and  convert(date,t.calldate) =convert(date,tblvrcalls.calldate)";
                strSql7 += "order by record_id desc )       where calldate = convert(date,getdate())  and agent_id is null;";
                myData.RunSQL(strSql7);

                myAppLogs.WriteLog("Belreren: ParserVR: RunDbUpdates");

            }
            catch (Exception err)
            {
                myAppLogs.WriteLog(err);
            }
        }

        /// <summary>
        /// Each folder has its own try, so a failure on one folder does not stop the others. Ages
        /// are in days: 0.5 for web files, 10 for logs, 1 for the shared files folder, and 0.2 (4.8
        /// hours) for ".V64~" and ".C12~" files in the application's files folder.
        /// </summary>
        public static void tmClearFilesTimer(Object Sender, ElapsedEventArgs e)
        {
            try{
                CleanupFiles(MyAppPath + @"files\web\", "", 0.5);              
            }catch(Exception ex){ myAppLogs.WriteLog(ex);}
            try
            {
                CleanupFiles(@"c:\belreren\log\", "", 10);
            }
            catch (Exception ex) { myAppLogs.WriteLog(ex); }
            try
            {
                CleanupFiles(@"c:\belreren\Files\", "", 1);
            }
            catch (Exception ex) { myAppLogs.WriteLog(ex); }
            try
            {
                CleanupFiles(@"c:\belreren\logs\", "", 10);
            }
            catch (Exception ex) { myAppLogs.WriteLog(ex); }
            try
            {
                CleanupFiles(MyAppPath + @"logs\", "", 10);
            }
            catch (Exception ex) { myAppLogs.WriteLog(ex); }
            try
            {
                CleanupFiles(MyAppPath + @"files\", ".V64~", 0.2);
            }catch(Exception ex)
            { myAppLogs.WriteLog(ex); }
            try
            {
                CleanupFiles(MyAppPath + @"files\", ".C12~", 0.2);
            }
            catch (Exception ex)
            { myAppLogs.WriteLog(ex); }
        }

        
        /// <summary>
        /// Deletes files in the top level of the folder whose creation time is older than the given
        /// number of days. An empty filter takes every file; otherwise FileInfo.Extension, which
        /// includes the dot, must equal the filter exactly, case included. A file that cannot be
        /// deleted is logged and skipped.
        /// </summary>
        private static void CleanupFiles(string CleanupFolder, string CleanupFile, double iTimeDifference)
        {
            try
            {
                string[] files = Directory.GetFiles(CleanupFolder);
                foreach (string fileName in files)
                {
                    FileInfo file = new FileInfo(fileName);
                    if (string.IsNullOrEmpty(CleanupFile) || file.Extension == CleanupFile)
                    {
                        string fileDelete = fileName;
                        DateTime createdWhen = file.CreationTime;
                        double iTotDays = (DateTime.Now - createdWhen).TotalDays;
                        if (iTotDays > iTimeDifference)
                        {
                            try { File.Delete(fileDelete); }
                            catch (Exception ex) { myAppLogs.WriteLog(ex); } // for cases this is being read or written at same time
                        }
                    }
                }
            }
            catch (Exception ex) { myAppLogs.WriteLog(ex); } 
        }

        /// <summary>
        /// Links one day's recordings (DateStr as yyyy-MM-dd) to tmsdata. Here the stored
        /// smdr_call_id is tmsdata's record_id rather than call_id, and the agent_id step joins on
        /// record_id to match.
        /// </summary>
        private static void runDailyScript(string DateStr)
        {
            try
            {
                string strSql = "";
                string strSql1 = "", strSql2 = "";

                strSql += "UPDATE tblvrcalls SET smdr_call_id =(select max( record_id) from tmsdata t where t.destcli like '%' + Substring(tblvrcalls.callercli,2,8)+'%' and t.direction=tblvrcalls.direction  ";
                strSql += " and ( t.calltime > tblvrcalls.calltime - 245 and t.calltime < tblvrcalls.calltime + 240)    ";
                strSql += "and  convert(date,t.calldate) ='" + DateStr + "' ) ";
                strSql += "where calldate ='" + DateStr + "' and (smdr_call_id=0 or smdr_call_id is null);  ";
                myData.RunSQL(strSql);

                // Any recording still unmatched is linked to a tmsdata row of the same direction
                // and time window whose destcli is empty, with no number comparison.
                strSql1 += "UPDATE tblvrcalls SET smdr_call_id =(select max( record_id) from tmsdata t where t.destcli = '' and t.direction=tblvrcalls.direction  ";
                strSql1 += " and ( t.calltime > tblvrcalls.calltime - 245 and t.calltime < tblvrcalls.calltime + 240)    ";
                strSql1 += "and  convert(date,t.calldate) ='" + DateStr + "' ) ";
                strSql1 += "where calldate ='" + DateStr + "' and (smdr_call_id=0 or smdr_call_id is null);  ";
                myData.RunSQL(strSql1);

                strSql2 += "UPDATE tblvrcalls SET agent_id =(select top 1 extno from tmsdata t where record_id =smdr_call_id and  convert(date,t.calldate) ='" + DateStr + "' order by record_id desc )";
                strSql2 += "where calldate ='" + DateStr + "' and agent_id is null;";
                myData.RunSQL(strSql2);
            }
            catch (Exception ex) { myAppLogs.WriteLog(ex); }
        }


        /// <summary>
        /// Does nothing when parsing only. Otherwise it relinks today's recordings to tmsdata,
        /// using runDailyScript when blMideDex is set and the queries below when it is not, and in
        /// both cases deletes rawdata and dialercurrentcalls rows older than two hours.
        /// </summary>
        private static void Timer4Timer(Object Sender, ElapsedEventArgs e)
        {
            try
            {
                if (bParseOlny || blCustomProcessing) return;

                if (blMideDex)
                {
                    runDailyScript(DateTime.Now.ToString("yyyy-MM-dd") );
                    // "hh" is the 12-hour clock, so hour 5 occurs at both 05 and 17. The seven-day
                    // catch-up runs on a tick in hour 5 when an earlier tick saw an hour below 5,
                    // and the flag is cleared so it does not repeat within that hour.
                    if (blrunDaily && Convert.ToInt32(DateTime.Now.ToString("hh"))==5)
                    {
                        blrunDaily = false;
                        runDailyScript(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
                        runDailyScript(DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"));
                        runDailyScript(DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd"));
                        runDailyScript(DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd"));
                        runDailyScript(DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd"));
                        runDailyScript(DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd"));
                        runDailyScript(DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd"));
                    }
                    blrunDaily =  Convert.ToInt32(DateTime.Now.ToString("hh")) < 5;
                }
                else
                {
                    string strSql = "";
                    string strSql1 = "", strSql2 = "";

                    strSql += "UPDATE tblvrcalls SET smdr_call_id =(select top 1 call_id from tmsdata t where t.destcli like '%' + Substring(tblvrcalls.callercli,2,8)+'%' and t.direction=tblvrcalls.direction  ";
                    // With blCCA the recording's seconds are divided by 60 before comparing, e.g.
                    // 49510/60 = 825, so tmsdata calltime must lie strictly between 820 and 830.
                    if (blCCA) strSql += " and ( t.calltime > ((tblvrcalls.calltime/60) - 5) and t.calltime < ((tblvrcalls.calltime/60) + 5) )    "; else strSql += " and ( t.calltime > tblvrcalls.calltime - 245 and t.calltime < tblvrcalls.calltime + 240)    ";
                    if (!blAastra) strSql += " and trunk = (select trunk_id from tbl_trunk tk where tk.vr_deviceid=tblvrcalls.deviceid and tk.vr_trunk= tblvrcalls.trunk)";
                    strSql += "and  convert(date,t.calldate) ='" + DateTime.Now.ToString("yyyy-MM-dd") + "' order by record_id desc ) ";
                    strSql += "where calldate ='" + DateTime.Now.ToString("yyyy-MM-dd") + "' and (smdr_call_id=0 or smdr_call_id is null);  ";
                    myData.RunSQL(strSql);

                    // The same match without the trunk clause, for rows the first statement left
                    // unmatched.
                    strSql1 += "UPDATE tblvrcalls SET smdr_call_id =(select top 1 call_id from tmsdata t where t.destcli like '%' + Substring(tblvrcalls.callercli,2,8)+'%' and t.direction=tblvrcalls.direction  ";
                    if (blCCA) strSql1 += " and ( t.calltime > ((tblvrcalls.calltime/60) - 5) and t.calltime < ((tblvrcalls.calltime/60) + 5) )    "; else strSql1 += " and ( t.calltime > tblvrcalls.calltime - 245 and t.calltime < tblvrcalls.calltime + 240)    ";
                    strSql1 += "and  convert(date,t.calldate) ='" + DateTime.Now.ToString("yyyy-MM-dd") + "' order by record_id desc ) ";
                    strSql1 += "where calldate ='" + DateTime.Now.ToString("yyyy-MM-dd") + "' and (smdr_call_id=0 or smdr_call_id is null);  ";
                    myData.RunSQL(strSql1);

                    strSql2 += "UPDATE tblvrcalls SET agent_id =(select top 1 extno from tmsdata t where call_id =smdr_call_id and  convert(date,t.calldate) ='" + DateTime.Now.ToString("yyyy-MM-dd") + "' order by record_id desc )";
                    strSql2 += "where calldate ='" + DateTime.Now.ToString("yyyy-MM-dd") + "' and agent_id is null;";
                    myData.RunSQL(strSql2);
                }
                string strSql3;

                // Delete rawdata and dialercurrentcalls rows older than 2 hours
                strSql3 = "delete from rawdata where calldate < dateadd(hh,-2,getdate()); ";
                // Because rawdata is cut to the last two hours here, the rawdata lookups in the
                // parsers and RunDbUpdates only find calls from roughly that window.
                myData.RunSQL(strSql3);

                strSql3 = "delete from dialercurrentcalls where calldate < dateadd(hh,-2,getdate()); ";
                myData.RunSQL(strSql3);
            }
            catch (Exception err)
            {
                myAppLogs.WriteLog(err);
            }
        }

        /// <summary>
        /// Sets vr_deviceid and vr_trunk on a tbl_trunk row when no row is mapped to this device
        /// and trunk yet. The trunk is taken from a rawdata call on the same date that matches the
        /// number, the time window and the duration. If the first check fails, r stays 0 and the
        /// update is still tried.
        /// </summary>
        private static void CheckTrunkMap(string strDate, string strTime, string DDI, string CLI, bool Inc, string DevID, string Trunk, int iDur)
        {
            try
            {
                //Check that trunk mapping has not been done already
                string sql = "";
                int r = 0;
                try
                {
                    sql = "select vr_deviceid from  tbl_trunk tk where tk.vr_deviceid=@DevID and tk.vr_trunk=@Trunk";

                    using (var cnn = new SqlConnection())
                    {
                        cnn.ConnectionString = myData.connString1;
                        using (var cmd = new SqlCommand(sql, cnn))
                        {
                            cmd.Parameters.AddWithValue("@DevID", DevID);
                            cmd.Parameters.AddWithValue("@Trunk", Trunk ?? "");
                            cnn.Open();
                            var reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                r++;
                            }
                            reader.Dispose();
                        }
                    }
                }
                catch (Exception err)
                {
                    myAppLogs.WriteLog(sql); 
                    myAppLogs.WriteLog(err);
                }

                if (r>0) return;

                string cliMatch = CLI;
                if (CLI == "Anonymous") cliMatch = "";
                // The window runs from 250 s before to 2020 s after the recording; "Anonymous"
                // matches on an empty string, so the destcli test accepts any value.
                string strSQL = "select top 1 trunk as r from rawdata where convert(date,calldate) ='" + SqlText(strDate) + "' and ( calltime > " + strTime + " - 250 ) and ( calltime < " + strTime + " + 2020 ) and destcli like '%" + SqlText(cliMatch) + "' ";
                // Inbound: the port must end with the last 3 characters of DDI and the duration
                // must be below iDur+5. Outbound: the duration must lie strictly within 5 of iDur,
                // e.g. 30 allows 26 to 34.
                if (Inc)
                    strSQL = strSQL + " and '%' + port like '%" + SqlText(DDI.Substring(DDI.Length - 3, 3)) + "'  and duration < " + iDur + "+5 and direction ='I'";
                else
                    strSQL = strSQL + " and duration < " + iDur + "+5 and duration > " + iDur + "-5 and direction ='O' ";
                strSQL = strSQL + " and callid not in (select smdr_call_id from tblvrcalls where  smdr_call_id > 0 and calldate =  '" + SqlText(strDate) + "')";

                // When the subquery finds no call, trunk_id is compared with NULL, which matches
                // no row, so nothing is updated.
                string sqlU = "update tbl_trunk set vr_deviceid=" + DevID + " , vr_trunk='" + SqlText(Trunk) + "' where trunk_id =(" + strSQL + ")";

                myData.RunSQL(sqlU);
            }
            catch (Exception err)
            {
                myAppLogs.WriteLog ( err);
            }

        }

        private static string CustomProcess(string strFile)
        {
            string strSql = "";

            try
            {
                myData.RunSQL(strSql);
            }
            catch (Exception err)
            {
                myAppLogs.WriteLog("Error in SQL:" + err);
                myAppLogs.WriteLog(strSql);
            }

            return strSql;
        }



        /// <summary>
        /// Returns the named column of the last row read, or "" when there is no row or the query
        /// fails. Callers rely on Convert.ToInt32("") throwing to fall back to their defaults.
        /// </summary>
        private static string GetSQLResult(string sql, string parameter)
        {
            string retvall = "";
            try
            {

                using (var cnn = new SqlConnection())
                {
                    cnn.ConnectionString = myData.connString1;
                    using (var cmd = new SqlCommand(sql, cnn))
                    {
                        cnn.Open();
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            retvall= reader[parameter].ToString();
                        }
                        reader.Dispose();
                    }
                }
            }
            catch (Exception err)
            {
                myAppLogs.WriteLog(err);
                myAppLogs.WriteLog(sql);
            }
            return retvall;
        }
        

        /// <summary>
        /// Runs queued SQL files from the SQLImports folder. A file is taken once it is more than
        /// 0.00001 days (about 0.86 s) old, is run, and is deleted when every statement has run
        /// without an exception; otherwise it is logged and kept for the next tick.
        /// </summary>
        private static void Timer5Timer(Object Sender, ElapsedEventArgs e)
        {
            try
            {
                string[] files = Directory.GetFiles(@"C:\Belreren\SQLImports\");
                foreach (string fileName in files)
                {
                    FileInfo file = new FileInfo(fileName);
                    string strFile = fileName;
                    myAppLogs.WriteLog("Processing:" + strFile);
                    DateTime createdWhen = file.CreationTime;
                    double iTotDays = (DateTime.Now - createdWhen).TotalDays;
                    if (iTotDays > 0.00001)
                    {
                        //process the file
                        try
                        {
                            string strSQL = "";
                            string[] lines = System.IO.File.ReadAllLines(strFile);
                            foreach (string newLine in lines)
                            {
                                // Lines are joined with no separator, so a statement that spans
                                // lines loses its line breaks, e.g. "SELECT 1" and "FROM t" become
                                // "SELECT 1FROM t".
                                strSQL += newLine; 
                            }
                            // Single quotes become double quotes before the text is split on ';',
                            // and each piece is run with one double quote appended.
                            strSQL = strSQL.Replace("'", "\"");

                            string[] SQLStrings = strSQL.Split(';');
                            foreach (string sql in SQLStrings)
                            {
                                string TempSQL = sql + "\"";
                                myData.RunSQL(TempSQL);
                            }
                            File.Delete(strFile);
                        }
                        catch (Exception)
                        {
                            myAppLogs.WriteLog("Error in Multisite SQL:");
                        }
                    }

                }
            }
            catch (Exception err)
            {
                myAppLogs.WriteLog(err);
            }

        }

        /// <summary>
        /// Decodes a .TSF name up to its first dot, matches it against rawdata like C12PutRec and
        /// inserts the row. Fields 0 and 1 are start and end stamps laid out as ddMMyyyy, one
        /// character, HHmmss; 2 is the direction; 3 and 4 the numbers; 5 the trunk; 6 a consent
        /// word; 7 the pause value; 12 the call tag.
        /// </summary>
        private static string TSFPutRec(string fName, int iFileSize )
        {
            int blOnDemand = 0;

            string shortFile = fName;
            fName = fName.Substring(0, fName.IndexOf(".")) + "_";
            string[] sArray = new string[19];
            int i = fName.IndexOf("_");
            int j = 0;
            // As in V64PutRec, an empty field ends the split early and leaves the later slots
            // null.
            while (i > 0)
            {
                sArray[j] = fName.Substring(0, i);
                fName = fName.Substring(i + 1, fName.Length - i - 1);
                i = fName.IndexOf("_");
                j++;
            }
            // VR COMMENT: Learning runs mode
            if (blRunRev)
            {
                // Field 2 holds the direction in this format, so the swap uses index 2.
                if (sArray[2] == "OUT") sArray[2] = "IN"; else sArray[2] = "OUT";
            }

            //Date and time
            string Calldate = sArray[0].Substring(4, 4) + "-" + sArray[0].Substring(2, 2) + "-" + sArray[0].Substring(0, 2);
            // In seconds
            int ih = Convert.ToInt32(sArray[0].Substring(9, 2)) * 3600 + Convert.ToInt32(sArray[0].Substring(11, 2)) * 60 + Convert.ToInt32(sArray[0].Substring(13, 2));
            int im = Convert.ToInt32(sArray[1].Substring(9, 2)) * 3600 + Convert.ToInt32(sArray[1].Substring(11, 2)) * 60 + Convert.ToInt32(sArray[1].Substring(13, 2));
            int iss = im - ih;
            // An end earlier than the start (e.g. a call over midnight) gives a negative
            // difference, so the duration is estimated from the size instead, e.g. 630,000 bytes
            // gives 60.
            if (iss < 0)
            {
                iss = iFileSize / 10500; //3500*3=10500 (3 channel)
            }

            string Calltime = ih.ToString();
            if (blAddDur) Calltime = (ih + iss).ToString();

            string Direction = "O";
            string Callercli = "Anonymous";
            string DDI = "Anonymous";
            // TSF recordings always use device "05" for the trunk map and the matching queries.
            string DeviceID = "05";
            string Trunk = sArray[5];
            // Outbound: the caller is field 3, after the forced strip and removal of the first
            // "~". A value longer than 12 characters with a '0' after its first character, and no
            // "00" at index 1, keeps its first 11, e.g. "90123456789012" becomes "90123456789".
            // DDI takes the same value.
            if (sArray[2] == "OUT")
            {
                Callercli = sArray[3];

                if (iForcedStripLen > 0)
                {
                    Callercli = Callercli.Substring(iForcedStripLen - 1, Callercli.Length - iForcedStripLen + 1);
                }
                if (Callercli.IndexOf("~") > 0) Callercli = Callercli.Remove(Callercli.IndexOf("~"), 1);
                if (Callercli.Length > 12)
                {
                    int iInd1 = Callercli.IndexOf("0");
                    if (iInd1 > 0 && Callercli.IndexOf("00") != 1)
                        Callercli = Callercli.Substring(0, 11);
                }
                DDI = Callercli;
            }
            else
            {
                // Inbound: DDI is field 3 and the caller is field 4, brought to a leading-zero
                // form: "+441234567890" becomes "01234567890", "+33123" becomes "0033123",
                // "0044..." and "044..." become "0...", and "1234567" becomes "01234567". Values
                // starting with 0, A or a are left as they are. "0044" is tested before "044", so
                // it is never caught by the shorter rule.
                Direction = "I";
                Callercli = sArray[4];
                DDI = sArray[3];

                if (!string.IsNullOrEmpty(Callercli) &&  Callercli.Length > 0)
                {
                    if (Callercli.StartsWith("+44"))
                        Callercli = "0" + Callercli.Substring(3, Callercli.Length - 3);
                    else
                        if (Callercli.Substring(0, 1) == "+")
                        Callercli = "00" + Callercli.Substring(1, Callercli.Length - 1);
                    else
                        if (Callercli.StartsWith("0044"))
                        Callercli = "0" + Callercli.Substring(4, Callercli.Length - 4);
                    else
                        if (Callercli.StartsWith("044"))
                        Callercli = "0" + Callercli.Substring(3, Callercli.Length - 3);
                    else
                        if (Callercli.Substring(0, 1) != "0" && Callercli.Substring(0, 1) != "A" && Callercli.Substring(0, 1) != "a")
                        Callercli = "0" + Callercli;
                }
            }

            // VR COMMENT:  July 2010
            if (AccessCode != null && AccessCode.Length > 0)
            {
                // The access code is removed from the caller, and for outbound calls DDI is
                // updated to match, since both hold the same number there.
                if (Callercli.StartsWith(AccessCode))
                {
                    Callercli = Callercli.Substring(AccessCode.Length, Callercli.Length - AccessCode.Length);
                    //set the DDI if it is an outgoing external call
                    if (sArray[2] == "OUT")
                        DDI = Callercli;
                }
            }

            string agent_id = null;
            if (Callercli.IndexOf("~") > 0) Callercli = Callercli.Remove(Callercli.IndexOf("~"), 1);
            if (DDI.IndexOf("~") > 0) DDI = DDI.Remove(DDI.IndexOf("~"), 1);
            if (Callercli.IndexOf("_") > 0) Callercli = Callercli.Remove(Callercli.IndexOf("_"), 1);
            if (DDI.IndexOf("_") > 0) DDI = DDI.Remove(DDI.IndexOf("_"), 1);

            string strSql = "", strSQL = "", strCall = "";

            if (!bParseOlny)
            {
                CheckTrunkMap(Calldate, Calltime, DDI, Callercli, sArray[2] != "OUT", DeviceID, Trunk, iss);

                if (sArray[2] != "OUT")
                {
                    // DDI matching may increase/decrease time between SMDR & exchange clocks
                    // DDI should not be less than 3 digits
                    string DDIMatch = Callercli;
                    // Inbound lookups match destcli on the caller's last 8 characters, and the
                    // port on DDI. blAastra here uses characters 2-5 or 0-3 of DDI, not
                    // C12PutRec's 3-6.
                    if (Callercli == "Anonymous") DDIMatch = "";
                    else
                    {
                        int sddi = DDIMatch.Length;
                        if (sddi > 8) DDIMatch = DDIMatch.Substring(sddi - 8, 8);
                    }

                    if (blCCA)
                    {
                        strSql = "select callid as r,extno as e ,Abs( calltime-" + Calltime + ") as timeDif  from rawdata where convert(date,calldate) ='" + SqlText(Calldate) + "' and destcli like '%" + SqlText(DDIMatch) + "' and RAWdirection ='IA' ";
                        strSql = strSql + "and trunk = (select trunk_id from tbl_trunk where vr_deviceid=" + DeviceID + " and vr_trunk='" + SqlText(Trunk) + "')";
                        strSql = strSql + " and callid not in (select smdr_call_id from tblvrcalls where  smdr_call_id > 0 and calldate =  '" + SqlText(Calldate) + "')";
                    }
                    else
                    {
                        strSql = "select callid as r,extno as e, Abs( calltime-" + Calltime + ") as timeDif  from rawdata where convert(date,calldate) ='" + SqlText(Calldate) + "' and ( calltime > " + Calltime + " - 220 ) and ( calltime < " + Calltime + " + 220 ) and destcli like '%" + SqlText(DDIMatch) + "' ";
                        if (blLG)
                            strSql = strSql + " and '%' + port like '%" + SqlText(DDI.Substring(DDI.Length - 3, 3)) + "' and RAWdirection in ('I','C') ";
                        else
                            if (blAastra) strSql = strSql + " and (port like '%" + SqlText(DDI.Substring(2, 4)) + "%' or port like '%" + SqlText(DDI.Substring(0, 4)) + "%') and RAWdirection ='I' ";
                        else strSql = strSql + " and '%' + port like '%" + SqlText(DDI) + "' and RAWdirection in ('I','C') ";
                        if (!blAastra) strSQL = "and trunk = (select trunk_id from tbl_trunk where vr_deviceid=" + DeviceID + " and vr_trunk='" + SqlText(Trunk) + "')";
                        if (!blIgnoreCallID) strSql = strSql + " and callid not in (select smdr_call_id from tblvrcalls where  smdr_call_id > 0 and calldate =  '" + SqlText(Calldate) + "')";
                    }
                }
                else
                {
                    if (blCCA)
                    {
                        string ddiMatch = Callercli.Substring(0, 11) + "%";
                        strSql = "select callid as r,extno as e , Abs( calltime-" + Calltime + ") as timeDif from rawdata where convert(date,calldate) ='" + SqlText(Calldate) + "' and ( calltime > " + Calltime + " - 250 ) and ( calltime < " + Calltime + " + 2020 ) and destcli like '%" + SqlText(ddiMatch) + "' ";
                        strSql = strSql + " and direction ='O' and trunk = (select trunk_id from tbl_trunk where vr_deviceid=" + DeviceID + " and vr_trunk='" + SqlText(Trunk) + "')";
                        strSql = strSql + " and callid not in (select smdr_call_id from tblvrcalls where  smdr_call_id > 0 and calldate =  '" + SqlText(Calldate) + "')";
                    }
                    else
                    {
                        // Outbound: a candidate's destcli must start with the caller's first 11
                        // characters, or its last 6 characters must contain the caller's last 5;
                        // the duration must lie strictly between iss-25 and iss+40.
                        string ddiMatch = Callercli.Substring(Callercli.Length - 5, 5);
                        string ddiMatch1 = Callercli + "%";
                        if (ddiMatch1.Length > 11) ddiMatch1 = Callercli.Substring(0, 11) + "%";
                        if (bTelRad) ddiMatch1 = "%";

                        strSql = "select callid as r,extno as e,Abs( calltime-" + Calltime + ") as timeDif from rawdata where convert(date,calldate) ='" + SqlText(Calldate) + "' and ( calltime > " + Calltime + " - 250 ) and ( calltime < " + Calltime + " + 220 ) ";
                        strSql = strSql + "     and (destcli like '%" + SqlText(ddiMatch1) + "' or Substring(destcli,len(destcli)-5,6) like '%" + SqlText(ddiMatch) + "%') ";
                        strSql = strSql + " and duration < " + iss + "+40 and duration > " + iss + "-25 and direction ='O' ";
                        if (!blAastra) strSQL = "and trunk = (select trunk_id from tbl_trunk where vr_deviceid=" + DeviceID + " and vr_trunk='" + SqlText(Trunk) + "')";
                        if (!blIgnoreCallID) strSql = strSql + " and callid not in (select smdr_call_id from tblvrcalls where  smdr_call_id > 0 and calldate =  '" + SqlText(Calldate) + "')";
                    }
                }

                // Unlike C12PutRec, an exception during the first lookup is caught here and the
                // call id becomes "0".
                try
                {
                    string sql2 = strSql + strSQL + orderbyraw;
                    int iFound1 = 0, iFound2 = 0;
                    iFound1 = GetCallIdAndExtNo(sql2, out strCall, out agent_id);
                    if (iFound1 == 0)
                    {
                        string sql3 = strSql + orderbyraw;
                        iFound2 = GetCallIdAndExtNo(sql3, out strCall, out agent_id);
                        if (iFound2 == 0)
                        {
                            myAppLogs.WriteLog("Belreren-CALLID-ParserVR:" + strSql + " order by calltime desc");
                            myAppLogs.WriteLog(strSql);
                            strCall = "0";
                        }
                    }
                }
                catch (Exception)
                {
                    strCall = "0";
                }
                //On a busy PC reset timescale from updatelogEextended ifrecord for call is not found
                try
                {
                    if (Convert.ToInt32(strCall) == 0)
                    {

                        if (blSleep)
                        {
                            System.Threading.Thread.Sleep(1000);
                            blSleep = false;

                        }
                        try
                        {
                            string sql3 = strSql + orderbyraw;
                            GetCallIdAndExtNo(sql3, out strCall, out agent_id);

                        }
                        catch (Exception ex)
                        { myAppLogs.WriteLog(ex); }
                    } //End if
                    else blSleep = true;

                }
                catch (Exception)
                {
                    strCall = "0";
                }
            }

            CheckOrCreateDataFile(Calldate.Substring(5, 2), Calldate.Substring(0, 4));

            if (Callercli != null && Callercli.Length > 3 && Callercli.Substring(0, 3) == "141")
                Callercli = Callercli.Substring(3, Callercli.Length - 3);
            if (string.IsNullOrEmpty(Callercli) || Callercli.Length < 2)
                Callercli = "Anonymous";
            if (DDI != null && DDI.Length > 3 && DDI.Substring(0, 3) == "141")
                DDI = DDI.Substring(3, DDI.Length - 3);
            if (string.IsNullOrEmpty(DDI) || DDI.Length < 2)
                DDI = "Anonymous";

            string STATUS = sArray[6];
            // This runs whether or not isGDPR is set. A missing field 7 (null) converts to 0, but
            // non-numeric text throws; the exception ends the tick after the file was moved, so no
            // row is inserted for it.
            int recPause = Convert.ToInt32(sArray[7]);
            bool blIsGDPR = false;
            int consent = 0;
            try
            {
                blIsGDPR = ConfigurationManager.AppSettings["isGDPR"].ToString() == "1";
            }
            catch { }

            if (blIsGDPR)
            {
                consent = 0;
                // The consent word sets consent directly (REJ 8, ALW 9, OnDEMAND 7); the status
                // mapping below follows the same rules as C12PutRec.
                if (STATUS == "REJ")
                    consent = 8;
                else if (STATUS == "ALW")
                    consent = 9;
                else if (STATUS == "OnDEMAND")
                    consent = 7;

                int statusId = -1;
                myAppLogs.WriteLog("Extno:" + agent_id + " DDI:" + DDI + " CLI:" + Callercli + " Direction:" + Direction);
                // Here DDI is passed as the Ddi argument and the caller as Cli.
                statusId = Convert.ToInt32(IsRecordableGDPR(agent_id, DDI, Callercli, Direction, 0));
                myAppLogs.WriteLog("status id received through policy: " + statusId + " File: " + shortFile);
                if ((consent == 8) && (statusId == 4)) //contact level policy
                    statusId = 4;
                else if ((consent == 9) && (statusId == 4))
                    statusId = 10;
                else if ((consent == 8) && (statusId != 4))
                    statusId = 9;
                else if ((consent == 9) && (statusId != 4))
                    statusId = 8;
                else if ((consent == 7) && (statusId == 5))
                    statusId = 5;
                else if ((consent == 7) && ((statusId == 6) || (statusId == 7)))
                    statusId = 1;
                else if ((consent == 0) && (statusId == 11))
                    statusId = 11;
                if (consent == 7)
                    blOnDemand = 1;
                myAppLogs.WriteLog("final status id " + statusId + "File: " + shortFile);

                if((statusId == 5)||(statusId == 6)||(statusId == 7)||(statusId == 9))
                {
                    try
                    {
                        string strFileExtn = ID + NewVRFile;
                        string strVRFile = VROutputDir + vrfilename + @"\" + strFileExtn;
                        FileInfo lstFile = new FileInfo(strVRFile);
                        bool blArch = MoveFileToArchive(lstFile, "rejected");
                    }
                    catch (Exception ex)
                    {
                        myAppLogs.WriteLog(ex);
                    }
                }

                strSQL = "INSERT INTO  tblvrcalls  (calltag,calldate, calltime, destcli, callercli, trunk, duration,direction, deviceid, service, vrfilename, callrecordid, part,smdr_call_id";
                if (agent_id != null) strSQL += ", agent_id";
                strSQL = strSQL + ",StatusId, pause, onDemand) values ( '" + SqlText(sArray[12]) + "', ";
                // DDI is written to destcli and the caller to callercli, and the pause value from
                // field 7 goes into the pause column.
                strSQL = strSQL + "'" + SqlText(Calldate) + "','" + Calltime + "','" + SqlText(DDI) + "','" + SqlText(Callercli) + "','" + SqlText(Trunk) + "','" + iss + "','" + Direction + "','" + DeviceID + "','1','" + vrfilename + "','" + ID + NewVRFile + "','1','" + SqlText(strCall);
                if (agent_id != null) strSQL = strSQL + "','" + SqlText(agent_id);
                strSQL = strSQL + "','" + statusId + "','" + recPause + "', '" + blOnDemand + "'); ";

            }
            else
            {
                strSQL = "INSERT INTO  tblvrcalls  (calltag,calldate, calltime, destcli, callercli, trunk, duration,direction, deviceid, service, vrfilename, callrecordid, part,smdr_call_id";
                if (agent_id != null) strSQL += ", agent_id";
                strSQL = strSQL + ") values ( '" + SqlText(sArray[12]) + "', ";
                strSQL = strSQL + "'" + SqlText(Calldate) + "','" + Calltime + "','" + SqlText(DDI) + "','" + SqlText(Callercli) + "','" + SqlText(Trunk) + "','" + iss + "','" + Direction + "','" + DeviceID + "','1','" + vrfilename + "','" + ID + NewVRFile + "','1','" + SqlText(strCall);
                if (agent_id != null) strSQL = strSQL + "','" + SqlText(agent_id);
                strSQL += "');";

            }
            if (IsMultiSiteChild) LogSQL(strSQL);
            if(!string.IsNullOrWhiteSpace(strSQL))
                myData.RunSQL(strSQL);
            return strSQL;
        }
        /// <summary>
        /// Scans VrDirectory\Calls\ for .TSF files in any letter case. Each file older than both
        /// DefaultFileInterval and 2 s gets a new ID; files over 20,000 bytes are moved to the
        /// dated folder and parsed, while smaller ones are deleted without a row.
        /// Directory.GetFiles throws when Calls\ is absent, and that ends the tick in Timer1Timer.
        /// </summary>
        private static void ParseTSFFile()
        {
                bool isHansardFile = false;
                string[] files = Directory.GetFiles(VrDirectory + @"Calls\");
                foreach (string fileShort in files)
                {

                    FileInfo fi = new FileInfo(fileShort);
                    if (fi.Extension.ToUpper() == ".TSF")
                    {
                        myAppLogs.WriteLog("Processing .TSF file " + fi.FullName);
                        isHansardFile = true;
                        string fName = fi.Name;
                        int iFileSize = 0;
                        try
                        {
                            iFileSize = (int)fi.Length;
                        }
                        catch (Exception ex)
                        { myAppLogs.WriteLog("Error file size : " + ex); }

                        DateTime createdWhen = fi.CreationTime;

                        double iTotSec = (DateTime.Now - createdWhen).TotalSeconds;
                        // The extra "> 2" keeps a minimum age of two seconds even when
                        // DefaultFileInterval is zero or negative.
                        if (iTotSec > DefaultFileInterval && iTotSec > 2)
                        {
                            UpdateRecordID();
                            string strVRFile = fileShort;
                            vrfilename = strDirDate;
                            NewVRFile = SiteNameCode + ".TSF";
                            string MoveTo = VROutputDir + strDirDate + @"\" + ID + NewVRFile;
                            string strSql = "";

                            // VR COMMENT:  July 2010
                            // Check filesize to see if we really need this file
                            if (iFileSize > 20000)
                            {
                                File.Move(strVRFile, MoveTo);
                                strSql = TSFPutRec(fName, iFileSize);
                            }
                            else
                            {
                                File.Delete(strVRFile);
                                myAppLogs.WriteLog("File deleted" + strVRFile);
                            }
                        }
                    }
                }//end for each file

                // As in ParseFileType, finding any .TSF file triggers one bulk relink after the
                // loop.
                if (isHansardFile) RunDbUpdates(); // Running this method from here ,instead of from each method for performance reason
        }

        /// <summary>
        /// Runs two separate steps: it copies device names from the second database onto
        /// tbl_extensions, then adds that database's company phone numbers as contacts. The first
        /// step's errors are caught and switch the timer to daily; an exception in the second step
        /// leaves the handler before the interval line at the end, so the timer keeps its previous
        /// interval.
        /// </summary>
        private static void Timer6Timer(Object Sender, ElapsedEventArgs e)
        {
            //Feature to update extension with full names
            //Feature to update contact with company names

            try
            {
                using (var cnnCTI = new SqlConnection())
                {
                    cnnCTI.ConnectionString = myData.connString1;
                    string sql = "select extno as val FROM tbl_extensions;";
                    using (var cmd = new SqlCommand(sql, cnnCTI))
                    {
                        cnnCTI.Open();
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            string sExtNo = reader["val"].ToString();

                            //Connect to CTI SQL Server

                            string sql1 = "select [Name] as val FROM UCserver.dbo.Device where ShortName = @ShortName";
                            string sFullName = "";
                            // A separate connection is opened for each extension because the outer
                            // reader is still open on its own connection.
                            using (var cnn = new SqlConnection())
                            {
                                cnn.ConnectionString = myData.galnotecConnString;
                                using (var cmd1 = new SqlCommand(sql1, cnn))
                                {
                                    cmd1.Parameters.AddWithValue("@ShortName", sExtNo);
                                    cnn.Open();
                                    var reader1 = cmd1.ExecuteReader();
                                    while (reader1.Read())
                                    {
                                        sFullName = reader1["val"].ToString();
                                    }
                                    reader1.Dispose();
                                }//end cmd1
                            }

                            string sName = sFullName.Replace("'", "''");
                            string sExt = sExtNo.Replace("'", "''");
                            // An extension with no device row gets an empty username; the WHERE
                            // clause skips the update when the name is already the same.
                            myData.RunSQL("update tbl_extensions set username= '" + sName + "' where extno='" + sExt + "' and (username <> '" + sName + "' or username is NULL);");
                        }
                        reader.Dispose();
                    }
                }//end cnn
            }
            catch (Exception err)
            {
                 myAppLogs.WriteLog("Error connecting to CTI SERVER: " + err);
                 Timer6.Interval = 86400000; // once in a day.
            }//end cnn


            // Takes the text between "Phone1" plus 7 characters and "</Phone1", then removes
            // spaces and brackets. Example: "<Phone1>(01) 234 567</Phone1>" starts at position 9
            // with length 21-2-7 = 12, giving "(01) 234 567" and then "01234567".
            string query = "select displayname as val, ";
            query += "REPLACE (  REPLACE (   REPLACE ( ";
            query += "Substring([settings], ";
            query += "CHARINDEX('Phone1',[settings])+7,  CHARINDEX('</Phone1',[settings]) - CHARINDEX('Phone1',[settings])-7    ) ";
            query += ", ' ' , '' ),'(' , '' ) ,')' , '' ) as phone   from Company where [settings] like '%Phone1%'";

            using (var cnn = new SqlConnection())
            {
                cnn.ConnectionString = myData.galnotecConnString;
                using (var cmd = new SqlCommand(query, cnn))
                {
                    cnn.Open();
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        string sCompany = reader["val"].ToString().Replace("'", "''");
                        string sPhone = reader["phone"].ToString().Replace("'", "''");

                        // A contact is added with customer_id 0 only when that number is not
                        // already in tbl_customer_contact, so repeated runs do not add duplicates.
                        string ins1 = "if not exists (select * from tbl_customer_contact where contact_number='" + sPhone + "') ";
                        ins1 += " INSERT INTO tbl_customer_contact (customer_id ,contactname ,job_title,contact_number,mobile) ";
                        ins1 = ins1 + " values (0,'" + sCompany + "','','" + sPhone + "','');  ";
                        myData.RunSQL(ins1);
                    }
                    reader.Dispose();
                }
            }//end using sqlcommand
            Timer6.Interval = 86400000; // once in a day.
        }


        /// <summary>
        /// Calls the IsRecordCall stored procedure and returns its scalar result as a string, which
        /// the callers parse as an int. A null extension is sent as DBNull, because a parameter
        /// whose Value is null would count as not supplied.
        /// </summary>
        public static string IsRecordableGDPR(string ExtNo, string Ddi, string Cli, string Direction, int isUnallocatedPolicy)
        {
            SqlParameter[] parms = new SqlParameter[] {
                    new SqlParameter("@Extno ", ExtNo == null ? (object)DBNull.Value : ExtNo),
                    new SqlParameter("@Ddi", Ddi),
                    new SqlParameter("@Cli", Cli),
                    new SqlParameter("@CallDir", Direction),
                    new SqlParameter("@is_unallocated_policy", isUnallocatedPolicy)
                    };
            return myData.executeSqlScalar("IsRecordCall", CommandType.StoredProcedure, parms);
        }
        /// <summary>
        /// Archives unallocated calls older than the configured storage period and masks their CLI.
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="e"></param>
        private static void ArchiveUnallocatedFiles(Object Sender, ElapsedEventArgs e)
        {
            try
            {
                // Just run once update ,if just not configured.
                myData.RunSQL("if not exists (select 1 from tbl_system where Field = 'UnallocatedCallStoragePeriod') insert into tbl_system values('UnallocatedCallStoragePeriod', '30'); ");
                int StorgePeriod = 0;
                using (SqlConnection cnn = new SqlConnection())
                {
                    cnn.ConnectionString = myData.connString1;
                    string sql = "select value FROM tbl_system where field = 'UnallocatedCallStoragePeriod';";
                    SqlCommand cmd = new SqlCommand(sql, cnn);
                    cnn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            StorgePeriod = Convert.ToInt32(reader["value"].ToString());
                        }
                    }
                }


                using (SqlConnection cnn = new SqlConnection())
                {
                    cnn.ConnectionString = myData.connString1;
                    string sql = "select callercli, record_Id, callDate, callrecordid, vrfilename FROM tblvrcalls where agent_id is null and StatusId = '11';";
                    SqlCommand cmd = new SqlCommand(sql, cnn);
                    cnn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string sRecordId = reader["record_Id"].ToString();
                            string sCli = reader["callercli"].ToString();
                            string callrecordid = reader["callrecordid"].ToString();
                            // This local hides the static vrfilename within the loop, so the
                            // per-file value shared with the parsers is left unchanged.
                            string vrfilename = reader["vrfilename"].ToString();

                            DateTime Fdate = Convert.ToDateTime(reader["callDate"]).Date;

                            string strFile = VROutputDir + vrfilename + @"\" + callrecordid;
                            FileInfo lstFile = new FileInfo(strFile);

                            if ((DateTime.Now.Date - Fdate).TotalDays > StorgePeriod)
                            {
                                myAppLogs.WriteLog("ArchiveUnallocatedFiles: archiving the file " + strFile);
                                bool blArch = MoveFileToArchive(lstFile, "unallocated");
                                string maskedCli = MaskedString(sCli);
                                myAppLogs.WriteLog("ArchiveUnallocatedFiles: masking the cli " + maskedCli + " RecordId " + sRecordId);
                                string updateStatementGDPR = "Update tblvrcalls set StatusId = '3', callercli = '" + SqlText(maskedCli) + "' where record_Id = '" + SqlText(sRecordId) + "';";
                                myData.RunSQL(updateStatementGDPR);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
            }
        }
        /// <summary>
        /// This method will move the file to a precreated Archive folder of specific VR directory.
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="recordingStatus"></param>
        /// <returns></returns>
        public static bool MoveFileToArchive(FileInfo fileInfo, string recordingStatus)
        {
            bool retval = false;
            try
            {
                // Build the final file name  -- YYYYMMDD_ (File name of existing file)
                DateTime currDate = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                string pattern = "yyyyMMdd";
                string DateStr = currDate.ToString(pattern, CultureInfo.InvariantCulture);

                string archFileName = DateStr + "_" + fileInfo.Name;

                // Build the final path name  -- Directory where existing file exists (Archive subfolder inside existing path)
                string archPath = fileInfo.Directory + @"\Archive\";

                if (!Directory.Exists(archPath))
                {
                    Directory.CreateDirectory(archPath);
                }

                //Build Full file name - combination of existing Directory path + Archive Folder Name + Archive File Name
                string archfilename = archPath + archFileName;
                myAppLogs.WriteLog("MoveFileToArchive: moving recording to archive as status of it is " + recordingStatus + " , archive path: " + archfilename);

                if (File.Exists(fileInfo.FullName))
                {
                    File.Move(fileInfo.FullName, archfilename);
                }
            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
            }
            return retval;
        }
        /// <summary>
        /// This method is to mask the element, Unallocated calls Cli's should be masked. if no of digits greated then 5, we mask last 5 digits.
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static string MaskedString(string inputString)
        {
            string result = inputString;
            try
            {
                // if no of characters are 5 or less, we are not masking, Returning the input string itself. 
                if (inputString.Length > 5)
                {
                    int maskSet = 5;
                    int checkPos = inputString.Length - maskSet;
                    string checkSubString = inputString.Substring(checkPos, inputString.Length - checkPos);
                    int trash = 0;
                    bool tryParse = Int32.TryParse(checkSubString, out trash);
                    //First check whether last 5 characters are numeric, else we are not interested in masking.

                    if (tryParse)
                        result = inputString.Substring(0, checkPos) + new string('*', maskSet);
                    else
                        return inputString;
                }
            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
            }
            return result;
        }
        /// <summary>
        /// Creates the working folders; CreateDirectory does nothing for a folder that exists. A
        /// single try covers all of them, so the first failure leaves the remaining folders
        /// uncreated.
        /// </summary>
        public static void EnsureDirectories()
        {
            try
            {
                string pathcri = @"c:\belreren\logs\";
                if (!Directory.Exists(pathcri))
                {
                    Directory.CreateDirectory(pathcri);
                }

                string path2 = @"c:\belreren\Files\";
                if (!Directory.Exists(path2))
                {
                    Directory.CreateDirectory(path2);
                }

                string path3 = @"C:\Belreren\SQLImports";
                if (!Directory.Exists(path3))
                {
                    Directory.CreateDirectory(path3);
                }

                string path4 = @" C:\belreren\vr\files\web";
                if (!Directory.Exists(path4))
                {
                    Directory.CreateDirectory(path4);
                }

                string path5 = MyAppPath + @"files\web\";
                if (!Directory.Exists(path5))
                {
                    Directory.CreateDirectory(path5);
                }

                string path6 = MyAppPath + @"logs\";
                if (!Directory.Exists(path6))
                {
                    Directory.CreateDirectory(path6);
                }

                string path7 = MyAppPath + @"files\";
                if (!Directory.Exists(path7))
                {
                    Directory.CreateDirectory(path7);
                }
            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
            }
        }
        /// <summary>
        /// GDPR policy: if customer's consent request stop (#8) overrides resume(#9),
        /// if resume recording (#9) overrides stop(#8)
        /// </summary>
        /// <param name="fName"></param>
        /// <returns></returns>
        public static int getConsent(string fName)
        {
            int permission = 0;
            int stopPos = fName.LastIndexOf("$#8");
            int resumePos = fName.LastIndexOf("$#9");
            int onDemandPos = fName.LastIndexOf("$#7");

            //has only resume signal
            if (resumePos > -1 && stopPos == -1 && onDemandPos == -1)
                permission = 2;
            //has only stop signal
            else if (stopPos > -1 && resumePos == -1 && onDemandPos == -1)
                permission = 1;
            //has both
            else if (stopPos > -1 && resumePos > -1 && onDemandPos == -1)
            {
                if (resumePos > stopPos)
                    permission = 2;
                else
                    permission = 1;
            }
            else if (stopPos > -1 && onDemandPos > -1 && resumePos == -1)
            {
                if (stopPos > onDemandPos)
                    permission = 1;
                else
                    permission = 3;
            }
            else if (resumePos > -1 && onDemandPos > -1 && stopPos == -1)
            {
                if (resumePos > onDemandPos)
                    permission = 2;
                else
                    permission = 3;
            }
            else if (resumePos > -1 && stopPos > -1 && onDemandPos > -1)
            {
                if (resumePos > stopPos && resumePos > onDemandPos)
                    permission = 2;
                else if (onDemandPos > resumePos && onDemandPos > stopPos)
                    permission = 3;
                else if (stopPos > resumePos && stopPos > onDemandPos)
                    permission = 1;
            }

            return permission;
        }
        /// <summary>
        /// this method update the status of the unallocated recordings after stored hours.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void UpdateUnallocatedCalls(Object sender, ElapsedEventArgs e)
        {
            try
            {
                int statusId;
                string extno = "";
                string ddi = "";
                string cli = "";
                string direction = "";
                string recordId = "";
                string vrFileName = "";
                string callRecordId = "";
                string Sql =
                          "select agent_id, destcli, callercli, direction, record_id, callrecordid, vrfilename from tblvrcalls where agent_id is not null and Statusid = '11'";
                using (SqlConnection cnn = new SqlConnection())
                {
                    cnn.ConnectionString = myData.connString1;
                    SqlCommand cmd = new SqlCommand(Sql, cnn);
                    cnn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            recordId = reader["record_id"].ToString();
                            extno = reader["agent_id"].ToString();
                            ddi = reader["destcli"].ToString();
                            cli = reader["callercli"].ToString();
                            direction = reader["direction"].ToString();
                            callRecordId = reader["callrecordid"].ToString();
                            vrFileName = reader["vrfilename"].ToString();

                            statusId = Convert.ToInt32(IsRecordableGDPR(extno, ddi, cli, direction, 1));
                            myAppLogs.WriteLog("UpdateUnallocatedCalls: Status id received through IsRecordCall: " + statusId
                                                    + " RecordId: " + recordId + " ExtnNo: " + extno + " DDI: " + ddi +
                                                    " CLI: " + cli
                                                    + " strD: " + direction);

                            if ((statusId == 5) || (statusId == 6) || (statusId == 7) || (statusId == 9))
                            {
                                try
                                {
                                    string strVRFile = VROutputDir + vrFileName + @"\" + callRecordId;
                                    FileInfo lstFile = new FileInfo(strVRFile);
                                    if (lstFile.Exists)
                                    {
                                        MoveFileToArchive(lstFile, "rejected");
                                    }
                                    string maskedCli = MaskedString(cli);
                                    myAppLogs.WriteLog("UpdateUnallocatedCalls: Archiving the File: maskedCli "
                                                            + maskedCli + " RecordId " + recordId);
                                    String updateStatementGDPR =
                                            "Update tblvrcalls set StatusId = '" + statusId + "', callercli ='" +
                                            SqlText(maskedCli) + "' where record_Id = '" + SqlText(recordId) + "';";
                                    myData.RunSQL(updateStatementGDPR);
                                }
                                catch (Exception E)
                                {
                                    myAppLogs.WriteLog(E);
                                }
                            }
                            else
                            {
                                String updateStatement = "Update tblvrcalls set StatusId = '" + statusId +
                                                         "' where record_Id = '" + recordId + "';";
                                myData.RunSQL(updateStatement);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
            }
        }
    }
}
