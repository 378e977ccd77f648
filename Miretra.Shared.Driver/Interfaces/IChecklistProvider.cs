/*
 * Declares per-order checklist handling: checking and unchecking products, testing whether an
 * order's checklist is complete, and listing checked products as strings.
 */
using System.Collections.Generic;

using Miretra.Models.Driver;

namespace Miretra.Shared.Driver.Interfaces
{
    public interface IChecklistProvider
    {
        void CheckProduct(Order order, Product product);
        void UncheckProduct(Order order, Product product);
        bool ChecklistCompleted(Order order);
        List<string> GetCheckedProducts(Order order);
    }
}
