/*
 * Declares state save and restore through a string-keyed dictionary of object values, which also
 * exposes a DifferingKey.
 */
using System.Collections;
using System.Collections.Generic;

namespace Fenreria.Interfaces.Setup
{
  public interface IPersistent
  {
    IPersistentStateDictionary GetState();
    void SetState( IPersistentStateDictionary nodes );
  }

  public interface IPersistentStateDictionary
  {
    ICollection Keys { get; }

    object this[ string key ] { get; set; }

    string DifferingKey { get; }

    void Add( string key, object value );
    bool ContainsKey( string key );
    void Remove( string key );
  }
}
