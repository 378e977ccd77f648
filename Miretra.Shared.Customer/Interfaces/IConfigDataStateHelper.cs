/*
 * Exposes a ConfigDataState that UpdateConfig refreshes asynchronously. StateChanged delivers each
 * new state, and ClearLastApiResponse takes no arguments.
 */
using System;
using System.Threading.Tasks;
using Miretra.Models.Customer;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface IConfigDataStateHelper
    {
        ConfigDataState ConfigDataState { get; }

        event EventHandler<ConfigDataState> StateChanged;

        Task UpdateConfig();

        void ClearLastApiResponse();
    }
}
