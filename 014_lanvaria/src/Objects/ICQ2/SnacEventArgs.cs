/*
 * Event data carrying a single SNAC, fixed at construction.
 */
using System;

namespace lanvaria.Objects.ICQ2
{
	public class SnacEventArgs : EventArgs
	{
		public Snac Snac
		{
			get
			{
				return this.snac;
			}
		}

		public SnacEventArgs(Snac snac)
		{
			this.snac = snac;
		}

		private Snac snac;
	}
}
