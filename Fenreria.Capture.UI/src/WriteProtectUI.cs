using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Capture.UI
{
    /// <summary>
    /// The capture tab's write protection bar: protects the frame buffer's current slot, or all of
    /// them, from being written over, while the source is paused.
    /// </summary>
    public class WriteProtectUI : RibbonBar, IVisibilityPersistence
    {
        private readonly ICoreLogicTrunk _dataSourceTrunk;
        private readonly ButtonDropDown _current = new ButtonDropDown { Header = "Write Protect", IsCheckable = true };
        private readonly ButtonDropDown _all = new ButtonDropDown { Header = "Protect All", IsCheckable = true };
        private bool _paused;

        /// <summary>
        /// The second argument, which the capture tab gives as false, is kept as it is called: this
        /// commit does not tell what it selects.
        /// </summary>
        public WriteProtectUI(ICoreLogicTrunk dataSourceTrunk, bool option)
        {
            _dataSourceTrunk = dataSourceTrunk;
            Header = "Write Protect";
            _current.Click += (s, e) => FB.WriteProtectOn = _current.IsChecked;
            _all.Click += (s, e) => FB.WriteProtectAllOn = _all.IsChecked;
            Items.Add(_current);
            Items.Add(_all);

            var frames = new FrameBufferRouter();
            frames.FrameServe += Refresh;
            dataSourceTrunk.AddCallback(frames);
            var status = new SourceStartStopChangeRouter();
            status.SourceStatusChange += sender =>
            {
                _paused = (sender as ISourceStartStop)?.Status != DataSourceStatus.Running;
                Refresh(sender);
            };
            var source = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            source?.AddCallback(status);
            source?.EventRefresh(status);
        }

        public string VisibilityPersistenceString => CapturePrivileges.WRITEPROTECT_PRIVILEGE.ToString();

        private IFrameBuffer FB => _dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString()) as IFrameBuffer;

        private void Refresh(object sender)
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                var fb = FB;
                IsEnabled = _paused && fb != null;
                if (fb == null)
                    return;
                _current.IsChecked = fb.WriteProtectOn;
                _all.IsChecked = fb.WriteProtectAllOn;
            }));
        }
    }
}
