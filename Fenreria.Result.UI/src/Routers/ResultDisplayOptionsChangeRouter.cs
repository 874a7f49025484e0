using System;
using Fenreria.Interfaces.Events;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// Hands a result's display options' changes on to its events, on the caller's thread.
    /// </summary>
    public class ResultDisplayOptionsChangeRouter : IResultDisplayOptionsChange
    {
        /// <summary>
        /// A new GUID per instance, so two routers never share a key.
        /// </summary>
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// A notification with no handler attached is dropped.
        /// </summary>
        public event Void_Object DigitsChanged;
        public event Void_Object FontSizeChanged;
        public event Void_Object FontColorChanged;
        public event Void_Object FormatChanged;
        public event Void_Object ScientificNotationChanged;

        void IResultDisplayOptionsChange.DigitsChanged(object sender) => DigitsChanged?.Invoke(sender);

        void IResultDisplayOptionsChange.FontSizeChanged(object sender) => FontSizeChanged?.Invoke(sender);

        void IResultDisplayOptionsChange.FontColorChanged(object sender) => FontColorChanged?.Invoke(sender);

        void IResultDisplayOptionsChange.FormatChanged(object sender) => FormatChanged?.Invoke(sender);

        void IResultDisplayOptionsChange.ScientificNotationChanged(object sender) => ScientificNotationChanged?.Invoke(sender);
    }
}
