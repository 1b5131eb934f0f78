/*
 * Derives the grid's palette from one base color per color group, rerunning whenever ColorGroup is
 * set, mostly by blending that color toward white.
 */
using System;
using System.Drawing;

namespace galriTra.Controls
{
    public class lanvariaGridUI:OGrid2
    {
        public lanvariaGridUI()
        {
            // Runs before any group is set, so the field's default enum value (index 0) picks the
            // colors.
            UpdateColorGroup();
        }

        private void UpdateColorGroup()
        {
            Color BaseColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];

            BorderColor = BaseColor;
            SelectColor = MixColor(BaseColor, Color.White, 0.25f);
            HoverColor = Color.FromArgb(40, BaseColor);

            HeaderColor = MixColor(BaseColor, Color.White, 0.07f);
            HighLightColor = MixColor(BaseColor, Color.White, 0.07f);
            LineColor = ClientColors.c_GridVertLineColor[(int)this.m_ColorGroup];
            DisabledBackColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
            DisabledForeColor = Color.Gray;
        }
        /// <summary>
        /// koef is clamped to 0..1 and weights color1; e.g. R 200 mixed with white at 0.25 gives
        /// 200*0.25+255*0.75=241.25, rounded to 241; the result is opaque.
        /// </summary>
        private static Color MixColor(Color color1, Color color2, float koef)
        {
            float f1 = Math.Max(0.0f, Math.Min(1.0f, koef));
            float f2 = 1.0f - f1;

            int r = (int)Math.Round(color1.R * f1 + color2.R * f2);
            int g = (int)Math.Round(color1.G * f1 + color2.G * f2);
            int b = (int)Math.Round(color1.B * f1 + color2.B * f2);
            
            return Color.FromArgb(r, g, b);
        }
        private EColorGroup m_ColorGroup;

        /// <summary>
        /// Hides the base member with new, so a reference typed as OGrid2 skips this palette
        /// update.
        /// </summary>
        public new EColorGroup ColorGroup
        {
            get { return m_ColorGroup; }
            set {m_ColorGroup = value; UpdateColorGroup(); }
        }
    }

}
