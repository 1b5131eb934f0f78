using System.Windows.Forms;

using lanvaria;
using galriTra.Activation.Controls;

namespace galriTra.Activation.Components
{
    /// <summary>
    /// Виды типа прокси
    /// </summary>
    public enum EAProxyMode
    {
        /// <summary>
        /// Прокси не используется
        /// </summary>
        None = 0,
        /// <summary>
        /// HTTP без авторизации
        /// </summary>
        UseHttp = 11,
        /// <summary>
        /// HTTP с авторизацией
        /// </summary>
        UseHttpBaseAuth = 12,
        /// <summary>
        /// SOCKS5 без авторизации
        /// </summary>
        UseSocks5 = 21,
        /// <summary>
        /// SOCKS5 с авторизацией
        /// </summary>
        UseSocks5BaseAuth = 22
    }

    /// <summary>
    /// Возможные режимы, между которыми можно переключаться на форме окна Активации
    /// </summary>
    public enum EAMode
    {
        /// <summary>
        /// Тип не определён
        /// </summary>
        None = 0,
        /// <summary>
        /// L01_Product - режим отображения продукта
        /// </summary>
        L01_Product = 1,
        /// <summary>
        /// L02_AttachMode - режим привязывания
        /// </summary>
        L02_AttachMode = 2,
        /// <summary>
        /// L03_OperationMode - режим выбора метода активации: автоматическая/ручная
        /// </summary>
        L03_OperationMode = 3,
        /// <summary>
        /// L04_ActivationMode - режим активации
        /// </summary>
        L04_ActivationMode = 4,
        /// <summary>
        /// L05_AutoFields - начало автоматической активации
        /// </summary>
        L05_AutoFields = 5,
        /// <summary>
        /// L06_AutoConnectionMode - подключение к интернету
        /// </summary>
        L06_AutoConnectionMode = 6,
        /// <summary>
        /// L07_AutoWait - ожидание ответа с сервера
        /// </summary>
        L07_AutoWait = 7,
        /// <summary>
        /// L08_AutoInetError - ошибка подключения к интенету
        /// </summary>
        L08_AutoInetError = 8,
        /// <summary>
        /// L09_AutoSrvError - ошибка ответа с сервера
        /// </summary>
        L09_AutoSrvError = 9,
        /// <summary>
        /// L10_ManualFields - ручная активация
        /// </summary>
        L10_ManualFields = 10,
        /// <summary>
        /// L11_ManualError - ошибка ручной активации
        /// </summary>
        L11_ManualError = 11,
        /// <summary>
        /// L12_Exception - предупреждение  ошибке работы программы
        /// </summary>
        L12_Exception = 12,
        /// <summary>
        /// L13_Success - успешное выполнение активации
        /// </summary>
        L13_Success = 13
    }

    /// <summary>
    /// Виды типа активации
    /// </summary>
    public enum EAActivationType
    {
        /// <summary>
        /// Тип не определён
        /// </summary>
        None = 0,
        /// <summary>
        /// Автоматическая активация
        /// </summary>
        Auto = 1,
        /// <summary>
        /// Ручная активация
        /// </summary>
        Manual = 2
    }

    /// <summary>
    /// Виды типа регистрации ключа
    /// </summary>
    public enum EARegType
    {
        /// <summary>
        /// The same names and numbers appear in AssemblyInfo.aEARegType, so both must change
        /// together. None, at zero, is also what an unset field of this type holds.
        /// </summary>
        None = 0,
        Dongle = 1,
        Computer = 2
    }

    /// <summary>
    /// Виды линии бэвэла
    /// </summary>
    public enum EBevelType
    {
        /// <summary>
        /// These values must match AssemblyInfo.aBevelType. They run 0 to 3 with no gaps, one for
        /// each side of the bevel.
        /// </summary>
        LineTop = 0,
        LineBottom = 1,
        LineRight = 2,
        LineLeft = 3
    }

    /// <summary>
    /// Виды иконок для мессаг-боксов
    /// </summary>
    public enum IconStyleType
    {
        /// <summary>
        /// Each value here must match AssemblyInfo.aIconStyleType entry by entry, so a lookup by
        /// name and a cast to this enum give the same icon.
        /// </summary>
        mbisNone = 0,
        mbisError = 1,
        mbisQuestion = 2,
        mbisInfo = 3,
        mbisAlert = 4,
        mbisCoffee = 5,
        /// <summary>The name the client's screens use for mbisQuestion.</summary>
        Question = mbisQuestion
    }

    /// <summary>
    /// Виды левой части мессаг-бокса
    /// </summary>
    public enum StyleType
    {
        /// <summary>
        /// These numbers must stay equal to the ones in AssemblyInfo.aStyleType, which maps the
        /// same names to the same values; renumbering or inserting a member here without changing
        /// that table makes a name lookup give a different button set.
        /// </summary>
        mbsNone = 0,
        mbsOk = 1,
        mbsOkCancel = 2,
        mbsYesNo = 3,
        mbsYesNoCancel = 4,
        mbsAccept = 5,
        mbsInput = 6,
        mbsOther = 7,
        mbsOtherInput = 8,
        /// <summary>
        /// The two local-server styles come last, at 9 and 10, so adding a style elsewhere in the
        /// list would shift them out of step with the table.
        /// </summary>
        mbsLocalServer = 9,
        mbsLocalServerCancel = 10,
        /// <summary>
        /// The names the client's screens use: the same button sets (Warning and QuestionCancel ask
        /// Yes, No or Cancel; List asks for a name, prefilled with the default).
        /// </summary>
        YesNo = mbsYesNo,
        YesNoCancel = mbsYesNoCancel,
        Warning = mbsYesNoCancel,
        QuestionCancel = mbsYesNoCancel,
        List = mbsInput,
        LocalServerCancel = mbsLocalServerCancel
    }

    #region Делегаты

    /// <summary>
    /// Метод, выполняющий запрос при активации
    /// </summary>
    /// <param name="asObj"></param>
    public delegate void ConnectAServerInvoker(AAsyncStateObject asObj);

    /// <summary>
    /// Метод, выполняемый при событии клика на линке (гиперссылке) F1Button
    /// </summary>
    /// <param name="url">Ссылка на ресурс веб сайта</param>
    public delegate void LinkClickInvoker(string url);

    #endregion
}
