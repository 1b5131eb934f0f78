/*
 * Outgoing call target: city, ATS, or undefined (2).
 */
namespace lanvaria.Objects
{
    public enum EOutcomingDirection
    {
        ctCity,
        ctATS,
        ctUndefined,
    }
}
