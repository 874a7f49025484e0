using System;
using System.Threading.Tasks;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// What a view model asks of the user: file prompts, and the dialogs of the main window.
    /// </summary>
    public interface IUserInputProvider
    {
        IDialogHost MainDialogHost { get; }

        /// <summary>
        /// Asks for a file to write; the action runs with the path chosen, and not at all when the user cancels.
        /// </summary>
        Task PromptToSaveFileAsync(Action<string> saveAction, params IFileBrowserConfigurer[] configurers);

        /// <summary>
        /// Asks for a file to read; the action runs with the path chosen, and not at all when the user cancels.
        /// </summary>
        Task PromptToOpenFileAsync(Action<string> openAction, params IFileBrowserConfigurer[] configurers);
    }

    /// <summary>
    /// The dialogs of one window: message boxes, lightboxes (choices over the window) and progress.
    /// </summary>
    public interface IDialogHost
    {
        IMessageBox MessageBox { get; }

        ILightboxLauncher LightboxLauncher { get; }

        /// <summary>
        /// A progress display, shown by its Show and taken away when it is disposed.
        /// </summary>
        IProgressUpdater NewProgressUpdater();
    }

    public enum MessageBoxChoices
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }

    public enum MessageBoxIcon
    {
        None,
        Information,
        Question,
        Warning,
        Error
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    public interface IMessageBox
    {
        MessageBoxResult Show(string text, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None);

        Task<MessageBoxResult> ShowAsync(string text, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None);
    }

    /// <summary>
    /// Shows a lightbox that the build action fills with content and actions, and ends when the user picks an
    /// action or dismisses it.
    /// </summary>
    public interface ILightboxLauncher
    {
        Task LaunchActionLightbox(Func<IActionLightbox, Task> buildAction);

        Task LaunchActionLightbox(Action<IActionLightbox> buildAction);

        /// <summary>
        /// The closed action runs once the lightbox has closed.
        /// </summary>
        Task LaunchActionLightbox(Func<IActionLightbox, Task> buildAction, Func<IActionLightbox, Task> closedAction);
    }

    public interface IActionLightbox
    {
        string Caption { get; set; }

        bool IsDismissed { get; }

        void SetContent(object content);

        /// <summary>
        /// An action offered to the user; picking it runs the action and closes the lightbox. The default action is
        /// the one Enter picks, the cancel action the one Escape picks.
        /// </summary>
        void AddAction(string caption, Action<IActionLightbox> action = null, bool isDefault = false, bool isCancel = false, IconDescriptor icon = null);

        void AddAction(string caption, bool isDefault);

        void Dismiss();
    }

    /// <summary>
    /// A progress display: a fraction from 0 to 1 unless indeterminate, and a message.
    /// </summary>
    public interface IProgressUpdater : IDisposable
    {
        bool Indeterminate { get; set; }

        double Progress { get; set; }

        string ProgressMessage { get; set; }

        void Show();
    }

    /// <summary>
    /// Sets up a file prompt: its filters, title, folder, proposed name, overwrite check.
    /// </summary>
    public interface IFileBrowserConfigurer
    {
        void Configure(FileBrowserOptions options);
    }

    /// <summary>
    /// What a file prompt shows; the configurers fill it before it opens.
    /// </summary>
    public class FileBrowserOptions
    {
        public System.Collections.Generic.List<FileFilter> Filters { get; } = new System.Collections.Generic.List<FileFilter>();

        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; set; }

        public bool PromptToOverwrite { get; set; }

        /// <summary>
        /// Run with the path chosen, before the prompt's action (remembers the folder).
        /// </summary>
        public Action<string> Chosen { get; set; }
    }

    /// <summary>
    /// A request to write a file.
    /// </summary>
    public class FileRequest
    {
        public FileRequest(FilePath filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Null when the user is to be asked for the file.
        /// </summary>
        public FilePath FilePath { get; }
    }

    /// <summary>
    /// A request to read a file; a temporary one (such as a playback or a default setup) is not added to the recent
    /// files.
    /// </summary>
    public class FileLoadRequest : FileRequest
    {
        public FileLoadRequest(FilePath filePath, bool isTemporary)
            : base(filePath)
        {
            IsTemporary = isTemporary;
        }

        public bool IsTemporary { get; }
    }
}
