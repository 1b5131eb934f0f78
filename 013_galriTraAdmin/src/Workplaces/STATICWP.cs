/*
 * Holds drawing defaults for the network map as public static fields: fill colours for rooms and
 * regions, a width and height for each device type, a point radius and a line width. It also
 * converts old object-type values to the current enum. Both classes have only private constructors
 * and are used through their static members.
 */
namespace galriTra.Admin.Workplaces
{
	//=========================================================
	public class StaticWP
	{
		private StaticWP()
		{
		}

		//---------------------------------------------------------
		public static System.Drawing.Color m_ColorRoomDefault = System.Drawing.Color.FromArgb(245, 246, 236);
		/// <summary>
		/// These are mutable static fields, so a change made anywhere affects every later reader in
		/// the process.
		/// </summary>
		public static System.Drawing.Color m_ColorRegionDefault = System.Drawing.Color.FromArgb(237, 241, 244);
		//---------------------------------------------------------
		public static int m_SizeServerX = 90;
		/// <summary>
		/// The server is the largest at 90 by 102, the gate is 50 by 50, and each computer and
		/// phone type is 34 by 34.
		/// </summary>
		public static int m_SizeServerY = 102;
		//---------------------------------------------------------
		public static int m_SizeGateX = 50;	
		public static int m_SizeGateY = 50;
		//---------------------------------------------------------
		public static int m_SizeComputerX = 34;
		public static int m_SizeComputerY = 34;
		//---------------------------------------------------------
		public static int m_SizeAnalogPhoneX = 34;
		public static int m_SizeAnalogPhoneY = 34;
		//---------------------------------------------------------
		public static int m_SizeUSBPhoneX = 34;
		public static int m_SizeUSBPhoneY = 34;
		//---------------------------------------------------------
		public static int m_SizeIPPhoneX = 34;
		public static int m_SizeIPPhoneY = 34;
		//---------------------------------------------------------
		public static int m_SizeVirtualPhoneX = 34;	
		public static int m_SizeVirtualPhoneY = 34;
		//---------------------------------------------------------
		public static double m_PointRadius = 2.5;
        /// <summary>
        /// The point radius is a double so it can hold 2.5, while the line width and all sizes are
        /// integers.
        /// </summary>
        public static int m_LineWidth = 5;
		//---------------------------------------------------------
	}

	public class WPTypeConverter
	{
		private WPTypeConverter()
		{
		}
		/// <summary>
		/// Maps each listed old value to the current value of the same name.
		/// </summary>
		public static EObjectWPType GetWPType(EObjectWPTypeOld wptype)
		{
			switch(wptype)
			{
				case(EObjectWPTypeOld.wptypeRegion)		:return EObjectWPType.wptypeRegion;
				case(EObjectWPTypeOld.wptypeRoom)			:return EObjectWPType.wptypeRoom;
				case(EObjectWPTypeOld.wptypeServer)		:return EObjectWPType.wptypeServer;
				case(EObjectWPTypeOld.wptypeComputer)		:return EObjectWPType.wptypeComputer;
				case(EObjectWPTypeOld.wptypeAnalogPhone)	:return EObjectWPType.wptypeAnalogPhone;
				case(EObjectWPTypeOld.wptypeUSBPhone)		:return EObjectWPType.wptypeUSBPhone;
				case(EObjectWPTypeOld.wptypeIpPhone)		:return EObjectWPType.wptypeIpPhone;
				case(EObjectWPTypeOld.wptypeSipGate)		:return EObjectWPType.wptypeSipGate;
				// Any old value not listed above yields wptypeNone.
				default									:return EObjectWPType.wptypeNone;
			}
		}
	}
	//=========================================================
}
