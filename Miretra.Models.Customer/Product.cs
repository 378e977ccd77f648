/*
 * Adds display helpers and pricing to the API product. Name, category, subcategory and description
 * are each chosen through LanguageHelper from a base value and its LangAr twin, while the Id
 * properties return the base strings. Price adds the selected suboptions before multiplying by
 * Quantity, and PreparationTimeText turns minutes into a short label.
 */
using Miretra.Models.Api;
using Miretra.Models.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miretra.Models.Customer
{
    public class Product : Api.Product
    {
        public string EnName
        {
            get => Name;
        }

        public string CurrentLangName
        {
            get => LanguageHelper.SelectProperLanguage(Name, NameLangAr);
        }

        public string CategoryId
        {
            get => Category;
        }

        public string CurrentLangCategory
        {
            get => LanguageHelper.SelectProperLanguage(Category, CategoryLangAr);
        }

        public string SubcategoryId
        {
            get => Subcategory;
        }

        public string CurrentLangSubcategory
        {
            get => LanguageHelper.SelectProperLanguage(Subcategory, SubcategoryLangAr);
        }

        public string CurrentLangDescription
        {
            get => LanguageHelper.SelectProperLanguage(Description, DescriptionLangAr);
        }

        [JsonProperty(PropertyName = "options")]
        public List<ProductOption> Options { get; set; }
        
        /// <summary>
        /// Only SelectedOptions count toward the price; Options lists what can be picked.
        /// </summary>
        public List<ProductOption> SelectedOptions { get; set; }

        public decimal PriceWithAdditions
        {
            get
            {
                // Sums the Price of every suboption across the selected options, treating null
                // lists as 0. Price 2.5 with suboptions 0.25 and 0.5 gives 3.25.
                var optionsPrice = SelectedOptions?.Sum(o => o.Suboptions?.Sum(s => s.Price) ?? 0) ?? 0;
                return Price + optionsPrice;
            }
        }

        public decimal TotalPrice
        {
            get
            {
                // With PriceWithAdditions 3.25 and Quantity 2, this gives 6.5.
                return Quantity * PriceWithAdditions;
            }
        }

        public string PreparationTimeText
        {
            get
            {
                var preparationTime = PreparationTime;
                // Values from 0 to 60 give "45min" style text. From 61 to 1439 the value is split
                // into hours and minutes, so 90 gives "1h 30min". Exactly 1440 gives "24h" and
                // anything above gives "24h+". Negative values fall through to an empty string.
                if (preparationTime >= 0 && preparationTime <= 60)
                {
                    return $"{preparationTime.ToString()}min";
                }
                else if (preparationTime >= 61 && preparationTime <= 1439)
                {
                    var span = TimeSpan.FromMinutes(preparationTime);
                    return $"{span.Hours}h {span.Minutes}min";
                }
                else
                {
                    if (preparationTime == 1440)
                    {
                        return "24h";
                    }

                    if (preparationTime > 1440)
                    {
                        return "24h+";
                    }
                }

                return string.Empty;
            }
        }
    }
}
