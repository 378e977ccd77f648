/*
 * Contract for having an action run on the UI thread.
 */
using System;

namespace Miretra.IAdapters
{
    public interface IDispatcherAdapter
    {
        void RunOnUiThread(Action action);
    }
}
