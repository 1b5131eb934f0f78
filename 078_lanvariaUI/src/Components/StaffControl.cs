using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace lanvaria.UI.Components {
    public class StaffControl : Control {
        /// <summary>
        /// Сколько перерисовок произошло
        /// с нашего запуска
        /// </summary>
        int m_RepaintCount = 0;

        /// <summary>
        /// Сколько миллисекунд занимает
        /// последняя перерисовка
        /// </summary>
        int m_LastRepaintTime = 0;
        /// <summary>
        /// Сколько миллисекунд занимает
        /// последняя перерисовка
        /// </summary>
        public int LastRepaintTime { get { return m_LastRepaintTime; } }
        /// <summary>
        /// Среднее время перерисовки с момента
        /// последней перезагрузки
        /// </summary>
        float m_AverageRepaintTime = 0;
        /// <summary>
        /// Среднее время перерисовки с момента
        /// последней перезагрузки
        /// </summary>
        public float AverageRepaintTime { get { return m_AverageRepaintTime; } }

        protected override void OnPaint(PaintEventArgs e) {
            tick = Environment.TickCount;
            base.OnPaint(e);

            e.Graphics.DrawString(
                "count\t= "+m_RepaintCount+
                ",\r\ncur\t= "+ m_LastRepaintTime+
                ",\r\navg\t= "+m_AverageRepaintTime,
                this.Font,
                Brushes.Black,
                new Rectangle(10,10,500,100)
                );

            // The measurement runs from the start of this paint, since tick is reset
            // at the top of OnPaint, to the end of drawing.
            m_LastRepaintTime = Environment.TickCount - tick;
            m_RepaintCount++;
            // Running mean: with avg 10 over 3 paints and a new value 14, the result is
            // (10*3+14)/4 = 11.
            m_AverageRepaintTime =
                ((m_AverageRepaintTime * (m_RepaintCount - 1)) + m_LastRepaintTime) /
                m_RepaintCount;
        }

        /// <summary>
        /// TickCount is in milliseconds and wraps after about 24.9 days of uptime, which makes
        /// differences against it unreliable past that point.
        /// </summary>
        int tick = 
            Environment.TickCount;

	}

}
