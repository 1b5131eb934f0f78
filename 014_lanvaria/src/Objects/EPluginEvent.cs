/*
 * Plugin events: update, show or close a card, and execute or cancel a method.
 */
namespace lanvaria.Objects
{
    public enum EPluginEvent
    {
        Update,
        ShowCard,
        CloseCard,
        ExecuteMethod,
        CancelMethod,
    }
}
