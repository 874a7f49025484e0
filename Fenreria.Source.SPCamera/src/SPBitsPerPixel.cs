/*
 * Tracks the camera's bit depth. SyncToHardware asks the camera API for the current video mode,
 * works out which bit depths that mode's family supports at the current frame rate, and notifies
 * IBitsPerPixelChange callbacks. The bit depth is read from enum member names, taking the digits
 * after the first 'Y'. A target video mode is built by swapping those digits. Setting BitsPerPixel
 * only acts once a sync has filled the supported list; it then applies the rebuilt video mode
 * through the raw data source. Reads return the cached values and never query the hardware.
 */
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Source.SPCamera.Properties;
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.SP;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.SPCamera
{
    public class SPBitsPerPixel : SingletonRefObject, IBitsPerPixel, IHardwareSync
    {
        /// <summary>
        /// Resolved once from the trunk in the constructor and used for every video mode query.
        /// </summary>
        readonly ISPAPI _camAPI;
        readonly ICoreLogicTrunk _spTrunk;
        /// <summary>
        /// Zero until SyncToHardware runs; after that, the depth parsed from the current video
        /// mode.
        /// </summary>
        int _currentBitsPerPixel;
        /// <summary>
        /// Filled only by SyncToHardware. It also serves as the lock that guards every read and
        /// rebuild of the list.
        /// </summary>
        readonly List<int> _supportedBitsPerPixel;
        readonly ServerChangeCollection<IBitsPerPixelChange> _bitsPerPixelCallbacks;

        public SPBitsPerPixel(ICoreLogicTrunk trunk)
        {
            _spTrunk = trunk;
            _bitsPerPixelCallbacks = new ServerChangeCollection<IBitsPerPixelChange>(Get__SourceFileName());
            _supportedBitsPerPixel = new List<int>();
            _camAPI = trunk.GetInterfaceX(SPCameraInterfaces.SP_CAMERA_API.ToString()) as ISPAPI;
        }

        // Conversion functions
        public int ConvertToBpp(SPCapturePixelFormat pixelFormat)
        {
            //Convert the format to an int
            int retVal;

            // For a name like 'ABY16', Split('Y') gives ["AB","16"] and 16 is returned. A name
            // without 'Y' yields one element, so index 1 throws; that and non-numeric digits both
            // surface as ArgumentException. A name with a second 'Y' uses only the text between
            // the first two.
            string[] tempSplit = (pixelFormat.ToString()).Split('Y');
            try
            {
                retVal = Int32.Parse(tempSplit[1]);
            }
            catch
            {
                throw new ArgumentException("Unable to convert the requested Pixel Format");
            }
            return retVal;
        }

        public int ConvertVideoModeToBpp(SPCaptureVideoMode videoMode)
        {
            int retVal;

            // Same parsing rule as ConvertToBpp, applied to a video mode name.
            string[] tempSplit = videoMode.ToString().Split('Y');
            try
            {
                retVal = Int32.Parse(tempSplit[1]);
            }
            catch
            {
                throw new ArgumentException("Unable to convert the requested Pixel Format");
            }
            return retVal;
        }

        public SPCaptureVideoMode ConvertBppToVideoMode(int pixelFormat, SPCaptureVideoMode referenceVideoMode)
        {
            //UV modes cannot be converted
            bool failed = false;
            // Reference names containing "YU" are rejected outright, so SyncToHardware lists no
            // supported depths while the camera is in such a mode.
            if(referenceVideoMode.ToString().Contains("YU"))
            {
                throw new ArgumentException("Unable to convert the requested Pixel Format");
            }
            SPCaptureVideoMode retVal = 0;
            try
            {
                string[] videoModeList = Enum.GetNames(retVal.GetType());

                var tempString = referenceVideoMode.ToString().Split('Y');
                // Keeps the text before the first 'Y' and appends the new depth: reference 'ABY8'
                // with 16 becomes 'ABY16'. Any later 'Y' segment of the reference is dropped.
                tempString[0] += "Y" + pixelFormat;

                // An unknown name throws from Enum.Parse and is rethrown as ArgumentException. The
                // loop below then checks that the built name is one of the enum's member names.
                retVal = (SPCaptureVideoMode)Enum.Parse(retVal.GetType(),tempString[0]);

                foreach (string item in videoModeList)
                {
                    if(item == tempString[0])
                    {
                        failed = false;
                        break;
                    }
                    failed = true;
                }
            }
            catch
            {
                throw new ArgumentException("Unable to convert the requested Pixel Format");
            }
            if(failed)
            {
                throw new ArgumentException("Unable to convert the requested Pixel Format");
            }
            return retVal;
        }
        #region Implementation of IBitsPerPixel

        /// <summary>
        /// This is a "Demand" based change in that we do not query the hardware for this property, the
        /// hardware is only queried upon a call to SyncToHardware() and then it stores the result locally.
        /// </summary>
        public int BitsPerPixel
        {
            get { return _currentBitsPerPixel; }
            set
            {
                // Equal values, and calls made before SyncToHardware has filled the supported
                // list, return without touching the camera.
                if (value == _currentBitsPerPixel)
                    return;

                if (_supportedBitsPerPixel == null || _supportedBitsPerPixel.Count <= 0)
                    return;

                // Check first to make sure the value being given is ok
                var rds = _spTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as ISPRawDataSource;
                SPCaptureVideoMode videoMode = 0;
                SPCaptureFrameRate frameRate = 0;
                bool found = false;
                lock (_supportedBitsPerPixel)
                {
                    foreach (var item in _supportedBitsPerPixel)
                    {
                        // A value that is not in the supported list leaves videoMode at 0, and
                        // the set is then ignored below.
                        if (item == value)
                        {
                            //we are good to set the video mode now
                            var err = _camAPI.SPCaptureGetCurrentVideoMode(ref videoMode, ref frameRate);
                            if (err != SPCaptureError.None)
                            {
                                throw new SPAPIException("Failed call to " + "\"SPCaptureGetCurrentVideoMode()\" returned " + err);
                            }

                            // The mode just read from the camera is the reference, so the new mode
                            // keeps its prefix and only the depth digits change.
                            videoMode = ConvertBppToVideoMode(value, videoMode);
                            _currentBitsPerPixel = item;
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                    return;
                //Now we are ready to set the video mode....
                var custom = videoMode.ToString().Contains(Resources.CustomROI.Split(' ')[0].ToUpper());
                if (!(
                      custom
                          ? rds.AddCustomFrameFormat(rds.ConvertToFrameSetter(videoMode))
                          : rds.SetFrameFormatByName(rds.ConvertToFrameSetter(videoMode).ToString())))
                {
                    throw new SPAPIException("The requested format was not set by the camera hardware!");
                }
            }
        }


        public List<int> GetSupportedBitsPerPixel()
        {
            // Returns a copy made under the lock, so callers can neither change the cached list
            // nor see it half-rebuilt by SyncToHardware.
            lock (_supportedBitsPerPixel)
            {
                var retVal = new List<int>();

                foreach (int currentItem in _supportedBitsPerPixel)
                {
                    retVal.Add(currentItem);
                }

                return retVal;
            }
        }

        public void SyncToHardware()
        {
            // Get which pixel format the camera is using
            SPCapturePixelFormat spPixelFormat = 0;
            SPCaptureVideoMode spVideoMode = 0;
            SPCaptureFrameRate spFrameRate = 0;

            string[] pixelFormatList = Enum.GetNames(spPixelFormat.GetType());

            // If reading the current mode fails, the method throws before the list is cleared, so
            // the previous supported list survives.
            var err = _camAPI.SPCaptureGetCurrentVideoMode(ref spVideoMode, ref spFrameRate);
            bool isAvailable;
          

            if (err != SPCaptureError.None)
            {
                throw new SPAPIException("Failed call to " + "\"SPCaptureGetCurrentVideoMode()\" returned " + err);
            }

            //Convert the format to an int
            lock (_supportedBitsPerPixel)
            {
                _supportedBitsPerPixel.Clear();
                // Every SPCapturePixelFormat name is tried as a candidate depth. A name is skipped
                // by the catch if it fails to parse or to build a video mode, and left out if the
                // camera reports it unavailable.
                foreach (string item in pixelFormatList)
                {
                    // Reset for each candidate, so a true from the previous format cannot carry
                    // over.
                    isAvailable = false;
                    try
                    {
                        int tempSplit = ConvertPixelFormatStringToBpp(item);

                        // Candidates are built from the current mode and checked at the current
                        // frame rate. Only depths within the current mode's family at that rate
                        // are listed.
                        SPCaptureVideoMode tempVidMode = ConvertBppToVideoMode(tempSplit, spVideoMode);
                        //Verify that the video mode is available with the current TecPower setting and camera settings
                        err = _camAPI.SPCaptureCheckVideoMode(tempVidMode, spFrameRate, ref isAvailable);
                        

                        if (isAvailable)
                        {
                            _supportedBitsPerPixel.Add(tempSplit);
                        }
                    }
                    catch
                    {
                        //Dont add to the list if its not available
                    }
                }
            }
            //This will get called after the list contains the correct number of video modes,
            _bitsPerPixelCallbacks.CallAll(cb => cb.SupportedBitsPerPixelChanged(this));

            // BitsPerPixelChanged fires on both paths, even when the value is unchanged. If the
            // list is empty, the fallback keeps the previous depth.
            try
            {
                _currentBitsPerPixel = ConvertVideoModeToBpp(spVideoMode);
                _bitsPerPixelCallbacks.CallAll(cb => cb.BitsPerPixelChanged(this));
            }
            catch
            {
                 //The current video mode could not be converted, so fall back to the last supported bit depth
                if (_supportedBitsPerPixel.Count > 0)
                    _currentBitsPerPixel = _supportedBitsPerPixel[_supportedBitsPerPixel.Count - 1];
                _bitsPerPixelCallbacks.CallAll(cb => cb.BitsPerPixelChanged(this));
            }

        }

        /// <summary>
        /// Unlike ConvertToBpp, parse errors propagate unwrapped; SyncToHardware's catch absorbs
        /// them.
        /// </summary>
        private int ConvertPixelFormatStringToBpp(String item)
        { 
            string[] tempSplit = item.Split('Y');
            return Int32.Parse(tempSplit[1]);
        }
        #endregion

        #region Implementation of ISupportServerChange

        /// <summary>
        /// Null is rejected with ArgumentException. Any other object is cast to IBitsPerPixelChange
        /// before being handed to the collection.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            if (callback == null) 
            { 
                throw new ArgumentException("Null callback type was passed in to SPBitsPerPixel.AddCallback()"); 
            }
            
            lock (_bitsPerPixelCallbacks)
            { 
                return _bitsPerPixelCallbacks.AddCallback(callback as IBitsPerPixelChange);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            if(callback == null) 
            { 
                throw new ArgumentException("Null callback type was passed in to SPBitsPerPixel.RemoveCallback()");
            }
            lock (_bitsPerPixelCallbacks)
            {  
                return _bitsPerPixelCallbacks.RemoveCallback(callback as IBitsPerPixelChange); 
            }
        }

        public void EventRefresh(IServerChange callback)
        {
            if(callback == null) 
            { 
                throw new ArgumentException("Null callback type was passed in to SPBitsPerPixel.EventRefresh()"); 
            }
            
            // Objects that are not IBitsPerPixelChange are ignored. Listeners get the current
            // depth first and then the supported list, the reverse of SyncToHardware's order.
            var cb = callback as IBitsPerPixelChange;
            if (cb == null) return;
            cb.BitsPerPixelChanged(this);
            cb.SupportedBitsPerPixelChanged(this);
        }
        #endregion
    }
}
