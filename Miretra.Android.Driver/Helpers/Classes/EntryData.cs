/*
 * Wraps one Product as a list row of item type 1, which the adapter uses to pick an entry holder
 * and bind the product's name, price, image and check state.
 */
using Miretra.Android.Driver.Helpers.Interfaces;
using Android.Net;
using Android.Runtime;
using Android.Views;
using GalaSoft.MvvmLight.Ioc;
using Miretra.Models.Driver.Enum;
using Miretra.Shared.Driver.Interfaces;
using Org.Json;
using Solnetra.Notification;
using Java.Net;
using Java.Lang;
using Miretra.Android.Adapters;
using Miretra.Android.Driver.Helpers;
using Miretra.Models;
using Miretra.Models.Driver;
using Miretra.Models.Enums;
using Miretra.Shared.Interfaces;
using Plugin.CurrentActivity;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using Task = System.Threading.Tasks.Task;
using ProgressBar = Android.Widget.ProgressBar;
using HttpURLConnection = Java.Net.HttpURLConnection;
using URL = Java.Net.URL;
using Miretra.Android.Driver.Helpers.Classes;

namespace Miretra.Android.Driver.Helpers.Classes
{
    public class EntryData : IDataType
    {
        public Product Product { get; set; }


        /// <summary>
        /// Returns 1 so GetItemViewType and OnBindViewHolder treat the row as a product entry.
        /// </summary>
        public int GetItemType() { return 1; }

        public EntryData(Product product)
        {
            this.Product = product;
        }
    }
}
