/*
 * Masks a rounded text box by showing, in place of the base's visible string, the same number of
 * mask characters.
 */
using System.Windows.Forms;
using lanvaria.UI.Components;
using lanvaria.UI.Classes;
using lanvaria.Miniphone.UI.Classes;

namespace lanvaria.Miniphone.UI.Controls
{
    #region SFRoundPassBox
    public class SFRoundPassBox : SFRoundTextBox
    {
        
        private char m_PasswordChar = '●';

        public SFRoundPassBox()
            : base()
        {

        }

        protected override string GetVisibleString()
        {
            string basestr = base.GetVisibleString();
            // Only the length survives, so an empty base string shows nothing.
            return (new string(m_PasswordChar, basestr.Length));
        }

    }
    #endregion
}
