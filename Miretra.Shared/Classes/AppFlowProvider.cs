/*
 * Keeps callbacks keyed by a background state plus a string and runs every callback registered for
 * a state when that state is reported. Registering and removing work on one shared dictionary, so
 * a key holds at most one action.
 */
using System;
using Miretra.Models.Enums;
using System.Collections.Generic;
using Miretra.Shared.Interfaces;
using System.Linq;

namespace Miretra.Shared.Classes
{
    public class AppFlowProvider : IAppFlowProvider
    {
        /// <summary>
        /// Tuple keys compare by value, so two separately built tuples with the same state and
        /// string address the same entry.
        /// </summary>
        private readonly Dictionary<Tuple<BackgroundState, string>, Action> _registeredActions = new Dictionary<Tuple<BackgroundState, string>, Action>();

        /// <summary>
        /// Registering an existing key replaces its action instead of throwing.
        /// </summary>
        public void AddAction(Tuple<BackgroundState, string> key, Action action)
        {
            if (_registeredActions.ContainsKey(key))
            {
                _registeredActions[key] = action;
                return;
            }

            _registeredActions.Add(key, action);
        }

        public void RemoveAction(Tuple<BackgroundState, string> key)
        {
            if (_registeredActions.ContainsKey(key))
            {
                _registeredActions.Remove(key);
            }
        }

        public void ActionOccours(BackgroundState state)
        {
            // The query enumerates the live dictionary lazily, so an action must not add or remove
            // registrations while the loop runs. Matching actions run in dictionary enumeration
            // order.
            var actions = _registeredActions?.Where((pair) => pair.Key.Item1 == state);
            if (actions == null)
                return;

            foreach (var item in actions)
            {
                item.Value();
            }
        }
    }
}
