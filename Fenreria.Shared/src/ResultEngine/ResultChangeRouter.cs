/*
 * Turns result-engine notifications into events, one notify method per event. A numeric result
 * goes out as a nullable double, and a loosely typed result goes out as an object. Name, units,
 * ISO, type, pass state and limits each have their own object-sender event. The key is a new GUID
 * set when the instance is created.
 */
using System;

using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.ResultEngine
{

    public class ResultChangeRouter : IResultChange, IServerChange, IUniqueKey
    {
       public string UniqueKey { get; } = Guid.NewGuid().ToString();
       public event Void_NullableDouble ResultChange;
       public event Void_Object OResultChange;
       public event Void_Object NameChange;
       public event Void_Object UnitsChange;
       public event Void_Object IsoChange;
       public event Void_Object TypeChange;
       public event Void_Object PassedChange;
       public event Void_Object MinChange;
       public event Void_Object MaxChange;

		 /// <summary>
		 /// Overload resolution picks this nullable overload for a plain double or a null literal.
		 /// Only an argument whose static type is object, or another non-numeric type, reaches the
		 /// object overload and so OResultChange.
		 /// </summary>
		 public void ResultChanged(double? value) { ResultChange?.Invoke(value); }
       public void ResultChanged(object value) { OResultChange?.Invoke(value); }
       public void NameChanged(object sender) { NameChange?.Invoke(sender); }
       public void UnitsChanged(object sender) { UnitsChange?.Invoke(sender); }
       public void IsoChanged(object sender) { IsoChange?.Invoke(sender); }
       public void TypeChanged(object sender) { TypeChange?.Invoke(sender); }
       public void PassedChanged(object sender) { PassedChange?.Invoke(sender); }
       public void MinChanged(object sender) { MinChange?.Invoke(sender); }
       public void MaxChanged(object sender) { MaxChange?.Invoke(sender); }
    }
}
