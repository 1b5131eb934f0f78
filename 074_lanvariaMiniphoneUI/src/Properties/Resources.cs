using System.Drawing;

namespace lanvaria.Miniphone.UI.Properties
{
    /// <summary>
    /// The Miniphone's resources, embedded in the assembly.
    /// </summary>
    internal static class Resources
    {
        private static Icon m_miniphoneicon;

        internal static Icon miniphoneicon
        {
            get
            {
                if (m_miniphoneicon == null)
                    m_miniphoneicon = new Icon(typeof(Resources).Assembly.GetManifestResourceStream("lanvaria.Miniphone.UI.Properties.miniphoneicon.ico"));
                return m_miniphoneicon;
            }
        }
    }
}
