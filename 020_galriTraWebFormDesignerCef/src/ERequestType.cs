/*
 * Distinguishes a request given by URL from one given as post content.
 */
namespace galriTra.WebFormDesignerCef
{
    public enum ERequestType
    {
        rtUrl,
        rtPostContent
    }
}
