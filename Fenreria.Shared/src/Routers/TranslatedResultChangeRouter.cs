/*
 * Relays translated-result changes as typed values rather than senders. Each XChanged method
 * passes its arguments straight to the matching XChange event: nullable doubles for result and
 * limits, strings for units, name and format, a flag with a reference for ISO, a nullable
 * DateTime, and a PassFail. Nulls pass through unchanged. Calls with no handler do nothing.
 */
using System;
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Router for <see cref="ITranslatedResultChange"/> events.
    /// </summary>
    public class TranslatedResultChangeRouter : ITranslatedResultChange
    {
        /// <summary>
        /// Handler for pass/fail state changes.
        /// </summary>
        public delegate void Void_PassFail(PassFail passFail);

        /// <summary>
        /// One Guid string per router, fixed for its lifetime and exposed as UniqueKey.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey => _uniqueKey;
        #region ITranslatedResultChange

        /// <inheritdoc />
        public event Void_NullableDouble ResultChange;

        /// <inheritdoc />
        public event Void_String UnitsChange;

        /// <inheritdoc />
        public event Void_String DisplayNameChange;

        /// <inheritdoc />
        public event Void_BoolString IsoChange;

        /// <inheritdoc />
        public event Void_Object OResultChange;

        /// <inheritdoc />
        public event Void_NullableDateTime DateTimeResultChange;

        /// <inheritdoc />
        public event Void_String FormatChange;

        /// <inheritdoc />
        public event Void_PassFail PassedChange;

        /// <inheritdoc />
        public event Void_NullableDouble PassFailMinChange;

        /// <inheritdoc />
        public event Void_NullableDouble PassFailMaxChange;

        /// <inheritdoc />
        public event Void_Object TranslatorChange;

        /// <inheritdoc />
        public void ResultChanged(double? value)
        {
            // A null value is passed on as null, so handlers must allow for a missing result.
            if (ResultChange != null) ResultChange(value);
        }

        /// <inheritdoc />
        public void UnitsChanged(string units)
        {
            if (UnitsChange != null) UnitsChange(units);
        }

        /// <inheritdoc />
        public void DisplayNameChanged(string name)
        {
            if (DisplayNameChange != null) DisplayNameChange(name);
        }

        /// <inheritdoc />
        public void IsoChanged(bool iso, string isoReference)
        {
            // Both ISO values reach handlers together through one Void_BoolString call.
            if (IsoChange != null) IsoChange(iso, isoReference);
        }

        /// <inheritdoc />
        public void OResultChanged(object value)
        {
            if (OResultChange != null) OResultChange(value);
        }

        /// <inheritdoc />
        public void DateTimeResultChanged(DateTime? value)
        {
            if (DateTimeResultChange != null) DateTimeResultChange(value);
        }

        /// <inheritdoc />
        public void FormatChanged(string format)
        {
            if (FormatChange != null) FormatChange(format);
        }

        /// <inheritdoc />
        public void PassedChanged(PassFail passed)
        {
            // Uses the nested Void_PassFail delegate, so handlers receive the PassFail value
            // directly.
            if (PassedChange != null) PassedChange(passed);
        }

        /// <inheritdoc />
        public void PassFailMinChanged(double? min)
        {
            if (PassFailMinChange != null) PassFailMinChange(min);
        }

        /// <inheritdoc />
        public void PassFailMaxChanged(double? max)
        {
            if (PassFailMaxChange != null) PassFailMaxChange(max);
        }

        /// <inheritdoc />
        public void TranslatorChanged(ITranslateResults translator)
        {
            // The translator goes out through a Void_Object event, so handlers get it typed as
            // object and must cast it back.
            if (TranslatorChange != null) TranslatorChange(translator);
        }

        #endregion
    }
}
