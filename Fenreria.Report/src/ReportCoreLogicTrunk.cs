/*
 * Builds and hosts the report settings for one application. The constructor takes the application
 * type from the main trunk and registers the settings under the REPORT_SETTINGS key. Lookups not
 * found here fall through to the main trunk. Persistence nests the settings' own state under one
 * key.
 */
using System;

using EvsaLix.Application;
using EvsaLix.Configuration;

using Fenreria.Interfaces.Report;
using Fenreria.Interfaces.Applications;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Report
{
public enum ReportCoreLogicTrunkState
{
	REPORT_SETTINGS
}

public class ReportCoreLogicTrunk : CoreLogicTrunk, IPersistent
{
	private readonly ISupportGetInterfaceX _mainTrunk;

	private IReportSettings _reportSettings;

	private IApplicationInfo _applicationInfo;

	public ReportCoreLogicTrunk(ISupportGetInterfaceX mainTrunk)
	{
		_mainTrunk = mainTrunk;

		// This runs first because ReportSettings needs the application type, which decides which
		// keys it saves.
		_applicationInfo = mainTrunk.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());

		_reportSettings = new ReportSettings(_applicationInfo.ApplicationType);

		AddInterfaceX(ReportInterfaces.REPORT_SETTINGS.ToString(), ReportSettingsObj);
	}

	public IPersistentStateDictionary GetState()
	{
		IPersistentStateDictionary result = new PersistentStateDictionary
		{
			{ ReportCoreLogicTrunkState.REPORT_SETTINGS.ToString(), ReportSettingsObj.GetState() }
		};

		return result;
	}

	public void SetState(IPersistentStateDictionary nodes)
	{
		try
		{
			if (nodes.ContainsKey(ReportCoreLogicTrunkState.REPORT_SETTINGS.ToString()))
			{
				// A value that is not a dictionary becomes null through "as", and
				// ReportSettings.SetState then throws. That exception, like any other, is
				// swallowed, so the current settings stay.
				ReportSettingsObj.SetState(nodes[ReportCoreLogicTrunkState.REPORT_SETTINGS.ToString()] as IPersistentStateDictionary);
			}
		}
		catch (Exception)
		{
		}
	}

	public override object GetInterfaceX(string interfaceX)
	{
		return base.GetInterfaceX(interfaceX) ?? _mainTrunk.GetInterfaceX(interfaceX);
	}

	public override bool AddCallback(IServerChange callback)
	{
		foreach (object o in _interfaceDict.Values)
		{
			// Registered trunks are skipped, so only plain objects get the callback here.
			if (o is ISupportServerChange && !(o is ICoreLogicTrunk))
			{
				(o as ISupportServerChange).AddCallback(callback);
			}
		}

		return base.AddCallback(callback);
	}

	private IReportSettings ReportSettingsObj
	{
		get
		{
			// This rebuilds the settings if the field was cleared, using the same application
			// type.
			if (_reportSettings == null)
			{
				_reportSettings = new ReportSettings(_applicationInfo.ApplicationType);
			}

			return _reportSettings;
		}
	}
}
}
