/*
 * Declares an obsolete interface exposing a SerializationBinder, and its Obsolete attribute
 * directs callers to IPersistent.
 */
using System;
using System.Runtime.Serialization;

using Fenreria.TreePattern;

namespace Fenreria.Interfaces.Setup
{
  [Obsolete("Use IPersistent instead. (.Net 4.5)")]
  public interface IPersistSettingsBinarySerializable
  {
    SerializationBinder Binder { get; set; }
  }
}
