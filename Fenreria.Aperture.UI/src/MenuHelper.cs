using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Fenreria.Controls;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.UI;

namespace Fenreria.Aperture.UI
{
    /// <summary>
    /// Builds the menus of a shown result: its pass/fail menu edits the upper and lower limits, each
    /// with its on/off box, written as the result's display options say.
    /// </summary>
    public class MenuHelper
    {
        public MenuItem CreatePassFailMenu(PassFailUI passFailSetup, IResultDisplayOptions displayOptions)
        {
            var grid = new Grid();
            // Four equal columns: the Max box and edit take columns 0 and 1, the Min box and edit
            // take 2 and 3. AddLimit puts each edit one column to the right of its box.
            for (var i = 0; i < 4; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            AddLimit(grid, 0, "Max", nameof(PassFailUI.MaxEnabled), nameof(PassFailUI.Max), passFailSetup, displayOptions);
            AddLimit(grid, 2, "Min", nameof(PassFailUI.MinEnabled), nameof(PassFailUI.Min), passFailSetup, displayOptions);
            var menu = new MenuItem { Header = "Pass/Fail", StaysOpenOnClick = true };
            // The grid is the header of an inner item. StaysOpenOnClick on both items keeps the
            // menu open while a box is ticked or a limit is typed.
            menu.Items.Add(new MenuItem { Header = grid, StaysOpenOnClick = true });
            return menu;
        }

        private static void AddLimit(Grid grid, int column, string name, string enabled, string limit, PassFailUI passFailSetup, IResultDisplayOptions displayOptions)
        {
            var box = new CheckBox { Content = name, VerticalAlignment = VerticalAlignment.Center };
            // Two-way, so a tick is written back to passFailSetup, and a change made there shows
            // here.
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(enabled) { Source = passFailSetup, Mode = BindingMode.TwoWay });
            // Precision and notation are copied once, so later changes to the display options do
            // not reach a menu that is already built.
            var edit = new SpinEdit { MinWidth = 110, Margin = new Thickness(4, 0, 8, 0), Precision = displayOptions.Digits, DisplayScientific = displayOptions.ScientificNotation };
            edit.SetBinding(SpinEdit.ValueProperty, new Binding(limit) { Source = passFailSetup, Mode = BindingMode.TwoWay });
            // One-way: while its box is off, the edit is greyed out but keeps its value.
            edit.SetBinding(UIElement.IsEnabledProperty, new Binding(enabled) { Source = passFailSetup });
            Grid.SetColumn(box, column);
            Grid.SetColumn(edit, column + 1);
            grid.Children.Add(box);
            grid.Children.Add(edit);
        }
    }
}
