/*
 * Bit flags for an order that combine with bitwise OR. None is 0, and each named flag takes its
 * own bit.
 */
using System;

namespace Miretra.Models.Api
{
    [Flags]
    public enum OrderFlags
    {
        None = 0,
        CustomOrder = 2,
        PICKUP_ARRIVED = 4,
        TAGGED_COD_REFUND_ZERO = 8
    }
}
