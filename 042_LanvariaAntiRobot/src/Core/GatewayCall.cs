/*
 * Carries one call's data: the gateway ID, the target, the start time and a state from ECallState.
 * A new instance has empty strings, DateTime.MinValue as its start and the state None.
 */
using System;

namespace Lanvaria.AntiRobot.Core
{
	public class GatewayCall
	{
        #region --External types--

		/// <summary>
		/// None is declared first, so it is also the enum's zero value.
		/// </summary>
		public enum ECallState
		{
			None,
			Talking,
			Analyzing,
			AnalyzedBusy,
			AnalyzedUnavailbale,
			Terminated
		}

        #endregion

        #region --Members--

        private string m_GatewayID = "";
        private string m_Target = "";
        private DateTime m_StartTimestamp = DateTime.MinValue;
        private ECallState m_State = ECallState.None;

        #endregion

        #region --Properties--

        public string GatewayID
        {
            get { return m_GatewayID; }
            set { m_GatewayID = value; }
        }

        public string Target
        {
            get { return m_Target; }
            set { m_Target = value; }
        }

        public DateTime StartTimestamp
        {
            get { return m_StartTimestamp; }
            set { m_StartTimestamp = value; }
        }

        public ECallState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        #endregion
    }
}
