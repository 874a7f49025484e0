/*
 * Holds the frame export format as a TIFF on/off flag and persists it in app settings under
 * FrameExportOptions/SaveFormat. The value is read once in the constructor and written back each
 * time the flag changes.
 */
using EvsaLix.Configuration;
using EvsaLix.UI.ViewModels;
using Fenreria.Interfaces;
using Fenreria.UI.Client.Configuration;

namespace Fenreria.UI.Client.ViewModels;

public class FrameExportOptionsViewModel : ViewModelBase
{
    private readonly IAppSettings _appSettings;
    private readonly IDataPersistenceManager _dataPersistenceManager;

    private FrameDataType _saveFormat;

    public FrameExportOptionsViewModel(
        IAppSettings appSettings,
        IDataPersistenceManager dataPersistenceManager)
    {
        _appSettings = appSettings;
        _dataPersistenceManager = dataPersistenceManager;
        LoadSettings();
    }

    private void LoadSettings()
    {
        // When no stored value exists, the flag is set to false. The setter only changes and saves
        // the format if the current value reads as Tiff; otherwise it leaves the setting
        // untouched.
        if (!_appSettings.TryGetValue(FrameExportPath, SaveFormatKey, out _saveFormat))
        {
            SaveAsTiff = false;
        }
    }

    private void SaveSettings()
    {
        _appSettings.SetValue(FrameExportPath, SaveFormatKey, _saveFormat);
    }

    public bool SaveAsTiff
    {
        get => _saveFormat == FrameDataType.Tiff;
        set
        {
            // Setting the same value returns early, so no redundant settings write happens.
            if (value == SaveAsTiff)
            {
                return;
            }

            // Only two formats come out of this flag: true stores Tiff, false stores Binary.
            _saveFormat = value ? FrameDataType.Tiff : FrameDataType.Binary;
            SaveSettings();
        }
    }

    public static readonly SettingPath FrameExportPath = SettingPath.Create("FrameExportOptions");
    public static readonly string SaveFormatKey = "SaveFormat";

}
