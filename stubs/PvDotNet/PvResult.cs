// Stand-in for PvDotNet's results (the SDK is not served): a result code with its text, and the
// exception that the SDK's calls throw with a result that is not OK.
using System;

namespace PvDotNet
{
    /// <summary>
    /// The codes that 109 names; the values are those that 109's PleoraResultCodes gives, and a
    /// queued buffer is PENDING until the stream has filled it.
    /// </summary>
    public enum PvResultCode : uint
    {
        OK = 0x0000,
        ERR_ABORTED = 0x0001,
        BUFFER_TOO_SMALL = 0x0004,
        NOT_CONNECTED = 0x0017,
        NOT_FOUND = 0x0019,
        STATE_ERROR = 0x001C,
        TIMEOUT = 0x001E,
        INVALID_PARAMETER = 0x4001,
        PACKET_RESEND = 0x0B02,
        PENDING = 0xFFFF
    }

    public class PvResult
    {
        public PvResult()
        {
        }

        public PvResult(PvResultCode code)
        {
            Code = code;
        }

        public PvResult(PvResultCode code, string description)
        {
            Code = code;
            _description = description;
        }

        private string _description;

        public PvResultCode Code { get; set; }

        public bool IsOK => Code == PvResultCode.OK;

        public string CodeString => Code.ToString();

        /// <summary> The text given with the result, or the code's name when none was given. </summary>
        public string Description => string.IsNullOrEmpty(_description) ? CodeString : _description;
    }

    public class PvException : Exception
    {
        public PvException(PvResultCode code, string description)
            : base(description)
        {
            Result = new PvResult(code, description);
        }

        public PvResult Result { get; }
    }
}
