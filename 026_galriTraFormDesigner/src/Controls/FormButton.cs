/*
 * Puts a lanvariaButton inside a composite designer control that sits in a form cell and is backed
 * by a DataButton object. One constructor wraps data that already exists. The other creates a new
 * DataButton, adds it to the parent cell's item list and clears its subscription text. Colors come
 * from a fixed palette, or from the parent group's back color when that group sets one. In a
 * Runner a click calls the stored number, and in a Designer mouse moves over the button go to the
 * panel's handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls.FormObjectInspector;
using galriTra.FormDesigner.Controls.Collections;

namespace galriTra.FormDesigner.Controls
{
    using DO = lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject;

    public class FormButton: AbstractFormUICompositControl, IFormUIControl
    {
        //Start Consts:
        #region Consts
        public static readonly Point m_set_StartLocation = new Point( 1, 1 );
        /// <summary>
        /// Index into the ClientColors palette arrays, used when the parent group has no back color
        /// of its own.
        /// </summary>
        private const int m_set_nColorGroupNum = 3;        
        #endregion
        //Start Class Variables
        #region Class Variables
        private String m_sNumber; 

        private String m_sButtonText; 
        #endregion
        //End Class Variables

        //Start Constructors
        #region Constructors
        public FormButton( FormCell Parent, DO Data ): base( Parent, m_set_StartLocation, "" )
        {
            // Init must come first, because it creates m_Control, which the ButtonText setter
            // writes to.
            Init();
            this.Data = Data;

            InitAfter_Data();

            // The check box is hidden for buttons whenever it exists.
            if ( m_Check != null ) m_Check.Visible = false;
        }
        public FormButton( FormCell Parent, Point Location ) : base( Parent, Location, "#Поле ввода" )
        {
            Init();
            // The new data object is registered in the parent cell's item collection, so the
            // button becomes part of the cell's data.
            Data = new lanvaria.Service.ScriptLogicSpace.Talk.Form.DataButton( Parent.Data , DefaultText );
            Parent.Data.ItemCollection.Add( Data );

            InitAfter();
            
            // A new button starts with no subscription, in both the label and the data.
            HasSubscription = false;

            if ( m_LabelSubscription != null )
                m_LabelSubscription.Text = String.Empty;

            (( Data as lanvaria.Service.ScriptLogicSpace.Talk.Form.DataButton ).Subscription ).Value = String.Empty;

            if ( m_Check != null )
                m_Check.Visible = false;

            // Copies the button text and number from the data into the control and fields.
            DataSync();
        }       

        /// <summary>
        /// Places the button at the default start location inside its cell.
        /// </summary>
        public FormButton( FormCell Parent ) : this( Parent, m_set_StartLocation ) { }
        #endregion
        //End Constructors

        //Start Functions
        #region Functions      
        private void Init()
        {
            m_Type = lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.EFormObject._Button;

            galriTra.Controls.lanvariaButton btn = new galriTra.Controls.lanvariaButton();
            
            m_Control = btn;
            btn.Text = DefaultText;            
            btn.Width = m_set_MinWidth;
            // The height is fixed at 23, and the starting width is taken from the control into
            // m_nWidth.
            btn.Height = 23;
            m_nWidth = m_Control.Width;
            btn.Parent = Panel;

            UpdateColors();
           
            btn.Click += new EventHandler( Button_Click );
            
            // Only the Designer forwards mouse moves, so moving over the button reaches the same
            // handler as the panel.
            if ( Executer is Designer )
                btn.MouseMove += new MouseEventHandler( Btn_MouseMove );
        }

        protected override void UpdateColors()
        {
            galriTra.Controls.lanvariaButton btn = m_Control as galriTra.Controls.lanvariaButton;

            lanvaria.Service.ScriptLogicSpace.Talk.Form.DataGroup grp = null;
            FormGroup parentGroup = ParentGroup;

            if ( parentGroup != null )
                grp = parentGroup.Data;

            // True when there is no group back color, which selects the fixed palette. Otherwise
            // every color is derived from the group's color, and the text is black.
            bool bHasGroupColor = ( grp == null || grp.BackColor == null );
            Color BorderColor = bHasGroupColor ? ClientColors.c_ButtonBorderColor[m_set_nColorGroupNum] : StaticFunctions.GetDarkerColor( grp.BackColor.Colour, 0.4 );
            Color BackColor = bHasGroupColor ? StaticFunctions.GetDarkerColor( ClientColors.c_ButtonBackColor[m_set_nColorGroupNum], 0.1 ) : StaticFunctions.GetDarkerColor( grp.BackColor.Colour, 0.2 );
            Color BackColor2 = bHasGroupColor ? ClientColors.c_ButtonBackTopColor[m_set_nColorGroupNum] : StaticFunctions.GetLighterColor( grp.BackColor.Colour, 0.8 );
            Color BackColor3 = bHasGroupColor ? ClientColors.c_ButtonBackTopDownColor[m_set_nColorGroupNum] : Color.White;
            Color TextColor = bHasGroupColor ? Container.ColorElementText : Color.Black;

            btn.BorderColor = BorderColor;
            btn.BackColor = BackColor;            
            btn.BackColor2 = BackColor2;
            btn.BackColor3 = BackColor3;
            btn.ForeColor = TextColor;            
        }

        protected override void SetInnerControlBackColor( Control ctrl, Color color )
        {
            // The button keeps the colors set in UpdateColors instead of the inherited back color.
            if ( ctrl is galriTra.Controls.lanvariaButton ) return;

            base.SetInnerControlBackColor( ctrl, color );
        }

        public override void UpdateSize( IFormControl sender )
        {
            base.UpdateSize( sender );
        }

        public override void UpdateLayout()
        {
            base.UpdateLayout();
        }
        public override void Resize()
        {
            base.Resize();
        }

        public override void DataSync()
        {
            base.DataSync();

            lanvaria.Service.ScriptLogicSpace.Talk.Form.DataButton button = Data as lanvaria.Service.ScriptLogicSpace.Talk.Form.DataButton;
            // Null data values become empty strings, and Button_Click treats an empty number as
            // not set.
            ButtonText = ( button.ButtonText != null ) ? button.ButtonText.ToString() : "";
            m_sNumber = ( button.Number != null ) ? button.Number.ToString() : "";
        }

        private void Button_Click( object sender, EventArgs e )
        {
            // In a Designer a click does nothing.
            if ( Executer is Runner )
            {
                // With no number, a localized warning is shown and no call is made.
                if ( m_sNumber == String.Empty )
                { 
                    string s = "Номер для переключения не задан";
                    s = lanvaria.Objects.Lang.Get( "cli.modules.admin.scripts.formdesigner.notify.abonentnumbernotset", s );
                    ClientStatic.Notify.ShowWarning( s );
                    return; 
                }

                ( Executer as Runner ).Call( m_sNumber );
            }
        }

        private void Btn_MouseMove( object sender, MouseEventArgs e )
        {
            m_Panel_MouseMove( sender, e );
        }

        #endregion
        //End Functions

        //Start Properties
        #region Properties

        public String Number
        {
            get { return m_sNumber; }
            // Sets only the local field; the data object is unchanged and the next DataSync
            // overwrites this value.
            set { m_sNumber = value; }
        }

        public string ButtonText
        {
            get { return m_sButtonText; }
            // Also updates the visible button text, so m_Control must already exist.
            set { m_sButtonText = value; m_Control.Text = m_sButtonText; }
        }
        #endregion
        //End Properties
    }
}
