using System;
using System.Windows.Forms;
using System.Drawing;

namespace galriTra.Controls
{
    /// <summary>
    /// Contract for an in-place property editor; it is IDisposable, so the owner must dispose it
    /// after removing it from Parent.
    /// </summary>
    public interface IRepositoryItem : IDisposable 
    {
        // Value
        // It may be string (text editor) or object (if combo)
        object Value { get; set; }

        // Text
        // Get/Set a edit text
        string Text { get; set; }

        // Bounds
        // Location and size of control
        Rectangle Bounds { set; }

        // Visible
        bool Visible { get; set; }

        /// <summary>
        /// Colour scheme group for the editor, kept apart from the direct BackColor setting.
        /// </summary>
        EColorGroup ColorGroup { get; set; }

        // BackColor
        // Get/Set background color
        Color BackColor { get; set; }

        // Parent
        // Get/Set parent form
        Control Parent { get; set; }

        // Name
        string Name { get; set; }

        // Focus
        // Set focus in this control except disabled
        bool Focus();

        // SelectAll
        // Select all text while control is Edit
        void SelectAll();

        /// <summary>
        /// Lets the host react to keys pressed inside the editor.
        /// </summary>
        event KeyEventHandler KeyDown;

        // (Event)ValueChanged
        // Occur when value changed
        event EventHandler ValueChanged;
    }
}
