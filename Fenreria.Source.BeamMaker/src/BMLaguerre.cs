/*
 * Holds a Laguerre beam-mode setting (two term counts and a mode type) and reports each change to
 * registered ILaguerreChange listeners. The term setters clamp requests into fixed min/max bounds,
 * the range getters expose those bounds and the defaults, and EventRefresh replays all three
 * notifications to a single listener. Change notifications run while holding the lock on the
 * callback collection, the same lock that guards adding and removing listeners.
 */
using System;
using Fenreria.TreePattern;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;


namespace Fenreria.Source.BeamMaker
{
  public class BMLaguerre : SingletonRefObject, Fenreria.Interfaces.BeamMaker.ILaguerre, Fenreria.TreePattern.Interfaces.ISupportServerChange
  {
    /// <summary>
    /// Starts as a Laguerre mode while the reported default uses SinSqrCosSqr, so the initial mode
    /// differs from the default handed out by the range getters.
    /// </summary>
    private LaguerreStruct _value = new LaguerreStruct(1, 1, LModeType.Laguerre);
    /// <summary>
    /// Only LTerms and PTerms of the bounds are read; their mode types play no part in clamping,
    /// and ModeType itself is never range-checked.
    /// </summary>
    private readonly LaguerreStruct _max = new LaguerreStruct(10, 10, LModeType.SinSqrCosSqr);
    private readonly LaguerreStruct _min = new LaguerreStruct(0, 0, LModeType.Laguerre);
    private readonly LaguerreStruct _default = new LaguerreStruct(1, 1, LModeType.SinSqrCosSqr);

    protected ICoreLogicTrunk _bmTrunk;
    protected ServerChangeCollection<ILaguerreChange> _callbackImp;

    public BMLaguerre(ICoreLogicTrunk trunk)
    {
      _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create BMLaguerre");
      _callbackImp = new ServerChangeCollection<ILaguerreChange>(@"C:\agent-2\_work\426\s\Common\Source\Fenreria.Source.BeamMaker\BMLaguerre.cs");
    }

    public override string ToString()
    {
      return _value.ToString();
    }

    public int LTerms
    {
      get { return _value.LTerms; }
      set
      {
        // The comparison uses the requested value before clamping, so asking for 15 while already
        // at 10 passes this check, stores 10 again and still fires LTermsChanged.
        if (value == _value.LTerms)
          return;

        if (value >= _min.LTerms && value <= _max.LTerms)
        {
          _value.LTerms = value;
        }
        else
        {
          // Out-of-range values snap to the nearer bound: 15 becomes 10 and -3 becomes 0.
          _value.LTerms = value > _max.LTerms ? _max.LTerms : _min.LTerms;
        }

        // The store above happens outside this lock; only the notification runs under it, so a
        // listener being added or removed concurrently waits until every callback has returned.
        lock (_callbackImp)
        {
          _callbackImp.CallAll(cb => cb.LTermsChanged(this));
        }
      }
    }

    public int PTerms
    {
      get { return _value.PTerms; }
      set
      {
        if (value == _value.PTerms)
          return;

        if (value >= _min.PTerms && value <= _max.PTerms)
        {
          _value.PTerms = value;
        }
        else
        {
          // Same clamping as LTerms, with the same 0 to 10 bounds.
          _value.PTerms = value > _max.PTerms ? _max.PTerms : _min.PTerms;
        }

        lock (_callbackImp)
        {
          _callbackImp.CallAll(cb => cb.PTermsChanged(this));
        }
      }
    }

    public LModeType ModeType
    {
      get { return _value.ModeType; }
      set
      {
        if (value == _value.ModeType)
          return;

        _value.ModeType = value;

        lock (_callbackImp)
        {
          _callbackImp.CallAll(cb => cb.ModeTypeChanged(this));
        }
      }
    }

    public void GetLTermsRange(out int iMin, out int iMax, out int iDefault)
    {
      iMin = _min.LTerms;
      iMax = _max.LTerms;
      iDefault = _default.LTerms;
    }

    public void GetPTermsRange(out int iMin, out int iMax, out int iDefault)
    {
      iMin = _min.PTerms;
      iMax = _max.PTerms;
      iDefault = _default.PTerms;
    }

    #region ISupportServerChange Members
    public bool AddCallback(IServerChange callback)
    {
      lock (_callbackImp)
      {
        return _callbackImp.AddCallback(callback as ILaguerreChange);
      }
    }
    public bool RemoveCallback(IServerChange callback)
    {
      lock (_callbackImp)
      {
        return _callbackImp.RemoveCallback(callback as ILaguerreChange);
      }
    }
    /// <summary>
    /// Gives one listener the current state by calling each of its three change methods once; a
    /// router that is not an ILaguerreChange is ignored.
    /// </summary>
    public void EventRefresh(IServerChange yourRouter)
    {
      var callback = yourRouter as ILaguerreChange;
      if (callback == null)
        return;

      callback.LTermsChanged(this);
      callback.PTermsChanged(this);
      callback.ModeTypeChanged(this);
    }
    #endregion
  }
}
