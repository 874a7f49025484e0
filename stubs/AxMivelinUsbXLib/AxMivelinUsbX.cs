// Stand-in for AxMivelinUsbXLib.AxMivelinUsbX, the Windows Forms host (AxHost) of the USB power
// meters' ActiveX control (MivelinUsbX.ocx), a device driver that this machine lacks: the members
// that 069's driver calls. It names no control class (its CLSID is not in this commit), so the
// control is never created, and every call throws as a host does whose control is not there.
using System.Windows.Forms;

namespace AxMivelinUsbXLib
{
    public class AxMivelinUsbX : AxHost
    {
        public AxMivelinUsbX()
            : base("00000000-0000-0000-0000-000000000000")
        {
        }

        public event _DUsbXEvents_MeasureArrivedEventHandler MeasureArrived;

        public virtual int OpenUSB(ref int lWarning) => throw NotCreated(nameof(OpenUSB));

        public virtual int CloseUSB() => throw NotCreated(nameof(CloseUSB));

        public virtual int RefreshAllDevices() => throw NotCreated(nameof(RefreshAllDevices));

        public virtual int GetNumberOfDevices(ref short nDeviceNumber) => throw NotCreated(nameof(GetNumberOfDevices));

        public virtual int GetDeviceHandle(short nDeviceIndex, ref short nDeviceHandle) => throw NotCreated(nameof(GetDeviceHandle));

        public virtual int StartCS(short nDeviceHandle, ref object pErrDescription) => throw NotCreated(nameof(StartCS));

        public virtual int StopCS(short nDeviceHandle) => throw NotCreated(nameof(StopCS));

        public virtual int StopAllCS() => throw NotCreated(nameof(StopAllCS));

        public virtual int Write(short nDeviceHandle, object frame) => throw NotCreated(nameof(Write));

        public virtual int Read(short nDeviceHandle, ref object answer) => throw NotCreated(nameof(Read));

        private static InvalidActiveXStateException NotCreated(string name) =>
            new InvalidActiveXStateException(name, ActiveXInvokeKind.MethodInvoke);
    }

    /// <summary>
    /// A measurement as the control streams it: lines of text, each a status character and a value.
    /// </summary>
    public class _DUsbXEvents_MeasureArrivedEvent
    {
        public object measurement;

        public _DUsbXEvents_MeasureArrivedEvent(object measurement)
        {
            this.measurement = measurement;
        }
    }

    public delegate void _DUsbXEvents_MeasureArrivedEventHandler(object sender, _DUsbXEvents_MeasureArrivedEvent e);
}
