/*
 * Delegate types for phone callbacks: flash, line, user, local-state, hardware-layer and
 * server-phone events, plus a handler taking hook, ringing and string values.
 */
using lanvaria.Objects;


namespace galriTra.Controls
{
  public delegate void FlashEventInvoker(EFlashHoldType action);

  /// <summary>
  /// Carries the new line state together with the two states before it.
  /// </summary>
  public delegate void LineEventInvoker(
    ELineState state, ELineState prevstate, ELineState prev2state);

  public delegate void UserEventInvoker(EUserState state);

  public delegate void StateModifiedInvoker(
    PhoneActionBase.ELocalStates state);

  public delegate void HALEventInvoker(
    PhoneActionBase.EHALEventType action);

  public delegate void CommEventInvoker(ESrvPhoneEvent action);

  public delegate void PhoneEventHandler2(
    bool hookUp, bool ringing, string hashcode);
}
