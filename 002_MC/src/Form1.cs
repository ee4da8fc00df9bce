/*
 * Plays a call recording and lets the user cut sections out of it. At load, a packed capture or a
 * .c12 file in a fixed folder is turned into temp.wav when one is present. The result is shown as
 * a waveform in the custom control and played through a hidden media player control. A 200 ms
 * timer on the form thread moves the waveform slider to the player position. During marker
 * playback the same timer stops or jumps at section ends, reading markerDuration as start/end
 * pairs. Trim and save handlers write WAV or MP3 copies, and note handlers keep notes in a
 * database table keyed by the lower-cased file name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Windows.Forms;
using System.Data.OleDb;
using Ionic.Zip;
using NAudio.Wave;
using XCoolForm;
using MediaSlider;
using Andy.UI;
using MyCustomControl;
using VRParserICall;

namespace MC
{
    /// <summary>
    /// The player window. Its title bar and colours come from the XML theme that applytheme loads
    /// through xtl.
    /// </summary>
    public class Form1 : XCoolForm.XCoolForm
    {
        /// <summary>
        /// Shared by every instance because it is static. It is built with a 10 s interval, but
        /// Form1_Load sets 200 ms before the first Start, and each Load adds the tick handler
        /// again.
        /// </summary>
        private static System.Timers.Timer timer = new System.Timers.Timer(10000);

        /// <summary>
        /// Path of the audio being played. It starts as Play.wav, and createWavFile replaces it
        /// with temp.wav in myAppPath when it decodes a source file.
        /// </summary>
        private string fullFileName;

        /// <summary>
        /// Lower-cased last path segment of fullFileName. Every note query and delete filters rows
        /// by this value.
        /// </summary>
        private string fileName;

        /// <summary>
        /// Set to "0" at load and handed to the note dialog together with callID.
        /// </summary>
        private string userID;

        private string callID;

        /// <summary>
        /// Built on the first settings click, reused on later clicks and disposed in
        /// Form1_FormClosed.
        /// </summary>
        private MySettings settings;

        /// <summary>
        /// Called with no arguments right after an entry is extracted as temp.pcap; its bool result
        /// is not read. createWavFile then points fullFileName at temp.wav in myAppPath.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Convert.dll", EntryPoint = "myfunctionforDLL")]
        public static extern bool myfunctionforDLL();

        /// <summary>
        /// True after the markers change, and false after a trim or save and when the last marker
        /// goes. While it is true, a user close asks whether to exit with the trim unsaved.
        /// </summary>
        private bool saved = false;
        /// <summary>
        /// Shared by every database method, each of which opens it before its command and closes it
        /// afterwards.
        /// </summary>
        OleDbConnection connection;

        /// <summary>
        /// Working folder for temp.TSF, temp.pcap, temp.c12 and the decoded temp.wav.
        /// </summary>
        private String myAppPath = @"c:\belreren\vr\Player";

        #region Waveform and Sound Play
        //Waveform Display
        private WaveStream fileWaveStream;
        /// <summary>
        /// Reader over the file being shown. CreateWaveStream disposes the previous one before
        /// opening the next, and AdjustWaveform reads the sample rate from its format.
        /// </summary>
        private WaveFileReader wavwfviewer;

        /// <summary>
        /// Scale read from the waveform control once the stored settings are applied.
        /// AdjustWaveform falls back to it for recordings wide enough to fill the control.
        /// </summary>
        private int defaultPixPerSec;

        /// <summary>
        /// Length of the loaded recording in seconds, kept so the settings handler can refit the
        /// waveform without reopening the file.
        /// </summary>
        double tsec = 0;

        /// <summary>
        /// Start of the section being played, as a whole-second TimeSpan.
        /// </summary>
        TimeSpan lowerLimit;
        /// <summary>
        /// End of the section being played. It is cut to whole seconds so the timer can compare it
        /// for equality with a whole-second position.
        /// </summary>
        TimeSpan upperLimit;
        /// <summary>
        /// Filled from the control's Markers(): even indexes hold section starts, and the odd index
        /// after each holds that section's end.
        /// </summary>
        TimeSpan[] markerDuration;

        /// <summary>
        /// Index in markerDuration of the start of the section played alone; always twice the
        /// control's section index.
        /// </summary>
        int selectedMarker;
        #endregion

        private XmlThemeLoader xtl = new XmlThemeLoader();

        #region File Paths & Variables
        /// <summary>
        /// Set in Form1_Load to the same path as fullFileName.
        /// </summary>
        string originalfile;
        /// <summary>
        /// Path chosen in the last trim or save dialog.
        /// </summary>
        string savedfile;
        /// <summary>
        /// MP3 input is decoded into this WAV. Both the player and any trim of an MP3 read from it
        /// instead of the MP3.
        /// </summary>
        String temp1 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "temp.wav");
        /// <summary>
        /// A trim saved as MP3 is first written here as WAV, then handed to lame for conversion.
        /// </summary>
        String temp2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "trim.wav");
        #endregion

        /// <summary>
        /// Loop flag for a held scroll button. MouseDown sets it and keeps scrolling, and MouseUp
        /// clears it.
        /// </summary>
        private bool scroll = true;

        /// <summary>
        /// True while playback runs, so the next PlayMedia call pauses. False when paused or
        /// stopped, so the next call plays.
        /// </summary>
        private bool paused = false;
        /// <summary>
        /// Shared by the trim and save handlers, each of which sets its own filter, title and
        /// default name before showing it.
        /// </summary>
        SaveFileDialog saveFileDialog1 = new SaveFileDialog();
        /// <summary>
        /// Start index in markerDuration of the section playing during play-all; it steps by 2 to
        /// the next pair.
        /// </summary>
        int nowPlayingMarker = 0;
        /// <summary>
        /// At most one of these is true at a time. The timer only checks section ends while one is
        /// set.
        /// </summary>
        bool playingSingleMarker = false, playingAllMarkers = false;

        /// <summary>
        /// Setting Tooltips for Toolbar buttons and other controls
        /// </summary>
        ToolTip tooltip = new ToolTip();

        bool multiplesave = true;

        /// <summary>
        /// The designer builds the controls. Everything that depends on the file or the stored
        /// settings waits for Form1_Load.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            ApplyCurrentSettings();
            string[] arguments = Environment.GetCommandLineArgs();

            // Default file. createWavFile overwrites fullFileName with temp.wav when it decodes a
            // source, and its result is not checked, so Play.wav is loaded when no source exists.
            fullFileName = @"C:\Belreren\VR\Player\Play.wav";
            createWavFile();
            userID = "0"; 
            callID = "0";

            // Path.Combine returns its second argument when that argument is rooted, so this
            // equals fullFileName.
            originalfile = Path.Combine(Application.StartupPath, fullFileName);

            // Takes the text after the last backslash, so C:\Belreren\VR\Player\Temp.WAV becomes
            // temp.wav. A name with no backslash is only lower-cased.
            if (fullFileName.Contains(@"\"))
            {
                fileName = fullFileName.Substring(fullFileName.LastIndexOf(@"\") + 1);
                fileName = fileName.ToLower();
            }
            else
            {
                fileName = fullFileName;
                fileName = fileName.ToLower();
            }

            // With AutoReset the timer ticks every 200 ms between Start and Stop; PlayMedia and
            // StopMedia start and stop it.
            timer.Interval = 200;
            timer.AutoReset = true;
            // Ticks run on the form's thread, which owns the controls and the player.
            timer.SynchronizingObject = this;
            timer.Elapsed+=new ElapsedEventHandler(timer_Elapsed);
            applytheme();
            xtl.ThemeForm = this;
            // Play, Stop and Trim start disabled. LoadFile enables Play, and PlayMedia enables
            // Stop and Trim.
            ibtnPlay.Enabled = false;
            ibtnStop.Enabled = false;
            ibtnTrim.Enabled = false;

            defaultPixPerSec = customControl11.PixelsPerSecond;
            // With the designer's MinimumSize of 690x299, the height is fixed and the width can
            // vary only by 10 px.
            MaximumSize = new Size(700, 299);
            // Without this, assigning the URL in CreateWaveStream would start playback by itself.
            // Playback is started only through PlayMedia, which also starts the timer.
            MPlayer.settings.autoStart = false;
           
            #region Tool Tips
            tooltip.SetToolTip(btnDelete, "Delete note");
            tooltip.SetToolTip(btnEdit, "Edit note");
            tooltip.SetToolTip(btnSettings, "Settings");
            tooltip.SetToolTip(ibtnEmail, "Save File");
            tooltip.SetToolTip(ibtnPlay, "Play");
            tooltip.SetToolTip(ibtnStop, "Stop");
            tooltip.SetToolTip(ibtnTrim, "Trim File");
            tooltip.SetToolTip(ibtnSpdDecrease, "Decrease Playback Speed");
            tooltip.SetToolTip(ibtnSpdIncrease, "Increase Playback Speed");
            tooltip.SetToolTip(mediaSlider1, "Volume Bar");
            tooltip.SetToolTip(ibtnRight,"Scroll Spectrum Right");
            tooltip.SetToolTip(ibtnLeft,"Scroll Spectrum Left");
            tooltip.ShowAlways = true;    
            #endregion

            // Must come before PlayMedia, which needs the URL set here. paused is still false, so
            // PlayMedia starts playback.
            LoadFile(fullFileName);
            PlayMedia();
        }

        /// <summary>
        /// Makes temp.wav from a source file. A temp.TSF archive is tried first; otherwise temp.c12
        /// is decoded with an external tool. Returns true when the archive was processed, even if
        /// no .pcap entry was found, or when the decoder ran. Returns false when the decoder could
        /// not start or neither source exists. The wait cursor is cleared on every return.
        /// </summary>
        private bool createWavFile()
        {
            UseWaitCursor = true;
            string filepath = @"c:\belreren\vr\Player\temp.TSF";
            try
            {
                // Removes a temp.pcap left from an earlier run before any extraction. A failure is
                // only logged.
                if (File.Exists(Path.Combine(myAppPath, "temp.pcap")))
                    File.Delete(Path.Combine(myAppPath, "temp.pcap"));
            }
            catch (Exception e)
            {
                myAppLogs.WriteLog(e);
            }

            if (File.Exists(@"c:\belreren\vr\Player\temp.TSF"))
            {
                using (ZipFile zip = ZipFile.Read(filepath))
                {
                    foreach (ZipEntry e in zip.ToList())
                    {
                        //This unzips all the files present inside the zipped file irrespective of the file name for which it is called.

                        string filename = e.FileName.ToLower();
                        // Matches any entry whose lower-cased name contains .pcap after its first
                        // character, so a name that starts with .pcap is skipped. Each match is
                        // renamed, extracted into myAppPath and converted in turn.
                        if (filename.IndexOf(".pcap") > 0)
                        {
                            e.FileName = "temp.pcap";
                            e.ExtractWithPassword(myAppPath, "<ZIP_PASSWORD>");
                            myfunctionforDLL();

                            fullFileName = myAppPath + "\\temp.wav";
                        }
                    }
                }

                // Both the archive and the extracted capture are removed once conversion is done.
                // A delete failure is logged and the method still returns true.
                try
                {
                    if (File.Exists(myAppPath + "\\temp.TSF"))
                        File.Delete(myAppPath + "\\temp.TSF");
                    if (File.Exists(Path.Combine(myAppPath, "temp.pcap")))
                        File.Delete(Path.Combine(myAppPath, "temp.pcap"));
                }
                catch (Exception e)
                {
                    myAppLogs.WriteLog(e);
                }

                UseWaitCursor = false;
                return true;
            }
            else
            {
                // Only reached when there is no temp.TSF.
                string c12filepath = @"c:\belreren\vr\Player\temp.c12";

                if (System.IO.File.Exists(c12filepath))
                {
                    ProcessStartInfo procInfoC12Decode = new ProcessStartInfo();

                    procInfoC12Decode.FileName = @"c:\belreren\vr\Player\C12Decode2Wav.exe";
                    // The decoder is told where the .c12 is and to write temp.wav in myAppPath.
                    procInfoC12Decode.Arguments = "/File:" + c12filepath + " /Dest:" + myAppPath + "\\temp.wav";

                    fullFileName = myAppPath + "\\temp.wav";

                    procInfoC12Decode.WindowStyle = ProcessWindowStyle.Hidden;
                    procInfoC12Decode.UseShellExecute = false;

                    try
                    {
                        // Waits for the decoder to exit so temp.wav is complete before LoadFile
                        // opens it. A start failure returns false.
                        using (var exeC12Decode = Process.Start(procInfoC12Decode))
                        {
                            exeC12Decode.WaitForExit();
                        }
                    }
                    catch (Exception)
                    {
                        UseWaitCursor = false;
                        return false;
                    }

                    // The .c12 source is deleted after decoding, whatever the decoder's exit code.
                    if (System.IO.File.Exists(myAppPath + "\\temp.c12"))
                        System.IO.File.Delete(myAppPath + "\\temp.c12");

                    UseWaitCursor = false;
                    return true;


                }
                // Neither source exists, so fullFileName is left as it was.
                UseWaitCursor = false;
                return false;
            }
        }


        private void applytheme()
        {
            this.TitleBar.TitleBarCaption = "Call Recording Player";
            // The theme file is read from the application folder.
            xtl.ApplyTheme(Path.Combine(Application.StartupPath, "BlackTheme.xml"));
        }

        /// <summary>
        /// to Check wavStream is Playing
        /// based on Marker Section
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Lets pending window messages run during each tick, since the tick runs on the form
            // thread.
            Application.DoEvents();
            // Stays 0 if reading the player position throws, so the slider goes to 0 and the
            // section checks below compare against 0 s.
            double d = 0;

            try
            {
                d = (MPlayer.Ctlcontrols.currentPosition) * 1000;

                // For example, position 12.34 s gives d = 12340. At 10 px/s msPerPixel is 100, so
                // the slider goes to pixel 123.
                double msPerPixel = 1000.0 / customControl11.PixelsPerSecond;
                double sliderPos = Math.Round(d / msPerPixel);
                customControl11.SliderPosition = sliderPos;
            }
            catch (Exception)
            {  
            }

            if (playingSingleMarker)
            {
                // (int)d is cast before dividing, so 15200 ms gives 15 s. With upperLimit at
                // 0:00:15, playback stops on the first tick inside second 15.
                TimeSpan timenow = new TimeSpan(0,0,(int)d/1000);
                if (timenow.CompareTo(upperLimit) == 0)
                {
                    StopMedia();
                    playingSingleMarker = false;
                }
            }
            else if (playingAllMarkers)
            {
                TimeSpan timenow = new TimeSpan(0, 0, (int)d / 1000);

                // The limits are read again from markerDuration on every tick, so a marker moved
                // during play-all applies at once. The end is cut to whole seconds to match the
                // position.
                lowerLimit = markerDuration[nowPlayingMarker];
                upperLimit = new TimeSpan(0, 0, (int)markerDuration[nowPlayingMarker + 1].TotalSeconds);

                if (timenow.CompareTo(upperLimit) == 0)
                {
                    // Another pair follows only when this start is below Length - 2. With 6
                    // entries the starts are 0, 2 and 4, and at 4 play-all ends.
                    if (nowPlayingMarker < markerDuration.Length-2)
                    {
                        nowPlayingMarker += 2;

                        lowerLimit = markerDuration[nowPlayingMarker];
                        upperLimit = markerDuration[nowPlayingMarker + 1];

                       
                        // Jumps the player to the next section's start, so the gap between
                        // sections is skipped.
                        MPlayer.Ctlcontrols.currentPosition = lowerLimit.TotalSeconds;
                    }
                    else
                    {
                        StopMedia();
                        playingAllMarkers = false;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the file for the waveform and points the player at it. Returns the new reader. On
        /// any failure it shows the message and exits the application, returning whatever reader is
        /// still held.
        /// </summary>
        public WaveStream CreateWaveStream(string fullFileName)
        {
            try
            {
                //Dispose wavstream if not null
                if (wavwfviewer != null)
                {
                    // The old reader is disposed and the player closed before the new file is
                    // opened and assigned.
                    wavwfviewer.Dispose();
                    MPlayer.close();
                }

                //Create stream
                if (fullFileName.EndsWith("mp3"))
                {
                    Mp3ToWav(fullFileName, temp1);
                    wavwfviewer = new WaveFileReader(temp1);
                    MPlayer.URL = temp1;
                }
                else
                {
                    wavwfviewer = new WaveFileReader(fullFileName);
                    MPlayer.URL = fullFileName;
                }
           
                // The control's time axis takes the recording length, and tsec keeps it in seconds
                // for AdjustWaveform.
                customControl11.TimeDuration = wavwfviewer.TotalTime;
           
                tsec = wavwfviewer.TotalTime.TotalSeconds;
                AdjustWaveform(tsec);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Media Center: Closing Application");
                Application.Exit();
            }

            return wavwfviewer;
        }

        private void AdjustWaveform(double tsec)
        {
            // A recording narrower than the control at the current scale is stretched to fill it.
            // For example, 20 s at 10 px/s is 200 px, which is under 608 px, so the scale becomes
            // 608 / 20 = 30 px/s. Longer recordings go back to the configured default. (int)tsec
            // drops the fraction, so 20.9 s counts as 20, and a recording under a second as one.
            if ((int)tsec * customControl11.PixelsPerSecond < customControl11.Width)
                customControl11.PixelsPerSecond = (int)customControl11.Width / Math.Max((int)tsec, 1); 
            else
                customControl11.PixelsPerSecond = defaultPixPerSec;    

            // Integer division. For example, 8000 Hz at 30 px/s gives 266 samples drawn per pixel.
            customControl11.SamplesPerPixel = wavwfviewer.WaveFormat.SampleRate / customControl11.PixelsPerSecond;
        }

        // On Slider Change.
        void customControl11_SliderPositionChanged(object sender, EventArgs e)
        {
            try
            {
                // nowTime is the control's time at the new slider position; the player seeks there
                // in seconds.
                CustomControl1 cc = (CustomControl1)sender;
                MPlayer.Ctlcontrols.currentPosition = cc.nowTime.TotalSeconds;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Media Center");
            }
        }

        /// <summary>
        /// Decodes an MP3 to PCM and writes it as a WAV at temp1, replacing any file already there.
        /// On failure it shows the message and exits the application.
        /// </summary>
        public static void Mp3ToWav(string mp3File, string temp1)
        {
            try
            {
                using (Mp3FileReader reader = new Mp3FileReader(mp3File))
                {
                    using (WaveStream pcmStream = WaveFormatConversionStream.CreatePcmStream(reader))
                    {
                        WaveFileWriter.CreateWaveFile(temp1, pcmStream);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Media Center: Closing Application");
                Application.Exit();
            }
        }

        /// <summary>
        /// Converts the specified wav to mp3
        /// </summary>
        /// <param name="source">Filename of the wav file</param>
        /// <param name="output">Filename of the generated mp3 file</param>
        /// <param name="waitFlag">Whether or not the conversion should be synchronous</param>
        /// 
        public void WavToMP3(string source, string output, bool waitFlag)
        {
            try
            {
                string arguments = "-b 32 --resample 22.05 -m m \"" + source + "\" \"" + output + "\"";

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Path.Combine(Application.StartupPath, "lame.exe");
                startInfo.Arguments = arguments;
                startInfo.WindowStyle = ProcessWindowStyle.Minimized;
                Process proc = Process.Start(startInfo);

                if (waitFlag)
                {
                    proc.WaitForExit();
                }
                proc.Dispose();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Media Center");
            }
        }

        //Playback Controls ----------------------------------------------------
        private void ibtnPlay_Click(object sender, EventArgs e)
        {
            PlayMedia();
        }

        private void ibtnStop_Click(object sender, EventArgs e)
        {
            StopMedia();
        }

        #region MediaFileOperation
        /// <summary>
        /// Resets the waveform control and player, then loads the file. The returned reader is the
        /// same object as wavwfviewer, and it becomes the control's WaveStream. Errors are shown in
        /// a message box and leave Play disabled.
        /// </summary>
        private void LoadFile(string mediaFile)
        {
            try
            {
                customControl11.Clear(); //Clear the waveview controls
                customControl11.SliderPosition = 0; //Reset the slider position
                if (fileWaveStream != null)
                    fileWaveStream.Dispose(); //Dispose filewavestream
                // An empty status means nothing is loaded, so close is skipped.
                if (MPlayer.status != "")
                    MPlayer.close();
                fileWaveStream = CreateWaveStream(mediaFile);

                //Assign the waveStream read to WaveView Control 
                customControl11.WaveStream = fileWaveStream;
                //Enable the play button
                ibtnPlay.Enabled = true;
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message, "Media Center");
            }
        }

        //To Trim WaveFile
        private void ibtnTrim_Click(object sender, EventArgs e)
        {
            try
            {
                // With no marked sections the click does nothing.
                TimeSpan[] marker = customControl11.Markers();
                if (marker.Length != 0)
                {
                    /// <param name="Filter">sets supported file type overwrite
                    saveFileDialog1.Filter = "Wav File|*.wav|Mp3 File|*.mp3";
                    /// <param name="Title">Title of dlg box
                    saveFileDialog1.Title = "Save Trimmed File";
                    /// <param name="Current Directory">Initial Directory
                    saveFileDialog1.InitialDirectory = Properties.Settings.Default.SaveDir != "" ? Properties.Settings.Default.SaveDir : Application.StartupPath;
                    ///<param name="DefaultFileName">Default filename
                    saveFileDialog1.FileName = "EmailWaveFile";
                    ///<param name="OverwritePrompt"> prompts for overwrting an existing file
                    saveFileDialog1.OverwritePrompt = false;

                    if (saveFileDialog1.ShowDialog() != DialogResult.Cancel)
                    {
                        if (saveFileDialog1.FileName != "")
                        {
                            // FilterIndex 1 is WAV and 2 is MP3, in the order of the filter string
                            // above.
                            switch (saveFileDialog1.FilterIndex)
                            {
                                case 1:
                                    // An MP3 source is trimmed from its decoded WAV copy at temp1,
                                    // not from the MP3 itself.
                                    if (fullFileName.EndsWith("mp3"))
                                        WavFileUtils.TrimWavFile(temp1, saveFileDialog1.FileName, marker);
                                    else
                                        WavFileUtils.TrimWavFile(fullFileName, saveFileDialog1.FileName, marker);
                                    break;
                                case 2:
                                    if (fullFileName.EndsWith("mp3"))
                                        WavFileUtils.TrimWavFile(temp1, temp2, marker);
                                    else
                                        WavFileUtils.TrimWavFile(fullFileName, temp2, marker);
                                    // lame runs without waiting, so the confirmation message can
                                    // appear before the MP3 is fully written.
                                    WavToMP3(temp2, saveFileDialog1.FileName, false); //For saving as Mp3 file
                                    break;
                            }
                            // Clears the unsaved-trim prompt that Form1_FormClosing would show.
                            saved = false;
                            savedfile = saveFileDialog1.FileName;

                            MessageBox.Show("Trim File Saved", "Media Center");
                        }
                    }
                }
            }
            catch (Exception xp)
            {
                MessageBox.Show(xp.Message, "Media Center");
            }
        }

        private void ibtnSpdIncrease_Click(object sender, EventArgs e)
        {
            // Steps by 0.5 while the rate is at most 4, so the highest rate reached is 4.5. For
            // example, 1.0 becomes 1.5.
            if (MPlayer.settings.rate <= 4) MPlayer.settings.rate = MPlayer.settings.rate + 0.5;
        }

        #endregion

        #region WaveFormControl_Paint
        private void btnSettings_Click(object sender, EventArgs e)
        {
            try
            {
                // Built on first use and kept, so the dialog keeps its state between openings.
                if (settings == null)
                    settings = new MySettings();

                if (settings.ShowDialog(this) == DialogResult.OK)
                {
                    // This reloads the saved values; ApplyCurrentSettings then resets the scale,
                    // a changed scale becomes the new default, and the waveform is refitted.
                    Properties.Settings.Default.Reload();
                    ApplyCurrentSettings();

                    if (customControl11.PixelsPerSecond != defaultPixPerSec)
                    {
                        defaultPixPerSec = customControl11.PixelsPerSecond;
                    }
                    AdjustWaveform(tsec);
                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Media Center");
            }
        }

        /// <summary>
        /// Copies the stored settings onto the waveform control, the volume slider and the save
        /// dialog. It runs at load and after the settings dialog is accepted.
        /// </summary>
        private void ApplyCurrentSettings()
        {
            customControl11.PixelsPerSecond = Properties.Settings.Default.PixelsPerSecond;
            customControl11.CuttingWindowSize = Properties.Settings.Default.CuttingWindowSize;
            customControl11.SliderForeColor = Properties.Settings.Default.SliderForeColor;
            customControl11.RulerForeColor = Properties.Settings.Default.RulerForeColor;
            customControl11.WindowForeColor = Properties.Settings.Default.WindowForeColor;
            customControl11.SpectrumForeColor = Properties.Settings.Default.SpectrumForeColor;
            customControl11.AutoScrollTimeLine = Properties.Settings.Default.AutoScroll;
            customControl11.NoteForeColor = Properties.Settings.Default.NoteForeColor;
            // The slider ranges from 0 to 10. Its change handler sets the player volume to ten
            // times the value.
            mediaSlider1.Value = Properties.Settings.Default.Volume;
            saveFileDialog1.InitialDirectory = Properties.Settings.Default.SaveDir;
        }

        #endregion

        private void ibtnSpdDecrease_Click(object sender, EventArgs e)
        {
            // Steps down by 0.5 only while the rate is above 0.5, so the lowest rate reached is
            // 0.5.
            if (MPlayer.settings.rate > 0.5) MPlayer.settings.rate = MPlayer.settings.rate - 0.5;
        }

        /// <summary>
        /// Saves a copy of the file being played under the chosen name.
        /// </summary>
        private void ibtnEmail_Click(object sender, EventArgs e)
        {
            /// <param name="Filter">sets supported file type overwrite
            saveFileDialog1.Filter = "Wav File|*.wav";
            /// <param name="Title">Title of dlg box
            saveFileDialog1.Title = "Save File";
            /// <param name="Current Directory">Initial Directory
            saveFileDialog1.InitialDirectory = Properties.Settings.Default.SaveDir != "" ? Properties.Settings.Default.SaveDir : Application.StartupPath;
            ///<param name="DefaultFileName">Default filename
            saveFileDialog1.FileName = "RecordingFile";
            ///<param name="OverwritePrompt"> prompts for overwrting an existing file
            saveFileDialog1.OverwritePrompt = false;

            if (saveFileDialog1.ShowDialog() != DialogResult.Cancel)
            {
                if (saveFileDialog1.FileName != "")
                {
                    // Overwrite is true, so an existing target is replaced. The copy is byte for
                    // byte, with no conversion.
                    File.Copy(fullFileName, saveFileDialog1.FileName, true);
                    saved = false;
                    savedfile = saveFileDialog1.FileName;
                    MessageBox.Show("File Saved", "Media Center");
                }
            }
        }

        //--------------------------------------------------------
        //Close event handler which includes disposing of controls 
        //and removing temporary files
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            
            try
            {
                if (customControl11.notesPos.Count > 0)//if there is notes
                {
                    for (int i = 0; i <= customControl11.notesPos.Count - 1; i++)
                    {
                    }
                }

                // Releases the player and stops the shared static timer so no tick runs against
                // the closed form.
                MPlayer.Ctlcontrols.stop();
                MPlayer.close();
                timer.Stop();
                if (settings != null)
                    settings.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Media Center");
            }
        }


        private void Form1_XCoolFormHolderButtonClick(XCoolForm.XCoolForm.XCoolFormHolderButtonClickArgs e)
        {
            // BeginInvoke queues Close to run after this event handler returns.
            BeginInvoke(new MethodInvoker(() => { Close(); }));
        }


        private void customControl11_MarkerStateChanged(object sender, EventArgs e)
        {
            // Marks the trim as unsaved and enables Trim now that sections exist.
            saved = true;
            ibtnTrim.Enabled = true;

            // During marker playback, the markers are re-read and the end of the selected section
            // recomputed, so moving its end marker moves where playback stops. If removals leave no
            // section at the selected index, its old end stays; if none at the one playing all,
            // play-all ends and playback goes on, as when every section is removed.
            if (playingSingleMarker || playingAllMarkers)
            {
                markerDuration = customControl11.Markers();
                if (selectedMarker + 1 < markerDuration.Length)
                    upperLimit = new TimeSpan(0, 0, (int)markerDuration[selectedMarker + 1].TotalSeconds);
                if (nowPlayingMarker + 1 >= markerDuration.Length)
                    playingAllMarkers = false;
            }

        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close started by the user can be cancelled here. Closes for any other reason
            // skip the prompt.
            if(e.CloseReason.ToString()=="UserClosing")
            {
                string mymessage="Trim File not Saved. Do you really want to Exit?";
                string mycaption = "Media Center: Save Dialog Box";
                if (saved)
                {
                    DialogResult result = MessageBox.Show(mymessage, mycaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == System.Windows.Forms.DialogResult.Yes) 
                        e.Cancel = false;
                    else
                        e.Cancel = true;
                }
            }

            // Save the ending state of all settings and close
            MC.Properties.Settings.Default.Volume = mediaSlider1.Value;
            // The volume is saved and the temporary files deleted whether or not the close was
            // cancelled above.
            MC.Properties.Settings.Default.Save ();
            try
            {
                if (File.Exists(Path.Combine(myAppPath, "temp.pcap")))
                    File.Delete(Path.Combine(myAppPath, "temp.pcap"));
                if (File.Exists(myAppPath + "\\temp.TSF"))
                    File.Delete(myAppPath + "\\temp.TSF");
            
            }
            catch (Exception ex)
            {
                myAppLogs.WriteLog(ex);
            }
        }
        #region Database code

        /// <summary>
        /// Builds an OLE DB connection string that uses Windows authentication. The same string is
        /// handed to the note dialog.
        /// </summary>
        private string GetConnectionString()
        {
            string con = @"Provider=SQLNCLI10;Server=dbhost.example\belrerensql;Database=belreren; Trusted_Connection=yes;";
            return con;
        }


        /// <summary>
        /// Fills the notes list with each note for fileName, joined to its category by category_id.
        /// </summary>
        private void LoadList()
        {
            try 
            {
                OleDbCommand com = new OleDbCommand
                    ("SELECT tblvrnotes.note_id, tblvrnotes.note, tbl_notes_category.description," +
                    " tblvrnotes.note_date, tblvrnotes.user_id, tblvrnotes.note_position FROM tblvrnotes, tbl_notes_category" +
                     " WHERE tblvrnotes.category_id = tbl_notes_category.category_id AND tblvrnotes.filename=?;", connection);
                // OleDb binds ? parameters by position, so the order of AddWithValue calls must
                // match the order of the ? marks.
                com.Parameters.AddWithValue("@filename", fileName);
                connection.Open();
                OleDbDataReader rdr = com.ExecuteReader();
                lstNotes.Items.Clear();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        ListViewItem lv = new ListViewItem();
                        // The tag holds note id and position in seconds joined by an underscore,
                        // for example 17_42. Edit and delete split it at the first underscore.
                        lv.Tag = rdr["note_id"].ToString()+"_"+rdr["note_position"].ToString();
                        DateTime dt = DateTime.Parse(rdr["note_date"].ToString());
                        // Shows the note date in the general short date and time format of the
                        // current culture.
                        lv.Text = dt.ToString("g");
                        lv.SubItems.Add(rdr["description"].ToString());
                        lv.SubItems.Add(rdr["note"].ToString());

                        lstNotes.Items.Add(lv);
                    }
                }
                connection.Close();    
            }
            catch (Exception e) 
            {
                MessageBox.Show(e.Message, "Media Center: Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /* Next Code is to show the markers*/

        private void MarkNotes()
        {
            try 
            {
                OleDbCommand com = new OleDbCommand
                    ("SELECT tblvrnotes.note_position, tblvrnotes.note_num, tblvrnotes.note_caption" +
                        " FROM tblvrnotes WHERE tblvrnotes.filename=?;", connection);
                com.Parameters.AddWithValue("@filename", fileName);
                connection.Open();
                OleDbDataReader rdr = com.ExecuteReader();
                if (rdr.HasRows)
                {
                    ArrayList z1 = new ArrayList();
                    ArrayList z2 = new ArrayList();
                    ArrayList z3 = new ArrayList();
                    ArrayList z4 = new ArrayList();
                    ArrayList z5 = new ArrayList(); //this arraylist added to hold the pos per sec

                    while (rdr.Read())
                    {
                        //checks if the note position already exist
                        if (!z1.Contains(int.Parse(rdr["note_position"].ToString()) * customControl11.PixelsPerSecond))
                        {
                            z1.Add(int.Parse(rdr["note_position"].ToString()) * customControl11.PixelsPerSecond);
                            z2.Add(int.Parse(rdr["note_num"].ToString()));
                            z3.Add(rdr["note_caption"].ToString());
                            z4.Add(Properties.Settings.Default.NoteForeColor);
                            z5.Add(int.Parse(rdr["note_position"].ToString()));
                        }
                    }

                    // The control's lists are replaced only when at least one row was read. With
                    // no rows, its existing markers stay.
                    customControl11.notesPos = z1;
                    customControl11.notesNo = z2;
                    customControl11.notesCaption = z3;
                    customControl11.notesColors = z4;
                    customControl11.notesPosBySec = z5;
                }
                connection.Close();
            }
            catch (Exception ex) 
            {
                MessageBox.Show(ex.Message, "Media Center: Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /*Next Code is to Edit and Delete Marker DblClick "edit" or "x" button*/
        private void btnEdit_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the note dialog in update mode once for each selected row.
                foreach (ListViewItem items in lstNotes.SelectedItems)
                {
                    InsertUpdateNotes ss = new InsertUpdateNotes();
                    ss.callID = callID;
                    ss.userID = userID;
                    ss.fileName = fileName;
                    ss.notesPos = customControl11.notesPos;
                    ss.notesNo = customControl11.notesNo;
                    ss.noteCaption = customControl11.notesCaption;
                    ss.pixelPerSec = customControl11.PixelsPerSecond;
                    ss.connectionString = GetConnectionString();
                    ss.update = true;

                    ///listview Items note_id
                    String str = items.Tag.ToString();
                    // The id is the text before the first underscore of the tag.
                    ss.note_id = int.Parse(str.Substring(0, str.IndexOf("_")));
                    ss.category = items.SubItems[1].Text;
                    ss.txtNote.Text = items.Text;

                    ss.btnOk.Text = "&Update";
                    ///listview note_position
                    str = items.Tag.ToString();
                    // Converts the stored seconds to pixels at the current scale, the same way
                    // MarkNotes builds notesPos, so IndexOf can find the marker.
                    int n_position = int.Parse(str.Substring(str.IndexOf("_") + 1)) * customControl11.PixelsPerSecond;
                    if (ss.ShowDialog() == DialogResult.OK)
                    {
                        // If no marker sits at that pixel, IndexOf gives -1. The indexer then
                        // throws, and the catch shows the error.
                        customControl11.notesCaption[customControl11.notesPos.IndexOf(n_position)] = ss.noteLabel;
                        LoadList();
                    }
                    
                }
            }
            catch (Exception ex) 
            {
                MessageBox.Show(ex.Message, "Media Center");
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                OleDbCommand com;
                string temp = "";
                int n_position;
                foreach (ListViewItem items in lstNotes.SelectedItems)
                {
                    temp = items.Tag.ToString();
                    // Pixel position of the marker, worked out as in btnEdit_Click, so RemoveNote
                    // can find it.
                    n_position = int.Parse(temp.Substring(temp.IndexOf("_") + 1)) * customControl11.PixelsPerSecond;
                    //ListVIewItem: note_id
                    com = new OleDbCommand("DELETE FROM tblvrnotes WHERE note_id=?"
                        , connection);
                    // Deletes the database row by the id part of the tag.
                    com.Parameters.AddWithValue("@note_id", temp.Substring(0, temp.IndexOf("_")));
                    connection.Open();
                    com.ExecuteNonQuery();
                    connection.Close();

                    customControl11.RemoveNote(n_position); //set cusotCont to redraw

                    LoadList();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Media Center");
            }
        }

        /// <summary>
        /// When the last section is removed, the unsaved flag is cleared and both marker playback
        /// modes end. Playback itself goes on.
        /// </summary>
        private void customControl11_NoMarkers(object sender, EventArgs e)
        {
            saved = false;

            if (playingSingleMarker || playingAllMarkers)
            {
                playingSingleMarker = false;
                playingAllMarkers = false;
            }
        }



        //When remove Mark then remove it from Database
        private void customControl11_NoteRemoved(object sender, EventArgs e)
        {
            OleDbCommand com = new OleDbCommand();
            com.Connection = connection;

            try
            {
                if (!customControl11.clearAllNotes && !customControl11.menuClearAll) //menuClearAll is  a property of custlControl is used to remove all Mark
                    //clearAllNotes is a property of custom control when flag is true then remove all Marker from UI
                    //else remove a selected Marker (id=customControl11.removedNote) 
                {
                    // Single removal deletes only the row for the removed marker's number in this
                    // file.
                    com.CommandText = "DELETE FROM tblvrnotes WHERE note_num=? AND filename=?";
                    com.Parameters.AddWithValue("@note_num", customControl11.removedNote);
                    com.Parameters.AddWithValue("@filename", fileName);
                }
                else
                {
                    // A clear-all deletes every note row for this file.
                    com.CommandText = "DELETE FROM tblvrnotes WHERE filename=?";
                    com.Parameters.AddWithValue("@filename", fileName);
                }

                connection.Open();
                com.ExecuteNonQuery();
                connection.Close();
                // Both control flags are reset after the delete, so the next removal is treated as
                // a single one.
                customControl11.clearAllNotes = false;
                customControl11.menuClearAll = false;
                LoadList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Media Center: Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Play handling 

        private void MPlayer_PlayStateChange(object sender, AxWMPLib._WMPOCXEvents_PlayStateChangeEvent e)
        {
            // Only the stopped state is handled. Other states leave the timer and buttons as they
            // are.
            int nState = e.newState;
            switch (nState)
            {
                case (int)WMPLib.WMPPlayState.wmppsStopped:
                    // Playback has ended, so the timer stops, the position and slider return to 0,
                    // and the play images come back.
                    timer.Stop();
                    MPlayer.Ctlcontrols.stop();
                    paused = false;
                    MPlayer.Ctlcontrols.currentPosition = 0;
                    customControl11.SliderPosition = 0;
                    ibtnStop.Enabled = false;
                    ibtnPlay.DisabledImage = Properties.Resources.play_disable;
                    ibtnPlay.NormalImage = Properties.Resources.play_normal;
                    ibtnPlay.HoverImage = Properties.Resources.play_hover;
                    ibtnPlay.PushedImage = Properties.Resources.play_pressed;
                    break;
                default:
                    break;
            }
        }

        private void customControl11_PlayMarker(object sender, EventArgs e)
        {
            // Sections are stored as start/end pairs, so section 2 starts at index 4 and ends at
            // index 5.
            selectedMarker = customControl11.index*2;
            markerDuration = customControl11.Markers();

            if (customControl11.playAll)
            {
                // Play-all starts at the first section. The timer reads each section's limits on
                // every tick.
                MPlayer.Ctlcontrols.currentPosition = markerDuration[0].TotalSeconds;
                playingAllMarkers = true;
                nowPlayingMarker = 0;
                // The flag is cleared so the next PlayMarker plays a single section unless the
                // control sets it again.
                customControl11.playAll = false;
            }
            else
            {
                MPlayer.Ctlcontrols.currentPosition = markerDuration[selectedMarker].TotalSeconds;
                // Both limits are cut to whole seconds, matching the whole-second position the
                // timer compares.
                lowerLimit = new TimeSpan(0, 0, (int)markerDuration[selectedMarker].TotalSeconds);
                upperLimit = new TimeSpan(0, 0, (int)markerDuration[selectedMarker + 1].TotalSeconds);
                playingSingleMarker = true;
            }
            // Forces PlayMedia to start playback, even if playback was already running.
            paused = false;
            PlayMedia();
        }

        /// <summary>
        /// Toggles between playing and paused according to paused. The timer runs only while
        /// playing, and the button images and tooltip follow the state.
        /// </summary>
        private void PlayMedia()
        {
            try
            {
                if (!paused)
                {
                    MPlayer.Ctlcontrols.play();
                    timer.Start();
                    ibtnStop.Enabled = true;
                    ibtnTrim.Enabled = true;
                    paused = true;
                    tooltip.SetToolTip(ibtnPlay, "Pause");
                    ibtnPlay.DisabledImage = Properties.Resources.pause_disable;
                    ibtnPlay.NormalImage = Properties.Resources.pause_normal;
                    ibtnPlay.HoverImage = Properties.Resources.pause_hover;
                    ibtnPlay.PushedImage = Properties.Resources.pause_pressed;
                }
                else
                {

                    MPlayer.Ctlcontrols.pause();
                    timer.Stop();
                    paused = false;
                    tooltip.SetToolTip(ibtnPlay, "Play");
                    ibtnPlay.DisabledImage = Properties.Resources.play_disable;
                    ibtnPlay.NormalImage = Properties.Resources.play_normal;
                    ibtnPlay.HoverImage = Properties.Resources.play_hover;
                    ibtnPlay.PushedImage = Properties.Resources.play_pressed;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Media Center");
            }
        }

        /// <summary>
        /// Ends playback and resets the position and slider to 0. It also clears both marker modes
        /// so no later tick acts on section limits.
        /// </summary>
        private void StopMedia()
        {
            try
            {
                timer.Stop();
                MPlayer.Ctlcontrols.stop();
                MPlayer.close();
                customControl11.SliderPosition = 0;
                MPlayer.Ctlcontrols.currentPosition = 0;
                paused = false;
                playingSingleMarker = false;
                playingAllMarkers = false;
                tooltip.SetToolTip(ibtnPlay, "Play");
                ibtnPlay.DisabledImage = Properties.Resources.play_disable;
                    ibtnPlay.NormalImage = Properties.Resources.play_normal;
                    ibtnPlay.HoverImage = Properties.Resources.play_hover;
                    ibtnPlay.PushedImage = Properties.Resources.play_pressed;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Media Center");
            }
        }

        #endregion

        #region Marker label code

        // Handle changed note label
        private void customControl11_NoteLabelChanged(object sender, EventArgs e)
        {
            try
            {
                // The note number comes from the control. The caption is found by the pixel of the
                // cursor position after AdjustPosition.
                int noteId = customControl11.selectedNote;
                int noteIndex = customControl11.notesPos.IndexOf(customControl11.AdjustPosition(customControl11.cursor.X));
                OleDbCommand com = new OleDbCommand("SELECT note_id FROM tblvrnotes WHERE note_num=? AND filename=?", connection);
                com.Parameters.AddWithValue("@note_num", noteId);
                com.Parameters.AddWithValue("@filename", fileName);
                connection.Open();
                OleDbDataReader rdr = com.ExecuteReader();
                if (rdr.HasRows)
                {
                    // The reader is closed before the update so the same connection can run the
                    // next command.
                    rdr.Close();
                    String text = customControl11.notesCaption[noteIndex].ToString();
                    OleDbCommand com2 = new OleDbCommand("UPDATE tblvrnotes SET note_caption=? WHERE note_num=? AND filename=?;", connection);
                    com2.Parameters.AddWithValue("@note_caption", text);
                    com2.Parameters.AddWithValue("@note_num", noteId);
                    com2.Parameters.AddWithValue("@filename", fileName);
                    
                    com2.ExecuteNonQuery();
                }
                connection.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Media Center");
            }
        }

        void customControl11_NoteAdded(object sender, EventArgs e)
        {
            try
            {
                // Shows the note dialog for a marker just added at the cursor.
                InsertUpdateNotes frm = new InsertUpdateNotes();
                frm.callID = callID;
                frm.userID = userID;
                frm.fileName = fileName;
                frm.notesPos = customControl11.notesPos;
                frm.notesNo = customControl11.notesNo;
                frm.noteCaption = customControl11.notesCaption;
                frm.pixelPerSec = customControl11.PixelsPerSecond; //it helps to adjust the MarkerPos by means of time
                frm.connectionString = GetConnectionString();
                // The marker's pixel is taken before the dialog opens. It is used to set the
                // caption on OK and to remove the marker on cancel.
                int tnp = customControl11.AdjustPosition(customControl11.cursor.X);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    customControl11.notesCaption[customControl11.notesPos.IndexOf(tnp)] = frm.noteLabel;
                    LoadList();
                }
                else customControl11.RemoveNote(tnp);//if cancel button pressed then remove the added marker
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Media Center");
            }
        }

        #endregion


        private void mediaSlider1_ValueChanged(object sender, EventArgs e)
        {
            // Maps the 0–10 slider to a player volume from 0 to 100, so 7 gives 70.
            MPlayer.settings.volume = mediaSlider1.Value*10;
        }

        private void ibtnRight_Click(object sender, EventArgs e)
        {
            // AutoScrollPosition reads back as a negative offset, so Math.Abs turns it positive
            // before adding one second of pixels. For example, -300 at 10 px/s becomes 310.
            customControl11.AutoScrollPosition = new Point(Math.Abs(customControl11.AutoScrollPosition.X) + customControl11.PixelsPerSecond, 0);
        }

        private void ibtnLeft_Click(object sender, EventArgs e)
        {
            // Same as the right button, but moves one second back.
            customControl11.AutoScrollPosition = new Point(Math.Abs(customControl11.AutoScrollPosition.X) - customControl11.PixelsPerSecond, 0);
        }

        private void ibtnRight_MouseDown(object sender, MouseEventArgs e)
        {
            scroll = true;
            // DoEvents lets the MouseUp message run and clear scroll. Until then the view keeps
            // scrolling.
            while (scroll)
            {
                Application.DoEvents();
                customControl11.AutoScrollPosition = new Point(Math.Abs(customControl11.AutoScrollPosition.X) + customControl11.PixelsPerSecond, 0);
            }
        }

        private void ibtnRight_MouseUp(object sender, MouseEventArgs e)
        {
            scroll = false;
        }

        private void ibtnLeft_MouseDown(object sender, MouseEventArgs e)
        {
            // The left button's MouseUp is wired to ibtnRight_MouseUp, which clears the same
            // scroll flag.
            scroll = true;
            while (scroll)
            {
                Application.DoEvents();
                customControl11.AutoScrollPosition = new Point(Math.Abs(customControl11.AutoScrollPosition.X) - customControl11.PixelsPerSecond, 0);
            }
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates, places and wires the controls. The notes list, its label and the edit, delete
        /// and settings buttons start hidden. Of the waveform control's events, only slider,
        /// marker-state, play-marker and no-marker are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.lstNotes = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.label2 = new System.Windows.Forms.Label();
            this.mediaSlider1 = new MediaSlider.MediaSlider();
            this.customControl11 = new MyCustomControl.CustomControl1();
            this.MPlayer = new AxWMPLib.AxWindowsMediaPlayer();
            this.ibtnLeft = new Andy.UI.ImageButton();
            this.ibtnRight = new Andy.UI.ImageButton();
            this.btnDelete = new Andy.UI.ImageButton();
            this.btnEdit = new Andy.UI.ImageButton();
            this.btnSettings = new Andy.UI.ImageButton();
            this.ibtnSpdIncrease = new Andy.UI.ImageButton();
            this.ibtnSpdDecrease = new Andy.UI.ImageButton();
            this.ibtnEmail = new Andy.UI.ImageButton();
            this.ibtnTrim = new Andy.UI.ImageButton();
            this.ibtnStop = new Andy.UI.ImageButton();
            this.ibtnPlay = new Andy.UI.ImageButton();
            ((System.ComponentModel.ISupportInitialize)(this.MPlayer)).BeginInit();
            this.SuspendLayout();
            // 
            // lstNotes
            // 
            this.lstNotes.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.lstNotes.BackColor = System.Drawing.Color.Black;
            this.lstNotes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.lstNotes.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstNotes.ForeColor = System.Drawing.SystemColors.Window;
            this.lstNotes.FullRowSelect = true;
            this.lstNotes.GridLines = true;
            this.lstNotes.HideSelection = false;
            this.lstNotes.Location = new System.Drawing.Point(526, 260);
            this.lstNotes.Name = "lstNotes";
            this.lstNotes.ShowItemToolTips = true;
            this.lstNotes.Size = new System.Drawing.Size(135, 36);
            this.lstNotes.TabIndex = 15;
            this.lstNotes.UseCompatibleStateImageBehavior = false;
            this.lstNotes.View = System.Windows.Forms.View.Details;
            this.lstNotes.Visible = false;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "DateTime";
            this.columnHeader1.Width = 117;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Category";
            this.columnHeader2.Width = 80;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Note";
            this.columnHeader3.Width = 113;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Black;
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(503, 247);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(74, 13);
            this.label2.TabIndex = 18;
            this.label2.Text = "Notes Section";
            this.label2.Visible = false;
            // 
            // mediaSlider1
            // 
            this.mediaSlider1.Animated = false;
            this.mediaSlider1.AnimationSize = 0.2F;
            this.mediaSlider1.AnimationSpeed = MediaSlider.MediaSlider.AnimateSpeed.Slow;
            this.mediaSlider1.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.mediaSlider1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.mediaSlider1.BackColor = System.Drawing.Color.Black;
            this.mediaSlider1.BackGroundImage = null;
            this.mediaSlider1.ButtonAccentColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.mediaSlider1.ButtonBorderColor = System.Drawing.Color.Black;
            this.mediaSlider1.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.mediaSlider1.ButtonCornerRadius = ((uint)(6u));
            this.mediaSlider1.ButtonSize = new System.Drawing.Size(20, 10);
            this.mediaSlider1.ButtonStyle = MediaSlider.MediaSlider.ButtonType.RoundedRectInline;
            this.mediaSlider1.ContextMenuStrip = null;
            this.mediaSlider1.LargeChange = 2;
            this.mediaSlider1.Location = new System.Drawing.Point(407, 219);
            this.mediaSlider1.Margin = new System.Windows.Forms.Padding(0);
            this.mediaSlider1.Maximum = 10;
            this.mediaSlider1.Minimum = 0;
            this.mediaSlider1.Name = "mediaSlider1";
            this.mediaSlider1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.mediaSlider1.ShowButtonOnHover = false;
            this.mediaSlider1.Size = new System.Drawing.Size(93, 45);
            this.mediaSlider1.SliderFlyOut = MediaSlider.MediaSlider.FlyOutStyle.None;
            this.mediaSlider1.SmallChange = 1;
            this.mediaSlider1.SmoothScrolling = true;
            this.mediaSlider1.TabIndex = 31;
            this.mediaSlider1.TickColor = System.Drawing.Color.DarkGray;
            this.mediaSlider1.TickStyle = System.Windows.Forms.TickStyle.None;
            this.mediaSlider1.TickType = MediaSlider.MediaSlider.TickMode.Standard;
            this.mediaSlider1.TrackBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.mediaSlider1.TrackDepth = 4;
            this.mediaSlider1.TrackFillColor = System.Drawing.Color.Transparent;
            this.mediaSlider1.TrackProgressColor = System.Drawing.Color.RoyalBlue;
            this.mediaSlider1.TrackShadow = true;
            this.mediaSlider1.TrackShadowColor = System.Drawing.Color.DarkGray;
            this.mediaSlider1.TrackStyle = MediaSlider.MediaSlider.TrackType.Value;
            this.mediaSlider1.Value = 0;
            this.mediaSlider1.ValueChanged += new MediaSlider.MediaSlider.ValueChangedDelegate(this.mediaSlider1_ValueChanged);
            // 
            // customControl11
            // 
            this.customControl11.AutoScroll = true;
            this.customControl11.AutoScrollTimeLine = false;
            this.customControl11.BackColor = System.Drawing.Color.Transparent;
            this.customControl11.CuttingWindowSize = 5;
            this.customControl11.Location = new System.Drawing.Point(41, 41);
            this.customControl11.Name = "customControl11";
            this.customControl11.NoteForeColor = System.Drawing.Color.White;
            this.customControl11.PixelsPerSecond = 10;
            this.customControl11.RulerForeColor = System.Drawing.Color.WhiteSmoke;
            this.customControl11.SamplesPerPixel = 128;
            this.customControl11.Size = new System.Drawing.Size(608, 171);
            this.customControl11.SliderForeColor = System.Drawing.Color.Red;
            this.customControl11.SliderPosition = 0D;
            this.customControl11.SpectrumForeColor = System.Drawing.Color.Green;
            this.customControl11.StartPosition = ((long)(0));
            this.customControl11.TabIndex = 7;
            this.customControl11.Text = "customControl11";
            this.customControl11.TimeDuration = System.TimeSpan.Parse("00:01:00");
            this.customControl11.WaveStream = null;
            this.customControl11.WindowForeColor = System.Drawing.Color.Orange;
            this.customControl11.SliderPositionChanged += new System.EventHandler(this.customControl11_SliderPositionChanged);
            this.customControl11.MarkerStateChanged += new System.EventHandler(this.customControl11_MarkerStateChanged);
            this.customControl11.PlayMarker += new System.EventHandler(this.customControl11_PlayMarker);
            this.customControl11.NoMarkers += new System.EventHandler(this.customControl11_NoMarkers);
            // 
            // MPlayer
            // 
            this.MPlayer.Enabled = true;
            this.MPlayer.Location = new System.Drawing.Point(155, 99);
            this.MPlayer.Name = "MPlayer";
            this.MPlayer.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("MPlayer.OcxState")));
            this.MPlayer.Size = new System.Drawing.Size(0, 0);
            this.MPlayer.TabIndex = 24;
            this.MPlayer.Visible = false;
            this.MPlayer.PlayStateChange += new AxWMPLib._WMPOCXEvents_PlayStateChangeEventHandler(this.MPlayer_PlayStateChange);
            // 
            // ibtnLeft
            // 
            this.ibtnLeft.BackColor = System.Drawing.Color.Transparent;
            this.ibtnLeft.DisabledImage = global::MC.Properties.Resources.MoveLeft_disable;
            this.ibtnLeft.HoverImage = global::MC.Properties.Resources.MoveLeft_hover;
            this.ibtnLeft.Location = new System.Drawing.Point(11, 118);
            this.ibtnLeft.Name = "ibtnLeft";
            this.ibtnLeft.NormalImage = global::MC.Properties.Resources.MoveLeft_normal;
            this.ibtnLeft.PushedImage = global::MC.Properties.Resources.MoveLeft_pressed;
            this.ibtnLeft.Size = new System.Drawing.Size(24, 24);
            this.ibtnLeft.TabIndex = 33;
            this.ibtnLeft.Text = "imageButton4";
            this.ibtnLeft.Click += new System.EventHandler(this.ibtnLeft_Click);
            this.ibtnLeft.DoubleClick += new System.EventHandler(this.ibtnLeft_Click);
            this.ibtnLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ibtnLeft_MouseDown);
            this.ibtnLeft.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ibtnRight_MouseUp);
            // 
            // ibtnRight
            // 
            this.ibtnRight.BackColor = System.Drawing.Color.Transparent;
            this.ibtnRight.DisabledImage = global::MC.Properties.Resources.MoveRight_disable;
            this.ibtnRight.HoverImage = global::MC.Properties.Resources.MoveRight_hover;
            this.ibtnRight.Location = new System.Drawing.Point(655, 118);
            this.ibtnRight.Name = "ibtnRight";
            this.ibtnRight.NormalImage = global::MC.Properties.Resources.MoveRight_normal;
            this.ibtnRight.PushedImage = global::MC.Properties.Resources.MoveRight_pressed;
            this.ibtnRight.Size = new System.Drawing.Size(24, 24);
            this.ibtnRight.TabIndex = 32;
            this.ibtnRight.Text = "imageButton4";
            this.ibtnRight.Click += new System.EventHandler(this.ibtnRight_Click);
            this.ibtnRight.DoubleClick += new System.EventHandler(this.ibtnRight_Click);
            this.ibtnRight.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ibtnRight_MouseDown);
            this.ibtnRight.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ibtnRight_MouseUp);
            // 
            // btnDelete
            // 
            this.btnDelete.BackColor = System.Drawing.Color.Transparent;
            this.btnDelete.DisabledImage = global::MC.Properties.Resources.Delete_disable;
            this.btnDelete.HoverImage = ((System.Drawing.Image)(resources.GetObject("btnDelete.HoverImage")));
            this.btnDelete.Location = new System.Drawing.Point(583, 247);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.NormalImage = global::MC.Properties.Resources.Delete_normal;
            this.btnDelete.PushedImage = global::MC.Properties.Resources.Delete_pressed;
            this.btnDelete.Size = new System.Drawing.Size(36, 36);
            this.btnDelete.TabIndex = 30;
            this.btnDelete.Text = "imageButton4";
            this.btnDelete.Visible = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.BackColor = System.Drawing.Color.Transparent;
            this.btnEdit.DisabledImage = global::MC.Properties.Resources.Edit_disable;
            this.btnEdit.HoverImage = ((System.Drawing.Image)(resources.GetObject("btnEdit.HoverImage")));
            this.btnEdit.Location = new System.Drawing.Point(655, 218);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.NormalImage = global::MC.Properties.Resources.Edit_normal;
            this.btnEdit.PushedImage = global::MC.Properties.Resources.Edit_pressed;
            this.btnEdit.Size = new System.Drawing.Size(36, 36);
            this.btnEdit.TabIndex = 29;
            this.btnEdit.Text = "imageButton4";
            this.btnEdit.Visible = false;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnSettings
            // 
            this.btnSettings.BackColor = System.Drawing.Color.Transparent;
            this.btnSettings.DisabledImage = global::MC.Properties.Resources.Settings_disable;
            this.btnSettings.HoverImage = ((System.Drawing.Image)(resources.GetObject("btnSettings.HoverImage")));
            this.btnSettings.Location = new System.Drawing.Point(625, 247);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.NormalImage = global::MC.Properties.Resources.Settiings_normal;
            this.btnSettings.PushedImage = global::MC.Properties.Resources.Settings_pressed;
            this.btnSettings.Size = new System.Drawing.Size(36, 36);
            this.btnSettings.TabIndex = 28;
            this.btnSettings.Text = "imageButton4";
            this.btnSettings.Visible = false;
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // ibtnSpdIncrease
            // 
            this.ibtnSpdIncrease.BackColor = System.Drawing.Color.Transparent;
            this.ibtnSpdIncrease.DisabledImage = global::MC.Properties.Resources.Increase_disable;
            this.ibtnSpdIncrease.HoverImage = ((System.Drawing.Image)(resources.GetObject("ibtnSpdIncrease.HoverImage")));
            this.ibtnSpdIncrease.Location = new System.Drawing.Point(363, 224);
            this.ibtnSpdIncrease.Name = "ibtnSpdIncrease";
            this.ibtnSpdIncrease.NormalImage = global::MC.Properties.Resources.Increase_normal;
            this.ibtnSpdIncrease.PushedImage = global::MC.Properties.Resources.Increase_pressed;
            this.ibtnSpdIncrease.Size = new System.Drawing.Size(36, 36);
            this.ibtnSpdIncrease.TabIndex = 22;
            this.ibtnSpdIncrease.Text = "imageButton4";
            this.ibtnSpdIncrease.Click += new System.EventHandler(this.ibtnSpdIncrease_Click);
            // 
            // ibtnSpdDecrease
            // 
            this.ibtnSpdDecrease.BackColor = System.Drawing.Color.Transparent;
            this.ibtnSpdDecrease.DisabledImage = global::MC.Properties.Resources.Decrease_disable;
            this.ibtnSpdDecrease.HoverImage = ((System.Drawing.Image)(resources.GetObject("ibtnSpdDecrease.HoverImage")));
            this.ibtnSpdDecrease.Location = new System.Drawing.Point(312, 224);
            this.ibtnSpdDecrease.Name = "ibtnSpdDecrease";
            this.ibtnSpdDecrease.NormalImage = global::MC.Properties.Resources.Decrease_normal;
            this.ibtnSpdDecrease.PushedImage = global::MC.Properties.Resources.Decrease_pressed;
            this.ibtnSpdDecrease.Size = new System.Drawing.Size(36, 36);
            this.ibtnSpdDecrease.TabIndex = 21;
            this.ibtnSpdDecrease.Text = "imageButton4";
            this.ibtnSpdDecrease.Click += new System.EventHandler(this.ibtnSpdDecrease_Click);
            // 
            // ibtnEmail
            // 
            this.ibtnEmail.BackColor = System.Drawing.Color.Transparent;
            this.ibtnEmail.DisabledImage = global::MC.Properties.Resources.Save_2;
            this.ibtnEmail.HoverImage = global::MC.Properties.Resources.Save_1;
            this.ibtnEmail.Location = new System.Drawing.Point(218, 224);
            this.ibtnEmail.Name = "ibtnEmail";
            this.ibtnEmail.NormalImage = global::MC.Properties.Resources.Save_2;
            this.ibtnEmail.PushedImage = global::MC.Properties.Resources.Save_2;
            this.ibtnEmail.Size = new System.Drawing.Size(36, 36);
            this.ibtnEmail.TabIndex = 19;
            this.ibtnEmail.Text = "imageButton3";
            this.ibtnEmail.Click += new System.EventHandler(this.ibtnEmail_Click);
            // 
            // ibtnTrim
            // 
            this.ibtnTrim.BackColor = System.Drawing.Color.Transparent;
            this.ibtnTrim.DisabledImage = global::MC.Properties.Resources.Trim_disable;
            this.ibtnTrim.HoverImage = ((System.Drawing.Image)(resources.GetObject("ibtnTrim.HoverImage")));
            this.ibtnTrim.Location = new System.Drawing.Point(260, 224);
            this.ibtnTrim.Name = "ibtnTrim";
            this.ibtnTrim.NormalImage = global::MC.Properties.Resources.Trim_normal;
            this.ibtnTrim.PushedImage = global::MC.Properties.Resources.Trim_pressed;
            this.ibtnTrim.Size = new System.Drawing.Size(36, 36);
            this.ibtnTrim.TabIndex = 12;
            this.ibtnTrim.Text = "imageButton4";
            this.ibtnTrim.Click += new System.EventHandler(this.ibtnTrim_Click);
            // 
            // ibtnStop
            // 
            this.ibtnStop.BackColor = System.Drawing.Color.Transparent;
            this.ibtnStop.DisabledImage = ((System.Drawing.Image)(resources.GetObject("ibtnStop.DisabledImage")));
            this.ibtnStop.HoverImage = ((System.Drawing.Image)(resources.GetObject("ibtnStop.HoverImage")));
            this.ibtnStop.Location = new System.Drawing.Point(176, 224);
            this.ibtnStop.Name = "ibtnStop";
            this.ibtnStop.NormalImage = ((System.Drawing.Image)(resources.GetObject("ibtnStop.NormalImage")));
            this.ibtnStop.PushedImage = ((System.Drawing.Image)(resources.GetObject("ibtnStop.PushedImage")));
            this.ibtnStop.Size = new System.Drawing.Size(36, 36);
            this.ibtnStop.TabIndex = 10;
            this.ibtnStop.Text = "imageButton2";
            this.ibtnStop.Click += new System.EventHandler(this.ibtnStop_Click);
            // 
            // ibtnPlay
            // 
            this.ibtnPlay.BackColor = System.Drawing.Color.Transparent;
            this.ibtnPlay.DisabledImage = global::MC.Properties.Resources.play_disable;
            this.ibtnPlay.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ibtnPlay.HoverImage = ((System.Drawing.Image)(resources.GetObject("ibtnPlay.HoverImage")));
            this.ibtnPlay.Location = new System.Drawing.Point(122, 219);
            this.ibtnPlay.Name = "ibtnPlay";
            this.ibtnPlay.NormalImage = global::MC.Properties.Resources.play_normal;
            this.ibtnPlay.PushedImage = global::MC.Properties.Resources.play_pressed;
            this.ibtnPlay.Size = new System.Drawing.Size(48, 48);
            this.ibtnPlay.TabIndex = 0;
            this.ibtnPlay.Click += new System.EventHandler(this.ibtnPlay_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(690, 299);
            this.Controls.Add(this.customControl11);
            this.Controls.Add(this.ibtnLeft);
            this.Controls.Add(this.ibtnRight);
            this.Controls.Add(this.mediaSlider1);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnSettings);
            this.Controls.Add(this.MPlayer);
            this.Controls.Add(this.ibtnSpdIncrease);
            this.Controls.Add(this.ibtnSpdDecrease);
            this.Controls.Add(this.ibtnEmail);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lstNotes);
            this.Controls.Add(this.ibtnTrim);
            this.Controls.Add(this.ibtnStop);
            this.Controls.Add(this.ibtnPlay);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(690, 299);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Call Recording Player";
            this.XFormBackColor = System.Drawing.Color.Black;
            this.XCoolFormHolderButtonClick += new XCoolForm.XCoolForm.XCoolFormHolderButtonClickHandler(this.Form1_XCoolFormHolderButtonClick);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.MPlayer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Andy.UI.ImageButton ibtnPlay;
        private Andy.UI.ImageButton ibtnStop;
        private Andy.UI.ImageButton ibtnTrim;
        private System.Windows.Forms.ListView lstNotes;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.Label label2;
        private Andy.UI.ImageButton ibtnEmail;
        private Andy.UI.ImageButton ibtnSpdDecrease;
        private Andy.UI.ImageButton ibtnSpdIncrease;
        /// <summary>
        /// Hidden at 0x0 size; it only plays the audio, while customControl11 shows the waveform.
        /// </summary>
        private AxWMPLib.AxWindowsMediaPlayer MPlayer;
        private Andy.UI.ImageButton btnSettings;
        private Andy.UI.ImageButton btnEdit;
        private Andy.UI.ImageButton btnDelete;
        private Andy.UI.ImageButton ibtnRight;
        private Andy.UI.ImageButton ibtnLeft;
        /// <summary>
        /// 608 px wide, the width AdjustWaveform fills when stretching a short recording.
        /// </summary>
        private MyCustomControl.CustomControl1 customControl11;
        private MediaSlider.MediaSlider mediaSlider1;

        #endregion
    }
}
