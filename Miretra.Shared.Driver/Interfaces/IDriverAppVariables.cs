/*
 * Extends the shared app variables with driver state: the logged-in user, the last break time and
 * per-order checklists keyed by string.
 */
using System;
using System.Collections.Generic;

using Miretra.Shared.Driver.Classes;
using Miretra.Shared.Interfaces;

using Miretra.Models.Driver;

namespace Miretra.Shared.Driver.Interfaces
{
    public interface IDriverAppVariables : IAppVariables
    {
        User User { get; set; } //Currently logged in user

        DateTime LastBreakTime { get; set; }

        Dictionary<string, List<string>> OrdersChecklists { get; set; }
    }
}
