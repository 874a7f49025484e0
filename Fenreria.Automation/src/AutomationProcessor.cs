/*
 * Forwards three processing settings to the data source's processor: Ultracal subtraction and the
 * frame averaging and summing counts. The processor is reached by a two-step lookup, from the
 * given trunk into the data source trunk and then to the processor.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{

	/// <summary>
	/// Both the trunk and the processor are resolved lazily, so a missing interface throws on first
	/// property access, not at construction.
	/// </summary>
	public class AutomationProcessor : SingletonRefObject, IAProcessor
	{
		private ISupportGetInterfaceX _coreTrunk;
		private IProcessor _coreProcessor;
		private ISupportGetInterfaceX _coreDSTrunk;

		public AutomationProcessor(ISupportGetInterfaceX Trunk)
		{
			_coreTrunk = Trunk;
		}

		public bool UltracalSubtractionOn
		{
			get => CoreProcessor.UltracalSubtractionOn;
			set => CoreProcessor.UltracalSubtractionOn = value;
		}

		/// <summary>
		/// The ushort type limits counts to 0 through 65535, and any narrower limit is left to the
		/// core processor.
		/// </summary>
		public ushort Averaging
		{
			get => CoreProcessor.FrameAverageCount;
			set => CoreProcessor.FrameAverageCount = value;
		}

		public ushort Summing
		{
			get => CoreProcessor.FrameSummingCount;
			set => CoreProcessor.FrameSummingCount = value;
		}

		private ISupportGetInterfaceX CoreDSTrunk
		{
			get
			{
				if (_coreDSTrunk == null)
				{
					_coreDSTrunk = _coreTrunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ISupportGetInterfaceX;
					if (_coreDSTrunk == null)
					{
						throw new AutomationCoreCorruptionException(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));
					}
				}
				return _coreDSTrunk;
			}
		}

		/// <summary>
		/// Resolving the processor first resolves CoreDSTrunk, so a missing data source trunk is
		/// reported before a missing processor. After a successful lookup each field is cached and
		/// not looked up again.
		/// </summary>
		private IProcessor CoreProcessor
		{
			get
			{
				if (_coreProcessor == null)
				{
					_coreProcessor = CoreDSTrunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString()) as IProcessor;
					if (_coreProcessor == null)
					{
						throw new AutomationCoreCorruptionException(DataSourceInterfaces.PROCESSOR.ToString());
					}
				}
				return _coreProcessor;
			}
		}
	}
}
