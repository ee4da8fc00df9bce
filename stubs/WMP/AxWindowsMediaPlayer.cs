// Stand-in for the Windows Media Player ActiveX control (AxWMPLib.AxWindowsMediaPlayer and the
// WMPLib types it uses), which cannot run here. It makes no sound: while "playing" it moves
// currentPosition with the clock times settings.rate, and at the end of the WAV given in URL it
// stops and raises PlayStateChange with wmppsStopped.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using NAudio.Wave;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3
    }
}

namespace AxWMPLib
{
    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;

        public _WMPOCXEvents_PlayStateChangeEvent(int newState)
        {
            this.newState = newState;
        }
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);

    public class AxWindowsMediaPlayer : Control, ISupportInitialize
    {
        private readonly object sync = new object();
        private readonly Stopwatch clock = new Stopwatch();
        private readonly Timer endCheck = new Timer();
        private string url = "";
        private double startPosition;
        private double duration;

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        public PlayerSettings settings { get; private set; }
        public PlayerControls Ctlcontrols { get; private set; }
        public AxHost.State OcxState { get; set; }
        public string status { get; private set; }

        public AxWindowsMediaPlayer()
        {
            settings = new PlayerSettings(this);
            Ctlcontrols = new PlayerControls(this);
            status = "";
            endCheck.Interval = 100;
            endCheck.Tick += (s, e) => CheckEnd();
            endCheck.Start();
        }

        public string URL
        {
            get { return url; }
            set
            {
                close();
                url = value;
                // Only a WAV file can be read here, and a missing or non-WAV file makes the URL
                // setter throw. Windows Media Player accepts many formats and reports a bad file
                // through its events instead.
                using (WaveFileReader reader = new WaveFileReader(value))
                    duration = reader.TotalTime.TotalSeconds;
                status = "Ready";
                if (settings.autoStart)
                    Play();
            }
        }

        public void close()
        {
            lock (sync)
            {
                clock.Reset();
                startPosition = 0;
                status = "";
            }
        }

        public void BeginInit() { }

        public void EndInit() { }

        internal double Position
        {
            get
            {
                lock (sync)
                    return Math.Min(duration, startPosition + clock.Elapsed.TotalSeconds * settings.rate);
            }
            set
            {
                lock (sync)
                {
                    startPosition = Math.Max(0, Math.Min(duration, value));
                    if (clock.IsRunning)
                        clock.Restart();
                }
            }
        }

        /// <summary>
        /// Folds the time played so far into startPosition, so a new rate counts from now.
        /// </summary>
        internal void Rebase()
        {
            Position = Position;
        }

        internal void Play()
        {
            lock (sync)
            {
                if (url == "" || clock.IsRunning)
                    return;
                clock.Restart();
                status = "Playing";
            }
        }

        internal void Pause()
        {
            lock (sync)
            {
                startPosition = Position;
                clock.Reset();
                status = "Paused";
            }
        }

        internal void Stop()
        {
            lock (sync)
            {
                clock.Reset();
                startPosition = 0;
                if (status != "")
                    status = "Stopped";
            }
        }

        private void CheckEnd()
        {
            if (!clock.IsRunning || Position < duration)
                return;
            // Windows Media Player raises PlayStateChange on every change of state, such as play,
            // pause and reaching the end. This stub raises it only here, with wmppsStopped, once
            // playback reaches the end.
            Stop();
            if (PlayStateChange != null)
                PlayStateChange(this, new _WMPOCXEvents_PlayStateChangeEvent((int)WMPLib.WMPPlayState.wmppsStopped));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                endCheck.Dispose();
            base.Dispose(disposing);
        }

        public class PlayerSettings
        {
            private readonly AxWindowsMediaPlayer player;
            private double playRate = 1;

            internal PlayerSettings(AxWindowsMediaPlayer player)
            {
                this.player = player;
                autoStart = true;
                volume = 50;
            }

            public bool autoStart { get; set; }
            public int volume { get; set; }

            public double rate
            {
                get { return playRate; }
                set
                {
                    player.Rebase();
                    playRate = value;
                }
            }
        }

        public class PlayerControls
        {
            private readonly AxWindowsMediaPlayer player;

            internal PlayerControls(AxWindowsMediaPlayer player)
            {
                this.player = player;
            }

            public double currentPosition
            {
                get { return player.Position; }
                set { player.Position = value; }
            }

            public void play() { player.Play(); }

            public void pause() { player.Pause(); }

            public void stop() { player.Stop(); }
        }
    }
}
