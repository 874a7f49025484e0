/*
 * Wraps IPleoraRawDataSource.UseParameters so a caller can reach one named parameter of a given
 * kind without handling the parameter array itself. Every method first rejects a null source and a
 * null or empty name. It then passes UseParameters a lambda that looks the name up with the
 * matching getter on the array and hands the result to the caller's delegate. The value-returning
 * overloads copy the delegate's result into a captured local and return it once UseParameters
 * returns. A missing parameter throws ArgumentException from inside that lambda, except in
 * TryUseIntegerParameter, which skips the delegate instead.
 */
using System;

namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Static so its methods bind as extension methods on any IPleoraRawDataSource; it holds no
    /// state, so each call stands on its own.
    /// </summary>
    public static class PleoraParameterArrayExtensions
    {
        /// <summary>
        /// Runs parameterAction against the command parameter named parameterName and returns
        /// nothing, so any effect comes through the delegate. parameterAction is not checked for
        /// null, so a null delegate fails only after the lookup has succeeded.
        /// </summary>
        public static void UseCommandParameter(this IPleoraRawDataSource rawDataSource, string parameterName, Action<IPleoraCommandParameter> parameterAction)
        {
            // Checked here because extension-method call syntax lets a null source arrive in this
            // method instead of failing at the call site.
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            // Empty names are refused as well as null, so only a non-empty name ever reaches
            // GetCommandParameter inside the callback.
            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            // Both the lookup and parameterAction run inside this callback; the array p is
            // reachable only here and is not kept by this method.
            rawDataSource.UseParameters(p =>
            {
                // A null result is treated as the name not being available.
                IPleoraCommandParameter parameter = p.GetCommandParameter(parameterName);

                // The message is fixed, and the requested name is passed as the exception's
                // ParamName argument, so ParamName is where a caller finds which parameter was
                // missing.
                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                // Reached only with a non-null parameter, so the delegate never has to check its
                // argument.
                parameterAction(parameter);
            });
        }

        /// <summary>
        /// Same checks and lookup as the Action overload, but returns the delegate's result; for
        /// example, a Func that yields a bool gives that bool back to the caller.
        /// </summary>
        public static T UseCommandParameter<T>(this IPleoraRawDataSource rawDataSource, string parameterName, Func<IPleoraCommandParameter, T> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            // Seeded with default(T) because the lambda cannot return a value through
            // UseParameters; it stays default if UseParameters returns without running the
            // callback.
            T result = default(T);

            rawDataSource.UseParameters(p =>
            {
                IPleoraCommandParameter parameter = p.GetCommandParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                // Assigned through the closure over result; this is the only way the caller's
                // value gets out of the callback.
                result = parameterAction(parameter);
            });

            // Read after UseParameters has returned, so it reflects the delegate only if
            // UseParameters ran the callback before returning.
            return result;
        }

        /// <summary>
        /// Integer counterpart of the command Action overload: the name is looked up with
        /// GetIntegerParameter, and a missing one throws ArgumentException.
        /// </summary>
        public static void UseIntegerParameter(this IPleoraRawDataSource rawDataSource, string parameterName, Action<IPleoraIntegerParameter> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            rawDataSource.UseParameters(p =>
            {
                IPleoraIntegerParameter parameter = p.GetIntegerParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                parameterAction(parameter);
            });
        }

        /// <summary>
        /// Returns whatever the delegate computes from the integer parameter; a missing name throws
        /// rather than yielding default(T).
        /// </summary>
        public static T UseIntegerParameter<T>(this IPleoraRawDataSource rawDataSource, string parameterName, Func<IPleoraIntegerParameter, T> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            T result = default(T);

            rawDataSource.UseParameters(p =>
            {
                IPleoraIntegerParameter parameter = p.GetIntegerParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                result = parameterAction(parameter);
            });

            return result;
        }

        /// <summary>
        /// Variant of the integer Func overload that tolerates a missing parameter: no exception is
        /// thrown and the delegate is not run. The checks on the source and the name still throw.
        /// </summary>
        public static T TryUseIntegerParameter<T>(this IPleoraRawDataSource rawDataSource, string parameterName, Func<IPleoraIntegerParameter, T> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            // This default is what comes back when the parameter is missing: 0 for T = int, false
            // for bool, null for a reference type. A caller therefore cannot tell a missing
            // parameter from a delegate that returned the same value.
            T result = default(T);

            rawDataSource.UseParameters(p =>
            {
                IPleoraIntegerParameter parameter = p.GetIntegerParameter(parameterName);

                // Returning from the lambda leaves result at default(T) and skips parameterAction
                // entirely.
                if (parameter == null)
                {
                    // Ignore operation.
                    return;
                }

                // Runs only when the parameter exists; an exception from the delegate is not
                // caught in this method.
                result = parameterAction(parameter);
            });

            return result;
        }

        /// <summary>
        /// Boolean lookup through GetBooleanParameter; a missing name throws the same
        /// ArgumentException as the other Use methods.
        /// </summary>
        public static void UseBooleanParameter(this IPleoraRawDataSource rawDataSource, string parameterName, Action<IPleoraBooleanParameter> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            rawDataSource.UseParameters(p =>
            {
                IPleoraBooleanParameter parameter = p.GetBooleanParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                parameterAction(parameter);
            });
        }

        /// <summary>
        /// Returns the delegate's result for the boolean parameter; the result is seeded with
        /// default(T) and set inside the callback.
        /// </summary>
        public static T UseBooleanParameter<T>(this IPleoraRawDataSource rawDataSource, string parameterName, Func<IPleoraBooleanParameter, T> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            T result = default(T);

            rawDataSource.UseParameters(p =>
            {
                IPleoraBooleanParameter parameter = p.GetBooleanParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                result = parameterAction(parameter);
            });

            return result;
        }

        /// <summary>
        /// String counterpart, looked up with GetStringParameter; the delegate receives the
        /// parameter object, not its string value.
        /// </summary>
        public static void UseStringParameter(this IPleoraRawDataSource rawDataSource, string parameterName, Action<IPleoraStringParameter> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            rawDataSource.UseParameters(p =>
            {
                IPleoraStringParameter parameter = p.GetStringParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                parameterAction(parameter);
            });
        }

        /// <summary>
        /// Generic string overload: the delegate's result is captured in the closure and returned
        /// after UseParameters.
        /// </summary>
        public static T UseStringParameter<T>(this IPleoraRawDataSource rawDataSource, string parameterName, Func<IPleoraStringParameter, T> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            T result = default(T);

            rawDataSource.UseParameters(p =>
            {
                IPleoraStringParameter parameter = p.GetStringParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                result = parameterAction(parameter);
            });

            return result;
        }

        /// <summary>
        /// Float counterpart using GetFloatParameter, with the same exceptions for a null source,
        /// an empty name and a missing parameter.
        /// </summary>
        public static void UseFloatParameter(this IPleoraRawDataSource rawDataSource, string parameterName, Action<IPleoraFloatParameter> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            rawDataSource.UseParameters(p =>
            {
                IPleoraFloatParameter parameter = p.GetFloatParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                parameterAction(parameter);
            });
        }

        /// <summary>
        /// Generic float overload; a missing name throws, so default(T) comes back only if the
        /// callback never runs.
        /// </summary>
        public static T UseFloatParameter<T>(this IPleoraRawDataSource rawDataSource, string parameterName, Func<IPleoraFloatParameter, T> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            T result = default(T);

            rawDataSource.UseParameters(p =>
            {
                IPleoraFloatParameter parameter = p.GetFloatParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                result = parameterAction(parameter);
            });

            return result;
        }

        /// <summary>
        /// Enum counterpart using GetEnumParameter; a missing name throws from inside the callback.
        /// </summary>
        public static void UseEnumParameter(this IPleoraRawDataSource rawDataSource, string parameterName, Action<IPleoraEnumParameter> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            rawDataSource.UseParameters(p =>
            {
                IPleoraEnumParameter parameter = p.GetEnumParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                parameterAction(parameter);
            });
        }

        /// <summary>
        /// Generic enum overload, following the same capture-and-return pattern as the other Func
        /// overloads.
        /// </summary>
        public static T UseEnumParameter<T>(this IPleoraRawDataSource rawDataSource, string parameterName, Func<IPleoraEnumParameter, T> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            T result = default(T);

            rawDataSource.UseParameters(p =>
            {
                IPleoraEnumParameter parameter = p.GetEnumParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                result = parameterAction(parameter);
            });

            return result;
        }

        /// <summary>
        /// This class gives register parameters only this Action form, so a caller that needs a
        /// value out of one must assign it from inside parameterAction.
        /// </summary>
        public static void UseRegisterParameter(this IPleoraRawDataSource rawDataSource, string parameterName, Action<IPleoraRegisterParameter> parameterAction)
        {
            if (rawDataSource == null)
            {
                throw new ArgumentNullException(nameof(rawDataSource));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            rawDataSource.UseParameters(p =>
            {
                // GetRegisterParameter does the lookup; a null result is handled the same way as
                // for the other kinds.
                IPleoraRegisterParameter parameter = p.GetRegisterParameter(parameterName);

                if (parameter == null)
                {
                    throw new ArgumentException("The parameter with the specified name is not available.", parameterName);
                }

                parameterAction(parameter);
            });
        }
    }
}
