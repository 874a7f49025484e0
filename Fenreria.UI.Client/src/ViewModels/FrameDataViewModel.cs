/*
 * Lets the user save the current buffered frame's data to a TIFF file, or load a TIFF file into
 * that frame. Both commands share one enable condition, which is recomputed whenever the
 * controller's current frame number changes. Each command opens a file dialog, and its callback
 * looks the frame up again, so the frame acted on is the one that is current when the file is
 * chosen.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.Interfaces;
using Fenreria.Shared;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.ViewModels;

public class FrameDataViewModel : ViewModelBase
{
    public FrameDataViewModel(IFrameCaptureController frameCaptureController, IPersisterSelector persisterSelector)
    {
        // Emits once right away with the current frame number, then again on each change. The
        // value is true only for a positive frame number whose buffered frame exists and has data,
        // so frame 0, or a frame the buffer returns null for, disables both commands.
        var hasLiveData =
            frameCaptureController.CurrentFrameNumberChange
                .StartWith(frameCaptureController.CurrentFrameNumber)
                .Select(n => n > 0 && (frameCaptureController.GetFrameFromBuffer(n)?.HasData ?? false));

        // CanExecute is observed on the UI scheduler so bound controls update on the UI thread,
        // and DisposeWith ties the command's lifetime to this view model.
        ExportToTiffCommand = ReactiveCommand.CreateFromTask(
            () => ExportFrameDataAsTiff(frameCaptureController, persisterSelector),
            hasLiveData.ObserveOnUIScheduler()).DisposeWith(this);

        // Uses the same gate as export, so import is only enabled while the current frame already
        // has data.
        ImportFromTiffCommand = ReactiveCommand.CreateFromTask(
            () => ImportFrameDataFromTiff(frameCaptureController, persisterSelector),
            hasLiveData.ObserveOnUIScheduler()).DisposeWith(this);
    }

    public ReactiveCommand<Unit, Unit> ExportToTiffCommand { get; }

    public ReactiveCommand<Unit, Unit> ImportFromTiffCommand { get; }

    private async Task ExportFrameDataAsTiff(IFrameCaptureController frameCaptureController, IPersisterSelector persisterSelector)
    {
        // The suggested file name carries the frame number read when the dialog opens (frame 42
        // gives FrameData-42). The folder setting is kept under the frameData path, which import
        // also uses.
        await UserInputProvider.PromptToSaveFileAsync(filePath =>
            {
                // The frame is fetched again here because the current frame can change, or lose
                // its data, between the command being enabled and the user picking a file.
                var frame = frameCaptureController.GetFrameFromBuffer(frameCaptureController.CurrentFrameNumber);
                if (frame == null || !frame.HasData)
                {
                    UserInputProvider.MainDialogHost.MessageBox.Show(
                        "The frame doesn't have any data");
                    return;
                }
                frame.FillBitmapWithFrame().SaveAsTiff(filePath);
            },
            new TiffFileBrowserConfigurer(),
            new PromptToOverwriteConfigurer(),
            new SimplePrefixFileBrowserSettings(
                persisterSelector.AppSettings,
                persisterSelector.FileSystem,
                SettingPath.Create("frameData"),
                $"FrameData-{frameCaptureController.CurrentFrameNumber}"));
    }

    private async Task ImportFrameDataFromTiff(IFrameCaptureController frameCaptureController, IPersisterSelector persisterSelector)
    {
        await UserInputProvider.PromptToOpenFileAsync(filePath =>
            {
                var frame = frameCaptureController.GetFrameFromBuffer(frameCaptureController.CurrentFrameNumber);
                if (frame == null)
                {
                    UserInputProvider.MainDialogHost.MessageBox.Show("The frame isn't available to import data into.");
                    return;
                }

                // The file's bytes go into the frame's state unchanged as the DATA entry, with
                // DATA_TYPE marked Tiff.
                var data = frame.GetState();
                data[FrameState.DATA.ToString()] = System.IO.File.ReadAllBytes(filePath);
                data[FrameState.DATA_TYPE.ToString()] = FrameDataType.Tiff;
                // State is written back before dispatching, so whatever DispatchFrame sends out
                // for the current frame number carries the imported data.
                frame.SetState(data);
                frameCaptureController.DispatchFrame(frameCaptureController.CurrentFrameNumber);
            },
            new TiffFileBrowserConfigurer(),
            new FileBrowserSettings(
                persisterSelector.AppSettings,
                persisterSelector.FileSystem,
                SettingPath.Create("frameData")));
    }
}
