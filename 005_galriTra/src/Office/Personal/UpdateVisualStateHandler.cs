/*
 * Declares a callback carrying an id and a new user state, matching
 * IPersonalViewControl.UpdateState.
 */
using System;
using lanvaria.Objects;

namespace galriTra.Office.Personal
{
	public delegate void UpdateVisualStateHandler(Guid numid, EUserState nstate);
}
