/*
 * Declares a callback signature that hands a single CRedirectRule to its handler.
 */
using lanvaria.Objects;

namespace galriTra.Office.Redirection
{
	public delegate void RedirectRuleEventHandler(CRedirectRule redirectRule);
}
