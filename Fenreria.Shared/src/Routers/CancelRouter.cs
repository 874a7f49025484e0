/*
 * Cancel raises Canceled with this router as the sender and empty event args.
 */
using System;
using Fenreria.Interfaces;

namespace Fenreria.Shared.Routers
{
    [Serializable]
    public class CancelRouter : MarshalByRefObject, ICancelCallback
    {
       public void Cancel()
       {
          Canceled?.Invoke(this, EventArgs.Empty);
       }
       public event EventHandler Canceled;
    }
}
