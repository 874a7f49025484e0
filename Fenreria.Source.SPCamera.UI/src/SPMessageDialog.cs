using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.SP;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.SPCamera.UI
{
    /// <summary>
    /// The SP trigger's message to the user (the photo trigger's set-up steps): its text and an OK
    /// button. Closing it, by OK, by its time running out or by the user, answers the camera's server
    /// message (ShowMessage false), on which the trigger goes on.
    /// </summary>
    public class SPMessageDialog : Window
    {
        private readonly IServerMessage _message;
        private readonly DispatcherTimer _autoClose;

        public SPMessageDialog(ICoreLogicTrunk trunk)
        {
            _message = trunk.GetInterfaceX(SPCameraInterfaces.SERVER_MESSAGE.ToString()) as IServerMessage;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Message = new TextBlock { Margin = new Thickness(12), MaxWidth = 400, TextWrapping = TextWrapping.Wrap };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(12, 0, 12, 12), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) => Close();
            var panel = new StackPanel();
            panel.Children.Add(Message);
            panel.Children.Add(ok);
            Content = panel;
            Closed += Answer;
        }

        public SPMessageDialog(ICoreLogicTrunk trunk, int msToAutoClose)
            : this(trunk)
        {
            _autoClose = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(msToAutoClose) };
            _autoClose.Tick += (sender, e) => Close();
            _autoClose.Start();
        }

        public TextBlock Message { get; }

        /// <summary>
        /// Leaves the server message alone when the dialog is closed because the message was hidden.
        /// </summary>
        public void UnwireCallbacks()
        {
            _autoClose?.Stop();
            Closed -= Answer;
        }

        private void Answer(object sender, EventArgs e)
        {
            _autoClose?.Stop();
            if (_message != null && _message.ShowMessage)
            {
                _message.ShowMessage = false;
            }
        }
    }
}
