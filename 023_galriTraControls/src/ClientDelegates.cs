/*
 * Callback types through which phone subcontrols report button presses, each typed by that
 * subcontrol's own ECmdButtons enum. Only the numpad and connected versions pass a second, untyped
 * argument beside the button, so handlers for them must cast it themselves.
 */
using System.Windows.Forms;



namespace galriTra.Controls
{
  namespace PhoneSubcontrols
  {
    /// <summary>
    /// Обработка нажатий кнопок выходного контрола
    /// </summary>
    public delegate void AutocallButtonPressedInvoker(
      Autocall.ECmdButtons btn);

    public delegate void BusyButtonPressedInvoker(Busy.ECmdButtons btn);

    public delegate void FlashingButtonPressedInvoker(
      Flashing.ECmdButtons btn);

    /// <summary>
    /// Обработка нажатий кнопок выходного контрола
    /// </summary>
    public delegate void NumpadButtonPressedInvoker(
      Numpad.ECmdButtons btn, object param);

    public delegate void ConnectedButtonPressedInvoker(
      Connected.ECmdButtons btn, object extra);

    public delegate void RingingButtonPressedInvoker(Ringing.ECmdButtons btn);
    public delegate void WaitingButtonPressedInvoker(Waiting.ECmdButtons btn);
  }
}
