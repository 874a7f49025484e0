namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Abstraction of PvStream interface
    /// </summary>
    public interface IPleoraStream
    {
        /// <summary>
        /// Simple pass through to PvStream::Open(string connectionID, PvAccessType accessType = PvAccessType.Exclusive)
        /// </summary>
        IPleoraResult Open(string connectionID);

        /// <summary>
        /// Simple pass through to PvStream::Open(const PvDeviceInfo *deviceInfo, PvAccessType accessType = PvAccessType.Exclusive)
        /// </summary>
        IPleoraResult Open(IPleoraDeviceInfo deviceInfo);

        /// <summary>
        /// Simple pass through to PvStream::IsOpened
        /// </summary>
        bool IsOpen { get; }

        ///<summary> Number of buffers that can be queued for acquisition. </summary>
        uint QueuedBufferMaximum { get; }

        ///<summary> Number of buffers queued for acquisition. </summary>
        uint QueuedBufferCount { get; }

        /// <summary>
        /// Simple pass through to PvDevice::AbortQueuedBuffers
        /// </summary>
        IPleoraResult AbortQueuedBuffers();

        /// <summary>
        /// Simple pass through to PvDevice::RetrieveBuffer(out PvBuffer buffer...);
        /// <para>The api doesn't store the buffer in the object instance and the user
        /// needs to hold onto it for the whole time that it's recording from the stream
        /// (using the "QueueBuffer" parameter).</para>
        ///</summary>
        IPleoraResult RetrieveBuffer(ref IPleoraBuffer buffer, out IPleoraResult operationResult);

        /// <summary>
        /// Simple pass through to PvStream::Close(void)
        /// </summary>
        IPleoraResult Close();

        /// <summary>
        /// Simple pass through to PvStream::QueueBuffer(PvBuffer *buffer).
        /// </summary>
        IPleoraResult QueueBuffer(IPleoraBuffer buffer);

        /// <summary>
        /// Simple pass through to PvStream::GetParam
        /// </summary>
        IPleoraParameterArray Parameters { get; }

        /// <summary>
        /// Discards packets already queued on the stream; the other members state their
        /// pass-through targets, while this one names none.
        /// </summary>
        IPleoraResult FlushPacketQueue();
    }
}
