/*
 * Makes a plain setup save behave exactly like save-as by routing Save to SaveAs and returning the
 * exception value that SaveAs produces.
 */
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.UI.Client.ViewModels;
using System;
using System.Threading.Tasks;

namespace RingCoreProfiler.UI.Shared.ViewModels
{
    public class RingCoreSetupPersistenceViewModel : SetupPersistenceViewModel
    {
        public RingCoreSetupPersistenceViewModel(IPersistenceFactory persistenceFactory, IStateBroadcaster stateBroadcaster)
            : base(persistenceFactory, stateBroadcaster)
        {
        }

        protected override async Task<Exception> Save(FileRequest fileRequest) => await this.SaveAs(fileRequest);
    }
}
