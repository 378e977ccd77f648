/*
 * Plain holder of a district's Id, display Name and its Areas.
 */
using System.Collections.Generic;

namespace Miretra.Models.Customer
{
    public class District
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<Area> Areas { get; set; }
    }
}
