/*
 * Lists an order's products grouped by category in a collapsible list and shows or hides the save,
 * add-product and loader controls from view model state. Each change of Vm.Products rebuilds
 * listItems as a flat sequence of category headers each followed by its products, then attaches a
 * new adapter over it. Clicking a header moves its entries between listItems and the header's own
 * items list to collapse or expand it. Pause and destroy both report a Background navigation to
 * the view model.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Miretra.Android.Adapters;
using Miretra.Android.Adapters.Helpers;
using Miretra.Android.Driver.Helpers;
using Miretra.Android.Driver.Helpers.Classes;
using Miretra.Android.Driver.Helpers.Interfaces;
using Miretra.Shared.Driver.Vm;
using GalaSoft.MvvmLight.Helpers;
using ImageViews.Photo;
using Miretra.IAdapters;
using Android.Support.V7.Widget;
using Miretra.Models.Enums;
using Miretra.Models.Driver.Enum;
using Miretra.Models.Driver;
using Miretra.Models.Api;
using OrderStatus = Miretra.Models.Enums.OrderStatus;

namespace Miretra.Android.Driver.Activities
{
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class ProductsActivity : MvvMActivity
    {
        #region Property

        public ProductsVm Vm => VmHelper.GetInstance<ProductsVm>();
        /// <summary>
        /// Replaced with a new instance every time Vm.Products changes.
        /// </summary>
        ExpandableRecyclerViewAdapter recyclerViewAdapter;
        /// <summary>
        /// Flat list shown by the adapter, so its indexes are adapter positions; entries of a
        /// collapsed group are removed from here and kept in that group's items.
        /// </summary>
        List<IDataType> listItems;

        #endregion

        #region Control

        /// <summary>
        /// Each control is found on first read and cached in its backing field; SetContentView in
        /// OnCreated has to run before any of them is used.
        /// </summary>
        public global::Android.Support.V7.Widget.RecyclerView RecyclerViewProducts => _recyclerViewProducts ?? (_recyclerViewProducts = FindViewById<global::Android.Support.V7.Widget.RecyclerView>(Resource.Id.recyclerViewProducts));
        global::Android.Support.V7.Widget.RecyclerView _recyclerViewProducts;

        public RelativeLayout LayoutEnlargedImageBackground => _layoutEnlargedImageBackground ?? (_layoutEnlargedImageBackground = FindViewById<RelativeLayout>(Resource.Id.layoutEnlargedImageBackground));
        RelativeLayout _layoutEnlargedImageBackground;

        public global::Android.Support.V7.Widget.AppCompatImageView ImageViewExpandedProduct => _imageViewExpandedProduct ?? (_imageViewExpandedProduct = FindViewById<global::Android.Support.V7.Widget.AppCompatImageView>(Resource.Id.imageViewExpandedProduct));
        global::Android.Support.V7.Widget.AppCompatImageView _imageViewExpandedProduct;

        public global::Android.Widget.RelativeLayout LayoutContainer => _layoutContainer ?? (_layoutContainer = FindViewById<global::Android.Widget.RelativeLayout>(Resource.Id.layoutContainer));
        global::Android.Widget.RelativeLayout _layoutContainer;

        public global::Android.Support.V7.Widget.CardView CardViewAddProduct => _cardViewAddProduct ?? (_cardViewAddProduct = FindViewById<global::Android.Support.V7.Widget.CardView>(Resource.Id.cardViewAddProduct));
        global::Android.Support.V7.Widget.CardView _cardViewAddProduct;

        public global::Android.Support.V7.Widget.CardView CardViewSaveCart => _cardViewSaveCart ?? (_cardViewSaveCart = FindViewById<global::Android.Support.V7.Widget.CardView>(Resource.Id.cardViewSaveCart));
        global::Android.Support.V7.Widget.CardView _cardViewSaveCart;

        public LinearLayout LoaderHoover => _loaderHoover ?? (_loaderHoover = FindViewById<LinearLayout>(Resource.Id.loaderHoover));
        LinearLayout _loaderHoover;

        public PhotoView PhotoViewProductImageEnlarged => _photoViewProductImageEnlarged ?? (_photoViewProductImageEnlarged = FindViewById<PhotoView>(Resource.Id.photoViewProductImageEnlarged));
        PhotoView _photoViewProductImageEnlarged;

        #endregion

        #region Life Cycle

        protected override void OnCreated(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.Products);
            InitializeBindings();
            // Limits pinch zoom on the enlarged product image to four times.
            PhotoViewProductImageEnlarged.MaximumScale = 4;

        }

        protected override void OnNavigatedTo(NavigationCase navigationCase)
        {
            Vm.OnNavigatedTo(navigationCase);
        }

        protected override void BeforePause()
        {
            Vm.OnNavigatedFrom(NavigationCase.Background);

        }

        protected override void BeforeDestroy()
        {
            Vm.OnNavigatedFrom(NavigationCase.Background);
        }

        public override void OnBackPressed()
        {
            // While an enlarged image is shown, back only hides it and stays on this screen.
            if (LayoutEnlargedImageBackground.Visibility == global::Android.Views.ViewStates.Visible)
            {
                LayoutEnlargedImageBackground.Visibility = global::Android.Views.ViewStates.Gone;
                return;
            }
            Vm.GoBackCommand.Execute(null);
        }

        private void InitializeBindings()
        {
            Bindings.Add(this.SetBinding(() => Vm.Products)
                .WhenSourceChanges(() =>
                {
                    // A null list leaves the current list and adapter in place.
                    if (Vm.Products == null)
                        return;

                    #region Set Sections
                    // The layout manager is created once; later rebuilds only swap the adapter.
                    if (RecyclerViewProducts.GetLayoutManager() == null)
                        RecyclerViewProducts.SetLayoutManager(new LinearLayoutManager(this));

                    listItems = new List<IDataType>();
                    var counter = 0;

                    // Takes each distinct category once, in order of its first product. For
                    // products A (X), B (Y), C (X) the loop builds [X, A, C, Y, B]: X goes in at
                    // 0, A and C at 1 and 2, then counter moves to 3 for Y, and B lands at 4.
                    foreach (var category in Vm.Products.GroupBy(g => g.Category).Select(g => g.FirstOrDefault().Category))
                    {
                        var groupData = new GroupData(category, true);
                        listItems.Insert(counter, groupData);

                        foreach (var product in Vm.Products.Where(x => x.Category == category))
                        {

                            counter++;
                            var entry = new EntryData(product);
                            listItems.Insert(counter, entry);
                        }

                        counter++;
                    }

                    recyclerViewAdapter = new ExpandableRecyclerViewAdapter(this, listItems, this);
                    // Removing before adding keeps at most one GroupClick handler on the adapter.
                    recyclerViewAdapter.GroupClick -= RecyclerViewAdapter_OnGroupClick;
                    recyclerViewAdapter.GroupClick += RecyclerViewAdapter_OnGroupClick;
                    RecyclerViewProducts.SetAdapter(recyclerViewAdapter);
                    #endregion
                })
            );
            Bindings.Add(this.SetBinding(() => Vm.IsProductsCollectionChanged)
                .WhenSourceChanges(() =>
                {
                    // The save button appears only while the product collection has changes.
                    if (Vm.IsProductsCollectionChanged)
                        CardViewSaveCart.Visibility = global::Android.Views.ViewStates.Visible;
                    else
                        CardViewSaveCart.Visibility = global::Android.Views.ViewStates.Gone;
                })
            );
            Bindings.Add(this.SetBinding(() => Vm.ShowLoader)
                .WhenSourceChanges(() =>
                {
                    LoaderHoover.Visibility = Vm.ShowLoader ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
                })
            );
            Bindings.Add(this.SetBinding(() => Vm.OrderType)
                .WhenSourceChanges(() =>
                {
                    // This binding and the OrderStatus binding below apply the same rule, so
                    // whichever property changes last, add-product is visible only for a Loading
                    // order that is not of type scm.
                    if (Vm.OrderType == OrderType.scm || Vm.OrderStatus != OrderStatus.Loading)
                        CardViewAddProduct.Visibility = global::Android.Views.ViewStates.Gone;
                    else
                        CardViewAddProduct.Visibility = global::Android.Views.ViewStates.Visible;
                })
            );
            Bindings.Add(this.SetBinding(() => Vm.OrderStatus)
                .WhenSourceChanges(() =>
                {
                    if (Vm.OrderStatus == OrderStatus.Loading && Vm.OrderType != OrderType.scm)
                        CardViewAddProduct.Visibility = global::Android.Views.ViewStates.Visible;
                    else
                        CardViewAddProduct.Visibility = global::Android.Views.ViewStates.Gone;
                })
            );

            CardViewSaveCart.SetOnClickAction(v =>
            {
                // Saving and adding are left entirely to the view model commands.
                Vm.SaveCartCommand.Execute(null);
            });
            CardViewAddProduct.SetOnClickAction(v =>
            {
               Vm.AddNewProductCommand.Execute(null);
            });

        }

        /// <summary>
        /// pos is the position of a clicked header in listItems. Whether its items list is empty
        /// decides the action: empty means expanded, so it collapses; otherwise it expands. With
        /// [X, A, C, Y, B], clicking 0 moves A and C into X.items, leaving [X, Y, B]; clicking 0
        /// again puts them back at 1 and 2.
        /// </summary>
        private void RecyclerViewAdapter_OnGroupClick(object sender, int pos)
        {
            GroupData group;
            group = (GroupData)listItems[pos];

            if (group.items.Count == 0)
            {
                group.IsVisible = false;
                // Item type 1 marks a product entry, so the loop stops at the next header or the
                // end of the list.
                while (listItems.Count > pos + 1 && listItems[pos + 1].GetItemType() == 1)
                {
                    group.items.Add(listItems[pos + 1]);
                    listItems.RemoveAt(pos + 1);
                }

                // The whole list is redrawn, because several positions shifted at once.
                recyclerViewAdapter.NotifyDataSetChanged();
            }
            else
            {
                var index = pos + 1;
                group.IsVisible = true;
                // Entries are reinserted right after the header in their stored order, which
                // restores the original sequence.
                foreach (EntryData data in group.items)
                {
                    listItems.Insert(index, data);
                    index++;
                }

                // Emptying items marks the group as expanded again, so the next click collapses
                // it.
                group.items.Clear();
                recyclerViewAdapter.NotifyDataSetChanged();
            }
        }


        #endregion
    }
}
