using System;
using System.Drawing;
using galriTra.Controls;
using galriTra.Controls.FormObjectInspector;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using galriTra.FormDesigner.Common;


namespace galriTra.FormDesigner.Controls {
    /// <summary>
    /// Общий интерфейс для всех элементов дизайнера
    /// </summary>
    public interface IFormControl {
       
        /// <summary>
        /// Container is read-write, unlike Parent below, which has only a getter.
        /// </summary>
        FormCtrl Container {
            get;
            set;
        }
        Point Location {
            get;
            set;
        }

        /// <summary>
        /// Ресайз дочерних контролов по данным элемента
        /// </summary>
        void Resize();

        /// <summary>
        /// Read-only in this contract: callers cannot set the size through it. Resize and
        /// UpdateSize are the only size-related members exposed here.
        /// </summary>
        Size Size {          
            get;
        }

        /// <summary>
        /// Тип объекта
        /// </summary>
        EFormObject Type {
            get;
        }

        /// <summary>
        /// The sender is itself an IFormControl, so holders and child elements can report size
        /// changes through this one method.
        /// </summary>
        void UpdateSize(IFormControl sender);

        /// <summary>
        /// Контрол-владелец
        /// </summary>
        IFormHolder Parent {
            get;
        }

        AbstractExecuter Executer {
            get;
        }
    }

    /// <summary>
    /// Общий интерфейс для элементов, которые содержат в себе другие элементы (обычно, панели)
    /// </summary>
    public interface IFormHolder : IFormControl, IForm {

        /// <summary>
        /// Holders are also IFormControl, so a holder can be placed inside another holder.
        /// </summary>
        UserPaintPanel Panel {
            get;
        }
    }

    /// <summary>
    /// Интерфейс для коллекций объектов для использования в IFormHolder'ах
    /// </summary>
    public interface IFormControlCollection : System.Collections.IList {
        /// <summary>
        /// Typed as IForm rather than IFormHolder, so a collection can belong to any IForm.
        /// </summary>
        IForm Parent {
            get;
        }

        void Refresh();
    }

    /// <summary>
    /// Общий интерфейс для всех дочерних элементов панелей
    /// </summary>
    public interface IFormUIControl :IFormControl, IForm, ISelectable, IDisposable, IDataSync {
        /// <summary>
        /// Write-only: the interval is passed in, but there is no getter to read it back.
        /// </summary>
        int LeftInterval {
            set;
        }

        /// <summary>
        /// Takes a change to the font size, not an absolute size.
        /// </summary>
        void SetFont(int nFontDelta);

        void PauseRequired(Boolean value);
    }

}
