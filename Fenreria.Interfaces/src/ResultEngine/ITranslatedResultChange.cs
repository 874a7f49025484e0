/*
 * Translated result change callbacks. Unlike IResultChange, each one passes the new value itself,
 * such as units, display name, format, pass/fail bounds or translator. An ISO change arrives as a
 * flag together with its reference. All are OneWay.
 */
using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Runtime.Remoting.Messaging;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ITranslatedResultChange : IServerChange
    {
        [OneWay]
        void ResultChanged( double? value );

        [OneWay]
        void UnitsChanged( string units );

        [OneWay]
        void DisplayNameChanged( string name );

        [OneWay]
        void IsoChanged( bool iso, string isoReference );
        
        [OneWay]
        void OResultChanged( object value );
        
        /// <summary>
        /// Date-time values have their own nullable DateTime callback, alongside the numeric and
        /// object ones.
        /// </summary>
        [OneWay]
        void DateTimeResultChanged( DateTime? value );

        [OneWay]
        void FormatChanged( string format );

        [OneWay]
        void PassedChanged( PassFail passed );

        [OneWay]
        void PassFailMinChanged( double? min );

        [OneWay]
        void PassFailMaxChanged( double? max );

        [OneWay]
        void TranslatorChanged( ITranslateResults translator );
    }
}
