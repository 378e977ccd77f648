/*
 * Contract for registering, removing and triggering actions keyed by a background state and a
 * string.
 */
using System;
using Miretra.Models.Enums;

namespace Miretra.Shared.Interfaces
{
    public interface IAppFlowProvider
    {
        void AddAction(Tuple<BackgroundState, string> key, Action action);
        void RemoveAction(Tuple<BackgroundState, string> key);
        void ActionOccours(BackgroundState state);
    }
}
