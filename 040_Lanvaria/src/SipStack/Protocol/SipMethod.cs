/*
 * Names the request methods this stack knows and checks a string against that set.
 */
namespace Lanvaria.SipStack.Protocol
{
  public static class SipMethod
  {
    public const string ACK = "ACK";
    public const string BYE = "BYE";
    public const string CANCEL = "CANCEL";
    public const string INVITE = "INVITE";
    public const string OPTIONS = "OPTIONS";
    public const string REGISTER = "REGISTER";


    /// <summary>
    /// The comparison uses string ==, so it is exact and case-sensitive: "invite" is not known, and
    /// null returns false.
    /// </summary>
    public static bool IsKnownMethod(string str)
    {
      for(int i = 0; i < m_allMethods.Length; i++)
      {
        if(str == m_allMethods[i])
          return true;
      }

      return false;
    }


    /// <summary>
    /// Returns the backing array itself, so a caller that writes into it changes what IsKnownMethod
    /// accepts.
    /// </summary>
    public static string[] AllMethods
    {
      get { return m_allMethods; }
    }


    private static string[] m_allMethods =
    {
      ACK, BYE, CANCEL, INVITE, OPTIONS, REGISTER
    };
  }
}
