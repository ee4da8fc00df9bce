/*
 * A scrollable timeline control that paints an NAudio wave stream and lets the user place, drag,
 * play and remove timed sections beside note marks. Positions use two units: sections are stored
 * in seconds and turned into pixels with PixelsPerSecond when drawn or hit-tested, while the
 * slider and notes are content pixels, and AdjustPosition turns a client x into one by adding the
 * scroll offset. Mouse handlers and menu actions change the section list and then call
 * MarkersChanged, which re-sorts it, repaints and raises an event. Public fields such as nowTime,
 * index and playAll are filled just before their event fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NAudio.Wave;

namespace MyCustomControl
{
    /// <summary>
    /// The waveform view. It scrolls over TimeDuration × PixelsPerSecond pixels and draws the
    /// samples of WaveStream (SamplesPerPixel to a column), a seconds ruler, the sections, the
    /// notes and the play slider. A left click moves the slider; dragging a section edge moves it;
    /// the context menu adds, removes, clears and plays sections.
    /// </summary>
    public class CustomControl1 : ScrollableControl
    {
        /// <summary>
        /// Height of the time ruler drawn below the wave; the wave gets the display height minus
        /// this.
        /// </summary>
        private const int RulerHeight = 16;
        /// <summary>
        /// A press within this many pixels either side of a section edge grabs that edge, a zone
        /// seven pixels wide.
        /// </summary>
        private const int EdgeGrip = 3;

        private WaveStream waveStream;
        /// <summary>
        /// With these defaults the content is 60 s × 10 = 600 pixels wide.
        /// </summary>
        private TimeSpan timeDuration = TimeSpan.FromMinutes(1);
        private int pixelsPerSecond = 10;
        /// <summary>
        /// Held in content pixels, not seconds; drawn at this value minus the scroll offset.
        /// </summary>
        private double sliderPosition;

        /// <summary>
        /// Sections as {start, end} in seconds, kept in order of their start.
        /// </summary>
        private readonly List<double[]> sections = new List<double[]>();
        /// <summary>
        /// Points at an entry of sections itself, so OnMouseMove edits the stored section in place;
        /// null when no drag is under way.
        /// </summary>
        private double[] dragSection;
        /// <summary>
        /// 0 when the start edge is being dragged, 1 for the end.
        /// </summary>
        private int dragEdge;
        /// <summary>
        /// Index found when the context menu opens, -1 if the press was outside every section;
        /// Remove Section and Play Section use it.
        /// </summary>
        private int menuSection = -1;
        /// <summary>
        /// sectionItems are enabled only over a section, anySectionItems only when any section
        /// exists.
        /// </summary>
        private readonly ToolStripItem[] sectionItems, anySectionItems;

        public event EventHandler SliderPositionChanged;
        public event EventHandler MarkerStateChanged;
        public event EventHandler NoMarkers;
        public event EventHandler PlayMarker;
#pragma warning disable 67 // the note events belong to the notes list, which the form keeps hidden
        public event EventHandler NoteAdded;
        public event EventHandler NoteRemoved;
        public event EventHandler NoteLabelChanged;
#pragma warning restore 67

        /// <summary>
        /// The time of the point last clicked, set before SliderPositionChanged.
        /// </summary>
        public TimeSpan nowTime;
        /// <summary>
        /// The section to play (in Markers() order) and whether all are to play, set before PlayMarker.
        /// </summary>
        public int index;
        public bool playAll;
        /// <summary>
        /// The client point of the last mouse press.
        /// </summary>
        public Point cursor;

        // Notes: parallel lists, one index per note; notesPos holds content pixels.
        public ArrayList notesPos = new ArrayList();
        public ArrayList notesNo = new ArrayList();
        public ArrayList notesCaption = new ArrayList();
        public ArrayList notesColors = new ArrayList();
        public ArrayList notesPosBySec = new ArrayList();
        public int selectedNote;
        public int removedNote;
        public bool clearAllNotes;
        public bool menuClearAll;

        public CustomControl1()
        {
            // Painting is done wholly in OnPaint into a double buffer, and ResizeRedraw repaints
            // the whole control on every resize.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            SamplesPerPixel = 128;
            CuttingWindowSize = 5;
            ContextMenuStrip = new ContextMenuStrip();
            // Adds at the last pressed point, turned into a content pixel.
            ContextMenuStrip.Items.Add("Add Section", null, (s, e) => AddSection(AdjustPosition(cursor.X)));
            sectionItems = new ToolStripItem[] {
                ContextMenuStrip.Items.Add("Remove Section", null, (s, e) => { sections.RemoveAt(menuSection); MarkersChanged(); }),
                ContextMenuStrip.Items.Add("Play Section", null, (s, e) => Play(menuSection, false)) };
            anySectionItems = new ToolStripItem[] {
                ContextMenuStrip.Items.Add("Play All Sections", null, (s, e) => Play(0, true)),
                ContextMenuStrip.Items.Add("Clear Sections", null, (s, e) => { sections.Clear(); MarkersChanged(); }) };
            ContextMenuStrip.Opening += (s, e) =>
            {
                // Fixed when the menu opens, so its items act on the section under the right-click
                // point.
                menuSection = SectionAt(AdjustPosition(cursor.X));
                foreach (ToolStripItem item in sectionItems)
                    item.Enabled = menuSection >= 0;
                foreach (ToolStripItem item in anySectionItems)
                    item.Enabled = sections.Count > 0;
            };
        }

        public int SamplesPerPixel { get; set; }
        public long StartPosition { get; set; }
        public int CuttingWindowSize { get; set; }
        public bool AutoScrollTimeLine { get; set; }
        public Color SpectrumForeColor { get; set; }
        public Color RulerForeColor { get; set; }
        public Color SliderForeColor { get; set; }
        public Color WindowForeColor { get; set; }
        public Color NoteForeColor { get; set; }

        public WaveStream WaveStream
        {
            get { return waveStream; }
            set { waveStream = value; Invalidate(); }
        }

        public TimeSpan TimeDuration
        {
            get { return timeDuration; }
            // Resizes the scroll area; sections follow because they are kept in seconds, but the
            // slider and notes, kept in pixels, are not rescaled.
            set { timeDuration = value; UpdateScrollSize(); }
        }

        public int PixelsPerSecond
        {
            get { return pixelsPerSecond; }
            set { pixelsPerSecond = value; UpdateScrollSize(); }
        }

        /// <summary>
        /// The slider's content pixel. It may be set from another thread; the view is then
        /// updated on the control's own thread.
        /// </summary>
        public double SliderPosition
        {
            get { return sliderPosition; }
            set
            {
                sliderPosition = value;
                if (InvokeRequired)
                    BeginInvoke(new MethodInvoker(SliderMoved));
                else
                    SliderMoved();
            }
        }

        private int ContentWidth
        {
            // Truncated: 12.34 s at 10 px/s gives 123 pixels.
            get { return (int)(timeDuration.TotalSeconds * pixelsPerSecond); }
        }

        private int ToPixel(double seconds)
        {
            // Rounded, unlike ContentWidth: 2.46 s at 10 px/s gives 25.
            return (int)Math.Round(seconds * pixelsPerSecond);
        }

        private void UpdateScrollSize()
        {
            // A height of 0 asks for horizontal scrolling only.
            AutoScrollMinSize = new Size(ContentWidth, 0);
            Invalidate();
        }

        private void SliderMoved()
        {
            // AutoScrollPosition reports the offset as a negative number, so this is the count of
            // pixels scrolled off the left.
            int scroll = -AutoScrollPosition.X;
            // Scrolls only when the slider leaves the visible range, and then puts it at the left
            // edge; the setter takes a positive offset.
            if (AutoScrollTimeLine && (sliderPosition < scroll || sliderPosition >= scroll + ClientSize.Width))
                AutoScrollPosition = new Point((int)sliderPosition, 0);
            Invalidate();
        }

        /// <summary>
        /// Turns a client x into a content pixel, counting the scrolled-off part.
        /// </summary>
        public int AdjustPosition(int x)
        {
            // Scrolled 200 pixels, AutoScrollPosition.X is -200, so a click at client x 30 gives
            // content pixel 230.
            return x - AutoScrollPosition.X;
        }

        /// <summary>
        /// Section start and end times, in order: an even index is a start, the next odd index its end.
        /// </summary>
        public TimeSpan[] Markers()
        {
            // In start order after each MarkersChanged, but during a drag starts can cross and
            // stay unsorted until the mouse is released.
            List<TimeSpan> markers = new List<TimeSpan>();
            foreach (double[] section in sections)
            {
                markers.Add(TimeSpan.FromSeconds(section[0]));
                markers.Add(TimeSpan.FromSeconds(section[1]));
            }
            return markers.ToArray();
        }

        public void Clear()
        {
            // Unlike the Clear Sections menu item, raises neither MarkerStateChanged nor
            // NoMarkers.
            sections.Clear();
            foreach (ArrayList list in new[] { notesPos, notesNo, notesCaption, notesColors, notesPosBySec })
                list.Clear();
            Invalidate();
        }

        public void RemoveNote(int pixel)
        {
            // IndexOf compares the boxed ints by value, and only the first note at exactly that
            // pixel is removed.
            int i = notesPos.IndexOf(pixel);
            if (i < 0)
                return;
            // A shorter list is skipped, so lists that have fallen out of step do not throw here.
            foreach (ArrayList list in new[] { notesPos, notesNo, notesCaption, notesColors, notesPosBySec })
                if (i < list.Count)
                    list.RemoveAt(i);
            Invalidate();
        }

        /// <summary>
        /// Adds a section of CuttingWindowSize seconds from the content pixel x, cut at the end of
        /// the recording.
        /// </summary>
        public void AddSection(int x)
        {
            // At 10 px/s, x 250 starts at 25 s; with CuttingWindowSize 5 and a 28 s recording the
            // end is cut to 28 s. A start outside the recording adds nothing.
            double start = (double)x / pixelsPerSecond;
            if (start < 0 || start >= timeDuration.TotalSeconds)
                return;
            sections.Add(new double[] { start, Math.Min(start + CuttingWindowSize, timeDuration.TotalSeconds) });
            MarkersChanged();
        }

        private void Play(int section, bool all)
        {
            // Filled before the event so its handlers can read which section to play.
            index = section;
            playAll = all;
            if (PlayMarker != null)
                PlayMarker(this, EventArgs.Empty);
        }

        private void MarkersChanged()
        {
            // Sorting keeps Markers and the menu's indexes in start order; the event chosen
            // reports whether any section is left.
            sections.Sort((a, b) => a[0].CompareTo(b[0]));
            Invalidate();
            EventHandler handler = sections.Count > 0 ? MarkerStateChanged : NoMarkers;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private int SectionAt(int x)
        {
            // Both edges count as inside; with sections sorted, the earliest-starting match wins,
            // and -1 means none.
            return sections.FindIndex(s => ToPixel(s[0]) <= x && x <= ToPixel(s[1]));
        }

        /// <summary>
        /// The section whose edge is within EdgeGrip pixels of x, with edge 0 for its start and 1 for its end.
        /// </summary>
        private double[] EdgeAt(int x, out int edge)
        {
            // All starts are tried before any end, so where one section ends at 100 px and the
            // next starts at 101 px, x 100 grabs the later start. When nothing matches, edge ends
            // as 2.
            for (edge = 0; edge < 2; edge++)
                foreach (double[] section in sections)
                    if (Math.Abs(ToPixel(section[edge]) - x) <= EdgeGrip)
                        return section;
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Recorded before the button check so the context menu sees right-click points too.
            cursor = e.Location;
            if (e.Button != MouseButtons.Left)
                return;
            int x = AdjustPosition(e.X);
            dragSection = EdgeAt(x, out dragEdge);
            // A press on an edge starts a drag and leaves the slider alone; a press past the end
            // of the content does nothing.
            if (dragSection != null || x > ContentWidth)
                return;
            // Through the property, so the view may auto-scroll and repaint.
            SliderPosition = x;
            // Content pixel 235 at 10 px/s gives 23.5 s.
            nowTime = TimeSpan.FromSeconds((double)x / pixelsPerSecond);
            if (SliderPositionChanged != null)
                SliderPositionChanged(this, EventArgs.Empty);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int x = AdjustPosition(e.X);
            int edge;
            // The edge cursor shows while dragging and while hovering within reach of an edge.
            Cursor = dragSection != null || EdgeAt(x, out edge) != null ? Cursors.SizeWE : Cursors.Default;
            if (dragSection == null)
                return;
            // The mouse position in seconds, held between 0 and the recording's length.
            double seconds = Math.Max(0, Math.Min(timeDuration.TotalSeconds, (double)x / pixelsPerSecond));
            // A section stays at least one second long.
            if (dragEdge == 0)
                dragSection[0] = Math.Min(seconds, dragSection[1] - 1);
            else
                dragSection[1] = Math.Max(seconds, dragSection[0] + 1);
            // Only repaints while dragging; the sort and the marker events wait for the mouse-up.
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (dragSection == null)
                return;
            dragSection = null;
            MarkersChanged();
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            // Every drawn x subtracts the scroll offset, so the whole view must repaint after
            // scrolling.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int scroll = -AutoScrollPosition.X;
            // The ruler lies above the horizontal scroll bar, which Mono counts in ClientSize and
            // DisplayRectangle leaves out.
            int waveHeight = DisplayRectangle.Height - RulerHeight;

            // Sections go under the wave, ruler, notes and slider, which are drawn later; alpha 70
            // keeps the fill translucent.
            using (Brush fill = new SolidBrush(Color.FromArgb(70, WindowForeColor)))
            using (Pen edge = new Pen(WindowForeColor))
                foreach (double[] section in sections)
                {
                    int x0 = ToPixel(section[0]) - scroll, x1 = ToPixel(section[1]) - scroll;
                    g.FillRectangle(fill, x0, 0, x1 - x0, waveHeight);
                    g.DrawLine(edge, x0, 0, x0, waveHeight);
                    g.DrawLine(edge, x1, 0, x1, waveHeight);
                }

            DrawWave(g, scroll, waveHeight);
            DrawRuler(g, scroll, waveHeight);

            using (Pen pen = new Pen(NoteForeColor))
            using (Brush text = new SolidBrush(NoteForeColor))
                for (int i = 0; i < notesPos.Count; i++)
                {
                    int x = (int)notesPos[i] - scroll;
                    g.DrawLine(pen, x, 0, x, waveHeight);
                    // A note without a caption still gets its line.
                    if (i < notesCaption.Count)
                        g.DrawString(Convert.ToString(notesCaption[i]), Font, text, x + 2, 0);
                }

            using (Pen pen = new Pen(SliderForeColor, 2))
                g.DrawLine(pen, (float)sliderPosition - scroll, 0, (float)sliderPosition - scroll, waveHeight);
        }

        /// <summary>
        /// One vertical line a column, from the lowest to the highest sample of its SamplesPerPixel
        /// sample frames.
        /// </summary>
        private void DrawWave(Graphics g, int scroll, int waveHeight)
        {
            if (waveStream == null || SamplesPerPixel <= 0)
                return;
            // Columns stop at the right edge of the view or of the content, whichever comes first.
            int last = Math.Min(scroll + ClientSize.Width, ContentWidth);
            // With 128 frames and BlockAlign 4 for 16-bit stereo, a column is 512 bytes, so a
            // scroll of 200 seeks to byte 102400, clamped to the stream length; painting thus
            // moves the stream's Position.
            long bytesPerColumn = (long)SamplesPerPixel * waveStream.WaveFormat.BlockAlign;
            waveStream.Position = Math.Min(scroll * bytesPerColumn, waveStream.Length);
            ISampleProvider samples = waveStream.ToSampleProvider();
            // Room for SamplesPerPixel frames of interleaved channels, so each Read covers one
            // column.
            float[] buffer = new float[SamplesPerPixel * waveStream.WaveFormat.Channels];
            float middle = waveHeight / 2f;
            using (Pen pen = new Pen(SpectrumForeColor))
                for (int x = scroll; x < last; x++)
                {
                    int read = samples.Read(buffer, 0, buffer.Length);
                    if (read == 0)
                        break;
                    // Starting both at 0 makes every line reach the middle.
                    float min = 0, max = 0;
                    for (int i = 0; i < read; i++)
                    {
                        min = Math.Min(min, buffer[i]);
                        max = Math.Max(max, buffer[i]);
                    }
                    // Sample 1 maps to the top and -1 to the bottom; with a middle of 50, max 0.5
                    // and min -0.2 draw from 25 to 61, the +1 giving silent columns one pixel.
                    g.DrawLine(pen, x - scroll, middle - max * middle, x - scroll, middle - min * middle + 1);
                }
        }

        /// <summary>
        /// A tick each second and a m:ss label at least 50 pixels apart.
        /// </summary>
        private void DrawRuler(Graphics g, int scroll, int waveHeight)
        {
            // At 10 px/s labels fall every 5 s, at 3 px/s every 17 s, and from 50 px/s every
            // second.
            int labelStep = Math.Max(1, (int)Math.Ceiling(50.0 / pixelsPerSecond));
            int seconds = (int)timeDuration.TotalSeconds;
            using (Pen pen = new Pen(RulerForeColor))
            using (Brush text = new SolidBrush(RulerForeColor))
            {
                g.DrawLine(pen, -scroll, waveHeight, ContentWidth - scroll, waveHeight);
                for (int s = 0; s <= seconds; s++)
                {
                    int x = s * pixelsPerSecond - scroll;
                    // Ticks up to 50 pixels left of the view still count, so a label starting
                    // there can show its right part.
                    if (x < -50 || x > ClientSize.Width)
                        continue;
                    bool label = s % labelStep == 0;
                    g.DrawLine(pen, x, waveHeight, x, waveHeight + (label ? 6 : 3));
                    // 125 s is written as 2:05.
                    if (label)
                        g.DrawString(string.Format("{0}:{1:00}", s / 60, s % 60), Font, text, x + 1, waveHeight + 2);
                }
            }
        }
    }
}
