/*
 * Reports camera temperature through the camera API. The external temperature property is tried
 * first; if that read throws LucamAPIException the internal property is tried, and if that also
 * throws the result is null.
 */
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using System;

namespace Fenreria.Source.QuabevelCamera
{
    public class QuabevelTemperature : SingletonRefObject, ICameraTemperature
    {
        private IQuabevelAPI _api;

        public QuabevelTemperature(IQuabevelAPI api)
        {

            _api = api ?? throw new ArgumentNullException(nameof(api));
        }


        /// <summary>
        /// Fallback only; swallowing the API exception lets the public property return null instead
        /// of failing.
        /// </summary>
        private double? InternalTemperature
        {
            get
            {
                try
                {
                    return _api.LucamGetProperty(LucamCameraProperties.PROPERTY_TEMPERATURE);
                }
                catch (LucamAPIException)
                {
                    return null;
                }
            }

        }

        public double? CameraTemperature
        {
            get
            {
                try
                {
                    return _api.LucamGetProperty(LucamCameraProperties.PROPERTY_TEMPERATURE_EXT);
                }
                catch (LucamAPIException)
                {
                    // Delegates to the internal reading, so two failed reads yield null.
                    return InternalTemperature;
                }
            }

        }
    }
}
