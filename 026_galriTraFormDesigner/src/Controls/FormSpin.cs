/*
 * Wraps a lanvariaSpinEdit2 numeric spin editor as a form element inside a FormCell, for use both
 * in the designer and at run time. Each constructor runs Init first, which creates the editor and
 * stores it in m_Control; the properties below cast m_Control and rely on that order. The element
 * then either binds an existing data object or creates a new DataSpin and adds it to the parent's
 * item collection. DataSync copies the increment, bounds, edit flag and initial value from the
 * DataSpin into the editor, checking each one and throwing InvalidPropertyValueException on bad
 * input. Under a Runner, value changes are reported to subscribers through RunnerValueChanged.
 */
#region using
using System;
using System.Windows.Forms;
using System.Drawing;
using lanvaria.Objects;
#endregion using

namespace galriTra.FormDesigner.Controls
{
    public class FormSpin : AbstractFormUICompositControl, IFormUIControl
    {
        #region Constants

        /// <summary>
        /// Высота текста
        /// </summary>
        public const int m_set_nTextHeight = 13;

        /// <summary>
        /// Внутреннее начальное смещение элемента
        /// </summary>
        public static readonly Point m_set_StartLocation = new Point(1, 1);
        #endregion Constants

        #region Свойства

        /// <summary>
        /// Значение
        /// </summary>
        private decimal m_nValue = 0;
        /// <summary>
        /// Значение
        /// </summary>
        public decimal Value
        {
            // The getter reads from the editor, not from m_nValue, so it reflects what the user
            // typed or spun; m_nValue only records the last value assigned through this setter.
            get { return Convert.ToDecimal(((galriTra.Controls.lanvariaSpinEdit2)m_Control).Value); }
            set
            {
                m_nValue = value;
                ((galriTra.Controls.lanvariaSpinEdit2)m_Control).Value = value;
            }
        }

        /// <summary>
        /// Минимальное значение
        /// </summary>
        private decimal m_nMinValue = 0;
        /// <summary>
        /// Минимальное значение
        /// </summary>
        public decimal MinValue
        {
            // As with Value, the getter reads the editor, so this returns whatever bound the
            // editor currently holds.
            get { return Convert.ToDecimal(((galriTra.Controls.lanvariaSpinEdit2)m_Control).MinValue); }
            set
            {
                m_nMinValue = value;
                ((galriTra.Controls.lanvariaSpinEdit2)m_Control).MinValue = value;
            }
        }

        /// <summary>
        /// Максимальное значение
        /// </summary>
        private decimal m_nMaxValue = 0;
        /// <summary>
        /// Максимальное значение
        /// </summary>
        public decimal MaxValue
        {
            // The getter reads the editor's upper bound; DataSync reads this before overwriting it
            // so it can restore it after a failed min/max check.
            get { return Convert.ToDecimal(((galriTra.Controls.lanvariaSpinEdit2)m_Control).MaxValue); }
            set
            {
                m_nMaxValue = value;
                ((galriTra.Controls.lanvariaSpinEdit2)m_Control).MaxValue = value;
            }
        }

        /// <summary>
        /// Инкремент
        /// </summary>
        private decimal m_nIncrement;
        /// <summary>
        /// Инкремент
        /// </summary>
        public decimal Increment
        {
            // The setter passes the value straight to the editor; DataSync rejects anything below
            // 1 before calling it.
            get { return Convert.ToDecimal(((galriTra.Controls.lanvariaSpinEdit2)m_Control).Increment); }
            set
            {
                m_nIncrement = value;
                ((galriTra.Controls.lanvariaSpinEdit2)m_Control).Increment = value;
            }
        }

        /// <summary>
        /// Возможность редактирования
        /// </summary>
        private bool m_bCanEdit;
        /// <summary>
        /// Возможность редактирования
        /// </summary>
        public bool CanEdit
        {
            // Unlike the numeric properties, the getter returns the stored flag, because the
            // setter applies it to the editor only when m_Control exists.
            get { return m_bCanEdit; }
            set
            {
                m_bCanEdit = value;
                if (m_Control != null)
                {
                    // Disabling hides the text part of the editor and clears its text; enabling
                    // restores the standard style but does not put the cleared text back.
                    if (value)
                        ((galriTra.Controls.lanvariaSpinEdit2)m_Control).Properties.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
                    else
                    {
                        ((galriTra.Controls.lanvariaSpinEdit2)m_Control).Properties.TextEditStyle = galriTra.Controls.TextEditStyles.HideTextEditor;
                        ((galriTra.Controls.lanvariaSpinEdit2)m_Control).Text = String.Empty;
                    }
                }
            }
        }
        #endregion Свойства

