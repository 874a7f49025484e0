using System;
using System.Windows;
using System.Windows.Input;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Binds a routed command of the window to the view model command that carries it out.
    /// </summary>
    public sealed class RoutedCommandSink
    {
        public RoutedCommandSink(RoutedCommand command, ICommand target)
        {
            Command = command ?? throw new ArgumentNullException(nameof(command));
            Target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public RoutedCommand Command { get; }

        public ICommand Target { get; }

        /// <summary>
        /// The binding that the window adds to its command bindings.
        /// </summary>
        public CommandBinding CreateBinding() => new CommandBinding(
            Command,
            (s, e) => Target.Execute(e.Parameter),
            (s, e) => e.CanExecute = Target.CanExecute(e.Parameter));
    }

    /// <summary>
    /// A command sink that the window carries out, with its key gesture ("Shift+Control+S"); a global one is carried
    /// out wherever the focus is.
    /// </summary>
    public sealed class Accelerator
    {
        public Accelerator(RoutedCommandSink sink, string gesture = null, bool global = true)
        {
            Sink = sink ?? throw new ArgumentNullException(nameof(sink));
            Gesture = gesture;
            Global = global;
        }

        public RoutedCommandSink Sink { get; }

        public string Gesture { get; }

        public bool Global { get; }
    }

    /// <summary>
    /// The commands of the data files, which the data persistence view model carries out.
    /// </summary>
    public static class DataCommands
    {
        public static RoutedUICommand OpenData { get; } = new RoutedUICommand("Open Data", nameof(OpenData), typeof(DataCommands));

        public static RoutedUICommand SaveData { get; } = new RoutedUICommand("Save Data", nameof(SaveData), typeof(DataCommands));

        public static RoutedUICommand SaveDataAs { get; } = new RoutedUICommand("Save Data As", nameof(SaveDataAs), typeof(DataCommands));

        public static RoutedUICommand PlayBackFile { get; } = new RoutedUICommand("Play Back File", nameof(PlayBackFile), typeof(DataCommands));
    }

    /// <summary>
    /// The commands of the setup files, which the setup persistence view model carries out.
    /// </summary>
    public static class SetupCommands
    {
        public static RoutedUICommand OpenSetup { get; } = new RoutedUICommand("Open Setup", nameof(OpenSetup), typeof(SetupCommands));

        public static RoutedUICommand SaveSetup { get; } = new RoutedUICommand("Save Setup", nameof(SaveSetup), typeof(SetupCommands));

        public static RoutedUICommand SaveSetupAs { get; } = new RoutedUICommand("Save Setup As", nameof(SaveSetupAs), typeof(SetupCommands));
    }

    public static class RoutedCommandExtensions
    {
        /// <summary>
        /// Asks the target (the focused element when null, else the main window) whether the command can run.
        /// </summary>
        public static bool InvokeCanExecute(this RoutedCommand command, object parameter, IInputElement target) =>
            command.CanExecute(parameter, target ?? Keyboard.FocusedElement ?? System.Windows.Application.Current?.MainWindow);

        public static void InvokeExecute(this RoutedCommand command, object parameter, IInputElement target) =>
            command.Execute(parameter, target ?? Keyboard.FocusedElement ?? System.Windows.Application.Current?.MainWindow);
    }
}
