/*
 * A persistent, disposable container with a settable string ID; IResultManager registers and
 * unregisters it.
 */
using System;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IFloatingResultContainer : IPersistent, IDisposable
    {
        string ID { get; set; }
    }
}
