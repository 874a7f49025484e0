using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using EvsaLix.Extensions;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.ResultEngine;
using Fenreria.Result.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Aperture.UI
{
    /// <summary>
    /// One cell of a partition delta table: the value of one delta result (the result's name, a dot,
    /// and the delta's key of two partitions), as the result engine computes it for each frame, written
    /// as its display options say, in red while it fails the pass/fail limits that are on.
    /// </summary>
    public class DeltaResultUI
    {
        private readonly string _resultName;
        private readonly ISupportGetInterfaceX _resultEngine;
        private readonly ResultChangeRouter _router = new ResultChangeRouter();
        private IResult _result;

        public DeltaResultUI(string resultName, ISupportGetInterfaceX resultEngine, IResultTranslator resultTranslator)
        {
            _resultName = resultName;
            _resultEngine = resultEngine;
            _router.ResultChange += Show;
            PassFailSetup.PropertyChanged += (s, e) => Show(_result?.Value);
        }

        /// <summary> The cell's text, which the table places in its grid. </summary>
        public TextBlock Header { get; } = new TextBlock { Margin = new System.Windows.Thickness(14, 0, 0, 3) };

        public PassFailUI PassFailSetup { get; } = new PassFailUI();

        public IResultDisplayOptions DisplayOptions { get; } = new ResultDisplayOptions();

        /// <summary> Follows the result from the engine (the delta's result under PARTITION_DELTA_RESULT). </summary>
        public Task Enable() => Task.Run(() =>
        {
            _result = _resultEngine.GetInterfaceX(ResultEngineInterfaces.PARTITION_DELTA_RESULT + "." + _resultName) as IResult;
            _result?.AddCallback(_router);
            _result?.EventRefresh(_router);
        });

        public Task Disable() => Task.Run(() =>
        {
            _result?.RemoveCallback(_router);
            _result = null;
        });

        private void Show(double? value)
        {
            var format = (DisplayOptions.ScientificNotation ? "E" : "N") + DisplayOptions.Digits;
            var fails = value.HasValue && (PassFailSetup.MaxEnabled && value.Value > (double)PassFailSetup.Max
                                           || PassFailSetup.MinEnabled && value.Value < (double)PassFailSetup.Min);
            UserInterfaceTask.OnMain.Invoke(() =>
            {
                Header.Text = value?.ToString(format, CultureInfo.CurrentCulture) ?? "---";
                Header.Foreground = fails ? Brushes.Red : new SolidColorBrush(DisplayOptions.FontColor);
            });
        }
    }
}
