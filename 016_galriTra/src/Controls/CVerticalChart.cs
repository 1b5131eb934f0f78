/*
 * Draws a scrollable horizontal bar chart. Each row shows one bar per series, all starting at a
 * shared left edge, with the rows labelled in a resizable legend column on the left. Draw scales
 * every value between the overall minimum and maximum, paints each row's bars from longest to
 * shortest so shorter bars stay visible, and searches for a label placement that fits the gaps
 * between bar ends. When the rows are taller than the plot, a strip on the right shows one
 * polyline per series and a thumb for the visible window. The mouse handlers share m_top and the
 * drag fields with Draw. The legend width is stored in the current user's registry and written
 * back when the application exits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Win32;
using System.Security.Permissions;

namespace galriTra.Controls
{
    #region public classes
    /// <summary>
    /// The control holds a list of series (Graphics), where item i of every series belongs to row
    /// i. Legend supplies the row captions. Rows are a fixed 50 px tall, and the same constant is
    /// repeated in Draw and in every mouse handler.
    /// </summary>
    public class CVerticalChart : Control
    {
        #region массив цветов
        /// <summary>
        /// Colour caches shared by every chart instance and indexed by series number. Init appends
        /// to them under lockObj and never removes entries, so a series index keeps the same colour
        /// for the life of the process.
        /// </summary>
        private static List<Color> StatColors = new List<Color>();
        private static List<SolidBrush> StatBrushes = new List<SolidBrush>();
        private static List<SolidBrush> StatHoverBrushes = new List<SolidBrush>();
        private static List<SolidBrush> StatDarkBrushes = new List<SolidBrush>();
        private static object lockObj = new object();

        /// <summary>
        /// ColorDistance raises each channel difference to the power log, weights it, sums the
        /// results and takes the power loginv. To the shown precision, loginv is the reciprocal of
        /// log.
        /// </summary>
        private const double log = 2.224058508131;
        private const double loginv = 0.44962845911835103;
        /// <summary>
        /// Per-channel weights for ColorDistance and for the brightness test in Init. They are
        /// computed once, when the type is initialized.
        /// </summary>
        private static double mezr = Math.Pow(130 / 255d, log);
        private static double mezg = Math.Pow(220 / 255d, log);
        private static double mezb = Math.Pow(70 / 255d, log);
        #endregion

        /// <summary>
        /// Nearly transparent black used to shade the row under the mouse, across both the legend
        /// and the plot.
        /// </summary>
        private static SolidBrush ShadowBrush = new SolidBrush(Color.FromArgb(10, 0, 0, 0));

        /// <summary>
        /// Opened with write access when the type is initialized. If the key cannot be opened, wKey
        /// stays null, and every registry load and save then returns without doing anything.
        /// </summary>
        private static RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software", true);
        private static RegistryKey wKey = regkey == null ? null : regkey.CreateSubKey("CVerticalChartItems");

        /// <summary>
        /// One data point. When Text is null, the chart shows Value.ToString() instead, formatted
        /// with the current culture.
        /// </summary>
        public class GraphicItem
        {
            public float Value;
            public string Text;
            public GraphicItem(float value)
            {
                Value = value;
            }

            public GraphicItem(float value, string text)
            {
                Value = value;
                Text = text;
            }
        }

        /// <summary>
        /// One series, forwarding every member to an ArrayList. The typed indexer uses "as", so an
        /// object of another type added through the non-generic IList reads back as null.
        /// </summary>
        public class Graphic : System.Collections.IList
        {
            public int Add(GraphicItem value)
            {
                return (List.Add(value));
            }

            public void Clear()
            {
                List.Clear();
            }

            public bool Contains(GraphicItem value)
            {
                return (List.Contains(value));
            }

            public int IndexOf(GraphicItem value)
            {
                return (List.IndexOf(value));
            }

            public void Insert(int index, GraphicItem value)
            {
                List.Insert(index, value);
            }

            public bool IsFixedSize
            {
                get
                {
                    return List.IsFixedSize;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return List.IsReadOnly;
                }
            }

            public void Remove(GraphicItem value)
            {
                List.Remove(value);
            }

            public void RemoveAt(int index)
            {
                List.RemoveAt(index);
            }

            public GraphicItem this[int index]
            {
                get
                {
                    return (List[index] as GraphicItem);
                }
                set
                {
                    List[index] = value;
                }
            }

            public void CopyTo(Array array, int index)
            {
                List.CopyTo(array, index);
            }

            public int Count
            {
                get
                {
                    return List.Count;
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    return List.IsSynchronized;
                }
            }

            public object SyncRoot
            {
                get
                {
                    return List.SyncRoot;
                }
            }

            public System.Collections.IEnumerator GetEnumerator()
            {
                return List.GetEnumerator();
            }

            int System.Collections.IList.Add(object value)
            {
                return List.Add(value);
            }

            /// <summary>
            /// Backing store for both the typed members and the explicit IList members, so either
            /// path sees the same items.
            /// </summary>
            private ArrayList List = new ArrayList();

            void System.Collections.IList.Clear()
            {
                List.Clear();
            }

            bool System.Collections.IList.Contains(object value)
            {
                return List.Contains(value);
            }

            int System.Collections.IList.IndexOf(object value)
            {
                return List.IndexOf(value);
            }

            void System.Collections.IList.Insert(int index, object value)
            {
                List.Insert(index, value);
            }

            bool System.Collections.IList.IsFixedSize
            {
                get
                {
                    return List.IsFixedSize;
                }
            }

            bool System.Collections.IList.IsReadOnly
            {
                get
                {
                    return List.IsReadOnly;
                }
            }

            void System.Collections.IList.Remove(object value)
            {
                List.Remove(value);
            }

            void System.Collections.IList.RemoveAt(int index)
            {
                List.RemoveAt(index);
            }

            object System.Collections.IList.this[int index]
            {
                get
                {
                    return List[index];
                }
                set
                {
                    List[index] = value;
                }
            }

            void System.Collections.ICollection.CopyTo(Array array, int index)
            {
                List.CopyTo(array, index);
            }

            int System.Collections.ICollection.Count
            {
                get
                {
                    return List.Count;
                }
            }

            bool System.Collections.ICollection.IsSynchronized
            {
                get
                {
                    return List.IsSynchronized;
                }
            }

            object System.Collections.ICollection.SyncRoot
            {
                get
                {
                    return List.SyncRoot;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return List.GetEnumerator();
            }

        }

        /// <summary>
        /// Коллекция столбцов горизонтальной диаграммы
        /// </summary>
        public class GraphicCollection : System.Collections.IList
        {

            /// <summary>
            /// Draw reads Graphics[j][i] for every row i below Graphics[0].Count. Every series
            /// therefore needs at least as many items as the first series.
            /// </summary>
            public int Add(Graphic value)
            {
                return (List.Add(value));
            }

            public void Clear()
            {
                List.Clear();
            }

            public bool Contains(Graphic value)
            {
                return (List.Contains(value));
            }

            public int IndexOf(Graphic value)
            {
                return (List.IndexOf(value));
            }

            public void Insert(int index, Graphic value)
            {
                List.Insert(index, value);
            }

            public bool IsFixedSize
            {
                get
                {
                    return List.IsFixedSize;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return List.IsReadOnly;
                }
            }

            public void Remove(Graphic value)
            {
                List.Remove(value);
            }

            public void RemoveAt(int index)
            {
                List.RemoveAt(index);
            }

            public Graphic this[int index]
            {
                get
                {
                    return (List[index] as Graphic);
                }
                set
                {
                    List[index] = value;
                }
            }

            public void CopyTo(Array array, int index)
            {
                List.CopyTo(array, index);
            }

            public int Count
            {
                get
                {
                    return List.Count;
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    return List.IsSynchronized;
                }
            }

            public object SyncRoot
            {
                get
                {
                    return List.SyncRoot;
                }
            }

            public System.Collections.IEnumerator GetEnumerator()
            {
                return List.GetEnumerator();
            }

            int System.Collections.IList.Add(object value)
            {
                return List.Add(value);
            }

            private ArrayList List = new ArrayList();

            void System.Collections.IList.Clear()
            {
                List.Clear();
            }

            bool System.Collections.IList.Contains(object value)
            {
                return List.Contains(value);
            }

            int System.Collections.IList.IndexOf(object value)
            {
                return List.IndexOf(value);
            }

            void System.Collections.IList.Insert(int index, object value)
            {
                List.Insert(index, value);
            }

            bool System.Collections.IList.IsFixedSize
            {
                get
                {
                    return List.IsFixedSize;
                }
            }

            bool System.Collections.IList.IsReadOnly
            {
                get
                {
                    return List.IsReadOnly;
                }
            }

            void System.Collections.IList.Remove(object value)
            {
                List.Remove(value);
            }

            void System.Collections.IList.RemoveAt(int index)
            {
                List.RemoveAt(index);
            }

            object System.Collections.IList.this[int index]
            {
                get
                {
                    return List[index];
                }
                set
                {
                    List[index] = value;
                }
            }

            void System.Collections.ICollection.CopyTo(Array array, int index)
            {
                List.CopyTo(array, index);
            }

            int System.Collections.ICollection.Count
            {
                get
                {
                    return List.Count;
                }
            }

            bool System.Collections.ICollection.IsSynchronized
            {
                get
                {
                    return List.IsSynchronized;
                }
            }

            object System.Collections.ICollection.SyncRoot
            {
                get
                {
                    return List.SyncRoot;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return List.GetEnumerator();
            }

        }

        #endregion

        /// <summary>
        /// Коллекция столбцов. <see cref="Graph"/>
        /// </summary>
        public readonly GraphicCollection Graphics = new GraphicCollection();

        /// <summary>
        /// Коллекция легенды к столбцам. <see cref="Graph"/>
        /// </summary>
        public readonly StringCollection Legend = new StringCollection();

        /// <summary>
        /// The string formats are created on the first paint that has data and then reused for
        /// every paint after it.
        /// </summary>
        StringFormat sfrc;
        StringFormat sflc;
        StringFormat sfmc;
        StringFormat sflegend;

        //left
        int m_LegendWidth = 100;
        /// <summary>
        /// Together with the legend width and the vertical margins, these fix the layout of
        /// rectMain and rectScroll.
        /// </summary>
        int m_RightMargin = 30;
        int m_ScrollWidth = 60;

        int m_ItemsCount = 13;

        /// <summary>
        /// Vertical scroll offset of the rows in pixels. It is 0 at the top and negative when
        /// scrolled down. It is clamped to the range from min(0, rectMain.Height - 50*Count - 1) up
        /// to 0.
        /// </summary>
        int m_top;

        int m_TopMargin = 40;
        int m_BottomMargin = 40;

        /// <summary>
        /// -1 when no body drag is active. During a drag it holds the press Y minus m_top at the
        /// press, so e.Y - m_downPos keeps the grabbed point under the cursor.
        /// </summary>
        int m_downPos = -1;
        /// <summary>
        /// Overview-thumb drag state: the press Y and the m_top value at that moment.
        /// m_scrollDownPos is -1 when no thumb drag is active.
        /// </summary>
        int m_scrollDownPos = -1;
        int m_scrollPageTop = -1;

        /// <summary>
        /// Row under the mouse, or -1. Draw compares it with each visible row, so an index past the
        /// last row highlights nothing.
        /// </summary>
        int m_HoverIndex = -1;

        /// <summary>
        /// Splitter drag state: the press X (-1 when idle) and the legend width at the press.
        /// </summary>
        int m_ResizeDown = -1;
        int m_ResizeStart = -1;

        /// <summary>
        /// Set only by a splitter drag. SaveColumnWidths writes nothing unless it is true.
        /// </summary>
        bool m_UserChanged = false;
        bool m_LoadColumnWidthFromRegistry = true;

        /// <summary>
        /// Font for the bar labels. Their fit is judged by TextLen's character-count estimate, not
        /// by measuring this font.
        /// </summary>
        Font valueFont = new Font("Arial", 11, FontStyle.Bold, GraphicsUnit.Pixel);

        /// <summary>
        /// Конструктор
        /// </summary>
        public CVerticalChart()
        {
            // Only subscribe to application exit when a registry key is available, because the
            // exit handler exists only to save the legend width.
            if (wKey != null)
            {
                Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            }
            this.Size = new Size(500, 500);
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Loads the stored legend width once the window handle exists, then repaints with it.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.UpdateColumnWidthFromRegistry();
            SmartInvalidate();
        }

        /// <summary>
        /// Цвет фона для <see cref="Graph"/>
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        /// <summary>
        /// Rough label width in pixels: 8 plus 6 per character. For example, "123.5" gives 8 + 30 =
        /// 38.
        /// </summary>
        static int TextLen(string text)
        {
            return 8 + text.Length * 6;
        }
        /// <summary>
        /// Plot area to the right of the legend. With Width 500 and the default margins, its width
        /// is 500 - 100 - 30 - 60 - 12 = 298 and its height is 500 - 40 - 40 = 420, so it spans x
        /// 100..398.
        /// </summary>
        Rectangle rectMain
        {
            get
            {
                return new Rectangle(m_LegendWidth, m_TopMargin, Width - m_LegendWidth - m_RightMargin - m_ScrollWidth - 10 - 2, Height - m_TopMargin - m_BottomMargin);
            }
        }

        /// <summary>
        /// Overview strip of width m_ScrollWidth, placed m_RightMargin from the right edge. With
        /// Width 500 it spans x 410..470, leaving a 12 px gap after rectMain.
        /// </summary>
        Rectangle rectScroll
        {
            get
            {
                return new Rectangle(Width - m_RightMargin - m_ScrollWidth, m_TopMargin, m_ScrollWidth, Height - m_TopMargin - m_BottomMargin);
            }
        }

        /// <summary>
        /// Weighted distance between two colours. Identical colours give 0, and larger channel
        /// differences give larger values.
        /// </summary>
        static double ColorDistance(Color color1, Color color2)
        {
            return Math.Pow(mezr * Math.Pow(Math.Abs(color1.R - color2.R), log)
                            + mezg * Math.Pow(Math.Abs(color1.G - color2.G), log)
                            + mezb * Math.Pow(Math.Abs(color1.B - color2.B), log),
                            loginv);
        }

        /// <summary>
        /// Makes sure colour entries 0..index exist, appending the missing ones in order. It
        /// returns at once if they are already there. Entries 0-5 come from a fixed palette. Each
        /// later entry is the best of 10 random candidates: the one whose nearest existing colour
        /// is farthest away. The random generator is seeded with the count at entry, so the same
        /// sequence of requests always yields the same colours.
        /// </summary>
        static void Init(int index)
        {
            lock (lockObj)
            {
                if (StatColors.Count > index)
                    return;
                Random rnd = new Random(StatColors.Count);


                Color color_max = Color.Empty;
                for (int zz = StatColors.Count; zz < index + 1; zz++)
                {
                    if (zz < 6)
                    {
                        switch (zz)
                        {
                            case 0: color_max = Color.FromArgb(31, 206, 3); break;
                            case 1: color_max = Color.FromArgb(40, 198, 213); break;
                            case 2: color_max = Color.FromArgb(247, 126, 137); break;
                            case 3: color_max = Color.FromArgb(192, 180, 48); break;
                            case 4: color_max = Color.FromArgb(226, 152, 250); break;
                            case 5: color_max = Color.FromArgb(254, 155, 79); break;
                        }
                    }
                    else
                    {
                        // Starts at double.MinValue so that the first candidate always replaces
                        // it.
                        double dist_max = double.MinValue;
                        for (int x = 0; x < 10; x++)
                        {

                            double newred = 0, newgreen = 0, newblue = 0;
                            // Redraws a candidate until its weighted magnitude (ColorDistance
                            // against black) lies within 2 of 180. All generated colours therefore
                            // have about the same weighted brightness.
                            do
                            {
                                newred = rnd.Next(256);
                                newgreen = rnd.Next(256);
                                newblue = rnd.Next(256);
                            } while (Math.Abs(Math.Pow(mezr * Math.Pow(newred, log)
                                                + mezg * Math.Pow(newgreen, log)
                                                + mezb * Math.Pow(newblue, log),
                                                loginv) - 180) > 2);

                            Color dest = Color.FromArgb((int)newred, (int)newgreen, (int)newblue);
                            if (StatColors.Count == 0)
                            {
                                color_max = dest;
                                break;
                            }

                            // Distance from the candidate to its closest existing colour. The
                            // outer loop keeps the candidate with the largest such distance.
                            double curmin = int.MaxValue;
                            for (int i = 0; i < StatColors.Count; i++)
                            {
                                double distance = ColorDistance(dest, StatColors[i]);
                                if (curmin > distance)
                                    curmin = distance;
                            }
                            if (dist_max < curmin)
                            {
                                dist_max = curmin;
                                color_max = dest;
                            }
                        }
                    }
                    StatColors.Add(color_max);


                    // Three brushes per colour. The normal brush is 65% colour plus 35% white, the
                    // dark brush is 65% of each channel, and the hover brush is the colour itself.
                    // For example, (31,206,3) gives a normal brush of (109,223,91) and a dark
                    // brush of (20,133,1).
                    double alpha = 0.65;
                    double buf1R = color_max.R * alpha + 255 * (1 - alpha);
                    double buf1G = color_max.G * alpha + 255 * (1 - alpha);
                    double buf1B = color_max.B * alpha + 255 * (1 - alpha);

                    double beta = 0.65;
                    double buf2R = color_max.R * beta;
                    double buf2G = color_max.G * beta;
                    double buf2B = color_max.B * beta;

                    StatBrushes.Add(new SolidBrush(Color.FromArgb((int)buf1R, (int)buf1G, (int)buf1B)));
                    StatDarkBrushes.Add(new SolidBrush(Color.FromArgb((int)buf2R, (int)buf2G, (int)buf2B)));
                    StatHoverBrushes.Add(new SolidBrush(color_max));
                }
            }
        }
        static void Init2(int index)
        {
            lock (lockObj)
            {
                if (index < 10)
                    index = 10;
                if (StatColors.Count > index)
                    return;
                Random r = new Random(8);
                StatColors.Clear();
                StatBrushes.Clear();
                StatDarkBrushes.Clear();

                for (int i = StatColors.Count; i <= index; i++)
                {
                    double cr, cg, cb;
                    while (true)
                    {
                        cr = r.Next(10000) / 10000.0;
                        cg = r.Next(10000) / 10000.0;
                        cb = r.Next(10000) / 10000.0;
                        if (1.2 * cr >= cg + cb || 1.2 * cg >= cb + cr || 1.2 * cb >= cr + cg)
                        {
                            break;
                        }
                    }

                    double sum = cr + cg + cb;
                    cr = 255 * cr / sum;
                    cg = 255 * cg / sum;
                    cb = 255 * cb / sum;

                    StatColors.Add(Color.FromArgb((int)cr, (int)cg, (int)cb));

                    double alpha = 0.3;
                    double buf1R = cr * alpha + 255 * (1 - alpha);
                    double buf1G = cg * alpha + 255 * (1 - alpha);
                    double buf1B = cb * alpha + 255 * (1 - alpha);

                    double beta = 0.9;
                    double buf2R = cr * beta + 255 * (1 - beta);
                    double buf2G = cg * beta + 255 * (1 - beta);
                    double buf2B = cb * beta + 255 * (1 - beta);



                    StatBrushes.Add(new SolidBrush(Color.FromArgb((int)buf1R, (int)buf1G, (int)buf1B)));
                    StatDarkBrushes.Add(new SolidBrush(Color.FromArgb((int)buf2R, (int)buf2G, (int)buf2B)));

                }
            }
        }

        /// <summary>
        /// These getters grow the caches on demand, so any non-negative series index works. The
        /// brush returned is the shared cached instance, so callers must not dispose it.
        /// </summary>
        static System.Drawing.SolidBrush GetBrush(int index)
        {
            Init(index);
            return StatBrushes[index];
        }

        static System.Drawing.SolidBrush GetDarkBrush(int index)
        {
            Init(index);
            return StatDarkBrushes[index];
        }
        static System.Drawing.SolidBrush GetHoverBrush(int index)
        {
            Init(index);
            return StatHoverBrushes[index];
        }

        /// <summary>
        /// Adds 0.5 and truncates toward zero. For positive values this rounds half up: 2.5 gives 3
        /// and 2.4 gives 2.
        /// </summary>
        static int Round(double value)
        {
            return (int)Math.Truncate(value + 0.5);
        }

        /// <summary>
        /// Система WinForms вызывает этот метод для перерисовки <see cref="Graph"/>
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // An exception thrown while drawing is shown in a message box instead of propagating
            // out of the paint event.
            base.OnPaint(e);
            try
            {
                Draw(e.Graphics);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        void Draw(Graphics g)
        {
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // Count is 0 when there are no series or the first series is empty. In that case only
            // a centred grey placeholder message is drawn.
            if (Count < 1) // Частный случай
            {
                if (sfrc == null)
                {
                    sfmc = new StringFormat();
                    sfmc.Alignment = StringAlignment.Center;
                    sfmc.LineAlignment = StringAlignment.Center;
                    sfmc.Trimming = StringTrimming.EllipsisCharacter;
                    sfmc.FormatFlags = StringFormatFlags.NoWrap;
                }
                g.DrawString("Нет данных для отображения", this.Font, Brushes.Gray, ClientRectangle, sfmc);
                return;
            }


            // sfrc is right-aligned and used for labels inside a bar. sflc is left-aligned and
            // used for labels just past a bar's end. sflegend is right-aligned, may wrap, and is
            // used for row captions.
            if (sfrc == null)
            {
                sfrc = new StringFormat();
                sfrc.Alignment = StringAlignment.Far;
                sfrc.LineAlignment = StringAlignment.Center;
                sfrc.Trimming = StringTrimming.EllipsisCharacter;
                sfrc.FormatFlags = StringFormatFlags.NoWrap;

                sflegend = new StringFormat();
                sflegend.Alignment = StringAlignment.Far;
                sflegend.LineAlignment = StringAlignment.Center;
                sflegend.Trimming = StringTrimming.EllipsisCharacter;

                sflc = new StringFormat();
                sflc.Alignment = StringAlignment.Near;
                sflc.LineAlignment = StringAlignment.Center;
                sflc.Trimming = StringTrimming.EllipsisCharacter;
                sflc.FormatFlags = StringFormatFlags.NoWrap;
            }

            // Row height in pixels. The mouse and resize handlers repeat this value, so all copies
            // must be changed together.
            int graphHeight = 50;

            int maxPrevRight = 0;


            // Finds the minimum and maximum over every value in every series. A bar's length is
            // (rectMain.Width - 2) * (value - min) / (max - min), so the smallest value gets a
            // zero-length bar.
            double minValue = int.MaxValue;
            double maxValue = int.MinValue;

            for (int i = 0; i < Count; i++) // every tick
            {
                for (int j = 0; j < Graphics.Count; j++) // every graph
                {
                    double value = Graphics[j][i].Value;
                    if (minValue > value)
                        minValue = value;
                    if (maxValue < value)
                        maxValue = value;
                }
            }
            // When all values are equal, min is lowered by max(1, |max|) so the divisor is not
            // zero. For example, all 5 gives min 0 and full-width bars, all 0 gives min -1, and
            // all -3 gives min -6.
            if (maxValue <= minValue)
                minValue = maxValue - Math.Max(1, Math.Abs(maxValue));







            // Total content height. For example, 12 rows give 50*12 + 1 = 601, and the overview is
            // drawn only when this exceeds the plot height.
            float summ = graphHeight * Count + 1;
            float height = rectMain.Height;

            if (summ > height)
            {
                if (rectScroll.Height > 0)
                {
                    // Each row gets a slot of rectScroll.Height / Count in the overview, and each
                    // series' point for that row is placed near the slot's vertical centre.
                    float oneItemHeight = (float)(rectScroll.Height - this.Count - 1) / this.Count;
                    List<PointF>[] points = new List<PointF>[Graphics.Count];
                    for (int g2 = 0; g2 < points.Length; g2++)
                        points[g2] = new List<PointF>();


                    for (int i = 0; i < Count; i++) // every tick
                    {
                        var top = rectScroll.Top + oneItemHeight / 2 + i * rectScroll.Height / this.Count;
                        for (int j = 0; j < Graphics.Count; j++) // every graph
                        {
                            var value = Graphics[j][i];
                            // The point's x position uses the same min/max scaling as the bars,
                            // fitted to the overview width minus 4.
                            var left = rectScroll.Left + Round((rectScroll.Width - 4) * (value.Value - minValue) / (maxValue - minValue));
                            points[j].Add(new PointF(left, top));
                        }
                    }

                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    for (int g2 = 0; g2 < Graphics.Count; g2++)
                    {
                        var arr = points[g2].ToArray();
                        // DrawLines needs at least two points, so a series with only one row draws
                        // no line.
                        if (arr.Length > 1)
                            using (Pen pen = new Pen(GetDarkBrush(g2).Color))
                                g.DrawLines(pen, arr);

                    }
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;


                    g.DrawRectangle(Pens.Gainsboro, rectScroll.Left, rectScroll.Top, rectScroll.Width - 1, rectScroll.Height - 1);

                    {
                        // Thumb position: t is the number of pixels scrolled, scaled by overview
                        // height over content height. For example, with H=420, summ=601,
                        // height=420 and m_top=-100: t0 = 100*420/601 ≈ 70 and t1 = 520*0.699 ≈
                        // 363. The bands outside 70..363 are shaded.
                        float t = -m_top;
                        float t0 = t * rectScroll.Height / summ;
                        float t1 = (t + height) * Math.Min(1, rectScroll.Height / summ);
                        int y0 = Round(t0);
                        int y1 = Round(t1);
                        int my = y1 - y0;
                        g.DrawRectangle(Pens.Gray, rectScroll.Left, rectScroll.Top + y0, rectScroll.Width - 1, my - 1);
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(12, 0, 0, 0)))
                        {
                            if (y0 > 0)
                                g.FillRectangle(brush, rectScroll.Left, rectScroll.Top, rectScroll.Width, y0);
                            if (y1 < rectScroll.Height)
                                g.FillRectangle(brush, rectScroll.Left, rectScroll.Top + y1, rectScroll.Width, rectScroll.Height - y1);

                        }
                    }
                }
            }
            // Nothing in the plot or legend is drawn when the plot has no positive area, for
            // example in a very small control.
            if (rectMain.Height > 0) // Если высота <= 0, то выходим
                if (rectMain.Width > 0)
                {


                    // Axis line just left of the plot. The 3 px to the left of it also act as the
                    // grip for resizing the legend column.
                    g.DrawLine(Pens.DimGray, rectMain.Left - 1, rectMain.Top, rectMain.Left - 1, rectMain.Bottom - 1);

                    // Clips to the plot's vertical band across the full width, so partly scrolled
                    // rows are cut at the margins in both the legend and the plot.
                    g.SetClip(new Rectangle(0, rectMain.Top, Width, rectMain.Height));

                    // Visible row range, where last is exclusive. For example, with m_top=-120 and
                    // height 420: first = 120/50 = 2 and last = min(Count, 538/50 + 1) =
                    // min(Count, 11).
                    int first = -m_top / graphHeight;
                    int last = Math.Min(Count, (rectMain.Height - m_top - 2) / graphHeight + 1);

                    for (int i_Tick = first; i_Tick < last; i_Tick++)
                    {
                        // Row top relative to rectMain.Top. For row 2 at m_top=-120 this is 100 -
                        // 120 + 1 = -19, so the row starts above the plot and is clipped.
                        int top = graphHeight * i_Tick + m_top + 1;
                        int height2 = graphHeight - 1;


                        // Sorts this row's values ascending and carries the series indices along.
                        // Position j in sortBufferIndices is then the j-th shortest bar.
                        double[] sortBufferValues = new double[Graphics.Count];
                        int[] sortBufferIndices = new int[Graphics.Count];
                        for (int gi = 0; gi < Graphics.Count; gi++)
                        {
                            try
                            {
                                sortBufferValues[gi] = Graphics[gi][i_Tick].Value;
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.ToString());
                            }
                            sortBufferIndices[gi] = gi;
                        }
                        Array.Sort(sortBufferValues, sortBufferIndices);




                        double curRight = 0;
                        double[] lefts = new double[Graphics.Count + 1];
                        int[] lengths = new int[Graphics.Count];
                        bool hasText = false;


                        if (m_HoverIndex == i_Tick)
                        {
                            var r = new Rectangle(0, rectMain.Top + top - 1, rectMain.Right, height2 + 2);
                            g.FillRectangle(ShadowBrush, r);
                        }

                        // Paints from the longest bar down to the shortest. Each shorter bar
                        // covers the start of the longer ones, so every bar's end remains visible.
                        for (int j = Graphics.Count - 1; j >= 0; j--) // every graph
                        {
                            var _j = sortBufferIndices[j];
                            var value = Graphics[_j][i_Tick];

                            var right = (rectMain.Width - 2) * (value.Value - minValue) / (maxValue - minValue);

                            int iRight = Round(right);
                            Rectangle r2 = new Rectangle(rectMain.Left, rectMain.Top + top, iRight, height2);

                            if (m_HoverIndex == i_Tick)
                                g.FillRectangle(GetHoverBrush(_j), r2);
                            else
                                g.FillRectangle(GetBrush(_j), r2);

                            // Only for the longest bar: a separator along the row's top that spans
                            // the longer of this row's and the previous row's longest bar, plus a
                            // bottom line under the last visible row. maxPrevRight carries the
                            // previous value from one row to the next.
                            if (j == Graphics.Count - 1)
                            {
                                var maw = Math.Max(iRight, maxPrevRight);
                                g.DrawLine(System.Drawing.Pens.DarkGray, r2.Left, r2.Top - 1, maw + r2.Left + 1, r2.Top - 1);
                                if (i_Tick == last - 1)
                                    g.DrawLine(System.Drawing.Pens.DarkGray, r2.Left, r2.Bottom, r2.Right + 1, r2.Bottom);
                                maxPrevRight = iRight;
                            }

                            string text;
                            if (value.Text == null)
                                text = value.Value.ToString();
                            else
                                text = value.Text;

                            // lefts holds the free gaps between bar ends in ascending order.
                            // lefts[0] is the shortest bar, lefts[k] is end(k) - end(k-1), and the
                            // last entry is the space left to the plot's edge. For example, with
                            // 300 px usable and bars of 50, 120 and 300, lefts is [50, 70, 180,
                            // 0].
                            if (j == Graphics.Count - 1)
                                lefts[j + 1] = rectMain.Width - 2 - right;
                            else
                            {
                                lefts[j + 1] = curRight - right;
                            }
                            if (j == 0)
                                lefts[j] = right;
                            lengths[j] = TextLen(text);

                            curRight = right;



                            // A 2 px dark strip marks each bar's end, drawn over the bar's last
                            // pixels.
                            g.FillRectangle(GetDarkBrush(_j), r2.Right, r2.Top, 2, r2.Height);
                            if (text != "")
                                hasText = true;
                        }
                        // Bit k of a mask set means bar k's label goes inside, right-aligned in
                        // the gap ending at that bar. A clear bit means it goes outside, at the
                        // start of the next gap. Each gap's cost is the amount by which its labels
                        // overflow it, and every outside label adds 0.000001, so inside placement
                        // wins ties. Only the first 256 masks are tried, so with more than 8
                        // series the bars above the eighth are always placed outside.
                        if (hasText)
                        {
                            double minItem = int.MaxValue;

                            int minIndex = 0;
                            bool[] outInside = new bool[lengths.Length];

                            int testCount = 1 << lengths.Length;
                            if (testCount > 256)
                                testCount = 256;
                            for (int test = 0; test < testCount; test++)
                            {
                                double currentValue_i = 0;
                                for (int k = 0; k < lengths.Length; k++)
                                {
                                    outInside[k] = (test & (1 << k)) != 0;
                                }

                                for (int i = 0; i < lengths.Length + 1; i++)
                                {
                                    int currentLen_i = 0;
                                    if (i != 0 && !outInside[i - 1])
                                        currentLen_i += lengths[i - 1];
                                    if (i != lengths.Length)
                                        if (outInside[i])
                                            currentLen_i += lengths[i];
                                        else
                                            currentValue_i += 0.000001;

                                    // Continuing the example with 38 px labels: all-outside costs
                                    // 38 at the zero-width last gap. All-inside fits 38 into 50,
                                    // 70 and 180 and needs nothing in the last gap, so it costs 0
                                    // and is chosen.
                                    var deltaHeight = currentLen_i - lefts[i];
                                    if (deltaHeight > 0)
                                        currentValue_i += deltaHeight;
                                }
                                if (minItem > currentValue_i)
                                {
                                    minItem = currentValue_i;
                                    minIndex = test;
                                }
                            }


                            for (int i = 0; i < lengths.Length; i++)
                            {
                                outInside[i] = (minIndex & (1 << i)) != 0;
                            }

                            // Walks the gaps left to right in rounded pixels. Each gap runs from 2
                            // px past the previous bar's end to this bar's end, or to the plot
                            // edge for the final gap.
                            int graphLeft = 0;
                            for (int i = 0; i < Graphics.Count + 1; i++)
                            {
                                int realLen;
                                Rectangle textRect;
                                if (i != Graphics.Count)
                                {
                                    int graphIndex = sortBufferIndices[i];
                                    var value = Graphics[graphIndex][i_Tick];
                                    int nextLeft = Round((rectMain.Width - 2) * (value.Value - minValue) / (maxValue - minValue));
                                    realLen = nextLeft - graphLeft - 2;
                                    textRect = new Rectangle(rectMain.Left + graphLeft + 2, rectMain.Top + top, realLen, height2);
                                    graphLeft = nextLeft;
                                }
                                else
                                {
                                    int nextLeft = rectMain.Width - 2;
                                    realLen = nextLeft - graphLeft - 2;
                                    textRect = new Rectangle(rectMain.Left + graphLeft + 2, rectMain.Top + top, realLen, height2);
                                    graphLeft = nextLeft;
                                }

                                // Gaps narrower than 10 px get no labels. A label is also dropped
                                // when the gap is more than 4 px narrower than its TextLen
                                // estimate.
                                if (textRect.Width >= 10)
                                {
                                    // This draws the outside label of the previous bar:
                                    // left-aligned, in that bar's dark colour, and shifted 3 px
                                    // right of the gap start.
                                    if (i != 0 && !outInside[i - 1])
                                    {
                                        int graphIndex = sortBufferIndices[i - 1];

                                        var value = Graphics[graphIndex][i_Tick];
                                        string text;
                                        if (value.Text == null)
                                            text = value.Value.ToString();
                                        else
                                            text = value.Text;
                                        if (realLen < TextLen(text) - 4)
                                            continue;
                                        var labelRect = textRect;
                                        labelRect.Offset(3, 0);
                                        labelRect.Inflate(1, 0);
                                        g.DrawString(
                                        text,
                                        valueFont,
                                        GetDarkBrush(graphIndex),
                                        labelRect,
                                        sflc);
                                    }

                                    // This draws the inside label of this gap's bar: right-aligned
                                    // and shifted 3 px left, so it ends just before the dark end
                                    // strip.
                                    if (i != Graphics.Count && outInside[i])
                                    {
                                        int graphIndex = sortBufferIndices[i];

                                        var value = Graphics[graphIndex][i_Tick];
                                        string text;
                                        if (value.Text == null)
                                            text = value.Value.ToString();
                                        else
                                            text = value.Text;
                                        if (realLen < TextLen(text) - 4)
                                            continue;
                                        var labelRect = textRect;
                                        labelRect.Offset(-3, 0);
                                        labelRect.Inflate(1, 0);
                                        g.DrawString(
                                        text,
                                        valueFont,
                                        GetDarkBrush(graphIndex),
                                        labelRect,
                                        sfrc);
                                    }

                                }
                            }
                        }
                        // Legend cell for the row, inset 10 px on each side within the legend
                        // column.
                        Rectangle legendRect_i = new Rectangle(0, rectMain.Top + top, m_LegendWidth, height2);
                        legendRect_i.Inflate(-10, 0);

                        // A missing or null Legend entry is replaced by the row's 1-based number
                        // in braces, drawn in lighter greys. The hovered row uses a darker brush
                        // in both cases.
                        if (Legend.Count > i_Tick && Legend[i_Tick] != null)
                        {
                            if (m_HoverIndex == i_Tick)
                                g.DrawString(
                                Legend[i_Tick],
                                this.Font,
                                Brushes.Black,
                                legendRect_i,
                                sflegend);
                            else
                                g.DrawString(
                                    Legend[i_Tick],
                                    this.Font,
                                    Brushes.DimGray,
                                    legendRect_i,
                                    sflegend);
                        }
                        else
                        {
                            if (m_HoverIndex == i_Tick)
                                g.DrawString(
                                "{" + (i_Tick + 1) + "}",
                                this.Font,
                                Brushes.DarkGray,
                                legendRect_i,
                                sflegend);
                            else
                                g.DrawString(
                                "{" + (i_Tick + 1) + "}",
                                this.Font,
                                Brushes.Gainsboro,
                                legendRect_i,
                                sflegend);
                        }
                    }

                    {
                        // Fades in when scrolled away from the top. The gradient is 13 px tall,
                        // and its opacity grows with the scroll distance until it reaches full
                        // strength at two rows (100 px). For example, m_top=-25 gives alpha 0.25,
                        // which becomes 56 out of 225.
                        if (m_top < 0)
                        {
                            var alpha = Math.Min(1, (-m_top) / (float)(graphHeight * 2));
                            Rectangle r2 = new Rectangle(0, rectMain.Top, rectMain.Right, 13);
                            using (LinearGradientBrush brush = new LinearGradientBrush(r2, Color.FromArgb(Round(225 * alpha), this.BackColor), Color.FromArgb(0, this.BackColor),
                                LinearGradientMode.Vertical))
                            {
                                g.FillRectangle(brush, r2);
                            }
                        }

                        float summ2 = graphHeight * Count + 1;
                        float height2 = rectMain.Height;
                        // True while rows extend below the plot. The hidden amount, m_top - height
                        // + summ, drives a matching 13 px fade at the bottom.
                        if (height2 - summ2 < m_top)
                        {
                            var alpha = Math.Min(1, (m_top - height2 + summ2) / (graphHeight * 2));
                            Rectangle r2 = new Rectangle(0, rectMain.Bottom - 13, rectMain.Right, 13);
                            using (LinearGradientBrush brush = new LinearGradientBrush(r2, Color.FromArgb(0, this.BackColor), Color.FromArgb(Round(225 * alpha), this.BackColor),
                                LinearGradientMode.Vertical))
                            {
                                g.FillRectangle(brush, r2);
                            }
                        }
                    }
                }






        }


        /// <summary>
        /// Возвращает текущее состояние диаграммы в виде изображения
        /// </summary>
        /// <remarks>
        ///  вызывавший этот метод объект отвечает за освобождение полученного изображения,
        ///  путём вызова метода <see cref="System.Drawing.Image.Dispose"/>
        /// </remarks>
        public System.Drawing.Image GetImage()
        {
            // Renders the same drawing into a new bitmap of the client size plus 20 px of height.
            // Any exception is logged through ClientStatic.Log and null is returned.
            try
            {
                Image bmp = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height + 20);
                System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(bmp);
                this.Draw(graph);
                graph.Dispose();
                return bmp;
            }
            catch (Exception ee)
            {
                galriTra.ClientStatic.Log(ee);
                return null;
            }
        }

        /// <summary>
        /// The row count comes from the first series alone. It is 0 when there are no series.
        /// </summary>
        int Count
        {
            get
            {
                if (this.Graphics.Count < 1)
                    return 0;
                return Graphics[0].Count;
            }
        }

        void SmartInvalidate()
        {
            this.Invalidate();
        }

        #region Регистровые настройки

        /// <summary>
        /// Загружать разметку столбцов из реестра
        /// </summary>
        public bool LoadColumnWidthFromRegistry
        {
            get
            {
                return m_LoadColumnWidthFromRegistry;
            }

            set
            {
                // Reloads the stored width when the flag changes, and repaints if the reload
                // reports a change.
                if (this.m_LoadColumnWidthFromRegistry != value)
                {
                    this.m_LoadColumnWidthFromRegistry = value;
                    if (UpdateColumnWidthFromRegistry())
                        SmartInvalidate();
                }
            }
        }

        /// <summary>
        /// The registry value name is the decimal text of the string's GetHashCode.
        /// </summary>
        static string HashKey(string source)
        {
            return (source.GetHashCode()).ToString();
        }
        /// <summary>
        /// Записывает в реестр параметры диаграммы (размер колонки справа)
        /// </summary>
        void SaveColumnWidths()
        {
            // Writes only if the user dragged the splitter, a key exists and registry use is
            // enabled. The value name is derived from ProductName and Name, so charts with
            // different names keep separate widths. Any failure is ignored.
            if (!this.m_UserChanged)
                return;
            if (wKey == null)
            {
                return;
            }
            if (!LoadColumnWidthFromRegistry)
            {
                return;
            }
            try
            {
                StringBuilder infoText = new StringBuilder();
                infoText.Append(string.Format("<product>{0}</product><name>{1}</name>",
                    this.ProductName, this.Name));

                string hashKey = HashKey(infoText.ToString());

                wKey.SetValue(hashKey, this.m_LegendWidth);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Читает из реестра параметры диаграммы (размер колонки справа)
        /// </summary>
        bool UpdateColumnWidthFromRegistry()
        {
            if (wKey == null)
            {

                return false;
            }

            if (!LoadColumnWidthFromRegistry)
            {
                return false;
            }

            bool changed = false;
            try
            {
                StringBuilder infoText = new StringBuilder();
                infoText.Append(string.Format("<product>{0}</product><name>{1}</name>",
                     this.ProductName, this.Name));
                string hashKey = HashKey(infoText.ToString());

                int width;
                try
                {
                    // A missing value, or one not stored as an integer, makes this cast throw, and
                    // the width falls back to 100.
                    width = (int)wKey.GetValue(hashKey);
                }
                catch
                {
                    width = 100;
                }

                this.m_LegendWidth = width;
            }
            catch (Exception)
            {
            }
            return changed;
        }

        #endregion

        void Application_ApplicationExit(object sender, System.EventArgs e)
        {
            try
            {
                SaveColumnWidths();
            }
            catch
            {
            }
        }

        #region Обработка мыши и колеса мыши

        /// <summary>
        /// Обработчик события службы окон
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Checks the three drag modes in priority order: legend resize, body drag, then thumb
            // drag. With no drag active, it tracks the hovered row and the cursor shape. The 50
            // must match the row height in Draw.
            const int graphHeight = 50;
            if (m_ResizeDown != -1)
            {
                // New legend width is the width at the press plus the horizontal mouse travel,
                // clamped to 80..320. For example, a press at x=100 with width 100, then a move to
                // x=150, gives 150.
                var newLeftMargin = (e.X - m_ResizeDown) + m_ResizeStart;
                newLeftMargin = Math.Max(80, Math.Min(320, newLeftMargin));
                if (m_LegendWidth != newLeftMargin)
                {
                    m_UserChanged = true;
                    m_LegendWidth = newLeftMargin;
                    Invalidate();
                }
            }
            else if (m_downPos != -1)
            {
                // Body drag keeps the grabbed point under the cursor. For example, a press at
                // Y=300 with m_top=-100 stores 400, and a move to Y=350 gives -50.
                int newTop = e.Y - m_downPos;
                if (newTop > 0)
                    newTop = 0;
                // Lowest allowed offset. For example, with a height of 420 and 12 rows, 420 - 601
                // = -181. It is 0 when all rows fit.
                int min_y = Math.Min(0, rectMain.Height - graphHeight * Count - 1);
                if (newTop < min_y)
                    newTop = min_y;
                if (m_top != newTop)
                {
                    m_top = newTop;
                    this.Invalidate();
                }
            }
            else if (m_scrollDownPos != -1)
            {

                float summ = graphHeight * Count + 1;

                var height = rectMain.Height;
                var t = -m_top;
                float t0 = t * rectScroll.Height / summ;
                float t1 = (t + height) * Math.Min(1, rectScroll.Height / summ);
                int y0 = Round(t0);
                int y1 = Round(t1);
                // Converts thumb travel back to content pixels with the sign flipped. For example,
                // with summ=601 and H=420, dragging the thumb down 70 px moves m_top by -100.
                int newTop = Round((m_scrollDownPos - e.Y) * summ / rectScroll.Height + m_scrollPageTop);
                if (newTop > 0)
                    newTop = 0;
                int min_y = Math.Min(0, rectMain.Height - graphHeight * Count - 1);
                if (newTop < min_y)
                    newTop = min_y;
                if (m_top != newTop)
                {
                    m_top = newTop;
                    this.Invalidate();
                }
            }
            else
            {
                // The hovered row is computed from Y whenever the mouse is over the legend or the
                // plot. The resize cursor appears within 3 px left of the plot's left edge.
                Cursor cursor = Cursors.Default;
                int hover = -1;
                if (e.Y >= rectMain.Top)
                    if (e.Y <= rectMain.Bottom)
                        if (e.X <= rectMain.Right)
                        {
                            hover = (e.Y - rectMain.Top - m_top) / graphHeight;
                            if (e.X >= rectMain.Left - 3)
                                if (e.X <= rectMain.Left)
                                    cursor = Cursors.VSplit;
                        }

                if (this.Cursor != cursor)
                    this.Cursor = cursor;
                if (this.m_HoverIndex != hover)
                {
                    this.m_HoverIndex = hover;
                    Invalidate();
                }
            }
            base.OnMouseMove(e);
        }


        /// <summary>
        /// Обработчик события службы окон
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A left press in the legend or plot starts either a legend resize (near the plot's
            // left edge) or a body drag. Any other press is tested against the overview.
            if (e.Button == MouseButtons.Left)
            {
                bool inMain = false;
                if (e.Y >= rectMain.Top)
                    if (e.Y <= rectMain.Bottom)
                        if (e.X <= rectMain.Right)
                        {
                            if (e.X >= rectMain.Left - 3 && e.X <= rectMain.Left)
                            {
                                m_ResizeDown = e.X;
                                m_ResizeStart = m_LegendWidth;
                            }
                            else
                            {
                                m_downPos = e.Y - m_top;
                            }
                            inMain = true;
                        }

                if (!inMain)
                {
                    const int graphHeight = 50;
                    float summ = graphHeight * Count + 1;

                    var height = rectMain.Height;
                    var t = -m_top;
                    float t0 = t * rectScroll.Height / summ;
                    float t1 = (t + height) * rectScroll.Height / summ;
                    int y0 = Round(t0);
                    int y1 = Round(t1);
                    int my = y1 - y0;
                    Rectangle r2 = rectScroll;
                    Rectangle r1 = new Rectangle(r2.Left, rectScroll.Top + y0, rectScroll.Width, my);
                    // A press on the thumb starts a thumb drag, recording the press Y and the
                    // current m_top.
                    if (r1.Contains(e.X, e.Y))
                    {
                        m_scrollDownPos = e.Y;
                        m_scrollPageTop = this.m_top;
                    }
                    else
                    {
                        Rectangle r3 = rectScroll;

                        // Clicking elsewhere in the thumb's column centres the thumb on the click
                        // and continues as a thumb drag. For example, with my=293, a click 300 px
                        // below the top gives y0=154 and -Round(601*154/420) = -220, which is
                        // clamped to -181.
                        if (r3.Height > my)
                        {
                            Rectangle r4 = rectScroll;
                            if (r4.Contains(e.X, e.Y))
                                if (r1.Left <= e.X)
                                    if (r1.Right >= e.X)
                                    {
                                        int half = my / 2;
                                        y0 = Math.Max(0, e.Y - half - rectScroll.Top);
                                        int newTop = -Round(summ * y0 / rectScroll.Height);
                                        if (newTop > 0)
                                            newTop = 0;
                                        int min_y = Math.Min(0, rectMain.Height - graphHeight * Count - 1);
                                        if (newTop < min_y)
                                            newTop = min_y;
                                        if (m_top != newTop)
                                        {

                                            this.m_top = newTop;
                                            this.m_scrollDownPos = e.Y;
                                            this.m_scrollPageTop = this.m_top;
                                            this.Invalidate();
                                        }
                                    }
                        }
                    }
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Обработчик события службы окон
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Releasing the left button ends all three drag modes.
            if (e.Button == MouseButtons.Left)
            {
                m_downPos = -1;
                m_scrollDownPos = -1;
                m_ResizeDown = -1;
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Обработчик события службы окон
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // The wheel is ignored during a drag. Only the sign of Delta is used: each notch
            // scrolls one row, and integer division snaps the result to a multiple of 50. For
            // example, from -120, wheel up gives -70/50*50 = -50 and wheel down gives -170/50*50 =
            // -150.
            if (m_downPos == -1 && m_scrollDownPos == -1)
            {
                const int graphHeight = 50;
                int newTop = (m_top + graphHeight * Math.Sign(e.Delta)) / graphHeight * graphHeight;
                if (newTop > 0)
                    newTop = 0;
                int min_y = Math.Min(0, rectMain.Height - graphHeight * Count - 1);
                if (newTop < min_y)
                    newTop = min_y;
                if (m_top != newTop)
                {
                    m_top = newTop;
                    this.Invalidate();
                }
            }
        }
        #endregion

        /// <summary>
        /// Обработчик события службы окон
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            const int graphHeight = 50;
            // Pulls the offset back toward 0 when a taller control would leave empty space below
            // the last row. For example, going from -181 to a height of 500 makes the limit 500 -
            // 601 = -101, so m_top becomes -101.
            int newTop = Math.Max(m_top, Math.Min(0, rectMain.Height - graphHeight * Count - 1));
            if (m_top != newTop)
                m_top = newTop;
            this.Invalidate();
        }
        /// <summary>
        /// Обработчик события службы окон
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // Clears the hover highlight when the mouse leaves the control.
            var hover = -1;
            if (this.m_HoverIndex != hover)
            {
                this.m_HoverIndex = hover;
                Invalidate();
            }
        }
    }
}
