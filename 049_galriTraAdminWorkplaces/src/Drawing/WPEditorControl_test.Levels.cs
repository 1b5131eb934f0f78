/*
 * Handles level switching and editing and mouse-wheel scrolling for the workplace editor. The
 * wheel handler moves one of the two scroll bars and passes the new position to the normal scroll
 * handlers. The cbLevel combo box picks the current level. Its look switches between a bordered
 * style and a gray, underlined one, driven by hover, focus and drop-down flags. Menu handlers
 * create, rename and delete levels, keeping m_Script.Levels and the combo items in step. Another
 * handler moves selected objects to another level and drops relation lines that would then join
 * objects on different levels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


using lanvaria.CStructObject;
using lanvaria.CStructObject.StructCommon;
using lanvaria.CStructObject.StructMapSc;
using lanvaria.Objects;

using Size=System.Drawing.Size;
using Point=System.Drawing.Point;

namespace galriTra.Admin.Workplaces.Drawing {
	/// <summary>
	/// Summary description for WPEditorControl.
	/// </summary>
	public partial class WPEditorControl_test : System.Windows.Forms.UserControl
		, IClientControl
		, IClientKeyDown
		, IgalriTraKeyUp
	{
		private void WPEditorControl_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A zero Delta must stop here, because the sign calculation below divides by
			// Math.Abs(e.Delta).
			if (e.Delta == 0)  return;
			ClearReversAll();

			// Проверить, нужно ли вообще скроллить
			Point mp = new Point(e.X, e.Y);

			Form MyForm = this.ParentForm;
			// The mouse point goes from this control's client space to screen space and then into
			// ScrollH's client space, so the hit test below is made against the horizontal bar
			// itself.
			mp = this.PointToScreen(mp);

			mp = ScrollH.PointToClient(mp);
			bool horz_scroll = ((ModifierKeys& System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift);

			// The horizontal bar scrolls when the pointer is over it or Shift is held; every other
			// wheel turn scrolls vertically.
			if (ScrollH.ClientRectangle.Contains(mp) || horz_scroll) {
				if (!ScrollH.Visible)  return;
				// The step is the sign of Delta times five SmallChanges, and a positive Delta
				// lowers Value. Example: Delta 120, SmallChange 10, Value 200 gives a shift of 50
				// and a new value of 150. At Value 30 the result of -20 is clamped up to Minimum.
				int new_shift = (e.Delta / Math.Abs(e.Delta)) * ScrollH.SmallChange * 5;
				int NewLoc = Math.Max(Math.Min(ScrollH.Value - new_shift, ScrollH.Maximum - ScrollH.LargeChange), ScrollH.Minimum);
				ScrollH.Value = NewLoc;
				ScrollH.Update();
				
				// Setting Value from code does not raise the Scroll event, so the handler is
				// called directly with a ThumbPosition event and a null sender.
				ScrollEventArgs ee = new ScrollEventArgs(ScrollEventType.ThumbPosition, NewLoc);

				ScrollH_Scroll(null, ee);
			} else {

				if (!ScrollV.Visible)  return;
				// This uses the same step and clamping as the horizontal branch.
				int new_shift = (e.Delta / Math.Abs(e.Delta)) * ScrollV.SmallChange*5;
				int NewLoc = Math.Max(Math.Min(ScrollV.Value-new_shift, ScrollV.Maximum - ScrollV.LargeChange), ScrollV.Minimum);
				ScrollV.Value = NewLoc;
				ScrollV.Update();
				
				ScrollEventArgs ee = new ScrollEventArgs(ScrollEventType.ThumbPosition, NewLoc);
				ScrollV_Scroll(null, ee);
			}
		}
		private  static ObjectPanelForm ObjectForm = null;
		/// <summary>
		/// This is the prefix for the Lang lookup keys used in this class.
		/// </summary>
		private  static string m_LangPref="cli.modules.admin.map.";


		private void cbLevel_SelectedValueChanged(object sender, System.EventArgs e)
		{
			lanvaria.Objects.CObjectString o = cbLevel.SelectedItem as lanvaria.Objects.CObjectString;
			if (o == null) return;

			Graphics mesuregraph = Graphics.FromHwnd(cbLevel.Handle);
			SizeF size=mesuregraph.MeasureString(o.Caption,cbLevel.Font,300,ClientStatic.SF_NearNear_dots);
			// The width is the measured caption width plus 25, kept between 100 and 300. Example:
			// a caption measured at 120.3 px gives 121 + 25 = 146.
			int newvalue=(int)Math.Min(300,Math.Max(100,Math.Ceiling(size.Width)+25));
			cbLevel.Width = newvalue;
			// ObjIndex of the combo item is the level id.
			CurrentLevel = (int)o.ObjIndex;
			pBox.Focus();
		}

		private void cbLevel_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}


		/// <summary>
		/// This is the highlighted look. The new Font is built from the current one, so the old
		/// font is disposed only after it has been replaced.
		/// </summary>
		private void MakeLevelBordered() {
			m_LevelBordered = true;
			cbLevel.Properties.Appearance.BorderColor = ClientColors.c_ButtonBackColor [3];

			cbLevel.Properties.Appearance.ForeColor = Color.Black;
			Font oldfont=cbLevel.Font;
			cbLevel.Font = new Font(cbLevel.Font,FontStyle.Regular);
			oldfont.Dispose();
			cbLevel.Refresh();
		}

		private void MakeLevelUnbordered() {
			m_LevelBordered = false;
			cbLevel.Properties.Appearance.BorderColor = Color.White;
			cbLevel.Properties.Appearance.ForeColor = Color.Gray;
			Font oldfont=cbLevel.Font;
			cbLevel.Font = new Font(cbLevel.Font,FontStyle.Underline);
			oldfont.Dispose();
			cbLevel.Refresh();
		}

		private void CheckLevelUnborder() {
			if (!m_LevelBordered) return;
			// The plain look returns only when the pointer is gone, focus is lost and the
			// drop-down is closed. For example, the border stays while the list is open even after
			// MouseLeave.
			if (m_LevelHovered || m_LevelFocused ||m_LevelPopup) return;
			MakeLevelUnbordered();
			pBox.Focus();
		}

		private void CheckLevelBorder() {
			// This guard stops MouseMove from rebuilding the font on every event.
			if (m_LevelBordered) return;
			MakeLevelBordered();
		}

		private void cbLevel_MouseEnter(object sender, System.EventArgs e) {
			m_LevelHovered=true;
			CheckLevelBorder();
		}

		private void cbLevel_MouseHover(object sender, System.EventArgs e)
		{
			m_LevelHovered=true;
			CheckLevelBorder();
		}

		private void cbLevel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_LevelHovered=true;
			CheckLevelBorder();
		}

		private void cbLevel_MouseLeave(object sender, System.EventArgs e)
		{
			m_LevelHovered=false;
			CheckLevelUnborder();
		}

		private void cbLevel_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_LevelPopup = true;
			CheckLevelBorder();
		}

		private void cbLevel_QueryCloseUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_LevelPopup=false;
			CheckLevelUnborder();
		}

		private void cbLevel_GotFocus(object sender, System.EventArgs e)
		{
			m_LevelFocused = true;
			CheckLevelBorder();
		}

		private void cbLevel_LostFocus(object sender, System.EventArgs e)
		{
			m_LevelFocused = false;
			CheckLevelUnborder();
		}

		private void miLevelCreate_Click(object sender, System.EventArgs e)
		{
		        string message="Введите название для нового слоя";
			message=Lang.Get(m_LangPref+"enternewlevelname", message);
			string title=Lang.Get(m_LangPref+"newlevel", "Новый слой");
			string text="";
			if (lanvariaMB.ShowInput(message,  title, ref text) ==  DialogResult.OK) {
				int nextid;
				m_Script.Levels.GetEnumerator();
				// The loop finds the lowest unused non-negative id. Example: with levels {0, 1, 3}
				// it picks 2.
				for  (nextid=0 ;m_Script.Levels.Contains(nextid);nextid++);

				m_Script.Levels[nextid]= text;
				lanvaria.Objects.CObjectString o=new lanvaria.Objects.CObjectString(nextid,text);
				cbLevel.Properties.Items.Add(o);

				o.ToString();
				this.CurrentLevel=nextid;
			}

		}

		private void miLevelRename_Click(object sender, System.EventArgs e)
		{
			
			string oldname = m_Script.Levels[m_CurrentLevel] as string;
			string title="Введите новое название для текущего слоя";
			title = Lang.Get(m_LangPref+"enterlevelname", title);
			string message=oldname;
			string text="";
			// The localized prompt goes first and the old name second, in the same argument order
			// as the create dialog.
			if (lanvariaMB.ShowInput(title,  message, ref text) ==  DialogResult.OK) {
				m_Script.Levels[m_CurrentLevel]= text;

				lanvaria.Objects.CObjectString CurrOject = new lanvaria.Objects.CObjectString(m_CurrentLevel,text);
				// The lookup uses a new instance, so finding the existing entry depends on
				// CObjectString equality rather than on reference identity.
				int CurrIndex=cbLevel.Properties.Items.IndexOf(CurrOject);
				cbLevel.Properties.Items[CurrIndex]=CurrOject;

				// Clearing the selection and setting it again forces a selection change.
				// cbLevel_SelectedValueChanged then re-measures the width for the new caption; on
				// the null pass it returns early.
				cbLevel.SelectedItem=null;
				cbLevel.SelectedItem=CurrOject;
			}

		}

		private void miLevelDeleteSimple_Click(object sender, System.EventArgs e) {
			string message="Удалить слой?";
			message = Lang.Get("cli.modules.admin.map.deletelevel",message);
			if (lanvariaMB.ShowQuestion(message)!=DialogResult.Yes) return;

			int CurLevel=m_CurrentLevel;
			// Level 0 is never removed; only its name is reset to the localized default.
			if (CurLevel==0) {
				string Level0Dir = lanvaria.Objects.Lang.Get("cli.modules.admin.map.level0","Основной слой");;				
				m_Script.Levels[CurLevel]=Level0Dir;
				lanvaria.Objects.CObjectString o=new lanvaria.Objects.CObjectString(CurLevel,Level0Dir);
				int currentindex = cbLevel.Properties.Items.IndexOf(o);
				cbLevel.Properties.Items[currentindex]=o;
				cbLevel.SelectedItem=o;
				this.CurrentLevel = CurLevel;
			} else {
				// On a non-zero level the objects are kept and moved to level 0. Nothing is
				// deleted from the script's objects.
				for (int i=0;i<m_LevelObjectList.Count;i++) {
					CObjectWP obj=m_LevelObjectList[i] as CObjectWP;
					obj.Level=0;
				}
				this.CurrentLevel=0;

				m_Script.Levels.Remove(CurLevel);
				// The caption is a placeholder, so the lookup depends on CObjectString equality
				// not comparing captions.
				lanvaria.Objects.CObjectString o=new lanvaria.Objects.CObjectString(CurLevel," ");
				int currentindex = cbLevel.Properties.Items.IndexOf(o);
				cbLevel.Properties.Items.RemoveAt(currentindex);
			}
		}

		private void miLevelDelete_Click(object sender, System.EventArgs e)
		{
			string message="Удалить слой?";
			message = Lang.Get("cli.modules.admin.map.deletelevel",message);
			if (lanvariaMB.ShowQuestion(message)!=DialogResult.Yes) return;

			int CurLevel=m_CurrentLevel;
			if (CurLevel==0) {
				string Level0Dir = lanvaria.Objects.Lang.Get("cli.modules.admin.map.level0","Основной слой");;
				m_Script.Levels[CurLevel]=Level0Dir;
				// Deleting level 0 removes its objects from the script, except server objects.
				for (int i=0;i<m_Script.ObjectList.Count;i++) {
					CObjectWP obj=m_Script.ObjectList[i] as CObjectWP;
					if (obj.Type==EObjectWPType.wptypeServer) continue;
					if (obj.Level == CurLevel) {
						m_Script.ObjectList.RemoveAt(i);
						// After RemoveAt the next element slides into slot i, and the decrement
						// makes it the next one checked. Example: removing index 2 means the old
						// index 3 is tested as 2.
						i--;
					}
				}
				// Lines listed for the current level are removed from the script's line list.
				for (int i=0;i<m_LevelLineList.Count;i++) {
					CRelationLine l=m_LevelLineList[i] as CRelationLine;
					m_Script.LineList.Remove(l);
				}
				lanvaria.Objects.CObjectString o=new lanvaria.Objects.CObjectString(CurLevel,Level0Dir);
				int currentindex = cbLevel.Properties.Items.IndexOf(o);
				cbLevel.Properties.Items[currentindex]=o;
				cbLevel.SelectedItem=o;
				this.CurrentLevel = CurLevel;
			} else {
				// On a non-zero level every object on it is removed, server objects included.
				for (int i=0;i<m_Script.ObjectList.Count;i++) {
					CObjectWP obj=m_Script.ObjectList[i] as CObjectWP;
					if (obj.Level == CurLevel) {
						m_Script.ObjectList.RemoveAt(i);
						i--;
					}
				}
				for (int i=0;i<m_LevelLineList.Count;i++) {
					CRelationLine l=m_LevelLineList[i] as CRelationLine;
					m_Script.LineList.Remove(l);
				}
				this.CurrentLevel=0;

				m_Script.Levels.Remove(CurLevel);
				lanvaria.Objects.CObjectString o=new lanvaria.Objects.CObjectString(CurLevel," ");
				int currentindex = cbLevel.Properties.Items.IndexOf(o);
				cbLevel.Properties.Items.RemoveAt(currentindex);
			}

		}

		private void miLevelDyn_Click(object sender, System.EventArgs e)
		{
			MenuItem mi=sender as MenuItem;
			// m_HashMiIndex maps the clicked menu item's Index to the target level id.
			int Level = (int)m_HashMiIndex[mi.Index];

			// The first pass moves only selected objects that are not servers and are on the
			// current level.
			for (int i=0;i<SelectedObjects.Count;i++) {
				CObjectWP o=SelectedObjects[i] as CObjectWP;
				if (o.Type==EObjectWPType.wptypeServer) continue;
				if (o.Level == m_CurrentLevel) {
					o.Level= Level;
				}
			}

			// The second pass takes the selected non-server objects off the current level's list
			// and sorts out their lines.
			for (int i=0;i<SelectedObjects.Count;i++) {
				CObjectWP o=SelectedObjects[i] as CObjectWP;
				if (o.Type==EObjectWPType.wptypeServer) continue;
				m_LevelObjectList.Remove(o);
				RelationLineItemCollection Coll = ObjectLineHash[o.Id] as RelationLineItemCollection;

				if (Coll!=null) {
					for (int j=Coll.Count-1;j>=0;j--) {
						CRelationLine l=Coll[j] as CRelationLine;
						CObjectWP o2 = null;
						// o2 is the line's other end.
						if (l.Object1!=o) {
							o2=l.Object1;
						} else {
							o2=l.Object2;
						}
						// A line is deleted through OperationDeleteLine when its other end now
						// sits on a different level and is not a server object. Otherwise the line
						// is only removed from m_LevelLineList.
						if (o.Level != o2.Level && o2.Type!=EObjectWPType.wptypeServer) {
							OperationDeleteLine(l);
							continue;
						} else {
							m_LevelLineList.Remove(l);
						}
					}
				}
			}

			UnselectObjects(true);

		}


	}
}
