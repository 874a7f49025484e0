using System;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// Converts SDK exceptions at the API boundary. The result-returning overload returns the error
    /// as a result; every other overload rethrows it as PleoraException. Exceptions that are not
    /// PvException pass through unchanged.
    /// </summary>
    internal static class PleoraErrorHelper
    {
        /// <summary>
        /// Helper method to turn a caught PvDotNet exceptions into a returned result to not break client code
        /// for methods that return void
        /// </summary>
        /// <param name="action">the method to run</param>
        /// <returns>the result of the action, or a result wrapping the caught exception's result</returns>
        internal static IPleoraResult ExecuteAndWrap(Func<IPleoraResult> action)
        {
            try
            {
                return action();
            }
            catch (PvException e)
            {
                // The failed SDK result is returned as if the action had produced it.
                return new PleoraResult(e.Result);
            }
        }
        
        /// <summary>
        /// Helper method to turn a caught PvDotNet exceptions into a checked exception to not break client code
        /// for methods that return int (without this chained preprocessor method calls can't be done)
        /// </summary>
        /// <param name="action">the method to run</param>
        /// <returns>result of action executed</returns>
        internal static int ExecuteAndWrap(Func<int> action)
        {
            try
            {
                return action();
            }
            catch (PvException e)
            {
                // The SDK description becomes the message and the original exception is kept as
                // the inner exception.
                throw new PleoraException(e.Result.Description, e.Result, e);
            }
        }

        /// <summary>
        /// Helper method to turn a caught PvDotNet exceptions into a checked exception to not break client code
        /// for methods that return long (without this chained preprocessor method calls can't be done)
        /// </summary>
        /// <param name="action">the method to run</param>
        /// <returns>result of action executed</returns>
        internal static long ExecuteAndWrap(Func<long> action)
        {
            try
            {
                return action();
            }
            catch (PvException e)
            {
                throw new PleoraException(e.Result.Description, e.Result, e);
            }
        }

        /// <summary>
        /// Helper method to turn a caught PvDotNet exceptions into a checked exception to not break client code
        /// for methods that return bool (without this chained preprocessor method calls can't be done)
        /// </summary>
        /// <param name="action">the method to run</param>
        /// <returns>result of action executed</returns>
        internal static bool ExecuteAndWrap(Func<bool> action)
        {
            try
            {
                return action();
            }
            catch (PvException e)
            {
                throw new PleoraException(e.Result.Description, e.Result, e);
            }
        }

        /// <summary>
        /// Helper method to turn a caught PvDotNet exceptions into a checked exception to not break client code
        /// for methods that return float (without this chained preprocessor method calls can't be done)
        /// </summary>
        /// <param name="action">the method to run</param>
        /// <returns>result of action executed</returns>
        internal static float ExecuteAndWrap(Func<float> action)
        {
            try
            {
                return action();
            }
            catch (PvException e)
            {
                throw new PleoraException(e.Result.Description, e.Result, e);
            }
        }

        /// <summary>
        /// Helper method to turn a caught PvDotNet exceptions into a checked exception to not break client code
        /// for methods that return *nothing*
        /// </summary>
        /// <param name="action">the method to run</param>
        internal static void ExecuteAndWrap(Action action)
        {
            try
            {
                // Parameter setters and register access use this overload, so their failures throw
                // rather than return a result.
                action();
            }
            catch (PvException e)
            {
                throw new PleoraException(e.Result.Description, e.Result, e);
            }
        }
    }
}
