/*
 * Presents the raw data source's frame format and the bits-per-pixel setting to the UI as current
 * values, supported lists and change observables. The constructor requires the raw source to
 * support server change callbacks, while bits-per-pixel callbacks are attached only when that
 * object supports them. Both setters run the blocking write on the thread pool and report success
 * as a bool.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers {
    public class FrameFormatController : DisposableBase, IFrameFormatController {
        private readonly IRawDataSource _rawDataSource;
        private readonly IBitsPerPixel _bitsPerPixel;

        public FrameFormatController(IRawDataSource rawDataSource,
            IBitsPerPixel bitsPerPixel) {
            _rawDataSource = rawDataSource ?? throw new ArgumentNullException(nameof(rawDataSource));
            _bitsPerPixel = bitsPerPixel ?? throw new ArgumentNullException(nameof(bitsPerPixel));
            
            // Format change notifications arrive only through this callback interface, so a source
            // without it is rejected with ArgumentException.
            var server = rawDataSource as ISupportServerChange;

            if (server == null) {
                throw new ArgumentException("The data source does not support server changes.", nameof(server));
            }

            //Setup the router so we can hook to server format change methods through observables
            var router = new RawDataSourceRouter(nameof(FrameFormatController));

            //need to dispose of the connect so that we don't have a memory leak
            var observable = router.ObserveFrameFormatChange().Replay(1);
            // Replay(1) keeps the latest format, so a subscriber arriving after the refresh still
            // receives the current one; connecting before AddCallback means no reported format is
            // lost.
            observable.Connect().DisposeWith(this);
            FormatChange = observable;

            server.AddCallback(router);
            server.EventRefresh(router);
            Disposable.Create(() => { server.RemoveCallbackSafe(router); }).DisposeWith(this);

            var bppRouter = new BitsPerPixelRouter(nameof(FrameFormatController));
            // Plain Publish without replay, so bits-per-pixel subscribers see only changes
            // reported after they subscribe and take the starting value from CurrentBitsPerPixel.
            var bppObservable = bppRouter.ObserveBitsPerPixelChange().Publish();
            bppObservable.Connect().DisposeWith(this);
            BitsPerPixelChange = bppObservable;

            (_bitsPerPixel as ISupportServerChange)?.AddCallback(bppRouter);
            (_bitsPerPixel as ISupportServerChange)?.EventRefresh(bppRouter);
            // If the bits-per-pixel object lacks ISupportServerChange, no callback was added and
            // this disposal does nothing.
            Disposable.Create(() => {
                if (!(_bitsPerPixel is ISupportServerChange supportedBpp)) {
                    return;
                }

                supportedBpp.RemoveCallbackSafe(bppRouter);
            }).DisposeWith(this);
        }

        public IRawFrameFormat CurrentFormat => _rawDataSource.CurrentFrameFormat;

        public IObservable<IRawFrameFormat> FormatChange { get; }

        public IList<string> SupportedFormats => _rawDataSource.GetSupportedFrameFormats();

        public int CurrentBitsPerPixel => _bitsPerPixel.BitsPerPixel;

        public IList<int> SupportedBitsPerPixel => _bitsPerPixel.GetSupportedBitsPerPixel();
        public IObservable<int> BitsPerPixelChange { get; }

        /// <param name="bitsPerPixel">Bits per pixel value</param>
        /// <returns>true if the value was set</returns>
        public async Task<bool> SetBitsPerPixel(int bitsPerPixel) {
            // Writes the value and then reads it back; if the source keeps a different value, such
            // as 8 after a request for 12, the result is false rather than an exception.
            var returnValue = await Task.Run(() => {
                _bitsPerPixel.BitsPerPixel = bitsPerPixel;
                return _bitsPerPixel.BitsPerPixel == bitsPerPixel;
            });

            return returnValue;
        }

        public async Task<bool> SetFrameFormat(string formatName) {
            // Runs the format change off the caller's thread and returns whatever
            // SetFrameFormatByName reports.
            return await Task.Run(() => _rawDataSource.SetFrameFormatByName(formatName));
        }
    }
}
