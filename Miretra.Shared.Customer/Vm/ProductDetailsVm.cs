/*
 * View model for a product details page. It takes the product being configured from the shared app
 * variables and records the user's option choices and quantity on it. It then merges the product
 * into the first cart of the order creator's order. Quantity starts at 0 while required options
 * are unchosen and becomes 1 once each has a choice. OnNavigatedFrom clears the shared candidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Miretra.IAdapters;
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;

namespace Miretra.Shared.Customer.Vm
{
    public class ProductDetailsVm : ViewModelBase
    {
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IOrderCreator _orderCreator;
        /// <summary>
        /// Product being configured; the Quantity setter writes through to it, so it must be
        /// assigned before Quantity.
        /// </summary>
        private Product _productCandidate;
        private int _quantity;
        private readonly IAnalytics _analytics;

        public ProductDetailsVm(ICustomerAppVariables appVariables, INavigationAdapter navigationAdapter, IOrderCreator orderCreator, IAnalytics analytics)
        {
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _orderCreator = orderCreator;
            _analytics = analytics;
        }

        public void OnNavigatedTo()
        {
            // NewOrder is computed from the order creator and does not notify on its own, so it is
            // raised on each arrival.
            RaisePropertyChanged(() => NewOrder);
            
            ProductCandidate = _appVariables.ProductCandidate;
            
            // With Options null, the lifted comparison null > 0 is false, giving 1. With two
            // required options the count is 2 > 0, giving 0 until choices are made.
            Quantity = ProductCandidate.Options?.Count(o => o.Required) > 0 ? 0 : 1;
            
            _analytics.TrackProduct(ProductCandidate);

            SpecialNote = null;
        }
        
        public void OnNavigatedFrom()
        {
            _appVariables.ProductCandidate = null;
        }

        public Order NewOrder => _orderCreator.Order;
        
        public Product ProductCandidate
        {
            get => _productCandidate;
            set
            {
                _productCandidate = value;
                RaisePropertyChanged(() => ProductCandidate);
            }
        }

        /// <summary>
        /// Mirrors the value onto the product and raises TotalPrice, which is read from the
        /// product.
        /// </summary>
        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                ProductCandidate.Quantity = value;
                RaisePropertyChanged(() => Quantity);
                RaisePropertyChanged(() => TotalPrice);
            }
        }

        /// <summary>
        /// In this class the note is only passed to analytics, and it is reset on each arrival.
        /// </summary>
        public string SpecialNote { get; set; }

        public decimal TotalPrice => ProductCandidate?.TotalPrice ?? 0;

        /// <summary>
        /// Options are matched by name, and the first choice in an option adds a copy with an empty
        /// suboption list. For a required option, earlier choices are cleared, so it holds one
        /// suboption. Non-required options collect several.
        /// </summary>
        public RelayCommand<Tuple<ProductOption, ProductSuboption>> AddSuboptionCommand => new RelayCommand<Tuple<ProductOption, ProductSuboption>>(pair =>
        {
            if (ProductCandidate.SelectedOptions == null)
            {
                ProductCandidate.SelectedOptions = new List<ProductOption>();
            }

            var selectedOption = ProductCandidate.SelectedOptions.FirstOrDefault(o =>
                o.Name == pair.Item1.Name);

            if (selectedOption == null)
            {

                selectedOption = new ProductOption()
                {
                    Name = pair.Item1.Name,
                    Required = pair.Item1.Required,
                    Suboptions = new List<ProductSuboption>()
                };

                ProductCandidate.SelectedOptions.Add(selectedOption);
            }
            else if (selectedOption.Required)
            {
                selectedOption.Suboptions.Clear();
            }

            selectedOption.Suboptions.Add(new ProductSuboption()
            {
                Name = pair.Item2.Name, Price = pair.Item2.Price
            });

            // Enables the product once counts of required options match. For example, two required
            // options with both chosen gives 2 == 2, so Quantity becomes 1.
            if (ProductCandidate.Quantity == 0)
            {
                var productOptions = ProductCandidate.Options;
                var productSelectedOptions = ProductCandidate.SelectedOptions;
                
                if (productOptions.Count(o => o.Required) == productSelectedOptions.Count(o => o.Required))
                    Quantity = 1;
            }
      
            RaisePropertyChanged(() => TotalPrice);
        });
        
        /// <summary>
        /// Required options are left alone. For others, the named suboption is removed, and the
        /// option is dropped from the selection once no suboptions remain.
        /// </summary>
        public RelayCommand<Tuple<ProductOption, ProductSuboption>> RemoveOptionCommand => new RelayCommand<Tuple<ProductOption, ProductSuboption>>(pair =>
        {
            var option = ProductCandidate.SelectedOptions?.FirstOrDefault(o => 
                o.Name == pair.Item1.Name);

            if (option != null && !option.Required)
            {
                var suboption = option.Suboptions?.FirstOrDefault(s => 
                    s.Name == pair.Item2.Name);
            
                if (suboption != null)
                {
                    ProductCandidate.SelectedOptions?
                        .FirstOrDefault(o => o.Name == pair.Item1.Name)?.Suboptions?.Remove(suboption);
                }

                if (ProductCandidate.SelectedOptions?
                    .FirstOrDefault(o => o.Name == pair.Item1.Name)?.Suboptions == null
                    || ProductCandidate.SelectedOptions?
                    .FirstOrDefault(o => o.Name == pair.Item1.Name)?.Suboptions?.Count == 0)
                    ProductCandidate.SelectedOptions?.Remove(option);
            }

            RaisePropertyChanged(() => TotalPrice);
        });

        public RelayCommand IncreaseQuantityCommand => new RelayCommand(() =>
        {
            Quantity++;
        });

        public RelayCommand DecreaseQuantityCommand => new RelayCommand(() =>
        {
            // Decreasing stops at 1, so a quantity of 0 stays 0.
            if (Quantity > 1)
            {
                Quantity--;
            }
        });

        public RelayCommand AddProductCommand => new RelayCommand(() =>
        {
            if (ProductCandidate.SelectedOptions != null)
            {
                // The product's Options are replaced by the chosen options, so the cart copy
                // carries only the choices.
                ProductCandidate.Options = ProductCandidate.SelectedOptions;
            }
            else
            {
                ProductCandidate.Options = null;
            }

            // Only the first cart entry is searched. A match needs the same Id and identical JSON
            // for the option lists, so equal options in a different order count as a different
            // product. On a match the quantities are added; otherwise the candidate itself is
            // appended.
            if (_orderCreator.Order.Cart?.FirstOrDefault()?.Products.Any(x => x.Id == ProductCandidate.Id && JsonConvert.SerializeObject(x.Options) == JsonConvert.SerializeObject(ProductCandidate.Options)) == true)
			{
                var existingProduct = _orderCreator.Order.Cart?.FirstOrDefault().Products
                                .FirstOrDefault(x => x.Id == ProductCandidate.Id && JsonConvert.SerializeObject(x.Options) == JsonConvert.SerializeObject(ProductCandidate.Options));
                existingProduct.Quantity += ProductCandidate.Quantity;

            }
			else
            {
                _orderCreator.Order.Cart.FirstOrDefault()?.Products.Add(ProductCandidate);

            }
            _analytics.TrackAddtoCart(ProductCandidate);

            // IsNullOrWhiteSpace alone already excludes null and empty notes.
            if (!string.IsNullOrEmpty(SpecialNote) && !string.IsNullOrWhiteSpace(SpecialNote))
            {
                _analytics.TrackSpecialNoteAdded(SpecialNote);
            }

            _navigationAdapter.GoBack();
        });

        public RelayCommand GoBackCommand => new RelayCommand(() =>
        {
            _navigationAdapter.GoBack();
        });
    }
}
