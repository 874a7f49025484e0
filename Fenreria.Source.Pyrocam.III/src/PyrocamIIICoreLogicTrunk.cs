using Fenreria.Source.Pyrocam.III.API;

using Fenreria.DataSource;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.PowerMeter;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

using EvsaLix.Configuration;

namespace Fenreria.Source.Pyrocam.III
{
  /// <summary>
  /// Implementation of the instrument support DataSource Interface for the PyrocamIII instrument
  /// </summary>
  public class PyrocamIIICoreLogicTrunk : DataServerCoreLogicTrunk
  {
    /// <summary>
    /// Trunk for connecting the power meter interfaces.
    /// </summary>
    private IPowerMeterCoreLogicTrunk _powerMeterCoreLogicTrunk = null;

    /// <summary>
    /// Gets the nominated interface, setting up the DataSource infrastructure when needed.
    /// </summary>
    /// <param name="interfaceX"> interface name string.</param>
    /// <returns>The interface instance.</returns>
    public override object GetInterfaceX(string interfaceX)
    {
      if (_interfaceDict.ContainsKey(interfaceX))
      {
        return _interfaceDict[interfaceX];
      }
      else if (interfaceX == (RawDataSourceInterfaces.ENUMERATOR).ToString() ||
        interfaceX == (RawDataSourceInterfaces.IRawDataSourceEnumerator).ToString())
      {
        // The enumerator is created lazily on first request; once added, later requests are
        // answered by the dictionary lookup above.
        CreateRawDataSourceEnumerator();

        return _interfaceDict[interfaceX];
      }
      else if (interfaceX == (PowerMeterInterfaces.IPowerMeterFactor).ToString() ||
        interfaceX == (PowerMeterInterfaces.IPowerMeterCoefficient).ToString() ||
        interfaceX == (PowerMeterInterfaces.IPowerMeterPmAtten).ToString())
      {
        if (_powerMeterCoreLogicTrunk == null)
        {
          // Reuse a power-meter trunk already registered under the user-data key, so the factor,
          // coefficient and attenuation interfaces share its state; otherwise a standalone trunk
          // is created once and kept for later requests.
          if (_interfaceDict.ContainsKey(PowerMeterInterfaces.IPowerMeterUserdata.ToString()))
          {
            _powerMeterCoreLogicTrunk = _interfaceDict[PowerMeterInterfaces.IPowerMeterUserdata.ToString()] as IPowerMeterCoreLogicTrunk;
          }
          else
          {
            _powerMeterCoreLogicTrunk = new PowerMeterCoreLogicTrunk();
          }
        }
        return _powerMeterCoreLogicTrunk.GetInterfaceX(interfaceX);
      }
      else
      {
        // Only the fall-through path builds the full infrastructure; direct dictionary hits, the
        // enumerator and power-meter requests never trigger it.
        if (!_initialized)
        {
          InitializeMembers();
        }
        return base.GetInterfaceX(interfaceX);
      }
    }

    private bool _initialized = false;
    /// <summary>
    /// Sets up entire DataSource infrastructure.
    /// </summary>
    private void InitializeMembers()
    {
      // Set before the registrations below, so any GetInterfaceX call made while they run is not
      // sent back into InitializeMembers.
      _initialized = true;
      AddInterfaceX(PyrocamIIIInterfaces.PYROCAM_III_API.ToString(), new PyrocamIIIAPI());

      CreateRawDataSource();

      // This trunk itself is registered as the privilege interface.
      AddInterfaceX(Fenreria.Interfaces.Privilege.PrivilegeInterfaces.IPRIVILEGE.ToString(), this);
      AddInterfaceX(Fenreria.Interfaces.Privilege.PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString(), Fenreria.Privileges.PrivilegeHelper.GetPrivilegeHelper());
    }

    /// <summary>
    /// Create a new RawDataSource for this source.
    /// </summary>
    private void CreateRawDataSource()
    {
      object rawDataSource = new PyrocamIIIRawDataSource(this);
      AddInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString(), rawDataSource);
      AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), rawDataSource);
      AddInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString(), rawDataSource);
      AddInterfaceX(RawDataSourceInterfaces.RawCapture.ToString(), rawDataSource);
      AddInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString(), rawDataSource);
      AddInterfaceX(RawDataSourceInterfaces.LICENSING.ToString(), rawDataSource);
    }

    /// <summary>
    /// Implementation of an enumerator of a RawDataSource.
    /// </summary>
    private void CreateRawDataSourceEnumerator()
    {
      object pushBufferEnumerator = new PyrocamIIIRawDataSourceEnumerator(this);
      AddInterfaceX(RawDataSourceInterfaces.ENUMERATOR.ToString(), pushBufferEnumerator);
    }

    /// <summary>
    /// Adds the nominated callback to the server.
    /// </summary>
    /// <param name="callback">The callback to be added.</param>
    /// <returns>True if the callback was added, otherwise false.</returns>
    public override bool AddCallback(IServerChange callback)
    {
      // The server-change interface is looked up through GetInterfaceX, which initializes the
      // members on first use; a missing entry gives a null reference here.
      return (GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString()) as ISupportServerChange).AddCallback(callback);
    }

    /// <summary>
    /// Removes the nominated callback from the server.
    /// </summary>
    /// <param name="callback">The callback to be removed.</param>
    /// <returns>True if the callback was removed, otherwise false.</returns>
    public override bool RemoveCallback(IServerChange callback)
    {
      return (GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString()) as ISupportServerChange).RemoveCallback(callback);
    }

    /// <summary>
    /// Forces a refresh for this callback only.
    /// </summary>
    /// <param name="callback">The callback to be refreshed.</param>
    public override void EventRefresh(IServerChange callback)
    {
      (GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString()) as ISupportServerChange).EventRefresh(callback);
    }

    /// <summary>
    /// Gets a state info of a given node.
    /// </summary>
    /// <returns>State info.</returns>
    public override IPersistentStateDictionary GetState()
    {
      // The server-change state is written first and base state is copied over it, so a base key
      // with the same name wins.
      IPersistentStateDictionary childNode = new PersistentStateDictionary();
      childNode[RawDataSourceInterfaces.IRawDataSource.ToString()] = (GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString()) as IPersistent).GetState();

      IPersistentStateDictionary state = base.GetState();

      foreach (var key in state.Keys)
      {
        childNode[key] = state[key];
      }
      return childNode;
    }

    /// <summary>
    /// Sets a state info of a given node.
    /// </summary>
    /// <param name="nodes">The state info to be assigned to the node.</param>
    public override void SetState(IPersistentStateDictionary nodes)
    {
      // A state without a server-change entry, or one of the wrong type, is ignored so the base
      // state is still restored.
      try
      {
        (GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString()) as IPersistent).SetState(
          (IPersistentStateDictionary)nodes[RawDataSourceInterfaces.IRawDataSource.ToString()]
        );
      }
      catch { }

      // Runs even when restoring the server-change state failed.
      base.SetState(nodes);
    }
  }
}
