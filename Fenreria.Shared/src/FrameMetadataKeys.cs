/*
 * Defines typed keys for reading and writing frame metadata. Each key's name is the string form of
 * a FrameState or M2FrameState member, and most keys carry the value to use when the entry is
 * absent.
 */
using Fenreria.Interfaces;
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using static Fenreria.Interfaces.FrameConstants;
using static Fenreria.Interfaces.FrameState;

namespace Fenreria.Shared
{
    public static class FrameMetadataKeys
    {
        public static readonly FrameMetadataKey<double> ZLocation = new FrameMetadataKey<double>(M2FrameState.CURRENT_Z_LOCATION.ToString(), 0d);
        public static readonly FrameMetadataKey<double> UltracalStandardDeviation = new FrameMetadataKey<double>(M2FrameState.ULTRACAL_STDDEV.ToString(), 0d);
        /// <summary>
        /// The nullable type with a null default lets an absent temperature be told apart from a
        /// reading of zero.
        /// </summary>
        public static readonly FrameMetadataKey<double?> CameraTemperature = new FrameMetadataKey<double?>(FrameState.CAMERA_TEMPERATURE.ToString(), null);
        /// <summary>
        /// The default dictionary is created once, when the class is initialized, and this key
        /// holds that single instance.
        /// </summary>
        public static readonly FrameMetadataKey<IPersistentStateDictionary> ManualAperture = new FrameMetadataKey<IPersistentStateDictionary>(M2FrameState.MANUAL_APERTURE.ToString(), new PersistentStateDictionary());
        public static readonly FrameMetadataKey<MultiTapStatus> Multitap = new FrameMetadataKey<MultiTapStatus>(FrameState.MULTITAP.ToString(), MultiTapStatus.None);
        public static readonly FrameMetadataKey<ProcessingStatus> SmearCorrected = new FrameMetadataKey<ProcessingStatus>(FrameState.SMEAR_CORRECTED.ToString(), ProcessingStatus.NotOn);
        public static readonly FrameMetadataKey<ProcessingStatus> BloomingCorrected = new FrameMetadataKey<ProcessingStatus>(FrameState.BLOOMING_CORRECTED.ToString(), ProcessingStatus.NotOn);
        public static readonly FrameMetadataKey<bool> Saturated = new FrameMetadataKey<bool>(FrameState.SATURATED.ToString(), false);
        public static readonly FrameMetadataKey<SmearCorrectionDirection> SmearCorrectedDirection = new FrameMetadataKey<SmearCorrectionDirection>(FrameState.SMEAR_CORRECTION_DIRECTION.ToString(), SmearCorrectionDirection.None);
        /// <summary>
        /// Both string keys are built without a default value.
        /// </summary>
        public static readonly FrameMetadataKey<string> DataSource = new FrameMetadataKey<string>(FrameState.DATASOURCENAME.ToString());
        public static readonly FrameMetadataKey<string> DataSourceSerialNumber = new FrameMetadataKey<string>(FrameState.DATASOURCESERIALNUMBER.ToString());
    }
}
