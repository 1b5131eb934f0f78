/*
 * Numbered soft commands from zero: hook up, hook down, flash, button, play.
 */
namespace lanvaria.HAL
{
    public enum HALSoftCommand
    {
        HOOK_UP              = 0x0000,
        HOOK_DOWN            = 0x0001,
        FLASH                = 0x0002,
        BUTTON_PRESSED       = 0x0003,
        PLAY_FILE            = 0x0004
    };
}
