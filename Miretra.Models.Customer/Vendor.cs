/*
 * Extends the API vendor with customer products, opening hours, categories and locations. It also
 * derives a language-selected name, delivery areas from the first location, and a short label for
 * EstimatedTime.
 */
using Miretra.LocalizedResources;
using Miretra.Models.Api;
using Miretra.Models.Enums;
using Miretra.Models.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miretra.Models.Customer
{
    public class Vendor : Api.Vendor
    {
        [JsonProperty(PropertyName = "products")]
        public new List<Product> Products { get; set; }

        [JsonProperty(PropertyName = "openingHours")]
        public List<OpeningHours> OpeningHours { get; set; }

        [JsonProperty(PropertyName = "categories")]
        public List<ProductCategory> Categories { get; set; }

        [JsonProperty(PropertyName = "locations")]
        public List<Location> Locations { get; set; }

        public string CurrentLangName
        {
            get => LanguageHelper.SelectProperLanguage(Name, NameLangAr);
        }

        public List<Area> DeliverAreas
        {
            // Returns null when Locations, its first entry or that entry's Delivery is missing.
            // Otherwise each delivery entry becomes a new Area whose Id is the raw Area text.
            get => Locations?.FirstOrDefault()?.Delivery?.Select(d => new Area
            {
                Id = d.Area,
                Name = LanguageHelper.SelectProperLanguage(d.Area, d.AreaLangAr)
            })?.ToList();
        }

        public int? EstimatedTime { get; set; }

        public string EstimatedTimeText
        {
            get
            {
                // A null EstimatedTime gives an empty string. Otherwise the buckets match
                // Product.PreparationTimeText, so 1500 gives "24h+" and 125 gives "2h 5min".
                if (EstimatedTime != null)
                {
                    var estimatedTime = (int)EstimatedTime;
                    if (estimatedTime >= 0 && estimatedTime <= 60)
                    {
                        return $"{estimatedTime.ToString()}min";
                    }
                    else if (estimatedTime >= 61 && estimatedTime <= 1439)
                    {
                        var span = TimeSpan.FromMinutes(estimatedTime);
                        return $"{span.Hours}h {span.Minutes}min";
                    }
                    else
                    {
                        if (estimatedTime == 1440)
                        {
                            return "24h";
                        }

                        if (estimatedTime > 1440)
                        {
                            return "24h+";
                        }
                    }
                }

                return string.Empty;
            }
        }
    }
}
