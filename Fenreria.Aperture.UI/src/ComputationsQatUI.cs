using System;
using System.Collections.Generic;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Aperture.UI
{
    /// <summary>
    /// The computations' quick access buttons that the result manager (009) loads from this assembly
    /// on its trunk: the auto aperture, on or off.
    /// </summary>
    public class ComputationsQatUI : AbstractGUI
    {
        private List<UIElement> _buttons;

        public ComputationsQatUI(ICoreLogicTrunk trunk) : base(trunk)
        {
        }

        public override object UICollection => _buttons ?? (_buttons = new List<UIElement>
        {
            new AutoApertureQatButton(CoreLogicTrunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportGetInterfaceX),
        });
    }

    /// <summary> Turns the result engine's auto aperture on and off, and shows whether it is on. </summary>
    public class AutoApertureQatButton : ButtonDropDown, IVisibilityPersistence
    {
        private readonly IAutoAperture _autoAperture;

        public AutoApertureQatButton(ISupportGetInterfaceX resultEngine)
        {
            _autoAperture = resultEngine?.GetInterfaceX(nameof(ResultEngineInterfaces.AUTO_APERTURE)) as IAutoAperture
                ?? throw new InvalidOperationException("The auto aperture button found no auto aperture in the result engine");
            Header = Properties.Resources.AutoAperture;
            ToolTip = Properties.Resources.EnableDisableTheAutoAperture;
            IsCheckable = true;
            Click += (s, e) => _autoAperture.IsEnabled = IsChecked;
            var router = new ApertureChangeRouter();
            router.IsEnabledChange += sender => Dispatcher.BeginInvoke(new Action(() => IsChecked = _autoAperture.IsEnabled));
            _autoAperture.AddCallback(router);
            _autoAperture.EventRefresh(router);
        }

        public string VisibilityPersistenceString => AperturePrivileges.AUTOAPERTURE_PRIVILEGE.ToString();
    }
}
