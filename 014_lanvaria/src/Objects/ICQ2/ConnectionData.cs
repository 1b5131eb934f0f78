/*
 * Holds the values that a connection keeps. Server family versions, rate blocks, ICBM parameters
 * and the maximum location info length are assigned from outside. The SSI manager and SNAC factory
 * are created with each instance and are exposed read-only.
 */
namespace lanvaria.Objects.ICQ2
{
	public sealed class ConnectionData
	{
		public FamilyVersion[] ServerVersions
		{
			get
			{
				return this.versions;
			}
			set
			{
				// Stores the caller's array reference, so later changes to that array show through
				// this property.
				this.versions = value;
			}
		}

		public RateClassInfo[] RateInfoBlocks
		{
			get
			{
				return this.rateInfoBlocks;
			}
			set
			{
				this.rateInfoBlocks = value;
			}
		}

		public RateClassCommand[] RateCommandsBlocks
		{
			get
			{
				return this.rateCommandsBlocks;
			}
			set
			{
				this.rateCommandsBlocks = value;
			}
		}

		public IcbmParameterInfo IcbmParameterInfo
		{
			get
			{
				return this.icbmParameterInfo;
			}
			set
			{
				this.icbmParameterInfo = value;
			}
		}

		public int MaxLocationInfoLength
		{
			get
			{
				return this.maxLocationInfoLength;
			}
			set
			{
				this.maxLocationInfoLength = value;
			}
		}

		public SsiManager SsiManager
		{
			get
			{
				return this.ssiManager;
			}
		}

		public SnacFactory SnacFactory
		{
			get
			{
				return this.snacFactory;
			}
		}

		public ConnectionData()
		{
		}

		/// <summary>
		/// Created once per instance and never replaced, so every reader of SsiManager gets the
		/// same object.
		/// </summary>
		private SsiManager ssiManager = new SsiManager();

		private SnacFactory snacFactory = new SnacFactory();

		/// <summary>
		/// Stays null until ServerVersions is assigned. The other arrays and icbmParameterInfo also
		/// start at their defaults, and maxLocationInfoLength starts at 0.
		/// </summary>
		private FamilyVersion[] versions;

		private RateClassInfo[] rateInfoBlocks;

		private RateClassCommand[] rateCommandsBlocks;

		private IcbmParameterInfo icbmParameterInfo;

		private int maxLocationInfoLength;
	}
}
