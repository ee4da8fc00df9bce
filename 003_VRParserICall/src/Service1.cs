/*
 * Adapts the application to the ServiceBase lifecycle. OnStart starts the myAppLogs thread, logs,
 * initialises Helper and calls tmClearFilesTimer once directly; OnStop winds down the heartbeat
 * thread. onDebugMode reuses OnStart so console runs follow the same startup sequence.
 */
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;

namespace VRParserICall
{
    public class Service1 : ServiceBase
    {
        private System.ComponentModel.IContainer components = null;

        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            myAppLogs.StartThread();
            myAppLogs.WriteLog("ParserVR Service Start..");
            Helper.Initialize();
            Helper.tmClearFilesTimer(this, null);
        }

        public void onDebugMode()
        {
            OnStart(null);
        }

        protected override void OnStop()
        {
            myAppLogs.WriteLog("ParserVR Service Stop..");
            try
            {
                // The flag is cleared before Interrupt so the woken thread can see it should end.
                // Join waits up to 2000 ms, Abort follows only if that times out, and every
                // exception is swallowed so OnStop always returns.
                myAppLogs.KeepHBThread = false;
                myAppLogs._Heartbeatthread.Interrupt();
                //Now make Main thread to wait for 2 seconds to stop the thread 
                if (!myAppLogs._Heartbeatthread.Join(2000))
                {
                    myAppLogs._Heartbeatthread.Abort();
                }
            }
            catch { }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
