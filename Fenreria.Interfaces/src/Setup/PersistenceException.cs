/*
 * Carries a PersisterStatus next to the usual message so that callers can branch on the kind of
 * save or load failure. GetException maps a status to a new exception with a fixed message. Status
 * is get-only, so only the constructors set it.
 */
using System;
using System.Runtime.Serialization;

namespace Fenreria.Interfaces.Setup
{
    /// <summary>
    /// Exception describing issues while saving/loading a setup to/from hard memory
    /// </summary>
    [Serializable]
    public class PersistenceException : Exception
    {
        public PersisterStatus Status { get; }

        public PersistenceException(PersisterStatus status)
        {
            this.Status = status;
        }

        public PersistenceException(PersisterStatus status, String message)
            : base(message)
        {
            this.Status = status;
        }

        public PersistenceException(PersisterStatus status, String message, Exception innerException)
            : base(message, innerException)
        {
            this.Status = status;
        }

        /// <summary>
        /// Only the base class's own data is restored here, so after deserialization Status keeps
        /// the default value of PersisterStatus.
        /// </summary>
        protected PersistenceException(SerializationInfo info,
                                    StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Returns null rather than an exception for any status that has no case, so callers should
        /// check the result before throwing it, because throwing a null reference raises
        /// NullReferenceException.
        /// </summary>
        public static PersistenceException GetException(PersisterStatus status)
        {
            switch(status)
            {
                case PersisterStatus.CORRUPT_FILE:
                    return new PersistenceException(status, "The file was corrupt.");
                case PersisterStatus.BAD_DICTIONARY:
                    return new PersistenceException(status, "The file had a bad dictionary.");
                case PersisterStatus.DOESNT_EXIST:
                    return new PersistenceException(status, "The file doesn't exist.");
                case PersisterStatus.NOT_VALID_ISO_STORE:
                    return new PersistenceException(status, "The iso store was invalid.");
                case PersisterStatus.LEGACY_ERROR:
                    // LEGACY_ERROR reuses the corrupt-file message, so only Status tells it apart
                    // from CORRUPT_FILE.
                    return new PersistenceException(status, "The file was corrupt.");
                case PersisterStatus.INVALID_FILE_NAME:
                    return new PersistenceException(status, "The filename was invalid.");
                case PersisterStatus.FILE_OPEN:
                    return new PersistenceException(status, "The file is open and locked.");
                case PersisterStatus.NO_VALID_IMAGE:
                    return new PersistenceException(status, "The persister failed to find a valid image.");
                case PersisterStatus.READ_ONLY:
                    return new PersistenceException(status, "The destination file is read-only.");
                default:
                    return null;
            }

        }
    }
}
