/*
 * Implements IErrorDisplay by forwarding each ShowError call unchanged to the static
 * ErrorDisplay.DisplayError.
 */
using System;
using Fenreria.Interfaces;

namespace Fenreria.Shared.UI
{
    public class ConcreteErrorDisplay : IErrorDisplay
    {
        public void ShowError(ErrorCriticality critcality, Exception e, ErrorMessage msg)
        {
            ErrorDisplay.DisplayError(critcality, e, msg);
        }
    }
}
