/*
 * Exposes the current order's hint text and an event announcing changes.
 */
using System;


namespace Miretra.Shared.Driver.Interfaces
{
    public interface IDriverHintsProvider
    {
        event EventHandler<EventArgs> OnHintChanged;
        string CurrentOrderHint { get; }
    }
}
