/*
 * Exposes the LimitingType and LimitingShape of a limiting region, both read-only.
 */
using System;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ILimitingProperties
    {
        LimitingType Type { get; }
        LimitingShape Shape { get; }
    }
}
