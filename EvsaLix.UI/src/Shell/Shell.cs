using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using EvsaLix.Composition;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Shell;
using EvsaLix.UI.Templating;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.ViewModels.Ribbon;
using MessageBoxResult = EvsaLix.UI.UserInput.MessageBoxResult;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// The program's shell: its window (none for the dummy shell) and what it shows.
    /// </summary>
    public interface IShell
    {
        /// <summary>
        /// Runs the action on the window's thread with the window's data context, when it is a T.
        /// </summary>
        bool TryPerformOnDataContext<T>(Action<T> action) where T : class;
    }

    /// <summary>
    /// Initialises the WPF application before the shell's window is made.
    /// </summary>
    public interface IWpfInitializer
    {
        void Initialize(System.Windows.Application application);
    }

    /// <summary>
    /// The places of the background runners that the shell starts: the shell's window is made at Shell.
    /// </summary>
    public static class BackgroundRunnerSequences
    {
        /// <summary>
        /// Runners start in order of sequence: trunk (First+100), then the window (First+1000),
        /// then setup (First+2000). The gaps leave room for runners in between.
        /// </summary>
        public static readonly Sequence Trunk = Sequence.First + 100;

        public static readonly Sequence Shell = Sequence.First + 1000;

        public static readonly Sequence Setup = Sequence.First + 2000;
    }

    public static class XamlHelper
    {
        public static ResourceDictionary LoadResourceDictionary(Uri source) => new ResourceDictionary { Source = source };

        /// <summary>
        /// The pack URI of a resource of the assembly (pack://application:,,,/Assembly;component/path).
        /// </summary>
        public static Uri GetResourceUri(this Assembly assembly, string path) =>
            new Uri($"pack://application:,,,/{assembly.GetName().Name};component/{path.TrimStart('/')}", UriKind.Absolute);

        /// <summary>
        /// The data template that a part's UI template names; a template file that is not there leaves the content
        /// to WPF's default presentation.
        /// </summary>
        public static DataTemplate LoadTemplate(UITemplate template)
        {
            // No template leaves the content to WPF's default presentation as well.
            if (template == null)
            {
                return null;
            }

            try
            {
                // LoadComponent takes a relative URI, and the pack URI's AbsolutePath serves as
                // one, e.g. "/EvsaLix.UI;component/Templates/Options.xaml".
                var loaded = System.Windows.Application.LoadComponent(new Uri(template.Source.AbsolutePath, UriKind.Relative));
                // The file may be a DataTemplate itself or a dictionary holding one. Anything
                // else, or a dictionary without one, gives null.
                return loaded as DataTemplate ?? (loaded as ResourceDictionary)?.Values.OfType<DataTemplate>().FirstOrDefault();
            }
            catch (IOException)
            {
                // Only a missing resource, which surfaces as IOException, is absorbed. Other
                // failures, such as malformed XAML, still throw.
                return null;
            }
        }
    }
}

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// The shell window's data context: what the window shows (the ribbon host) and its title.
    /// </summary>
    public class WindowViewModel : ViewModelBase
    {
        public object Content { get; set; }

        public string Title { get; set; }
    }
}

namespace EvsaLix.UI.Shell
{
    /// <summary>
    /// Initialises the shell's window before it is shown (icon, logo).
    /// </summary>
    public interface IWpfWindowInitializer
    {
        void Initialize(Window window);
    }

    /// <summary>
    /// Something that the shell attaches to its window once it is made (its placement kept across runs).
    /// </summary>
    public interface IWindowAttachment
    {
        void Attach(Window window);
    }

    /// <summary>
    /// Asked before the shell closes; any answer of false keeps the program open.
    /// </summary>
    public interface IShutdownHandler
    {
        Task<bool> CanShutdownAsync();
    }

    public class ShellOptions
    {
        public Size MinWindowSize { get; set; } = new Size(640, 480);
    }

