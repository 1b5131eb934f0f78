/*
 * Request kinds 1 to 3: an async shot, video start and video stop.
 */
namespace lanvaria.Objects
{
    public enum EScreenShotQueryType
    {
        ShotAsync = 1,
        StartVideo = 2,
        StopVideo = 3,
    }
}
