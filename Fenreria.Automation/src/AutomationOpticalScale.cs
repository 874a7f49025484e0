/*
 * Passes an optical scale value and its enabled flag straight through to the result engine's
 * optical scale interface. The constructor looks that interface up once and keeps it for the
 * object's lifetime.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
	public class AutomationOpticalScale : SingletonRefObject, IAOpticalScale
	{
		private IOpticalScale _os;
		public AutomationOpticalScale(ISupportGetInterfaceX _trunk)
		{
			ISupportGetInterfaceX resultEngine = _trunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportGetInterfaceX;
			if (resultEngine == null)
			{
				throw new AutomationCoreCorruptionException(nameof(ResultEngineInterfaces.RESULT_ENGINE));
			}
			// Both interfaces are resolved at construction, so a missing optical scale fails
			// early, not on first access.
			_os = resultEngine.GetInterfaceX(ResultTranslatorInterfaces.OPTICAL_SCALE.ToString()) as IOpticalScale;
			if (_os == null)
			{
				throw new AutomationCoreCorruptionException(ResultTranslatorInterfaces.OPTICAL_SCALE.ToString());
			}
		}

		/// <summary>
		/// Each read and write goes to the core object on every access, with no caching or range
		/// check here, so the core decides which values it accepts.
		/// </summary>
		public double Value
		{
			get { return _os.ScaleValue; }
			set { _os.ScaleValue = value; }
		}

		public bool Enable
		{
			get { return _os.Enabled; }
			set { _os.Enabled = value; }
		}
	}
}
