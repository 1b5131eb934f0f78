using System.Windows.Forms;
using System.Drawing;

namespace galriTra.Controls
{
    /// <summary>
    /// Форма без стандартной рамки, с собственной обводкой.
    /// </summary>
    public class lanvariaBorderForm : lanvariaForm
    {
        public lanvariaBorderForm()
            : base()
        {
            // No system frame; the outline is drawn in OnPaint instead.
            this.FormBorderStyle = FormBorderStyle.None;
            this.SetStyle(ControlStyles.UserPaint
                              | ControlStyles.ResizeRedraw
                              | ControlStyles.AllPaintingInWmPaint
                              | ControlStyles.DoubleBuffer, true);
        }

        /// <summary>
        /// Обработчик прорисовывания формы
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            //--- вызываем обработчик базового класса
            base.OnPaint(e);
            //--- находим границы контрола и прямоугольник перерисовки
            Rectangle formrect = this.ClientRectangle;
            // Only the region being repainted is given. Parts of the outline that lie outside it
            // will not appear unless redrawn.
            Rectangle cliprect = e.ClipRectangle;
            //--- если прямоугольник перерисовки не пересекается с одной из границ, то ничего не рисуем
            if (cliprect.Left * cliprect.Top * (formrect.Width - cliprect.Right) * (formrect.Height - cliprect.Bottom) == 0)
            {
                //--- создаем перо для обводки
                Pen pen = new Pen(ClientColors.c_FormBorder);
                //--- обводим контрол
                e.Graphics.DrawRectangle(pen, 0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);
                // The pen holds a GDI handle and is released after every paint.
                pen.Dispose();
            }
        }

    }
}
