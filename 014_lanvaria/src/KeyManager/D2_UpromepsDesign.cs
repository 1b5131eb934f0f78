namespace lanvaria.KeyManager {
	/// <summary>
	/// Summary description for D2_UpromepsDesign.
	/// </summary>
	public class D2_UpromepsDesign {
		/* D2 section */
		public const int DESIGNID = 54797;

		/// <summary>
		/// Each identifier below is a licence field on the hardware key. The upper and lower 16-bit
		/// halves are packed together, so 0x00090012 has 0x0009 high and 0x0012 low. The trailing
		/// numbers in the comments repeat the high half.
		/// </summary>
		public const int SP_ID9_INTEGER = 0x00020008;


		/* Section timestamp. */
		public const int SP_BUILD_INTEGER = 0x0001000A; //1

		/* Section field 3: blocked state. */
		public const int SP_ISBLOCKED_BOOLEAN = 0x0004000B;

		/* Section field 4: program id. */
		public const int SP_PRG_INTEGER = 0x0011000A;

		/* Section field 5: minor Version. */
		public const int SP_VERSMIN_INTEGER = 0x0009000D;//9	

		/* Section field 5: major Version. */
		public const int SP_VERSMAJ_INTEGER = 0x0001000C;//1	

		/* Section field 6: Server id. */
		public const int SP_SRV_INTEGER = 0x0001000E; //1

		/* Section field 7: Partner id. */
		public const int SP_PARTNER_INTEGER = 0x0011000C;

		/* Section field 8: Clients. */
		public const int SP_CLI_INTEGER = 0x0009000F; // 9


		/* УNM "LICENSE\CALLCENTER" */
		public const int SP_CC_INTEGER = 0x00090011;//9

		/* Count of operators */
		public const int SP_USR_INTEGER = 0x00090010;//9

		/* Общее количество каналов*/
		public const int SP_LINESTOTAL_INTEGER = 0x00090012;//9		

		//Кол-во внешних каналов
		public const int SP_LINESEXT_INTEGER = 0x00090013;//9				

		//Кол-во внутренних каналов
		public const int SP_LINESINT_INTEGER = 0x00090014;//9						

		//Кол-во каналов CTI
		public const int SP_LINESCTI_INTEGER = 0x00090015;//9						

		//Кол-во каналов IP
		public const int SP_LINESIP_INTEGER = 0x00090016;//9						

		//Кол-во каналов USB
		public const int SP_LINESUSB_INTEGER = 0x00090017;//9

		//Кол-во факсимильных каналов
		public const int SP_LINESFAX_INTEGER = 0x00090018;//9

		// Enable / Disable crypted channels flag
		public const int SP_LINESCRYPTED_INTEGER = 0x00020019;

		// Period for demonstration Lanvaria server
		public const int SP_TRIALDAYS_INTEGER = 0x0009001B;//9

		// Date from that support of a demonstration mode has begun
		public const int SP_TRIALDATE_INTEGER = 0x0002001C;//2

		// Count of executionss demo-program
		public const int SP_TRIALEXEC_INTEGER = 0x0009001E;//9

		// EC_FUNCTIONS attributes
		public const int SP_FUNC1_INTEGER = 0x0002001F;//2
		/// <summary>
		/// The function flags sit at every second low value, from 0x1F to 0x2D, so the odd slots in
		/// between are left unused.
		/// </summary>
		public const int SP_FUNC2_INTEGER = 0x00020021;//2
		public const int SP_FUNC3_INTEGER = 0x00020023;//2
		public const int SP_FUNC4_INTEGER = 0x00020025;//2
		public const int SP_FUNC5_INTEGER = 0x00020027;//2
		public const int SP_FUNC6_INTEGER = 0x00020029;//2
		public const int SP_FUNC7_INTEGER = 0x0002002B;//2
		public const int SP_FUNC8_INTEGER = 0x0002002D;//2
	}
}
