using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevComponents.WpfDock;
using EvsaLix.Configuration;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// A dock window that holds floating results (the beam profile's, histogram's, strip charts' and
    /// positional stability's windows, 080 and 084), which this commit lacks: a result dragged from
    /// the results window and dropped on its canvas floats there, showing the result of the row's
    /// partition in the row's display options (in the window's font colour). The result manager
    /// (009) saves and restores the floating results of each container it knows, under the
    /// container's ID (its name).
    /// </summary>
    public class FloatingResultContainer : DockWindow, IFloatingResultContainer
    {
        private enum FloatingResultContainerStateNames
        {
            ResultName,
            FloatingResult
        }

        private readonly List<FloatingResult> _floatingResults = new List<FloatingResult>();
        private IResultManager _resultManager;
        private ISupportInterfaceX _resultEngine;
        private ISupportInterfaceX _resultTranslator;
        private Color _fontColor;

        public Canvas FloatingResultCanvas { get; private set; }

        public string ID
        {
            get => Name;
            set => Name = value;
        }

        /// <summary>
        /// Makes the canvas take dropped results, and registers the container with the result
        /// manager, which hands it its saved floating results.
        /// </summary>
        protected void InitializeAsFloatingResultContainer(IResultManager resultManager, ISupportInterfaceX resultEngine, ISupportInterfaceX resultTranslator, Canvas floatingResultCanvas, Color fontColor)
        {
            _resultManager = resultManager;
            _resultEngine = resultEngine;
            _resultTranslator = resultTranslator;
            _fontColor = fontColor;
            FloatingResultCanvas = floatingResultCanvas;
            FloatingResultCanvas.Background = Brushes.Transparent;
            FloatingResultCanvas.AllowDrop = true;
            FloatingResultCanvas.Drop += FloatingResultCanvas_Drop;
            _resultManager?.RegisterFloatingResultContainer(this);
        }

        private async void FloatingResultCanvas_Drop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetData(typeof(ResultUI)) is ResultUI result))
            {
                return;
            }

            var displayOptions = new ResultDisplayOptions();
            displayOptions.CopyFrom(result.DisplayOptions);
            displayOptions.FontColor = _fontColor;
            var floatingResult = new FloatingResult(_resultEngine, _resultTranslator, result.PartitionID, result.ResultName, displayOptions, this)
            {
                Location = e.GetPosition(FloatingResultCanvas)
            };
            e.Effects = DragDropEffects.Copy;
            await Add(floatingResult);
        }

        private async System.Threading.Tasks.Task Add(FloatingResult floatingResult)
        {
            _floatingResults.Add(floatingResult);
            await floatingResult.CreateGUIElement();
        }

        public void RemoveFloatingResult(FloatingResult floatingResult)
        {
            _floatingResults.Remove(floatingResult);
            FloatingResultCanvas.Children.Remove(floatingResult.GUIElement);
            floatingResult.Dispose();
        }

        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();
            for (var i = 0; i < _floatingResults.Count; i++)
            {
                state.Add(i.ToString(), new PersistentStateDictionary
                {
                    { FloatingResultContainerStateNames.ResultName.ToString(), _floatingResults[i].ResultName },
                    { FloatingResultContainerStateNames.FloatingResult.ToString(), _floatingResults[i].GetState() },
                });
            }

            return state;
        }

        /// <summary>
        /// Takes the floating results away and puts back those of the state, each where it was.
        /// </summary>
        public async void SetState(IPersistentStateDictionary nodes)
        {
            foreach (var floatingResult in _floatingResults.ToList())
            {
                RemoveFloatingResult(floatingResult);
            }

            foreach (string key in nodes.Keys)
            {
                if (nodes[key] is IPersistentStateDictionary node &&
                    node.TryGetValue(FloatingResultContainerStateNames.ResultName.ToString(), out string resultName) &&
                    node.TryGetValue(FloatingResultContainerStateNames.FloatingResult.ToString(), out IPersistentStateDictionary state))
                {
                    var displayOptions = new ResultDisplayOptions { FontColor = _fontColor };
                    var floatingResult = new FloatingResult(_resultEngine, _resultTranslator, nameof(MasterFrameName.FULL_FRAME), resultName, displayOptions, this);
                    floatingResult.SetState(state);
                    await Add(floatingResult);
                }
            }
        }

        public void Dispose()
        {
            foreach (var floatingResult in _floatingResults.ToList())
            {
                RemoveFloatingResult(floatingResult);
            }

            _resultManager?.UnregisterFloatingResultContainer(this);
        }
    }
}
