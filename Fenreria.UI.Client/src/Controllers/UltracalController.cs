using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// Ultracal (the data source trunk's ULTRACAL) as the screens drive it: started and stopped, told that the beam is
    /// blocked, and followed: whether it runs, how far it has averaged, when it asks for the beam to be blocked and when
    /// it has found the beam blocked, and how it ended.
    /// </summary>
    public class UltracalController : IUltracalController, IDisposable
    {
        private readonly IUltracal _ultracal;
        private readonly UltracalRouter _router = new UltracalRouter();
        private readonly BehaviorSubject<bool> _inProcess = new BehaviorSubject<bool>(false);
        private readonly BehaviorSubject<Progress> _progress = new BehaviorSubject<Progress>(new Progress(0));
        private readonly Subject<bool> _requestBlockBeam = new Subject<bool>();
        private readonly Subject<Unit> _beamBlocked = new Subject<Unit>();

        public UltracalController(ITrunkFactory trunkFactory)
        {
            _ultracal = trunkFactory?.GetTrunk(CoreLogicType.DataSource)?.GetInterfaceX("ULTRACAL") as IUltracal
                ?? throw new InvalidOperationException("The data source trunk has no ULTRACAL");
            _router.StatusChanged += OnStatusChanged;
            _router.FiveFrames += s => _progress.OnNext(new Progress(_ultracal.PercentAveraged / 100.0));
            _router.UltracalFailure += s => UltracalStatus?.Invoke(this, new UltracalEventArgs { UltracalStatus = ProcessingStatus.NotDone });
            _ultracal.AddCallback(_router);
        }

        public event EventHandler UltracalStatus;

        public Progress UltracalProgress => _progress.Value;

        public IObservable<Progress> UltracalProgressChange => _progress;

        public bool IsUltracalInProcess => _inProcess.Value;

        public IObservable<bool> UltracalInProcessChange => _inProcess.DistinctUntilChanged();

        public IObservable<bool> RequestBlockBeam => _requestBlockBeam;

        public IObservable<Unit> BeamBlocked => _beamBlocked;

        public void ToggleUltracal() => _ultracal.ToggleStart();

        /// <summary>
        /// The user says that the beam is blocked: calibration goes on.
        /// </summary>
        public void ForceUltracal() => _ultracal.BeamBlocked = true;

        public void Dispose() => _ultracal.RemoveCallback(_router);

        private void OnStatusChanged(object sender)
        {
            var running = _ultracal.UltracalInProcess;
            var wasRunning = _inProcess.Value;
            _inProcess.OnNext(running);
            if (running && !_ultracal.BeamBlocked)
            {
                _requestBlockBeam.OnNext(true);
            }
            else if (running)
            {
                _beamBlocked.OnNext(Unit.Default);
            }
            else if (wasRunning)
            {
                _progress.OnNext(new Progress(1));
                UltracalStatus?.Invoke(this, new UltracalEventArgs { UltracalStatus = ProcessingStatus.Done });
            }
        }
    }
}
