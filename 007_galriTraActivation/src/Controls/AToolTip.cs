using System.Drawing;
using System.Windows.Forms;


namespace galriTra.Activation.Controls
{
    /// <summary>
    /// Делегат проверки файла лога
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public delegate string CheckFileInvoker(byte[] bytes);

    /// <summary>
    /// Делегат отрисовки изменения цвета контрола
    /// </summary>
    /// <param name="ctrl"></param>
    /// <param name="color"></param>
    public delegate void ChangeColorInvoker(Control ctrl, Color color);

    /// <summary>
    /// Делегат отображения нотификатных сообщений
    /// </summary>
    /// <param name="text"></param>
    /// <param name="type"></param>
    public delegate void NotifyInvoker(string text, int type);
}
