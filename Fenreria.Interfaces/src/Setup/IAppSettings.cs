/*
 * Declares a settings store addressed by setting path and key, with typed get, set and remove, a
 * change list, persisting, and observable change and persist streams.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.Setup
{
  public interface IAppSettings
  {
    bool HasChanges { get; }
    void Refresh();
    bool HasSetting( SettingPath path, string key );
    T Get<T>( SettingPath path, string key );
    bool TryGet<T>( SettingPath path, string key, out T value );
    bool Remove( SettingPath path, string key );
    void Set<T>( SettingPath path, string key, T setting );
    void Persist();
    IReadOnlyList<SettingChange> Changes { get; }

    IObservable<SettingChange> SettingChanged { get; }
    IObservable<bool> Persisting { get; }
  }
}
