/*
 * Static helpers that show modal message boxes. Each Show method builds a new MsgBox and sets its
 * style, icon and message, plus a default value for input styles. It stores the box in currentMB
 * so CloseDialog can close the latest one, shows it modally and returns its DialogResult. Typed
 * input comes back through NewValue, readable as TextValue, or through a ref argument.
 * Accept-style boxes are also kept in a synchronized list while open, so CloseReserveDlgAll can
 * close them from outside; ShowLogin builds its own form instead.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Activation.Components
{
	// Небольшая заплатка - MessageBox с жестко заданным шрифтом
	public class lanvariaMB
	{
		/// <summary>The box the Show methods open, under the name the client's screens give it.</summary>
		public class MsgBox : Components.MsgBox { }

		/// <summary>
		/// Holds the value typed into the last box shown by ShowCoffee, ShowInput(Text, Default),
		/// ShowInput(Text) or Show, and is shared by every caller. The ref overload of ShowInput
		/// does not touch it.
		/// </summary>
		public static string NewValue = "";

		public static string TextValue { get { return NewValue; } }

		/// <summary>
		/// Starts as an unshown box, so CloseDialog has something to close before any Show call.
		/// Each Show method except ShowLogin replaces it.
		/// </summary>
		static MsgBox currentMB = new MsgBox();
		public static void CloseDialog()
		{
			currentMB.CanClose = true;
			currentMB.Close();
		}
		static ArrayList shownReserveDlg = System.Collections.ArrayList.Synchronized(new ArrayList());//нужены для закрытия этих диалогов когда мы отключаемся
		public static void CloseReserveDlgAll()
		{
			lock(shownReserveDlg.SyncRoot)
			{
				// The loop walks backwards so that RemoveAt does not shift entries still to be
				// visited. The handle is read before closing for the log line, and CanClose is
				// raised before Close, as in CloseDialog.
				for(int i=shownReserveDlg.Count-1;i>=0;i--)
				{
					MsgBox mb = shownReserveDlg[i] as MsgBox;
					IntPtr h = mb.Handle;
					shownReserveDlg.RemoveAt(i);
					mb.CanClose = true;
					mb.Close();
					ClientStatic.LogCommon("odf","Closed reserve dialog qry h="+h.ToString()+" ("+mb.Handle.ToString()+")");
				}
			}
		}
		#region BaseMethods
		public static System.Windows.Forms.DialogResult ShowAlert(string Text)//уведомление
		{
			MsgBox mb = new MsgBox();
			mb.Style		= StyleType.mbsOk;
			mb.IconStyle	= IconStyleType.mbisAlert;
			mb.Message	= Text;
			currentMB = mb;
			mb.ShowDialog();
			return mb.DialogResult;
		}
		public static System.Windows.Forms.DialogResult ShowError(string Text)//уведомление
		{
			MsgBox mb = new MsgBox();
			mb.Style	= StyleType.mbsOk;
			mb.IconStyle = IconStyleType.mbisError;
			mb.Message	= Text;
			currentMB = mb;
			mb.ShowDialog();
			return mb.DialogResult;
		}
		public static System.Windows.Forms.DialogResult ShowInfo(string Text)//уведомление
		{
			MsgBox mb = new MsgBox();
			mb.Style	= StyleType.mbsOk;
			mb.IconStyle = IconStyleType.mbisInfo;
			mb.Message	= Text;
			currentMB = mb;
			mb.ShowDialog();
			return mb.DialogResult;
		}
		public static System.Windows.Forms.DialogResult ShowQuestion(string Text, StyleType Type)
		{
			MsgBox mb = new MsgBox();
			mb.Style	= Type;
			mb.IconStyle = IconStyleType.mbisQuestion;
			mb.Message	= Text;
			currentMB = mb;
			mb.ShowDialog();
			return mb.DialogResult;
		}
		public static System.Windows.Forms.DialogResult ShowQuestion(string Text)
		{
			return ShowQuestion(Text,StyleType.mbsYesNo);
		}
		/// <summary>
		/// An input-style box with the coffee icon, whose typed value goes to NewValue.
		/// </summary>
		public static System.Windows.Forms.DialogResult ShowCoffee(string Text)//вопрос
		{
			MsgBox mb = new MsgBox();
			mb.Style		= StyleType.mbsInput;
			mb.IconStyle	= IconStyleType.mbisCoffee;
			mb.Message	= Text;
			currentMB = mb;
			mb.ShowDialog();
			NewValue = mb.Value;
			return mb.DialogResult;
		}
		public static System.Windows.Forms.DialogResult ShowInput(string Text, string Default, ref string ReturnValue)//вопрос
		{
			MsgBox mb = new MsgBox();
			mb.Style		= StyleType.mbsInput;
			mb.IconStyle	= IconStyleType.mbisQuestion;
			mb.Message		= Text;
			mb.DefaultValue	= Default;
			currentMB = mb;
			mb.ShowDialog();
			ReturnValue		= mb.Value;
			return mb.DialogResult;
		}
		public static System.Windows.Forms.DialogResult ShowInput(string Text, string Default)//вопрос
		{
			MsgBox mb = new MsgBox();
			mb.Style		= StyleType.mbsInput;
			mb.IconStyle	= IconStyleType.mbisQuestion;
			mb.Message		= Text;
			mb.DefaultValue	= Default;
			currentMB = mb;
			mb.ShowDialog();
			NewValue		= mb.Value;
			return mb.DialogResult;
		}
		public static System.Windows.Forms.DialogResult ShowInput(string Text)//вопрос
		{
			// Delegates with an empty default, so the typed value lands in NewValue.
			return ShowInput(Text,"");
		}
		public static System.Windows.Forms.DialogResult ShowAcceptCall(string Text)//принятие звонка
		{
			MsgBox mb = new MsgBox();
			mb.Style = StyleType.mbsAccept;
			mb.IconStyle = IconStyleType.mbisAlert;
			mb.Message = Text;
			currentMB = mb;
			// Reading Handle forces the window handle to exist before ShowDialog so it can be
			// logged; the closing log prints it next to the handle the box has then.
			IntPtr h = mb.Handle;
			ClientStatic.LogCommon("odf","Shown reserve dialog h="+h.ToString());
			// The box is listed only while ShowDialog blocks. If CloseReserveDlgAll has already
			// removed it, Remove finds nothing and does nothing.
			lock(shownReserveDlg.SyncRoot) {shownReserveDlg.Add(mb);}
			mb.ShowDialog();
			lock(shownReserveDlg.SyncRoot) {shownReserveDlg.Remove(mb);}
			ClientStatic.LogCommon("odf","Closed reserve dialog slf h="+h.ToString()+" ("+mb.Handle.ToString()+")");
			return mb.DialogResult;
		}
		public static System.Windows.Forms.DialogResult ShowAcceptNone(string Text)//принятие звонка
		{
			MsgBox mb = new MsgBox();
			mb.Style = StyleType.mbsNone;
			mb.IconStyle = IconStyleType.mbisAlert;
			mb.Message = Text;
			currentMB = mb;
			IntPtr h = mb.Handle;
			ClientStatic.LogCommon("odf","Shown reserve accept dialog h="+h.ToString());
			lock(shownReserveDlg.SyncRoot) {shownReserveDlg.Add(mb);}
			mb.ShowDialog();
			lock(shownReserveDlg.SyncRoot) {shownReserveDlg.Remove(mb);}
			ClientStatic.LogCommon("odf","Closed reserve accept dialog slf h="+h.ToString()+" ("+mb.Handle.ToString()+")");
			return mb.DialogResult;
		}
		public static System.Windows.Forms.DialogResult Show(string Text, StyleType Type, IconStyleType IconType, string Default)
		{
			MsgBox mb = new MsgBox();
			mb.Style = Type;
			mb.IconStyle = IconType;
			mb.Message = Text;
			mb.DefaultValue = Default;
			currentMB = mb;
			mb.ShowDialog();
			NewValue = mb.Value;
			return mb.DialogResult;
		}
		public static System.Windows.Forms.DialogResult Show(string Text, StyleType Type, IconStyleType IconType)
		{
			return Show(Text,Type,IconType,"");
		}
		/// <summary>
		/// Asks for the login and password a server (realm) wants; on OK they come back in User and
		/// Password, otherwise those keep their values.
		/// </summary>
		public static System.Windows.Forms.DialogResult ShowLogin(string Server, string Realm, ref string User, ref string Password)
		{
			// The using block disposes the form, and with it the controls added to it, when the
			// method returns.
			using (Form f = new Form())
			{
				f.Text = Server;
				f.FormBorderStyle = FormBorderStyle.FixedDialog;
				f.StartPosition = FormStartPosition.CenterScreen;
				f.MinimizeBox = f.MaximizeBox = f.ShowInTaskbar = false;
				f.ClientSize = new Size(320, 132);
				// The fields start with the caller's values, so a repeated prompt shows the last
				// login entered.
				TextBox user = new TextBox { Text = User, Bounds = new Rectangle(12, 44, 296, 20) };
				TextBox pass = new TextBox { Text = Password, Bounds = new Rectangle(12, 70, 296, 20), UseSystemPasswordChar = true };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(140, 100, 80, 24) };
				Button cancel = new Button { Text = Lang.Get("cli.buttons.cancel", "Отмена"), DialogResult = DialogResult.Cancel, Bounds = new Rectangle(228, 100, 80, 24) };
				f.Controls.AddRange(new Control[] { new Label { Text = Server + "\r\n" + Realm, Bounds = new Rectangle(12, 8, 296, 32) }, user, pass, ok, cancel });
				// Enter presses OK and Escape presses Cancel through AcceptButton and
				// CancelButton.
				f.AcceptButton = ok;
				f.CancelButton = cancel;
				DialogResult r = f.ShowDialog();
				if (r == DialogResult.OK)
				{
					User = user.Text;
					Password = pass.Text;
				}
				return r;
			}
		}
		#endregion
	}
}
