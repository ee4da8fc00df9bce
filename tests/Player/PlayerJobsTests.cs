/*
 * Drives Form1 through reflection the way a user would: each test writes a ramp recording to
 * Form1's fixed path inside a fresh temp working folder, shows the form, then invokes its private
 * handlers and reads its private fields. Answering runs a WinForms timer that replies to the modal
 * message boxes and save dialogs a handler opens, so the handler's call can return. The section
 * tests stop Form1's static timer and drive timer_Elapsed by hand through TickAt at chosen
 * positions. Dispose clears the unsaved flag before closing, then detaches the form's handler from
 * the static timer so it cannot tick into later tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AxWMPLib;
using MC;
using MyCustomControl;
using NAudio.Wave;
using Xunit;

namespace Tests.Player
{
    /// <summary>
    /// The player's jobs through Form1's own handlers and its waveform control, each test in a
    /// folder of its own holding the recording under Form1's fixed (literal) name.
    /// </summary>
    public class PlayerJobsTests : IDisposable
    {
        /// <summary>
        /// Where backslash is no separator this is one file name in the current folder, so each
        /// test's recording lands in its own temp folder.
        /// </summary>
        const string Recording = @"C:\Belreren\VR\Player\Play.wav";
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly string oldDir = Environment.CurrentDirectory;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Guid-named folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "mc-player-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Null until Start runs; Dispose checks it so a test that never started still cleans up.
        /// </summary>
        Form1 form;

        public PlayerJobsTests()
        {
            Directory.CreateDirectory(dir);
            // Must come before Start, which writes Recording relative to this folder.
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            if (form != null && !form.IsDisposed)
            {
                // Sections added by a test leave saved true, and closing would then wait on the
                // exit question; clearing it lets Close finish unattended.
                Set("saved", false);
                form.Close();
                form.Dispose();
            }
            // Runs even when the test already closed the form, since the static timer still holds
            // its handler.
            if (form != null)
                ReleaseTimer(form);
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(dir, true);
        }

        // Sample i of the recording is i % 30000, so every stretch of it can be told apart.
        static short[] Ramp(int count)
        {
            // Values climb 0 to 29999 and wrap, staying inside short's range: for 20 s, 160000
            // samples, sample 40000 is 10000, and a 5 s slice at 2 s starts at 16000.
            return Enumerable.Range(0, count).Select(i => (short)(i % 30000)).ToArray();
        }

        static short[] ReadWav(string path)
        {
            using (var reader = new WaveFileReader(path))
            {
                var data = new byte[reader.Length];
                reader.Read(data, 0, data.Length);
                // Two bytes per 16-bit little-endian sample, so a file of 8000 data bytes gives
                // 4000 samples.
                return Enumerable.Range(0, data.Length / 2).Select(i => BitConverter.ToInt16(data, i * 2)).ToArray();
            }
        }

        void Start(double seconds)
        {
            // 8 kHz mono, so 0.5 s is 4000 samples and 20 s is 160000.
            int count = (int)(seconds * 8000);
            using (var writer = new WaveFileWriter(Recording, new WaveFormat(8000, 16, 1)))
                writer.WriteSamples(Ramp(count), 0, count);
            form = new Form1();
            form.Show();
            // Gives the shown form's messages time to run so playback and the waveform are set up
            // before the test asserts.
            Pump(100);
        }

        T Get<T>(string field)
        {
            // GetField returns null for an unknown name, so a misspelt field fails here with a
            // NullReferenceException.
            return (T)typeof(Form1).GetField(field, Private).GetValue(form);
        }

        void Set(string field, object value)
        {
            typeof(Form1).GetField(field, Private).SetValue(form, value);
        }

        void Call(string method, params object[] args)
        {
            typeof(Form1).GetMethod(method, Private).Invoke(form, args);
        }

        void Click(string handler)
        {
            // Handlers take (sender, EventArgs); the form stands in as sender.
            Call(handler, form, EventArgs.Empty);
        }

        CustomControl1 Wave { get { return Get<CustomControl1>("customControl11"); } }
        AxWindowsMediaPlayer Player { get { return Get<AxWindowsMediaPlayer>("MPlayer"); } }
        /// <summary>
        /// The play button's tooltip names what the next click does: Pause while playing, Play
        /// otherwise.
        /// </summary>
        string PlayTip { get { return Get<ToolTip>("tooltip").GetToolTip(Get<Control>("ibtnPlay")); } }

        // Form1's timer is static; the section tests stop it and tick by hand.
        static System.Timers.Timer Timer
        {
            // Static field, so it is read with a null target.
            get { return (System.Timers.Timer)typeof(Form1).GetField("timer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        // Each shown Form1 hangs its timer_Elapsed on that static timer: a closed form's handler
        // would go on ticking, and calling DoEvents, on pool threads through the later tests.
        internal static void ReleaseTimer(Form1 form)
        {
            Timer.Stop();
            Timer.SynchronizingObject = null;
            // A delegate built on the same target and method compares equal to the subscribed one,
            // so this removes exactly that form's handler; clearing SynchronizingObject stops it
            // marshalling calls to a disposed form.
            Timer.Elapsed -= (System.Timers.ElapsedEventHandler)Delegate.CreateDelegate(typeof(System.Timers.ElapsedEventHandler), form, "timer_Elapsed");
        }

        void TickAt(double seconds)
        {
            Player.Ctlcontrols.currentPosition = seconds;
            // Runs one tick synchronously on this thread with the position just set, replacing the
            // stopped timer.
            Call("timer_Elapsed", null, null);
        }

        static void Pump(int ms)
        {
            // DoEvents in 10 ms steps until the time is up, so WinForms timers and player events
            // get delivered meanwhile.
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10))
                Application.DoEvents();
        }

        static void Mouse(Control control, string handler, MouseButtons button, int x, int y = 50)
        {
            // Control's protected On<Event> methods raise the event as a real mouse would; y
            // defaults to 50 so the point falls inside the waveform.
            typeof(Control).GetMethod("On" + handler, Private).Invoke(control, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        void Menu(string item, int x)
        {
            // The right-button press records x first, so the chosen item acts on the section under
            // that point: Remove Section at 12 s removes the section spanning 12 s.
            Mouse(Wave, "MouseDown", MouseButtons.Right, x);
            Wave.ContextMenuStrip.Show(Wave, new Point(x, 50));
            // Single throws when no item, or more than one, has this text.
            Wave.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick();
            Wave.ContextMenuStrip.Close();
        }

        // The title bar's holder (close) button, at its right end.
        void ClickHolder()
        {
            // Five pixels in from the client area's top right corner.
            Mouse(form, "MouseClick", MouseButtons.Left, form.ClientSize.Width - 5, 5);
            Pump(300);
        }

        /// <summary>
        /// Runs the action, answering the modal windows it opens: a save dialog gets fileName and
        /// Save, a message box the reply. Returns the message boxes' texts.
        /// </summary>
        internal static List<string> Answering(Action action, string fileName = null, DialogResult reply = DialogResult.OK)
        {
            var messages = new List<string>();
            // Where adds each form once, so a dialog still closing on the next tick is not
            // answered twice.
            var answered = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            // The action's modal dialog runs its own message loop, which is what lets this
            // UI-thread timer tick while the action is blocked.
            timer.Tick += (s, e) =>
            {
                // ToList fixes the set first, because answering closes forms and changes OpenForms
                // during the loop.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Visible && answered.Add(f)).ToList())
                {
                    if (dialog.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add((string)dialog.GetType().GetField("msgbox_text", Private).GetValue(dialog));
                        // Setting DialogResult on a modal form closes it with that reply.
                        dialog.DialogResult = reply;
                    }
                    else if (dialog.GetType().Name == "DialogForm")
                    {
                        var controls = dialog.Controls.Cast<Control>().ToList();
                        // The file name box is the plain ComboBox in editable DropDown style;
                        // derived combo types are skipped.
                        controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                        controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
                    }
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); }
            return messages;
        }

        [Fact]
        public void Start_TitledWaveformFittedPlayingAndSliderFollowsOnTheFormsThread()
        {
            Start(20);
            var threads = new HashSet<int>();
            // Records the thread of every timer tick during the pump.
            System.Timers.ElapsedEventHandler tick = (s, e) => threads.Add(Thread.CurrentThread.ManagedThreadId);
            Timer.Elapsed += tick;

            Assert.Equal("Call Recording Player", form.TitleBar.TitleBarCaption);
            Assert.Equal(TimeSpan.FromSeconds(20), Wave.TimeDuration);
            Assert.Equal(Wave.Width / 20, Wave.PixelsPerSecond);
            // Derived from the 20 s fit: with an 800 pixel wide view, 40 pixels per second and
            // 8000 / 40 = 200 samples per pixel.
            Assert.Equal(8000 / Wave.PixelsPerSecond, Wave.SamplesPerPixel);
            Assert.Equal("Playing", Player.status);
            Pump(700);
            Timer.Elapsed -= tick;
            Assert.InRange(Wave.SliderPosition, 1, Player.Ctlcontrols.currentPosition * Wave.PixelsPerSecond + 1);
            // Only the test's own UI thread ran ticks, meaning Elapsed is marshalled to the form's
            // thread.
            Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, threads);
        }

        [Fact]
        public void Start_ARecordingUnderASecond_FillsTheViewAndPlays()
        {
            // Wrapping Start in Answering shows that no message box appears for a short recording.
            Assert.Empty(Answering(() => Start(0.5)));

            Assert.Equal(TimeSpan.FromSeconds(0.5), Wave.TimeDuration);
            // Under a second the scale is one second's width, not Width / 0.5.
            Assert.Equal(Wave.Width, Wave.PixelsPerSecond);
            Assert.Equal("Playing", Player.status);
        }

        [Fact]
        public void PlayPause_Toggles_StopRewinds_EndResets()
        {
            Start(3);
            Assert.Equal("Pause", PlayTip);

            Click("ibtnPlay_Click");
            Assert.Equal("Paused", Player.status);
            Assert.Equal("Play", PlayTip);
            Click("ibtnPlay_Click");
            Assert.Equal("Playing", Player.status);
            Assert.Equal("Pause", PlayTip);

            Click("ibtnStop_Click");
            Assert.Equal(0, Player.Ctlcontrols.currentPosition);
            Assert.Equal(0, Wave.SliderPosition);
            Assert.Equal("Play", PlayTip);

            Click("ibtnPlay_Click");
            Player.Ctlcontrols.currentPosition = 2.9;
            // From 2.9 s of 3 s, half a second of pumping lets playback reach the end.
            Pump(500);
            Assert.Equal("Stopped", Player.status);
            Assert.Equal(0, Wave.SliderPosition);
            Assert.False(Get<Control>("ibtnStop").Enabled);
            Assert.False(Get<bool>("paused"));
        }

        [Fact]
        public void Speed_StepsOfAHalfWithinAHalfAndFourAndAHalf_VolumeIsTenTimesTheSlider()
        {
            Start(3);

            // Ten steps of 0.5 overshoot any range: from a rate of 1 they would reach 6, so 4.5
            // shows the upper clamp; ten steps down from 4.5 would give -0.5, clamped to 0.5.
            for (int i = 0; i < 10; i++)
                Click("ibtnSpdIncrease_Click");
            Assert.Equal(4.5, Player.settings.rate);
            for (int i = 0; i < 10; i++)
                Click("ibtnSpdDecrease_Click");
            Assert.Equal(0.5, Player.settings.rate);

            // Slider 7 gives volume 70.
            Get<MediaSlider.MediaSlider>("mediaSlider1").Value = 7;
            Assert.Equal(70, Player.settings.volume);
        }

        [Fact]
        public void Scroll_ClickAndHold_ClickOnTheWaveformSeeks()
        {
            Start(120);
            // 120 s gives 10 pixels per second, so one scroll step of 10 pixels is one second.
            Assert.Equal(10, Wave.PixelsPerSecond);

            Click("ibtnRight_Click");
            // AutoScrollPosition is negative by WinForms convention: -10 means content scrolled 10
            // pixels left.
            Assert.Equal(-10, Wave.AutoScrollPosition.X);
            Click("ibtnLeft_Click");
            Assert.Equal(0, Wave.AutoScrollPosition.X);

            var release = new System.Windows.Forms.Timer { Interval = 200 };
            // Fires during the held press and releases it after about 200 ms.
            release.Tick += (s, e) => { release.Stop(); Call("ibtnRight_MouseUp", form, null); };
            release.Start();
            // Returns only after the release, so a scroll of more than one 10 pixel step proves
            // repeated scrolling while held.
            Call("ibtnRight_MouseDown", form, null);
            int scrolled = -Wave.AutoScrollPosition.X;
            Assert.True(scrolled > 10);

            // A click at client x 100 is content pixel 100 + scrolled, that is (100 + scrolled) / 10 s.
            Assert.Equal(100 + scrolled, Wave.AdjustPosition(100));
            Mouse(Wave, "MouseDown", MouseButtons.Left, 100);
            Assert.Equal(TimeSpan.FromSeconds((100 + scrolled) / 10.0), Wave.nowTime);
            // Playback keeps running after the seek, hence half a second of slack.
            Assert.InRange(Player.Ctlcontrols.currentPosition, (100 + scrolled) / 10.0, (100 + scrolled) / 10.0 + 0.5);
        }

        [Fact]
        public void Ruler_OnALongRecording_ShowsAboveTheScrollBar()
        {
            Start(120);
            Assert.True(Wave.HorizontalScroll.Visible);

            // What the screen shows of the view: the ruler's line, a row mostly in the ruler colour
            // (the slider and section lines may cross it), must be in it, not under the scroll bar.
            var shown = new Bitmap(Wave.Width, Wave.Height);
            // CopyFromScreen reads what is actually on screen, so the shown form must be
            // uncovered.
            using (Graphics g = Graphics.FromImage(shown))
                g.CopyFromScreen(Wave.PointToScreen(Point.Empty), Point.Empty, Wave.Size);
            int ruler = Wave.RulerForeColor.ToArgb();
            // A row counts as the ruler line when more than half its pixels have the ruler colour.
            Assert.Contains(Enumerable.Range(0, shown.Height), y => Enumerable.Range(0, shown.Width).Count(x => shown.GetPixel(x, y).ToArgb() == ruler) > shown.Width / 2);
        }

        [Fact]
        public void Sections_AddMoveRemoveClear_MarkersInOrderOfStart()
        {
            Start(20);
            int pps = Wave.PixelsPerSecond;
            Func<double[]> markers = () => Wave.Markers().Select(m => Math.Round(m.TotalSeconds, 2)).ToArray();

            // Adds a 5 s section at 10 s, 10 to 15; AddSection then adds 2 to 7, yet the markers
            // list 2 s first because they are sorted by start.
            Menu("Add Section", 10 * pps);
            Wave.AddSection(2 * pps);
            Assert.Equal(new double[] { 2, 7, 10, 15 }, markers());
            // Any change to sections marks the recording as unsaved.
            Assert.True(Get<bool>("saved"));

            // Dragging the first section's end from 7 s to 9 s.
            Mouse(Wave, "MouseDown", MouseButtons.Left, 7 * pps);
            Mouse(Wave, "MouseMove", MouseButtons.Left, 9 * pps);
            Mouse(Wave, "MouseUp", MouseButtons.Left, 9 * pps);
            Assert.Equal(new double[] { 2, 9, 10, 15 }, markers());

            Menu("Remove Section", 12 * pps);
            Assert.Equal(new double[] { 2, 9 }, markers());
            Menu("Clear Sections", 5 * pps);
            // Clear Sections removes every section wherever it is clicked.
            Assert.Empty(markers());
        }

        [Fact]
        public void PlaySection_StopsInItsEndSecond_PlayAllPlaysEachInTurn()
        {
            Start(20);
            int pps = Wave.PixelsPerSecond;
            // Sections from about 10.5 s to 15.5 s and 2.5 s to 7.5 s.
            Wave.AddSection(10 * pps + pps / 2);
            // pps / 2 is integer division, so the starts are only about 10.5 s and 2.5 s.
            Wave.AddSection(2 * pps + pps / 2);

            Menu("Play Section", 12 * pps);
            Timer.Stop();
            Assert.InRange(Player.Ctlcontrols.currentPosition, 10.4, 11);
            // 14.9 s is before the end second, so playing continues.
            TickAt(14.9);
            Assert.Equal("Playing", Player.status);
            // The section ends near 15.5 s; 15.1 s already lies in its end second, which stops
            // playback and clears the flag.
            TickAt(15.1);
            Assert.NotEqual("Playing", Player.status);
            Assert.False(Get<bool>("playingSingleMarker"));

            Menu("Play All Sections", 12 * pps);
            Timer.Stop();
            Assert.InRange(Player.Ctlcontrols.currentPosition, 2.4, 3);
            // At 7.1 s, in the first section's end second, play all jumps to the next section's
            // start near 10.5 s.
            TickAt(7.1);
            Assert.InRange(Player.Ctlcontrols.currentPosition, 10.4, 11);
            Assert.Equal("Playing", Player.status);
            TickAt(15.1);
            Assert.NotEqual("Playing", Player.status);
            Assert.False(Get<bool>("playingAllMarkers"));
        }

        [Fact]
        public void SectionsRemovedWhilePlaying_SectionStopsAtItsEnd_PlayAllEnds()
        {
            Start(20);
            int pps = Wave.PixelsPerSecond;
            Wave.AddSection(2 * pps);
            Wave.AddSection(10 * pps);

            Menu("Play Section", 12 * pps);
            Timer.Stop();
            // Removes the 2 to 7 section, not the one playing, which still stops at its own end.
            Menu("Remove Section", 3 * pps);
            TickAt(15.1);
            Assert.NotEqual("Playing", Player.status);

            Wave.AddSection(2 * pps);
            Menu("Play All Sections", 3 * pps);
            Timer.Stop();
            TickAt(7.1);
            Menu("Remove Section", 3 * pps);
            // The section being played through was removed at 3 s; by the next tick play all has
            // ended, yet the player keeps playing.
            TickAt(12);
            Assert.Equal("Playing", Player.status);
            Assert.False(Get<bool>("playingAllMarkers"));
        }

        [Fact]
        public void TrimToWav_SavesTheSectionsInOrder()
        {
            Start(20);
            Wave.AddSection(10 * Wave.PixelsPerSecond);
            // Added out of order; the trim still writes 2 to 7 s before 10 to 15 s.
            Wave.AddSection(2 * Wave.PixelsPerSecond);
            string trimmed = Path.Combine(dir, "trimmed.wav");

            var messages = Answering(() => Click("ibtnTrim_Click"), trimmed);

            Assert.Equal(new[] { "Trim File Saved" }, messages);
            short[] ramp = Ramp(20 * 8000);
            // The ramp values pin down which samples were saved: 40000 from 2 s, then 40000 from
            // 10 s.
            Assert.Equal(ramp.Skip(2 * 8000).Take(5 * 8000).Concat(ramp.Skip(10 * 8000).Take(5 * 8000)), ReadWav(trimmed));
            // A saved trim clears the unsaved flag.
            Assert.False(Get<bool>("saved"));
        }

        [Fact]
        public void SaveFile_CopiesTheRecording()
        {
            Start(3);
            string copy = Path.Combine(dir, "copy.wav");

            var messages = Answering(() => Click("ibtnEmail_Click"), copy);

            Assert.Equal(new[] { "File Saved" }, messages);
            // ibtnEmail_Click writes a byte-for-byte copy of the recording.
            Assert.Equal(File.ReadAllBytes(Recording), File.ReadAllBytes(copy));
        }

        [Fact]
        public void Close_AfterEverySectionIsRemoved_ClosesWithoutAsking()
        {
            Start(20);
            int pps = Wave.PixelsPerSecond;
            Wave.AddSection(2 * pps);
            Wave.AddSection(10 * pps);
            Menu("Remove Section", 12 * pps);
            Menu("Clear Sections", 5 * pps);

            // With every section gone, closing asks nothing and the form is disposed.
            Assert.Empty(Answering(ClickHolder));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Close_AsksAfterSectionsChanged_KeepsTheVolume_HolderButtonCloses()
        {
            Start(3);
            // Slider value 4 is what the settings keep, not the player's volume of 40.
            Get<MediaSlider.MediaSlider>("mediaSlider1").Value = 4;
            // Adding any section, even at 0, makes closing ask first.
            Wave.AddSection(0);

            // Answering No keeps the form open.
            Assert.Equal(new[] { "Trim File not Saved. Do you really want to Exit?" }, Answering(ClickHolder, reply: DialogResult.No));
            Assert.True(form.Visible);

            Answering(ClickHolder, reply: DialogResult.Yes);
            Assert.True(form.IsDisposed);
            // Closing stores the slider value in the application settings.
            Assert.Equal(4, MC.Properties.Settings.Default.Volume);
        }
    }
}