        #region Конструкторы и инициализация
        /// <summary>
        /// Binds an existing data object, with an empty caption: Init builds the editor, then Data
        /// is assigned, then InitAfter_Data attaches the run-time handler, so Data is set before
        /// that step.
        /// </summary>
        public FormSpin(FormCell Parent, lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject Data)
            : base(Parent, m_set_StartLocation, "")
        {
            Init();
            this.Data = Data;
            InitAfter_Data();
        }

        /// <summary>
        /// Builds a new element: creates a DataSpin owned by the parent's data with DefaultText and
        /// registers it in Parent.Data.ItemCollection before InitAfter runs.
        /// </summary>
        public FormSpin(FormCell Parent, Point Location)
            : base(Parent, Location, "#Поле ввода")
        {
            Init();

            Data = new lanvaria.Service.ScriptLogicSpace.Talk.Form.DataSpin(Parent.Data, DefaultText);
            Parent.Data.ItemCollection.Add(Data);

            InitAfter();
        }

        /// <summary>
        /// Places a new element at m_set_StartLocation, which is (1, 1).
        /// </summary>
        public FormSpin(FormCell Parent)
            : this(Parent, m_set_StartLocation)
        {
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        private void Init()
        {
            // Установка типа объекта
            m_Type = lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.EFormObject.fSpin;

            // In the designer the editor is made read-only and its text box is hidden, so clicks
            // do not edit the value, and its mouse moves are passed to the panel's mouse-move
            // handler.
            galriTra.Controls.lanvariaSpinEdit2 ctrlControl = new galriTra.Controls.lanvariaSpinEdit2();
            // Проверка на запуск в дизайнере
            if (Executer is Designer)
            {
                ctrlControl.ReadOnly = true;
                ctrlControl.Properties.ReadOnly = true;
                ctrlControl.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.HideTextEditor;
                // Обработка перемещения мыши
                ctrlControl.MouseMove += new MouseEventHandler(SpinEdit_MouseMove);
            }
            // m_Control must be assigned before UpdateColors, which casts it to the spin editor
            // type.
            m_Control = ctrlControl;
            ctrlControl.Text = DefaultText;
            ctrlControl.Width = m_set_MinWidth;
            // m_nWidth is taken from the editor after its width is set to m_set_MinWidth.
            m_nWidth = m_Control.Width;
            ctrlControl.Parent = Panel;

            UpdateColors();
        }

        /// <summary>
        /// После установки данных
        /// </summary>
        public override void InitAfter_Data()
        {
            // The value-changed handler is attached only under a Runner, so in the designer editor
            // changes never raise RunnerValueChanged.
            base.InitAfter_Data();
            if (Executer is Runner)
                ((galriTra.Controls.lanvariaSpinEdit2)m_Control).EditValueChanged += new EventHandler(Spin_EditValueChanged);
        }
        #endregion Конструкторы и инициализация

        #region Обновление внешнего вида
        /// <summary>
        /// Обновление цветов
        /// </summary>
        protected override void UpdateColors()
        {
            lanvaria.Service.ScriptLogicSpace.Talk.Form.DataGroup DataGroup = null;
            FormGroup Group = ParentGroup;
            if (Group != null)
                DataGroup = Group.Data;
            // Default colors come from the container when there is no parent group or the group
            // has no back color. Otherwise borders are the group color darkened by 0.4 and the
            // disabled background is the group color grayed by 0.4, with black text and gray
            // disabled text.
            bool DefaultColors = DataGroup == null || DataGroup.BackColor == null;

            Color BordersColor = DefaultColors ? Container.ColorElementBorder : StaticFunctions.GetDarkerColor(DataGroup.BackColor.Colour, 0.4);
            Color TextColor = DefaultColors ? Container.ColorElementText : Color.Black;
            // The editor background is white in both cases.
            Color BackColor = Color.White;
            Color DisabledBackColor = DefaultColors ? Container.ColorElementDisabledBack : StaticFunctions.GetGrayerColor(DataGroup.BackColor.Colour, 0.4);
            Color DisabledTextColor = DefaultColors ? Container.ColorElementDisabledText : Color.Gray;
            // Each color is set both on the editor's own property and on the matching Properties
            // appearance with its Use flag turned on, so both routes show the same color; the
            // focused border matches the normal border.
            galriTra.Controls.lanvariaSpinEdit2 Control = (galriTra.Controls.lanvariaSpinEdit2)m_Control;
            Control.MainColor = BordersColor;
            Control.BorderColor = BordersColor;
            Control.Properties.Appearance.Options.UseBorderColor = true;
            Control.Properties.Appearance.BorderColor = BordersColor;
            Control.BackColor = BackColor;
            Control.Properties.Appearance.BackColor = BackColor;
            Control.ForeColor = TextColor;
            Control.Properties.Appearance.ForeColor = TextColor;
            Control.DisabledBorderColor = BordersColor;
            Control.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            Control.Properties.AppearanceDisabled.BorderColor = BordersColor;
            Control.DisabledBackColor = DisabledBackColor;
            Control.Properties.AppearanceDisabled.Options.UseBackColor = true;
            Control.Properties.AppearanceDisabled.BackColor = DisabledBackColor;
            Control.DisabledForeColor = DisabledTextColor;
            Control.Properties.AppearanceDisabled.Options.UseForeColor = true;
            Control.Properties.AppearanceDisabled.ForeColor = DisabledTextColor;
            Control.Properties.AppearanceFocused.Options.UseBorderColor = true;
            Control.Properties.AppearanceFocused.BorderColor = BordersColor;
        }

        /// <summary>
        /// Обновить размер
        /// </summary>
        /// <param name="sender"></param>
        public override void UpdateSize(IFormControl sender)
        {
            // This override, UpdateLayout, Resize and UserPaintPanel_MouseDown only call the base
            // implementation.
            base.UpdateSize(sender);
        }

        /// <summary>
        /// Обновляет расположение і размер элемента
        /// </summary>
        public override void UpdateLayout()
        {
            base.UpdateLayout();
        }

        /// <summary>
        /// Изменение размера
        /// </summary>
        public override void Resize()
        {
            base.Resize();
        }
        #endregion Обновление внешнего вида

        #region События элементов

        /// <summary>
        /// При нажатии мыши на панели текста
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        public override void UserPaintPanel_MouseDown(object sender, MouseEventArgs e)
        {
            base.UserPaintPanel_MouseDown(sender, e);
        }
        #endregion События элементов

        #region Работа с данными
        /// <summary>
        /// Базовая линия
        /// </summary>
        protected override int BaseLine
        {
            // Скорректированное смещение
            get { return base.BaseLine + 1; }
        }
        /// <summary>
        /// Синхронизация данных
        /// </summary>
        /// <exception cref="galriTra.Controls.FormObjectInspector.InvalidPropertyValueException">Ошибка при синхронизации данных.</exception>
        public override void DataSync()
        {
            // The base sync runs first; the checks below expect Data to be a DataSpin.
            base.DataSync();
            lanvaria.Service.ScriptLogicSpace.Talk.Form.DataSpin spin = Data as lanvaria.Service.ScriptLogicSpace.Talk.Form.DataSpin;

            // Проверка корректности инкремента
            if (spin.Increment < 1)
            {
                string errString = "Недопустимое значение инкремента";
                errString = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.incrementincorrect", errString);
                throw new galriTra.Controls.FormObjectInspector.InvalidPropertyValueException(errString);
            }
            Increment = spin.Increment;
            // The previous bounds are kept for rollback; each stays 0 when its bound is not a
            // constant.
            decimal oldMin = 0;
            decimal oldMax = 0;

            // Only constant bounds are applied, and other argument types leave the editor's bound
            // as it is. Utils.IsNullInt receives int.MinValue as its fallback, and any exception
            // from converting or assigning becomes an InvalidPropertyValueException.
            if (spin.MinValue != null && spin.MinValue.ArgType == lanvaria.Service.ScriptLogicSpace.EArgumentType.vConstant)
            {
                try
                {
                    oldMin = MinValue;
                    MinValue = Utils.IsNullInt(spin.MinValue.Value, int.MinValue);
                }
                catch
                {
                    // The message is looked up through Lang.Get, with the Russian text as the
                    // default.
                    string errString = "Недопустимое минимальное значение";
                    errString = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.minvalueincorrect", errString);
                    throw new galriTra.Controls.FormObjectInspector.InvalidPropertyValueException(errString);
                }
            }

            // Same handling as the minimum, with int.MaxValue as the fallback.
            if (spin.MaxValue != null && spin.MaxValue.ArgType == lanvaria.Service.ScriptLogicSpace.EArgumentType.vConstant)
            {
                try
                {
                    oldMax = MaxValue;
                    MaxValue = Utils.IsNullInt(spin.MaxValue.Value, int.MaxValue);
                }
                catch
                {
                    string errString = "Недопустимое максимальное значение";
                    errString = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.maxvalueincorrect", errString);
                    throw new galriTra.Controls.FormObjectInspector.InvalidPropertyValueException(errString);
                }
            }

            // The cross-check runs only when both bounds are constants. For min 10 and max 5, both
            // are first applied, then restored to the saved values before throwing; the increment
            // set earlier is kept.
            if (spin.MinValue != null && spin.MinValue.ArgType == lanvaria.Service.ScriptLogicSpace.EArgumentType.vConstant &&
                spin.MaxValue != null && spin.MaxValue.ArgType == lanvaria.Service.ScriptLogicSpace.EArgumentType.vConstant &&
                MinValue > MaxValue)
            {
                MinValue = oldMin;
                MaxValue = oldMax;
                string errString = "Минимальное значение не должно превышать максимального";
                errString = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.minmaxvalueerror", errString);
                throw new galriTra.Controls.FormObjectInspector.InvalidPropertyValueException(errString);
            }

            // The edit flag is applied only after the bounds have passed their checks.
            CanEdit = spin.CanEdit;

            try
            {
                // The initial value comes from a constant Text, with 0 passed as the fallback, and
                // is set after the bounds so the editor already holds the new range.
                if (spin.Text != null && spin.Text.ArgType == lanvaria.Service.ScriptLogicSpace.EArgumentType.vConstant)
                {
                    Value = Utils.IsNullInt(spin.Text.Value, 0);
                }
            }
            catch
            {
                string errString = "Недопустимое значение";
                errString = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.valueincorrect", errString);
                throw new galriTra.Controls.FormObjectInspector.InvalidPropertyValueException(errString);
            }
        }
        #endregion Работа с данными

        #region События для Runner'а
        /// <summary>
        /// Attached only in the designer, from Init.
        /// </summary>
        private void SpinEdit_MouseMove(object sender, MouseEventArgs e)
        {
            m_Panel_MouseMove(sender, e);
        }

        /// <summary>
        /// Событие проиходит всякий раз при отсылке мессенджером или выполнения скрипта сообщения FormValueChanged
        /// </summary>
        public event EventHandler RunnerValueChanged;
        /// <summary>
        /// Смена состояния элемента
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        protected override void Check_CheckedChanged(object sender, EventArgs e)
        {
            // The base handler runs first; subscribers are then notified only under a Runner.
            base.Check_CheckedChanged(sender, e);
            // Отлавливание вызова события
            if (Executer is Runner && RunnerValueChanged != null)
                RunnerValueChanged(this, e);
        }

        /// <summary>
        /// Attached only under a Runner, from InitAfter_Data; the Runner check is repeated here.
        /// </summary>
        private void Spin_EditValueChanged(object sender, EventArgs e)
        {
            // Отлавливание вызова события
            if (Executer is Runner && RunnerValueChanged != null)
                RunnerValueChanged(this, e);
        }

        /// <summary>
        /// Для сообщения FormValueChanged не только со стороны клиента но и трансляции со сервера
        /// </summary>
        internal void GenValueChanged()
        {
            // Raises the same event as the editor's handlers, passing a new EventArgs because
            // there is no source event to forward.
            if (Executer is Runner && RunnerValueChanged != null)
                RunnerValueChanged(this, new EventArgs());
        }
        #endregion
    }
}
