/*
 * Provides a thin slot panel inside a designer container where form groups are inserted. A left
 * click asks the Designer to add a new group at this place, and dropping a dragged FormGroup onto
 * it either copies that group or moves the existing one here. DragOver picks the drop effect from
 * the held keys and the allowed effects, and DragDrop then acts only on the effect DragOver chose.
 * The constructor sizes the panel to the container and wires both drag handlers.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;


namespace galriTra.FormDesigner.Controls
{
    public class FormGroupPlace : AbstractFormHolder, IFormHolder
    {
        //===================================================================================================================================
        private void m_Panel_DragOver(object sender, DragEventArgs e)
        {
            // Any drag not carrying a FormGroup gets no effect, so the panel refuses it.
            if (!e.Data.GetDataPresent("galriTra.FormDesigner.Controls.FormGroup"))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // KeyState bit 8 is Ctrl and bit 4 is Shift, and Ctrl is tested first. So with both
            // keys held and Copy allowed, the result is Copy. With no key held, Move is the
            // default whenever the source allows it.
            if ((e.KeyState & 8) == 8 && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }

            if ((e.KeyState & 4) == 4 && (e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
            {
                e.Effect = DragDropEffects.Move;
                return;
            }

            if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
            {
                e.Effect = DragDropEffects.Move;
                return;
            }

            e.Effect = DragDropEffects.None;
            return;
        }
        //===================================================================================================================================
        private void m_Panel_DragDrop(object sender, DragEventArgs e)
        {
            // Only FormGroup payloads are handled. Any other data falls through and nothing
            // happens.
            if (e.Data.GetDataPresent(typeof(FormGroup)))
            {
                object p = e.Data.GetData(typeof(FormGroup));
                FormGroup pm = p as FormGroup;
                
                if(e.Effect == DragDropEffects.Copy || e.Effect == DragDropEffects.Move)
                {
                    if(e.Effect == DragDropEffects.Copy)
                    {
                        // A copy never reuses the dragged group. It builds a fresh FormGroup from
                        // another instance of the group's data, positioned at this place's
                        // Location, and hands it to the Designer to attach here.
                        DataGroup DGR = pm.Data.GetAnotherExample() as DataGroup;
                        FormGroup F = new FormGroup(Executer, Location, DGR);

                        (this.Executer as Designer).AddExistingGroup(F, this);
                    }
                    // A move gives the dragged group itself to the Designer instead of creating a
                    // new one.
                    if(e.Effect == DragDropEffects.Move)
                    {
                        (Executer as Designer).MoveGroup(pm, this);   // назначение родителем текущего места для группы
                    }

                }
                return;
            }
        }
        //===================================================================================================================================        
        public const int m_set_nHeight = 20;
        //===================================================================================================================================
        public FormGroupPlace(Designer Dsr, Point Location)
            : base(Dsr, Location)
        {
            m_Panel.Height = m_set_nHeight;
            // When the container shows a scrollbar, the slot is 17 pixels narrower so it does not
            // extend under the bar.
            if (Container.HasScroll)
            {
                m_Panel.Width = Container.Width - 15 - 2;
            }
            else
            {
                m_Panel.Width = Container.Width;
            }
            
            m_Panel.Parent = Container;

            // The slot offers no context menu. Its only actions are a click and a drop.
            m_Panel.ContextMenu = null;            

            m_Panel.DragOver += new DragEventHandler(m_Panel_DragOver);
            m_Panel.DragDrop += new DragEventHandler(m_Panel_DragDrop);            
        }
        //===================================================================================================================================
        protected override void UserPaintPanel_Paint(object sender, PaintEventArgs e)
        {
            try
            {                
                // Fills the whole client area with the container's add-cell background colour. Any
                // exception is logged rather than left to escape the paint handler.
                Brush Br = new SolidBrush(m_Container.ColorCellAddBack);
                e.Graphics.FillRectangle(Br, m_Panel.ClientRectangle);                
                Br.Dispose();
            }
            catch (Exception Err)
            {
                ClientStatic.Log(Err);
            }
        }
        //===================================================================================================================================
        public override void UserPaintPanel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only the left button adds a group. Other buttons are ignored.
            if (e.Button == MouseButtons.Left)
            {
                (Executer as Designer).AddNewGroup(this);
            }
        }
        //===================================================================================================================================
        public override void Resize()
        {
        }
        //===================================================================================================================================
        public override void UpdateSize(IFormControl sender)
        {
        }
        //===================================================================================================================================
    }

}
