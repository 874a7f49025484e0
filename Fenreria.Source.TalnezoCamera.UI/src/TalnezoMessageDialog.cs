using System;
using System.Windows;
using System.Windows.Controls;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Talnezo;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera.UI
{
    /// <summary>
    /// The Talnezo camera's message to the user (its correction's progress and errors): its text and
    /// an OK button. Closing it answers the camera's server message (ShowMessage false).
    /// </summary>
    public class TalnezoMessageDialog : Window
    {
        private readonly IServerMessage _message;

        public TalnezoMessageDialog(ICoreLogicTrunk trunk)
        {
            // This is null when the trunk gives no server message, and the Closed handler allows
            // for that.
            _message = trunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_SERVER_MESSAGE.ToString()) as IServerMessage;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Message = new TextBlock { Margin = new Thickness(12), MaxWidth = 400, TextWrapping = TextWrapping.Wrap };
            // IsDefault lets Enter press OK.
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(12, 0, 12, 12), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) => Close();
            var panel = new StackPanel();
            panel.Children.Add(Message);
            panel.Children.Add(ok);
            Content = panel;
            // Any way of closing answers the message, whether OK or the title bar. ShowMessage is
            // written only while it is still true.
            Closed += (sender, e) =>
            {
                if (_message != null && _message.ShowMessage)
                {
                    _message.ShowMessage = false;
                }
            };
        }

        /// <summary>
        /// The caller sets the text shown here.
        /// </summary>
        public TextBlock Message { get; }
    }
}
