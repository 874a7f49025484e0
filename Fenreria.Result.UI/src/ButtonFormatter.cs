/*
 * Makes a ribbon button draw white in its background, border, highlight and hover states. It adds
 * eight ribbon color keys to the button's own resource dictionary, each mapped to the white brush.
 * Lookups from the button find these local entries before the theme's values.
 */
using System.Windows;
using System.Windows.Media;
using DevComponents.WpfRibbon;

namespace Fenreria.Result.UI
{
    public static class ButtonFormatter
    {
        /// <summary>
        /// ResourceDictionary.Add throws on a key that is already present. Calling this twice on
        /// the same button, or on a button whose resources already hold one of these keys, fails at
        /// that key.
        /// </summary>
        public static void FormatButton(ButtonEx button)
        {
            // Each key pairs the Ribbon type with a RibbonColors name, matching how the theme
            // looks up these colors.
            var bottomHighlight =
                new ComponentResourceKey(typeof (Ribbon), RibbonColors.ButtonWithBackgroundBottomHighlight);
            button.Resources.Add(bottomHighlight, Brushes.White);

            var bgBorderLight =
                new ComponentResourceKey(typeof (Ribbon), RibbonColors.ButtonWithBackgroundBorderLight);
            button.Resources.Add(bgBorderLight, Brushes.White);

            var bgTopHiglight =
                new ComponentResourceKey(typeof (Ribbon), RibbonColors.ButtonWithBackgroundTopHighlight);
            button.Resources.Add(bgTopHiglight, Brushes.White);

            var bgBorderRes =
                new ComponentResourceKey(typeof (Ribbon), RibbonColors.ButtonWithBackgroundBorder);
            button.Resources.Add(bgBorderRes, Brushes.White);

            var hoverBgRes = new ComponentResourceKey(typeof (Ribbon), RibbonColors.ButtonHoverBackground);
            button.Resources.Add(hoverBgRes, Brushes.White);

            var hoverBorderRes =
                new ComponentResourceKey(typeof (Ribbon), RibbonColors.WindowActiveSystemButtonHoverBorderInner);
            button.Resources.Add(hoverBorderRes, Brushes.White);

            var bgResource = new ComponentResourceKey(typeof(Ribbon), RibbonColors.ButtonWithBackgroundBackground);
            button.Resources.Add(bgResource, Brushes.White);

            var windowInnerBorder = new ComponentResourceKey(typeof (Ribbon), RibbonColors.WindowActiveInnerBorder);
            button.Resources.Add(windowInnerBorder, Brushes.White);


        }



    }
}
