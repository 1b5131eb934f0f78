using System;

namespace WebClientPlugin
{
    /// <summary>
    /// A module or application version such as "1.2.3", "2.11.0.140704" or "1.0.0-beta": numeric
    /// parts compared in order (a missing part counts as 0); a version with a pre-release label is
    /// lower than the same version without one. Malformed text throws FormatException.
    /// </summary>
    internal class SemanticVersion : IComparable<SemanticVersion>
    {
        private readonly long[] m_Parts;
        private readonly string m_PreRelease;

        public SemanticVersion(string version)
        {
            if (version == null) throw new ArgumentNullException("version");
            string v = version.Trim();
            int plus = v.IndexOf('+');
            if (plus >= 0) v = v.Substring(0, plus);
            int dash = v.IndexOf('-');
            m_PreRelease = dash >= 0 ? v.Substring(dash + 1) : "";
            if (dash >= 0) v = v.Substring(0, dash);
            string[] parts = v.Split('.');
            m_Parts = new long[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!long.TryParse(parts[i], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out m_Parts[i]))
                    throw new FormatException("Invalid version: " + version);
            }
        }

        public int CompareTo(SemanticVersion other)
        {
            int n = Math.Max(m_Parts.Length, other.m_Parts.Length);
            for (int i = 0; i < n; i++)
            {
                long a = i < m_Parts.Length ? m_Parts[i] : 0;
                long b = i < other.m_Parts.Length ? other.m_Parts[i] : 0;
                if (a != b) return a < b ? -1 : 1;
            }
            if (m_PreRelease == other.m_PreRelease) return 0;
            if (m_PreRelease == "") return 1;
            if (other.m_PreRelease == "") return -1;
            return Math.Sign(string.CompareOrdinal(m_PreRelease, other.m_PreRelease));
        }

        public override string ToString()
        {
            return string.Join(".", Array.ConvertAll(m_Parts, p => p.ToString())) + (m_PreRelease == "" ? "" : "-" + m_PreRelease);
        }
    }
}
