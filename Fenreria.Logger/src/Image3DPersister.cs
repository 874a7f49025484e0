/*
 * Writes logged frames as 3D image files by driving an exporting service and a frame buffer that
 * the constructor looks up through the trunk. An ExportRouter forwards the exporter's error events
 * to two handlers, which rewrite the inherited _status while the exporter's Logging flag is set.
 * Callers set the file name, call InitializeFile to probe the target file and record the access
 * mode, and then call WriteFrame once per frame. The format flags live on the shared exporter, so
 * every format enabled there is written for each frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Exporting;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Logger
{
  public class Image3DPersister : LoggingPersisterBase, IImagePersister
  {
    private IExporting _exporting;
    private IFrameBuffer _frameBuffer;
    private ExportRouter _erouter;
    /// <summary>
    /// Set by InitializeFile and read by WriteFrame; until InitializeFile runs it holds the enum's
    /// default value.
    /// </summary>
    private LogFileAccessMode _fileAccessMode;

    /// <summary>
    /// Each lookup must succeed or the constructor throws, so a built instance always holds a frame
    /// buffer and an exporter; the frame buffer is found in the data source trunk, not in the main
    /// trunk.
    /// </summary>
    public Image3DPersister(ICoreLogicTrunk beamGage)
    {
      if (beamGage == null)
      {
        throw new ArgumentException("Image3DPersister recieved a null parameter for ICoreLogicTrunk");
      }

      //DataSource Trunk
      var dsTrunk = (ICoreLogicTrunk)beamGage.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString());

      if (dsTrunk == null)
      {
        throw new InvalidOperationException("Unable to find DataSourceTrunk in trunk for Image3DPersister");
      }

      //FrameBuffer
      _frameBuffer = (IFrameBuffer)dsTrunk.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString());

      if (_frameBuffer == null)
      {
        throw new InvalidOperationException("Unable to find Frame Buffer in dsTrunk for Image3DPersister");
      }

      //. Exporting
      _exporting = (IExporting)beamGage.GetInterfaceX(ExportingInterfaces.EXPORTING.ToString());

      if (_exporting == null)
      {
        throw new InvalidOperationException("Unable to find Exporting in BeamGage trunk for Image3DLogging");
      }

      _erouter = new ExportRouter();
      // The handlers are attached before AddCallback so that no routed error can arrive without a
      // subscriber; a false return from AddCallback aborts construction.
      _erouter.ErrorExportReadOnly += _erouter_ErrorExportReadOnly;
      _erouter.ErrorExportSave += _erouter_ErrorExportSave;

      if (!_exporting.AddCallback(_erouter))
      {
        throw new InvalidOperationException("3D Image Persister was unable to register for Exporting Callbacks");
      }
    }

    private void _erouter_ErrorExportReadOnly(object sender)
    {
      var i = sender as IExporting;

      if (i == null)
      {
        throw new InvalidOperationException("Expected an IExporting here");
      }

      // Logging is true only between the start and end of WriteFrame, so a read-only report
      // outside that window leaves _status unchanged.
      if (i.Logging)
      {
        _status = PersisterStatus.READ_ONLY;
      }
    }

    private void _erouter_ErrorExportSave(object sender)
    {
      //write the error condition to the local status variable.
      var i = sender as IExporting;

      if (i == null)
      {
        throw new InvalidOperationException("Expected an IExporting here");
      }

      // Save errors reported while no frame is being written are ignored.
      if (!i.Logging)
      {
        return;
      }

      switch (i.Status)
      {
        case ExportingStatus.NoFile:
          {
            _status = PersisterStatus.DOESNT_EXIST;
            break;
          }
        case ExportingStatus.Done:
          {
            _status = PersisterStatus.GOOD;

            // Each Done report lowers _frameCount by one but never below 1, so 3 becomes 2 while 1
            // stays 1.
            if (_frameCount > 1)
            {
              _frameCount--;
            }

            break;
          }
        case ExportingStatus.DiskFull:
          {
            _status = PersisterStatus.FAILURE;
            // A full disk also resets the frame counter through the base class.
            ResetCount();
            break;
          }
        default:
          {
            _status = PersisterStatus.FAILURE;
            break;
          }
      }      
    }

    /// <summary>
    /// _status is set to GOOD first, so the returned value reflects only router events raised
    /// during this call's saves.
    /// </summary>
    public override PersisterStatus WriteFrame(object data)
    {
      _exporting.Logging = true;
      _status = PersisterStatus.GOOD;
      LogFileAccessMode old;
      int imageNum;

      // For Create and Overwrite, the file name is assigned while that mode is briefly active on
      // the exporter, and the exporter's previous mode is then put back; for any other mode the
      // file name is not reassigned here.
      switch (_fileAccessMode)
        {
          case LogFileAccessMode.Create:
            {
              old = _exporting.ExistingLogFileAccessMode;
              _exporting.ExistingLogFileAccessMode = LogFileAccessMode.Create;
              _exporting.ExportFileName = _fileName;
              _exporting.ExistingLogFileAccessMode = old;
              break;
            }
          case LogFileAccessMode.Overwrite:
            {
              old = _exporting.ExistingLogFileAccessMode;
              _exporting.ExistingLogFileAccessMode = LogFileAccessMode.Overwrite;
              _exporting.ExportFileName = _fileName;
              _exporting.ExistingLogFileAccessMode = old;
              break;
            }
        }
        imageNum = _frameBuffer.CurrentFrameNum;
        // Saves run under a lock on this instance, with one Save3DImage call per enabled format,
        // all using the same counter and frame number; with Bmp and Png enabled, a frame produces
        // two saves.
        lock (this)
        {
          if (_exporting.Bmp)
          {
            _exporting.Save3DImage(_frameCount, imageNum, ImageFormat.Bmp);
          }

          if (_exporting.Gif)
          {
            _exporting.Save3DImage(_frameCount, imageNum, ImageFormat.Gif);
          }

          if (_exporting.Jpeg)
          {
            _exporting.Save3DImage(_frameCount, imageNum, ImageFormat.Jpeg);
          }

          if (_exporting.Png)
          {
            _exporting.Save3DImage(_frameCount, imageNum, ImageFormat.Png);
          }

          if (_exporting.Tiff)
          {
            _exporting.Save3DImage(_frameCount, imageNum, ImageFormat.Tiff);
          }
        }
      
        // The counter advances after the saves, so the next frame gets the next index, and
        // LastFrameCount mirrors it.
        _frameCount++;
        LastFrameCount = _frameCount;

        _exporting.Logging = false;
        return _status;
    }

    /// <summary>
    /// Only stores the name; it takes effect when InitializeFile or WriteFrame passes it to the
    /// exporter.
    /// </summary>
    public override PersisterStatus SetFileName(string fileName)
    {
      _fileName = fileName;
      _status = PersisterStatus.GOOD;
      return _status;
    }

    /// <summary>
    /// Forces 3D-only export and assigns the file name so that the exporter's status describes the
    /// target file, translates that status, and then restores the caller's Ascii, Export2D and
    /// Export3D flags.
    /// </summary>
    public override PersisterStatus InitializeFile(IDictionary<string, object> header,
                                                   LogFileAccessMode logFileAccessMode)
    {
      //Save the original State of all 2D and 3D settings
      var openASCII = _exporting.Ascii;
      var open2D = _exporting.Export2D;
      var open3D = _exporting.Export3D;

      _fileAccessMode = logFileAccessMode;
      //get this barge into the waters of 3D logging
      _exporting.Ascii = false;
      _exporting.Export2D = false;
      _exporting.Export3D = true;
      _exporting.ExportFileName = _fileName;

      _status = TranslateStatus();

      // On this early return the saved export flags are not restored, so the exporter stays in
      // 3D-only mode.
      if (_status == PersisterStatus.NotYetLicensed)
      {
        return _status;
      }

      //restore the other settings.
      _exporting.Export3D = open3D;
      _exporting.Ascii = openASCII;
      _exporting.Export2D = open2D;

      // The returned value can differ from _status, which keeps the translated value: under Create
      // every status except READ_ONLY (such as FILE_EXISTS) is reported as GOOD, Overwrite always
      // reports GOOD, and other modes report the translation.
      switch (_fileAccessMode)
      {
        case LogFileAccessMode.Create:
          {
            if (_status != PersisterStatus.READ_ONLY)
            {
              return PersisterStatus.GOOD;
            }
            else
            {
              return _status;
            }
          }
        case LogFileAccessMode.Overwrite:
          {
            return PersisterStatus.GOOD;
          }
        default:
          {
            return _status;
          }
      }    
    }

    public override PersisterStatus Status
    {
      get { return _status; }
    }

    /// <summary>
    /// These flags pass straight through to the shared exporter, and WriteFrame reads them there to
    /// choose which formats to save.
    /// </summary>
    public bool Bmp
    {
      get { return _exporting.Bmp; }
      set { _exporting.Bmp = value; }
    }

    public bool Gif
    {
      get { return _exporting.Gif; }
      set { _exporting.Gif = value; }
    }

    public bool Jpeg
    {
      get { return _exporting.Jpeg; }
      set { _exporting.Jpeg = value; }
    }

    public bool Png
    {
      get { return _exporting.Png; }
      set { _exporting.Png = value; }
    }

    public bool Tiff
    {
      get { return _exporting.Tiff; }
      set { _exporting.Tiff = value; }
    }

    /// <summary>
    /// Maps the exporter's status onto persister statuses: Opened, Running and Done all become
    /// FILE_OPEN, and any status not listed becomes GOOD.
    /// </summary>
    private PersisterStatus TranslateStatus()
    {
      switch (_exporting.Status)
      {
        case ExportingStatus.NoFile:
          {
            return PersisterStatus.FAILURE;
          }
        case ExportingStatus.AlreadyExists:
          {
            return PersisterStatus.FILE_EXISTS;
          }
        case ExportingStatus.ReadOnlyFile:
          {
            return PersisterStatus.READ_ONLY;
          }
        case ExportingStatus.Opened:
        case ExportingStatus.Running:
        case ExportingStatus.Done:
          {
            return PersisterStatus.FILE_OPEN;
          }
        case ExportingStatus.NotLicensed:
          {
            return PersisterStatus.NotYetLicensed;
          }
        default:
          {
            return PersisterStatus.GOOD;
          }
      }
    }
  }
}
