/*
 * Moves point-spread data between a per-camera binary file and the camera's permanent buffer slot
 * 8. PersistToCamera loads the file named after the camera's serial number from the common
 * application data folder, validates it, writes it to the camera and deletes the file on success.
 * Reading PointSpread reloads and validates the buffer every time. The data is a block of 16-bit
 * words whose first word is the total word count, and a zero first word means no data and skips
 * validation. Load and validation failures leave an empty array and set Error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern;

namespace Fenreria.DataSource.Quabevel
{
   public class QuabevelPointSpread : SingletonRefObject, IPointSpread, ILimitWaveLength
   {
      public const string PSF_FILENAME = "_PointSpread.bin";
      public const string SCALE = "[Word3, Word4] Invalid scaling in Word 3 or Word 4";
      public const string MIN_PERIOD = "[Word5] Minimum period of PSF must be at least 1";
      public const string PSF_ODD = "[Word4] Number of points on one side of PSF must be odd";
      public const string POINT_COUNT = "[Word4] Incorrect number of points on one side of PSF";
      public const string MIN_R_PAIRS = "[Word3] Minimum number of wavelength-R-value pairs must be less than 2";
      public const string FORMAT = "[Word1] Invalid format version";
      public const string BLOCK_LENGTH = "[Word0] Length of block is invalid";
      public const string NO_ERROR = "No Error";

      /// <summary>
      /// Holds the last loaded block, or an empty array after a failed load.
      /// </summary>
      private ushort[] _values;
      private IQuabevelAPI _api;
      private string _binFileDir;

      public IPointSpreadError Error { get; private set; } =
         new PointSpreadError(PointSpreadErrors.NoError, NO_ERROR);

      private string FullFilePath { get; set; }

      public QuabevelPointSpread(IQuabevelAPI api)
      {
         _api = api ?? throw new ArgumentNullException("api");
         _binFileDir = Path.Combine(
                     Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                     "Fenreria", "BeamGage");
      }

      public ushort[] PointSpread
      {
         // Each read goes back to the camera, replacing both _values and Error.
         get { TryLoadFromCamera(); return _values; }
      }

      /// <summary>
      /// Uses whatever was loaded last without reloading. Words 2 and 3 are the limits, and either
      /// one is 0 when the block is too short to contain it.
      /// </summary>
      public (ushort start, ushort end) WaveLengthLimits
      {
         get
         {
            return ((_values == null || _values.Length < 3) ? (ushort)0 : _values[2],   // min 
                  (_values == null || _values.Length < 4) ? (ushort)0 : _values[3]);    // max
         }
      }

      private bool VerifyFileExists()
      {
         string psfFileName = string.Empty;

         // The file name is the serial number followed by PSF_FILENAME, resolved in the BeamGage
         // folder.
         if (_api.LucamQueryVersion(out LucamFormattedVersion luVersion))
            psfFileName = luVersion.serialnumber + PSF_FILENAME;

         FullFilePath = Path.Combine(_binFileDir, psfFileName);
         if (File.Exists(FullFilePath))
            return true;

         Error = new PointSpreadError(PointSpreadErrors.NoFile,
                 $"No file named \"{psfFileName}\" found in path \"{_binFileDir}\"");
         return false;
      }

      private bool TryLoadFromFile()
      {
         _values = new ushort[0];
         Error = new PointSpreadError(PointSpreadErrors.NoError, NO_ERROR);

         if (!VerifyFileExists())
            return false;

         using (BinaryReader reader = new BinaryReader(File.Open(FullFilePath, FileMode.Open)))
         {
            // An empty or one-byte file is reported as an invalid block length, because the first
            // word is read outside the loop.
            ushort firstWord;
            try
            {
               firstWord = reader.ReadUInt16();
            }
            catch (EndOfStreamException)
            {
               Error = new PointSpreadError(PointSpreadErrors.BlockLength, BLOCK_LENGTH);
               return false;
            }
            List<ushort> list = new List<ushort>() { firstWord };

            // Reads words until end of stream; a trailing odd byte cannot form a word and is
            // dropped.
            while (true)
            {
               try
               {
                  list.Add(reader.ReadUInt16());
               }
               catch (EndOfStreamException)
               { break; }
            }

            // A nonzero first word must equal the number of words read, itself included. A zero
            // first word is accepted at any length.
            if (firstWord != 0)
            {
               if (list[0] != list.Count)
               {
                  Error = new PointSpreadError(PointSpreadErrors.BlockLength, BLOCK_LENGTH);
                  return false;
               }
            }

            _values = list.ToArray();
         }

         if (_values[0] != 0)
            return CheckPointSpreadData();

         return true;

      }

      public bool PersistToCamera()
      {
         if (!TryLoadFromFile())
            return false;

         byte[] bytes = new byte[_values.Length * 2];
         // Copies the words into bytes, two per word, in the platform's native byte order.
         Buffer.BlockCopy(_values, 0, bytes, 0, bytes.Length); // to convert to byte!!

         if (_api.LucamPermanentBufferWrite(bytes, 8))
         {
            // The source file is deleted only after a successful write, so a failed write can be
            // retried from the same file.
            File.Delete(FullFilePath);
            return true;
         }

         Error = new PointSpreadError(PointSpreadErrors.FlashWriteFailure, "Writing to camera flash failed");
         return false;
      }

      private bool TryLoadFromCamera()
      {
        Error = new PointSpreadError(PointSpreadErrors.NoError, NO_ERROR);
        byte[] data = new byte[2];
         _values = new ushort[0];

         // The first read takes just two bytes, to learn the block length in words.
         if (!_api.LucamPermanentBufferRead(8, ref data))
         {
            Error = new PointSpreadError(PointSpreadErrors.FlashReadFailure, "Reading from camera flash failed");
            return false;
         }

         // Convert byte[] to ushort[]
         ushort[] ushortData = new ushort[1];

         Buffer.BlockCopy(data, 0, ushortData, 0, 2);

         // A length of 0xFFFF is rejected as a block-length error.
         if (ushortData[0] == ushort.MaxValue)
         {
            Error = new PointSpreadError(PointSpreadErrors.BlockLength, BLOCK_LENGTH);
            return false;
         }

         // A zero length yields a single zero word, which is treated as no data and not validated.
         if (ushortData[0] == 0)
         {
            _values = new ushort[1];
            return true;
         }

         // The second read starts at the same place and includes the length word: a length of 21
         // reads 42 bytes into 21 words.
         int toRead = ushortData[0] * 2;

         byte[] toReadData = new byte[toRead];

         if (!_api.LucamPermanentBufferRead(8, ref toReadData))
         {
            Error = new PointSpreadError(PointSpreadErrors.FlashReadFailure, "Reading from camera flash failed");
            return false;
         }

         _values = new ushort[ushortData[0]];
         Buffer.BlockCopy(toReadData, 0, _values, 0, toReadData.Length);

         return CheckPointSpreadData();
      }

      /// <summary>
      /// Requires word0 above 8 and word1 equal to 1. Word5 (pairs) must be at least 2, word6 (side
      /// points) odd and at least 3, and word7 at least 1. Word0 must also equal 2 × pairs + side²
      /// + 8; for 2 pairs and 3 side points that is 4 + 9 + 8 = 21.
      /// </summary>
      private bool CheckPointSpreadData()
      {
         if (_values[0] <= 8)
            return CreateError(BLOCK_LENGTH);

         if (_values[1] != 1)
            return CreateError(FORMAT);

         if (_values[5] < 2)
            return CreateError(MIN_R_PAIRS);

         if (_values[6] < 3)
            return CreateError(POINT_COUNT);

         if ((_values[6] & 1) == 0)
            return CreateError(PSF_ODD);

         if (_values[7] < 1)
            return CreateError(MIN_PERIOD);

         return (((_values[5] * 2) + (_values[6] * _values[6]) + 8) == _values[0]) || CreateError(SCALE);
      }

       /// <summary>
       /// Each validation failure is reported with the block-length error kind and its specific
       /// message, and it clears the loaded data.
       /// </summary>
       private bool CreateError(string msg)
      {
         _values = new ushort[0];

         Error = new PointSpreadError(PointSpreadErrors.BlockLength, msg);
         
         return false;
      }
   }
}
