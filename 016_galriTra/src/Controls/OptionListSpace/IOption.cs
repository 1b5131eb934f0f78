/*
 * Declares two option label kinds and an option item contract with a caption, selected value,
 * read-only type, location, visibility and tag.
 */
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls.OptionListSpace
{
    public enum EOptionType { Label1, Label2 }

    public interface IOptionItem
    {
        string Caption { get; set; }
        object SelectedValue { get; set; }
        EOptionType OptionType { get; }
        Rectangle RectLocation { get; set; }
        bool Visible { get; set; }
        object Tag { get; set; }
    }
}
