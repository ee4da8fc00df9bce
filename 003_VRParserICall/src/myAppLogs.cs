/*
 * Writes the service's text logs: a per-day log file of plain messages and XML exception entries,
 * per-day history files split by type and group, and a heartbeat line every three minutes from a
 * separate thread. The static constructor picks the log folder once, before any member is used.
 * Every writer builds its path from that folder plus a name from GetFilenameYYYMMDD, so files roll
 * over at local midnight. Both WriteLog overloads are synchronized on the type, so the heartbeat
 * thread and other callers never interleave lines; Loghistory is not synchronized. Write failures
 * are swallowed, so logging never throws to a caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Net.Sockets;
using System.Xml.Linq;
using System.Threading;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace VRParserICall
{
    public class myAppLogs
    {
        /// <summary>
        /// Preferred log folder; the static constructor replaces it when it does not exist, so it
        /// is only used if it was created beforehand.
        /// </summary>
        private static string m_baseDir = @"C:\Belreren\VRParserICall\log\";
    
        /// <summary>
        /// Read once at type load from app settings; a missing key leaves null.
        /// </summary>
        private static string _SysLogIP = ConfigurationManager.AppSettings["SysLogIP"];
        private static string _SysLogPort = ConfigurationManager.AppSettings["SysLogPort"];

        private static string AppName = "Service";
        private static string ServiceName = Assembly.GetExecutingAssembly().GetName().Name;
        private static string Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private static string ServerName = System.Environment.MachineName;
        /// <summary>
        /// Last-write date of the assembly file, formatted month-day-year.
        /// </summary>
        private static string ExeDate = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime.ToString("MM-dd-yyyy");
        internal static Thread _Heartbeatthread;
        /// <summary>
        /// Loop flag for Heartbeatthread; it is checked only after each sleep, so clearing it stops
        /// the thread up to three minutes later.
        /// </summary>
        internal static Boolean KeepHBThread = true;

        #region 初始化
        /// <summary>
        /// Runs once before first use. When the fixed folder is missing, it falls back to a Logs
        /// folder under the application base directory plus RelativeSearchPath (empty when null),
        /// creating it if needed; the fixed folder itself is never created.
        /// </summary>
        static myAppLogs()
        {
            if (!Directory.Exists(m_baseDir))
            {
                string baseDir = System.AppDomain.CurrentDomain.BaseDirectory +
                System.AppDomain.CurrentDomain.RelativeSearchPath;

                m_baseDir = Path.Combine(baseDir, @"Logs\");
                if (!Directory.Exists(m_baseDir))
                {
                    Directory.CreateDirectory(m_baseDir);
                }
            }
        }

        #region public void StartThread()
        /// <summary>
        /// Call once: each call replaces the stored thread reference and starts another heartbeat
        /// loop. A failure to start the thread is written through WriteLog(Exception).
        /// </summary>
        public static void StartThread()
        {
            try
            {
                myAppLogs._Heartbeatthread = new Thread(new ThreadStart(myAppLogs.Heartbeatthread));
                myAppLogs._Heartbeatthread.SetApartmentState(ApartmentState.STA);
                myAppLogs._Heartbeatthread.Name = "Heartbeatthread";
                myAppLogs._Heartbeatthread.Priority = ThreadPriority.Normal;
                myAppLogs._Heartbeatthread.Start();
            }


            catch (System.Exception e)
            {
                WriteLog(e);
            }
        }
        #endregion

        #region private static void Heartbeatthread()
        private static void Heartbeatthread()
        {
            try
            {
                while (KeepHBThread)
                {
                    // 3000 * 60 ms is 180,000 ms, so one heartbeat line every three minutes, the
                    // first one three minutes after start.
                    Thread.Sleep(3000 * 60);
                    WriteLog("Heartbeat");
                }

            }
            catch
            {
            }
        }
        #endregion


        #endregion

        #region 获取文件名
        public static string GetFilenameYYYMMDD(string suffix, string extension)
        {
            // With suffix "_LOG" and extension ".log" this gives TollVRParser, then the local date
            // as yyyy_MM_dd, then _LOG.log, so each day gets a new file.
            string filename = "TollVRParser" + DateTime.Now.ToString("yyyy_MM_dd") + suffix + extension;
            return filename;
        }
        #endregion


        #region 写文本日志信息
        ///<summary>
        ///写文本日志信息
        ///</summary>
        ///<param name="message">程序运行时输出的信息</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void WriteLog(string message)
        {
            try
            {
                // Opens the file for append and closes it on every call; concurrent writers, such
                // as the heartbeat thread, wait for each other.
                string filename = m_baseDir + GetFilenameYYYMMDD("_LOG", ".log");
                StreamWriter sw = new StreamWriter(filename, true);

                // Each line is the local date-time, a space and dash, then the message.
                sw.WriteLine(DateTime.Now.ToString() + " -" + message);
                sw.Close();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 写文本日志异常信息
        ///<summary>
        ///写文本日志异常信息
        ///</summary>
        ///<param name="ex">程序运行时输出的异常信息</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void WriteLog(Exception ex)
        {
            try
            {
                string filename = m_baseDir + GetFilenameYYYMMDD("_LOG", ".log");
                StreamWriter sw = new StreamWriter(filename, true);

                // The entry is written as one indented XML block; a null Source or StackTrace
                // yields an empty element.
                XElement xml = new XElement("logEntry",
                    new XElement("Date", DateTime.Now.ToString()),
                    new XElement("Exception",
                        new XElement("Source", ex.Source),
                        new XElement("Message", ex.Message),
                        new XElement("Stack", ex.StackTrace)
                    )
                );
                // Only the first inner exception is recorded; any deeper nesting is dropped.
                if (ex.InnerException != null)
                {
                    xml.Element("Exception").Add(
                        new XElement("InnerException",
                            new XElement("Source", ex.InnerException.Source),
                            new XElement("Message", ex.InnerException.Message),
                            new XElement("Stack", ex.InnerException.StackTrace)
                        ));
                }
                sw.WriteLine(xml);
                sw.Close();

            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 写历史记录-按日
        ///<summary>
        ///写历史记录-按日
        ///</summary>
        ///<param name="data">写入历史记录的数据</param>
        public static void Loghistory(string Type, string group, string data)
        {
            try
            {
                // History files go in a History subfolder, created here when it is missing.
                Directory.CreateDirectory(m_baseDir + @"History\");
                // Type and group become part of the name, e.g. Type "A" and group "B" give
                // TollVRParser, the date, then _A_B.log; a null value contributes nothing.
                string filename = m_baseDir + @"History\" + GetFilenameYYYMMDD("_" + Type + "_" + group, ".log");
                // The using block closes the file even if the write throws.
                using (StreamWriter sw = new StreamWriter(filename, true))
                {
                    sw.WriteLine(data);
                }

            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Insert log in DB

        private static string GetLogXML(int LogType, string ServerName, string AppName, string ServiceName, string Description, string LastUpdate, string Version, string ExeDate)
        {
            string LogData = "";
            try
            {
                // Description is cut to its first 150 characters; a null Description throws here,
                // and the catch then returns the empty string.
                if (Description.Length > 150) Description = Description.Substring(0, 150);
                // Result is a comma-joined line of service name, version, executable date and
                // description, in that order.
                LogData = ServiceName + "," + Version + "," + ExeDate + "," +
                    Description;
                 return LogData;
            }
            catch (Exception)
            {
                return LogData;
            }
        }
        #endregion

        #region 获取错误描述
        ///<summary>
        /// 获取错误描述
        ///</summary>
        ///<param name="ex">Exception</param>
        private static string GetException(Exception ex)
        {
            // One-line summary of the exception type name, its message and the method that threw
            // (TargetSite, empty when unknown).
            string erro = "Name: " + ex.GetType().Name +
                          "-Message: " + ex.Message +
                          "-Location: " + ex.TargetSite;
            return erro;
        }
        #endregion

    }
}
