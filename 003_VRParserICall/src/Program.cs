/*
 * Chooses the service names from the isVersion6 app setting, caches three connection strings in
 * myData, and then picks a mode from the arguments. With no arguments it runs Service1 under the
 * service control manager; otherwise it acts on command-line switches. Installing checks
 * IsInstalled, then drives an AssemblyInstaller from GetInstaller through install and commit,
 * rolling back on failure. Uninstalling stops the service first. ServiceName and DisplayName are
 * shared static state that Main must settle before any installer or ServiceController use, because
 * every helper here looks the service up by ServiceName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace VRParserICall
{
    static class Program
    {
        /// <summary>
        /// Default names, kept only when the isVersion6 setting is "1"; otherwise Main replaces
        /// both before anything reads them.
        /// </summary>
        public static string ServiceName = "Voice Recording Parser";
        public static string DisplayName = "ParserVR";


        static void Main(string[] args)
        {
            bool isVersion6 = false;
            try
            {
                // A missing setting makes AppSettings return null, so ToString throws and the
                // empty catch leaves isVersion6 false; only the exact string "1" selects the
                // default names.
                isVersion6 = ((System.Configuration.ConfigurationManager.AppSettings["isVersion6"].ToString()) == "1");
            }
            catch
            {

            }
            if (!isVersion6)
            {
                ServiceName = "TollVRParser";
                DisplayName = "TollVRParser";
            }
            // Each call caches its string in a myData static field the first time, and the SQL
            // helpers read those fields later. A connection string name missing from the config
            // throws here, before any mode is chosen.
            string cs = myData.GetConnectionStringByName1("belreren.connectionstring.application1");
            string cs2 = myData.GetConnectionStringByName2("belreren.connectionstring.application2");
            cs2 = myData.GetGalnotecConnectionString("galnotec.connectionstring.application");
            // With no arguments, ServiceBase.Run hands control to the service control manager and
            // blocks until the service stops.
            if (args.Length == 0)
            {
                //-install -uninstall -run
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                    new Service1()
                };
                ServiceBase.Run(ServicesToRun);
            }

            else
            {
                // The -quiet scan runs before any action and compares case-insensitively, so it
                // suppresses the message boxes wherever it appears, e.g. "-install -QUIET".
                bool okmessage = true;
                foreach (string arg in args)
                {
                    if (arg.ToLower() == "-quiet")
                        okmessage = false;
                }
                foreach (string arg in args)
                {
                    // This match is case-sensitive. Unknown arguments, including -quiet itself,
                    // fall through with no effect, and several switches run in the order given.
                    switch (arg)
                    {
                        case "-install":
                        case "/install":
                            InstallService();
                            if (okmessage) MessageBox.Show(ServiceName + " Service Installed Successfully");
                            break;
                        case "-uninstall":
                        case "/uninstall":
                            // StopService returns at once when the service is not installed, so
                            // uninstalling an absent service still reaches the success message.
                            StopService();
                            UninstallService();
                            if (okmessage) MessageBox.Show(ServiceName + " Service Uninstalled Successfully");
                            break;
                        case "-run":
                            Service1 s = new Service1();
                            s.onDebugMode();
                            // -run calls OnStart in this console process and then parks the main
                            // thread forever, so the work OnStart began keeps going until the
                            // process is killed; later arguments are never reached.
                            Thread.Sleep(System.Threading.Timeout.Infinite);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether the Windows service is installed.
        /// </summary>
        /// <returns>true if the service is installed; otherwise, false.</returns>
        private static bool IsInstalled()
        {
            using (System.ServiceProcess.ServiceController controller =
                new System.ServiceProcess.ServiceController(ServiceName))
            {
                try
                {
                    // Reading Status forces a lookup of ServiceName. The exception thrown for an
                    // unknown service is what signals "not installed", and it is logged.
                    System.ServiceProcess.ServiceControllerStatus status = controller.Status;
                }
                catch (Exception ex)
                {
                    myAppLogs.WriteLog(ex.ToString());
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// Indicates whether the Windows service is running. 
        /// </summary>
        /// <returns>true if the service is running; otherwise, false.</returns>
        private static bool IsRunning()
        {
            using (System.ServiceProcess.ServiceController controller =
                new System.ServiceProcess.ServiceController(ServiceName))
            {
                if (!IsInstalled()) return false;
                return (controller.Status == System.ServiceProcess.ServiceControllerStatus.Running);
            }
        }
        /// <summary>
        /// Gets the Windows service installer for this application.
        /// </summary>
        /// <returns></returns>
        private static AssemblyInstaller GetInstaller()
        {
            // Path to the compiled assembly.
            string path = System.AppDomain.CurrentDomain.BaseDirectory + "\\VRParser.exe";

            // Create and initialize an instance of the AssemblyInstaller type.
            AssemblyInstaller installer = new AssemblyInstaller(path, null);
            // Gives this installation its own new InstallContext.
            installer.UseNewContext = true;
            return installer;
        }
        /// <summary>
        /// Installs the Windows service.
        /// </summary>
        private static void InstallService()
        {
            // Installing an already installed service is a no-op, and Main still shows its success
            // message.
            if (IsInstalled()) return;

            try
            {
                using (AssemblyInstaller installer = GetInstaller())
                {
                    // The same state dictionary goes to Install, Commit and Rollback, because
                    // Install records in it what Rollback must undo.
                    IDictionary state = new Hashtable();
                    try
                    {
                        installer.Install(state);
                        installer.Commit(state);
                    }
                    catch (Exception ex)
                    {
                        myAppLogs.WriteLog(ex.ToString());
                        // A rollback failure is only logged, so the bare throw below rethrows the
                        // original install exception.
                        try
                        {
                            installer.Rollback(state);
                        }
                        catch (Exception ex2)
                        {
                            myAppLogs.WriteLog(ex2.ToString());
                        }
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer handler logs again and rethrows, so an install error reaches Main
                // uncaught and ends the process before the success message.
                myAppLogs.WriteLog(ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Uninstalls the Windows service.
        /// </summary>
        private static void UninstallService()
        {
            if (!IsInstalled()) return;
            try
            {
                using (AssemblyInstaller installer = GetInstaller())
                {
                    System.Collections.IDictionary state = new System.Collections.Hashtable();
                    try
                    {
                        // Uninstall gets a fresh empty state, and any failure propagates to Main
                        // unchanged.
                        installer.Uninstall(state);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Starts the Windows service.
        /// </summary>
        private static void StartService()
        {
            if (!IsInstalled()) return;

            using (System.ServiceProcess.ServiceController controller =
                new System.ServiceProcess.ServiceController(ServiceName))
            {
                try
                {
                    if (controller.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        controller.Start();
                        controller.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running,
                            TimeSpan.FromSeconds(10));
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Stops the Windows service.
        /// </summary>
        private static void StopService()
        {
            if (!IsInstalled()) return;
            using (System.ServiceProcess.ServiceController controller =
                new System.ServiceProcess.ServiceController(ServiceName))
            {
                try
                {
                    // Stop is requested only when the service is not already stopped.
                    // WaitForStatus throws a timeout exception after 10 seconds, which propagates
                    // through Main and stops the uninstall from running.
                    if (controller.Status != System.ServiceProcess.ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                        controller.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped,
                            TimeSpan.FromSeconds(10));
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}
