using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Controls
{
	/// <summary>
	/// Такой же класс, как и обычный ComboSetting, но отображает список
	/// ПРП/ПРК/ПРС относительно того, что указано в m_ScriptType
	/// </summary>
	public class ScriptComboSetting : ComboSetting
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

      /// <summary>
      /// This picks which server list is loaded. A type outside the three switch cases gets an
      /// empty list.
      /// </summary>
      private EScriptType m_ScriptType;
      /// <summary>
      /// This is how many seconds a loaded list stays current. A popup 21 s after the last load
      /// asks the server again.
      /// </summary>
      private int m_TimeoutSec = 20;

      /// <summary>
      /// This table is static and shared by every instance. It holds one entry per script type: an
      /// object[2] of {load time, ArrayList of names}.
      /// </summary>
      private static Hashtable m_ScriptColls = new Hashtable();
      private DateTime m_LastChangeDT = DateTime.MinValue;

      /// <summary>
      /// Конструктор. Практически такой же, как и у ComboSetting, но указывается дополнительно
      /// тип скриптов для загрузки
      /// </summary>
      /// <param name="caption1">Main caption</param>
      /// <param name="caption2">Right caption</param>
      /// <param name="caption3">?</param>
      /// <param name="usecheck">Рисовать чек-бокс слева или нет</param>
      /// <param name="ischecked">Чек состояние</param>
      /// <param name="val">Значение</param>
      /// <param name="locateunderlabel">Комбо располагается под основной надписью или нет</param>
      /// <param name="offset">Оффсет слева</param>
      /// <param name="width">Ширина</param>
      /// <param name="scripttype">Тип скриптов</param>
      /// <param name="canedit">Можно ли редактировать руками</param>
      public ScriptComboSetting( string caption1 , string caption2 , string caption3 , bool usecheck , bool ischecked , object val , bool locateunderlabel , int offset , int width , EScriptType scripttype, bool canedit ) :
         base( caption1 , caption2 , caption3 , usecheck , ischecked , val , locateunderlabel , offset , width , new ArrayList() , canedit )
      {
         // The base gets an empty list. Items are filled only when the drop-down opens.
         InitializeComponent();
         m_ScriptType = scripttype;
         Combo.QueryPopUp += new CancelEventHandler(Combo_QueryPopUp);
      }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

      private void Combo_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
      {
         bool doselect = false;
         bool loadnames = false;
         ArrayList alnames = null;

         object[] objs = null;

         // All instances read and write the static table, so every check and update happens under
         // its lock.
         lock ( m_ScriptColls.SyncRoot )
         {
            objs = m_ScriptColls[m_ScriptType] as object[];
            // This is the first popup for this type. The entry is stored before loading, so it
            // exists with a null list during the load.
            if ( objs == null )
            {
               loadnames = true;
               objs = new object[2];
               objs[0] = DateTime.Now;
               objs[1] = null;
               m_ScriptColls[m_ScriptType] = objs;
            } // if
            else
            {
               DateTime lastdt = (DateTime)objs[0];
               alnames = objs[1] as ArrayList;
               TimeSpan ts = DateTime.Now - lastdt;
               if ( ts.TotalSeconds > m_TimeoutSec || alnames == null )
               {
                  loadnames = true;
               } // if
            } // else

            if ( loadnames )
            {
               switch ( m_ScriptType )
               {
                  case EScriptType.MainSVYModule:
                     alnames = galriTra.ClientStatic.CP.GetServerIVRNames();
                     break;
                  case EScriptType.MainTalkModule:
                     alnames = galriTra.ClientStatic.CP.GetServerTalkNames();
                     break;
                  case EScriptType.SVCModule:
                     alnames = galriTra.ClientStatic.CP.GetServerSvcNames();
                     break;
                  default:
                     alnames = new ArrayList();
                     break;
               } // switch
               // The load time is stamped after the server call, so the 20 s window starts when
               // the names arrive.
               objs[0] = DateTime.Now;
               objs[1] = alnames;
               // A blank entry goes at index 0. It goes into the cached list, so it is added once
               // per load, not once per popup.
               alnames.Insert( 0 , "" );
               doselect = true;
            } // if 
            doselect = true;
            if (doselect )
            {
               // The current text is kept across the clear. It is reselected only if the new list
               // still contains it.
               string setvalue = Combo.Text;

               Combo.Properties.Items.Clear();
               if ( alnames.Count > 0 )
               {
                  for ( int i = 0; i < alnames.Count; i++ )
                  {
                     Combo.Properties.Items.Add( alnames[i] );
                  } // for
                  int selectindex = Combo.Properties.Items.IndexOf( setvalue );
                  if ( selectindex >= 0 )
                  {
                     Combo.SelectedIndex = selectindex;
                  } // if 
               } // if
            } // if 
         } // lock
      }
   }
}
