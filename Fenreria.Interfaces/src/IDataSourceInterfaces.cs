/*
 * Declares the frame and data-source contracts. IRawFrameFormat gives geometry, binning and
 * encoding, and IRawFrame adds pixel data, stamps and timing. IFrameSetter adds a SetFormat call
 * that returns bool. The *Change interfaces carry [OneWay] notifications for camera, format,
 * license, listener and smear events.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Runtime.Remoting.Messaging;

namespace Fenreria.Interfaces
{
    public interface IFrameSetter : IRawFrameFormat
    {
        bool SetFormat();
    }

    public interface IListenerChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void HandleHasListenersChange(Object sender, Boolean hasListeners);
    }

    /// <summary>
    /// Comparable to other pixels, so lists of them can be sorted with List&lt;T&gt;.Sort without a
    /// separate comparer.
    /// </summary>
    public interface IPixel : IComparable<IPixel>
    {
        Int32 X { get; set; }
        Int32 Y { get; set; }
    }

    public interface IRawDataSourceChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void CameraOnlineChanged(Object sender);

        /// <summary>
        /// The format change comes as three callbacks: pre, during and post. Since each is
        /// [OneWay], the sender does not wait for one handler to finish before sending the next.
        /// </summary>
        [OneWay]
        void FrameFormatPreChanged(Object sender);

        [OneWay]
        void FrameFormatChanged(Object sender);

        [OneWay]
        void FrameFormatPostChanged(Object sender);

        [OneWay]
        void SupportedFrameFormatsChanged(Object sender);
    }

    public interface IRawDataSourceLicenseChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void CameraLicenseChanged(Object sender);
    }

    public interface IRawFrame : IRawFrameFormat, IPersistent, IUniqueKey
    {
        int[] Data { get; }

        RawFrameOptions Options { get; set; }

        Boolean SkipNewData { get; set; }

        String DataSourceName { get; set; }
        UInt64 SequenceID { get; set; }

        DateTime TimeStamp { get; set; }

        Frame.IEnergy Energy { get; }

        void CopyFrameData(IRawFrame source);

        void CopyAttributes(IRawFrame source);

        double Gamma { get; set; }
        double GainStamp { get; set; }
        double ExposureStamp { get; set; }
        Int32 BlacklevelStamp { get; set; }

        double PixelScaleXum { get; set; }
        double PixelScaleYum { get; set; }

        double OriginalGamma { get; set; }

        //  IR TYPE CAMERA DATA
        Boolean Lens { get; set; }

        Double FrameRate { get; set; }

        ProcessingStatus Ultracaled { get; set; }

        int SubtractionOffset { get; set; } // offset used by camera subtraction

    }

    /// <summary>
    /// Mirrors IFrameExtended: it adds typed metadata get, set and clear through IFrameMetadata,
    /// plus the underlying Metadata dictionary.
    /// </summary>
    public interface IRawFrameExtended : IRawFrame, IFrameMetadata
    {
        IPersistentStateDictionary Metadata { get; }
    }

    public interface IRawFrameFormat
    {
        int MaxWidth { get; }
        int MaxHeight { get; }

        int OffsetX { get; set; }
        int OffsetY { get; set; }

        int Width { get; set; }
        int Height { get; set; }

        int BinningX { get; }
        int BinningY { get; }
        BinType BinningType { get; }

        DataEncoding BitEncoding { get; set; }

        int BitsPerPixel { get; }

        int FrameIntSize { get; }

        int ExtraBufferBytes { get; }
    }

    public interface ISmearCorrectionChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void NotifyEnabled(Object sender, bool enabled);
        [OneWay]
        void NotifySupported(Object sender, bool supported);
    }

    public interface IInitialized
    {
        void InitializeDone();
    }

    /// <summary>
    /// Declared internal, so it is visible only inside this assembly and its friend assemblies.
    /// </summary>
    internal interface ICustomResolution
    {
        Boolean Set();
    }
}