    /// <summary>
    /// The ribbon window: the ribbon's pages and their groups above the workspaces, the status items below.
    /// </summary>
    public class ShellRibbonWindow : Window
    {
        public static readonly DependencyProperty LogoProperty = DependencyProperty.Register(nameof(Logo), typeof(ImageSource), typeof(ShellRibbonWindow));

        public ImageSource Logo
        {
            get => (ImageSource)GetValue(LogoProperty);
            set => SetValue(LogoProperty, value);
        }

        public ShellRibbonWindow(RibbonHostViewModel host)
        {
            var pages = new TabControl { ItemsSource = host.Ribbon.Pages, DisplayMemberPath = nameof(RibbonItemViewModel.Caption) };
            pages.ContentTemplate = ItemsTemplate(nameof(RibbonPageViewModel.Groups), Orientation.Horizontal);
            // One way: picking another tab never writes back DefaultPage, while a change of
            // DefaultPage selects that page.
            pages.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(RibbonViewModel.DefaultPage)) { Source = host.Ribbon, Mode = BindingMode.OneWay });
            var status = new ItemsControl { ItemsSource = host.StatusItems, ItemTemplate = ContentTemplate(), ItemsPanel = Panel(Orientation.Horizontal) };
            var workspaces = new TabControl { ItemsSource = host.Dock.Workspaces, DisplayMemberPath = nameof(RibbonItemViewModel.Caption), ContentTemplate = ContentTemplate() };
            var layout = new DockPanel();
            DockPanel.SetDock(pages, Dock.Top);
            DockPanel.SetDock(status, Dock.Bottom);
            // The docked children must be added before the workspaces, because the DockPanel fills
            // its remaining space with its last child.
            layout.Children.Add(pages);
            layout.Children.Add(status);
            layout.Children.Add(workspaces);
            Content = layout;
        }

        private static ItemsPanelTemplate Panel(Orientation orientation)
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, orientation);
            return new ItemsPanelTemplate(panel);
        }

        private static DataTemplate ItemsTemplate(string path, Orientation orientation)
        {
            var items = new FrameworkElementFactory(typeof(ItemsControl));
            // Resolved against each page, so it lists that page's groups.
            items.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(path));
            items.SetValue(ItemsControl.ItemTemplateProperty, ContentTemplate());
            items.SetValue(ItemsControl.ItemsPanelProperty, Panel(orientation));
            return new DataTemplate { VisualTree = items };
        }

        /// <summary>
        /// An item's content under its caption, in the template that its part names.
        /// </summary>
        private static DataTemplate ContentTemplate()
        {
            var group = new FrameworkElementFactory(typeof(HeaderedContentControl));
            group.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(RibbonItemViewModel.Caption)));
            // Bound by name, so any item with a Content property fills the body.
            group.SetBinding(ContentControl.ContentProperty, new Binding("Content"));
            // The converter loads the template file whenever the Template value changes. No
            // template leaves WPF's default presentation.
            group.SetBinding(ContentControl.ContentTemplateProperty, new Binding(nameof(RibbonItemViewModel.Template)) { Converter = new TemplateConverter() });
            // False collapses the item, so it takes no space.
            group.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(RibbonItemViewModel.IsVisible)) { Converter = new BooleanToVisibilityConverter() });
            return new DataTemplate { VisualTree = group };
        }

        private sealed class TemplateConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                Views.XamlHelper.LoadTemplate(value as UITemplate);

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Keeps the window's place and size in the program's settings and gives them back when the window opens.
    /// </summary>
    public class WindowPlacementAttachment : IWindowAttachment
    {
        private static readonly EvsaLix.Configuration.SettingPath Path = EvsaLix.Configuration.SettingPath.Create("Shell", "Window");
        private readonly EvsaLix.Configuration.IAppSettings _settings;

        public WindowPlacementAttachment(EvsaLix.Configuration.IAppSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public void Attach(Window window)
        {
            // With nothing stored, the window keeps its own size and place.
            if (_settings.TryGetValue(Path, "Bounds", out string bounds))
            {
                var rect = Rect.Parse(bounds);
                window.Left = rect.Left;
                window.Top = rect.Top;
                window.Width = rect.Width;
                window.Height = rect.Height;
            }

            // Written on every closing, in the invariant culture, as left, top, width and height.
            window.Closing += (s, e) => _settings.SetValue(Path, "Bounds", new Rect(window.Left, window.Top, window.Width, window.Height).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// The user's answers through WPF's own dialogs: message boxes, the file dialogs, a progress window and a
    /// lightbox (a dialog of content and actions).
    /// </summary>
    public sealed class WpfUserInputProvider : IUserInputProvider, IDialogHost, IMessageBox, ILightboxLauncher
    {
        public IDialogHost MainDialogHost => this;

        public IMessageBox MessageBox => this;

        public ILightboxLauncher LightboxLauncher => this;

        public Task PromptToSaveFileAsync(Action<string> saveAction, params IFileBrowserConfigurer[] configurers) =>
            Prompt(new Microsoft.Win32.SaveFileDialog(), saveAction, configurers);

        public Task PromptToOpenFileAsync(Action<string> openAction, params IFileBrowserConfigurer[] configurers) =>
            Prompt(new Microsoft.Win32.OpenFileDialog(), openAction, configurers);

        public IProgressUpdater NewProgressUpdater() => OnUI(() => new ProgressWindow());

        /// <summary>
        /// The enums are mapped by member name. Every MessageBoxChoices, MessageBoxIcon and WPF
        /// result name needs a member of the same name on the other side, or Enum.Parse throws.
        /// </summary>
        public MessageBoxResult Show(string text, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None) =>
            OnUI(() => (MessageBoxResult)Enum.Parse(typeof(MessageBoxResult),
                System.Windows.MessageBox.Show(text, caption ?? string.Empty, (MessageBoxButton)Enum.Parse(typeof(MessageBoxButton), choices.ToString()),
                    icon == MessageBoxIcon.None ? MessageBoxImage.None : (MessageBoxImage)Enum.Parse(typeof(MessageBoxImage), icon.ToString())).ToString()));

        /// <summary>
        /// The box is shown synchronously, so the task is already complete when it is returned.
        /// </summary>
        public Task<MessageBoxResult> ShowAsync(string text, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None) =>
            Task.FromResult(Show(text, caption, choices, icon));

        public Task LaunchActionLightbox(Action<IActionLightbox> buildAction) => LaunchActionLightbox(l => { buildAction(l); return Task.CompletedTask; });

        public Task LaunchActionLightbox(Func<IActionLightbox, Task> buildAction) => LaunchActionLightbox(buildAction, null);

        /// <summary>
        /// ShowDialog blocks until the lightbox closes. A lightbox dismissed while it is built is
        /// never shown, yet closedAction still runs. Off the UI thread, the caller waits only until
        /// the first await; the returned task covers the rest.
        /// </summary>
        public Task LaunchActionLightbox(Func<IActionLightbox, Task> buildAction, Func<IActionLightbox, Task> closedAction) => OnUI(async () =>
        {
            var lightbox = new Lightbox();
            await buildAction(lightbox);
            if (!lightbox.IsDismissed)
            {
                lightbox.ShowDialog();
            }

            if (closedAction != null)
            {
                await closedAction(lightbox);
            }
        });

        private static Task Prompt(Microsoft.Win32.FileDialog dialog, Action<string> action, IFileBrowserConfigurer[] configurers)
        {
            var options = new FileBrowserOptions();
            // A null array or null configurer is skipped. Later configurers overwrite what earlier
            // ones set.
            foreach (var configurer in configurers ?? new IFileBrowserConfigurer[0])
            {
                configurer?.Configure(options);
            }

            // Unset options become empty strings.
            dialog.Title = options.Title ?? string.Empty;
            dialog.InitialDirectory = options.InitialDirectory ?? string.Empty;
            dialog.FileName = options.FileName ?? string.Empty;
            // The dialog's filter string joins its parts with '|'. No filters gives an empty
            // string.
            dialog.Filter = string.Join("|", options.Filters);
            if (dialog is Microsoft.Win32.SaveFileDialog save)
            {
                save.OverwritePrompt = options.PromptToOverwrite;
            }

            // ShowDialog gives true only for a confirmed choice, so a cancel runs neither
            // callback. Chosen runs before the action.
            if (OnUI(() => dialog.ShowDialog(System.Windows.Application.Current?.MainWindow)) == true)
            {
                options.Chosen?.Invoke(dialog.FileName);
                action(dialog.FileName);
            }

            // By now the dialog has closed and the action has run, so the task is complete when
            // returned.
            return Task.CompletedTask;
        }

        private static T OnUI<T>(Func<T> work)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // With no application, or when already on its thread, the work runs inline. Otherwise
            // Invoke blocks the caller until the UI thread has run it.
            return dispatcher == null || dispatcher.CheckAccess() ? work() : dispatcher.Invoke(work);
        }

        private sealed class ProgressWindow : Window, IProgressUpdater
        {
            /// <summary>
            /// Maximum 1: progress runs from 0 to 1, so 0.25 fills a quarter of the bar.
            /// </summary>
            private readonly ProgressBar _bar = new ProgressBar { Height = 16, Maximum = 1 };
            private readonly TextBlock _message = new TextBlock();

            public ProgressWindow()
            {
                Width = 360;
                SizeToContent = SizeToContent.Height;
                WindowStyle = WindowStyle.ToolWindow;
                // With no main window the progress window has no owner.
                Owner = System.Windows.Application.Current?.MainWindow;
                Content = new StackPanel { Margin = new Thickness(12), Children = { _message, _bar } };
            }

            public bool Indeterminate { get => OnUI(() => _bar.IsIndeterminate); set => OnUI(() => _bar.IsIndeterminate = value); }

            public double Progress { get => OnUI(() => _bar.Value); set => OnUI(() => _bar.Value = value); }

            public string ProgressMessage { get => OnUI(() => _message.Text); set => OnUI(() => _message.Text = value); }

            /// <summary>
            /// The true is there only because OnUI needs a result.
            /// </summary>
            void IProgressUpdater.Show() => OnUI(() => { Show(); return true; });

            /// <summary>
            /// Disposing closes the window.
            /// </summary>
            public void Dispose() => OnUI(() => { Close(); return true; });
        }

        private sealed class Lightbox : Window, IActionLightbox
        {
            private readonly ContentControl _content = new ContentControl();
            private readonly StackPanel _actions = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

            public Lightbox()
            {
                SizeToContent = SizeToContent.WidthAndHeight;
                Owner = System.Windows.Application.Current?.MainWindow;
                Content = new StackPanel { Margin = new Thickness(12), Children = { _content, _actions } };
            }

            public string Caption { get => Title; set => Title = value; }

            public bool IsDismissed { get; private set; }

            public void SetContent(object content) => _content.Content = content;

            public void AddAction(string caption, bool isDefault) => AddAction(caption, null, isDefault);

            public void AddAction(string caption, Action<IActionLightbox> action = null, bool isDefault = false, bool isCancel = false, IconDescriptor icon = null)
            {
                var button = new Button { Content = caption, IsDefault = isDefault, IsCancel = isCancel, Margin = new Thickness(4, 8, 0, 0), MinWidth = 72 };
                button.Click += (s, e) =>
                {
                    // Every button dismisses the lightbox after its action runs.
                    action?.Invoke(this);
                    Dismiss();
                };
                _actions.Children.Add(button);
            }

            public void Dismiss()
            {
                // Set first, so a dismissal during building stops LaunchActionLightbox from
                // showing the window at all. Close runs only once the window is visible.
                IsDismissed = true;
                if (IsVisible)
                {
                    Close();
                }
            }
        }
    }
}

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// A handler of what is dropped on the shell's window: it says whether it takes the drop before it is given it.
    /// </summary>
    public interface IDropHandler : GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Asked for each drop before the drop is given to this handler.
        /// </summary>
        bool CanHandleDrop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo);
    }
}
