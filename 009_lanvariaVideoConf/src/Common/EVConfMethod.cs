/*
 * Numeric codes for the remote requests, responses and notifications exchanged as messages; the
 * server switches on request codes and answers with OK, FAILED, USER_ADDED, USER_REMOVED,
 * USER_MUTED or USER_UNMUTED.
 */
using System.Net.Sockets;

namespace lanvaria.VideoConf.Common
{
	/// <summary>
	/// Remote methods
	/// </summary>
	public enum EVConfMethod
	{
		NONE = 0, 
		OK = 1,
		FAILED = 2,
		ENTER_CONF = 3,
		EXIT_CONF = 4,
		USER_ADDED = 5,
		USER_REMOVED = 6,
		SET_VISIBLE = 7,
		SET_INVISIBLE = 8,
		SET_MUTED = 9,
		SET_UNMUTED = 10,
		USER_MUTED = 11,
		USER_UNMUTED = 12,
		SRV_REMOVE_USER_EVERYWHERE = 13,
        CLI_ENTER_CONF = 14, 
		CLI_EXIT_CONF = 15,
		CLI_SET_VISIBLE = 16,
		CLI_SET_INVISIBLE = 17,
		CLI_MUTED = 18,
		CLI_UNMUTED = 19,
	}
}
