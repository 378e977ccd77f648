/*
 * Manages the driver's photo list for the current order: it is loaded on forward navigation,
 * edited through the add and remove commands, and saved back through the API. Photos is a separate
 * copy of the order's images, so edits stay local until SavePhotosCommand succeeds.
 * PhotosCollectionChanged compares that copy with the order's stored list, which GoBackCommand
 * uses to warn about unsaved edits. Both leaving and saving are blocked while the order reports
 * missing photos. ShowLoader is raised around each API call.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.Models.Api;
using Miretra.IAdapters;
using Miretra.Shared.Driver.Interfaces;
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Miretra.Shared.Driver.Vm
{
    public class PhotosVm : ViewModelBase
    {
        readonly IDialogAdapter dialogAdapter;
        readonly INavigationAdapter navigationAdapter;
        readonly IDriverAppVariables appVariables;
        readonly IOrdersRefreshProvider ordersRefreshProvider;
        readonly IApiManager apiManager;

        /// <summary>
        /// Backing field for ShowLoader, set true just before an API call and false once it
        /// returns.
        /// </summary>
        bool showLoader;

        public PhotosVm(
            IDialogAdapter dialogAdapter,
            INavigationAdapter navigationAdapter,
            IDriverAppVariables appVariables,
            IOrdersRefreshProvider ordersRefreshProvider,
            IApiManager apiManager)
        {
            this.dialogAdapter = dialogAdapter;
            this.navigationAdapter = navigationAdapter;
            this.appVariables = appVariables;
            this.ordersRefreshProvider = ordersRefreshProvider;
            this.apiManager = apiManager;
        }

        /// <summary>
        /// Only forward navigation rebuilds the list, so returning to this page from another one
        /// keeps any unsaved edits.
        /// </summary>
        public void OnNavigatedTo(NavigationCase navigationCase)
        {
            if (navigationCase == NavigationCase.Forward)
            {
                // The collection is built from the order's list, so adding or removing here does
                // not touch CurrentOrder.Images. A null order or a null image list gives an empty
                // collection.
                Photos = new ObservableCollection<Image>(ordersRefreshProvider.CurrentOrder?.Images ?? new List<Image>());
                RaisePropertyChanged(() => Photos);
                RaisePropertyChanged(() => PhotosCollectionChanged);
            }
        }

        public ObservableCollection<Image> Photos { get; set; }

        /// <summary>
        /// Computed on each read rather than stored, so every change to Photos must be followed by
        /// a notification for this property. Images are compared by count and then by Url at each
        /// position.
        /// </summary>
        public bool PhotosCollectionChanged
        {
            get
            {
                var photosCount = Photos?.Count() ?? 0;
                var orderPhotosCount = ordersRefreshProvider.CurrentOrder?.Images?.Count ?? 0;

                if (photosCount != orderPhotosCount) return true;
                if (photosCount == 0) return false;

                // The order matters. Stored [a, b] against Photos [b, a] has equal counts, but at
                // i = 0 the Urls differ, so the result is true.
                for (var i = 0; i < photosCount; i++)
                    if (Photos[i].Url != ordersRefreshProvider.CurrentOrder.Images[i].Url)
                        return true;

                return false;
            }
        }

        public bool ShowLoader
        {
            get
            {
                return showLoader;
            }
            set
            {
                showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }

        /// <summary>
        /// A new command is created on each read of the property. The discard prompt comes first,
        /// then the missing-photos check, and the page is left only when both pass.
        /// </summary>
        public RelayCommand GoBackCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    if (PhotosCollectionChanged)
                    {
                        var exitWithoutSavingChanges = await dialogAdapter.Show(
                            AppResources.Photos_PhotoCollectionModified,
                            AppResources.Photos_ExitWithoutSavingChanges,
                            AppResources.Yes,
                            AppResources.Cancel);

                        if (!exitWithoutSavingChanges)
                            return;
                    }

                    // This reads the order as stored, not the edited Photos, so the driver cannot
                    // leave while the saved order still lacks required photos.
                    if (ordersRefreshProvider.CurrentOrder?.OrderPhotosMissing ?? false)
                    {
                        await dialogAdapter.Show(
                            null,
                            AppResources.Photos_PhotoRequired,
                            AppResources.Ok);
                        return;
                    }

                    navigationAdapter.GoBack();

                });
            }
        }

        /// <summary>
        /// Example: a permissions array of ["Camera", "Storage"] matches "camera" after
        /// lowercasing, so the camera line is placed between the two content parts. Any other array
        /// gives the two parts joined directly.
        /// </summary>
        public RelayCommand<string[]> PermissionsMissingCommand
        {
            get
            {
                return new RelayCommand<string[]>(async (permissions) =>
                {
                    var goToSettings = await dialogAdapter.Show(
                        AppResources.Photos_AddImagePermissionsRequiredTitle,
                        AppResources.Photos_AddImagePermissionsRequiredContent1 +
                        (permissions.Any(p => p.ToLower().Contains("camera")) ? 
                            AppResources.Photos_AddImagePermissionsRequiredCamera : 
                            string.Empty) +
                        AppResources.Photos_AddImagePermissionsRequiredContent2,
                        AppResources.Photos_AppSettings,
                        AppResources.Cancel);
                    if (goToSettings)
                        navigationAdapter.NavigateToAppSettings();
                });
            }
        }

        /// <summary>
        /// Only the first photo with a matching Url is removed. An unknown Url leaves the list
        /// unchanged, but both notifications are still raised.
        /// </summary>
        public RelayCommand<string> RemovePhotoCommand
        {
            get
            {
                return new RelayCommand<string>((url) =>
                {
                    var photoToRemove = Photos.FirstOrDefault(p => p.Url == url);
                    if (photoToRemove != null)
                        Photos.Remove(photoToRemove);
                    RaisePropertyChanged(() => Photos);
                    RaisePropertyChanged(() => PhotosCollectionChanged);
                });
            }
        }

        /// <summary>
        /// The media plugin is initialized before its capability flags are read. Without a usable
        /// camera, the command ends silently.
        /// </summary>
        public RelayCommand AddPhotoCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    await CrossMedia.Current.Initialize();

                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                        return;

                    Plugin.Media.Abstractions.MediaFile file;

                    try
                    {
                        file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                        {
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                            CompressionQuality = 80,
                            SaveMetaData = true,
                            SaveToAlbum = true
                        });
                    }
                    catch (TaskCanceledException)
                    {
                        // A cancelled capture or a permission exception ends the command with no
                        // message shown.
                        return;
                    }
                    catch (Plugin.Media.Abstractions.MediaPermissionException)
                    {
                        return;
                    }

                    if (file == null)
                        return;

                    // The stream is disposed when the lambda ends, after the upload has been
                    // awaited.
                    ShowLoader = true;
                    using var stream = file.GetStream();
                    var response = await apiManager.UploadPhoto(
                        stream,
                        showDefaultMessages: true);
                    ShowLoader = false;

                    // The server's response content is added, not a local record, so the new entry
                    // carries whatever Url the upload returned.
                    if (response.Success)
                    {
                        Photos.Add(response.Content);
                        RaisePropertyChanged(() => Photos);
                        RaisePropertyChanged(() => PhotosCollectionChanged);
                    }
                });
            }
        }

        /// <summary>
        /// If there is no current order, the page is simply left.
        /// </summary>
        public RelayCommand SavePhotosCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    var requestOrder = ordersRefreshProvider.CurrentOrder;
                    if (requestOrder == null)
                    {
                        navigationAdapter.GoBack();
                        return;
                    }

                    var currentPhotos = ordersRefreshProvider.CurrentOrder?.Images;

                    // The edited list is assigned to the order before OrderPhotosMissing is read,
                    // so the check runs with the list about to be saved. The saved previous list
                    // is put back when that check fails.
                    ordersRefreshProvider.CurrentOrder.Images = Photos.ToList();

                    if(ordersRefreshProvider.CurrentOrder.OrderPhotosMissing)
                    {
                        if(ordersRefreshProvider.CurrentOrder != null)
                            ordersRefreshProvider.CurrentOrder.Images = currentPhotos;

                        await dialogAdapter.Show(
                            null,
                            AppResources.Photos_PhotoRequired,
                            AppResources.Ok);
                        return;
                    }

                    ShowLoader = true;
                    var response = await apiManager.UpdatePhotos(
                        ordersRefreshProvider.CurrentOrder,
                        userId: ordersRefreshProvider.CurrentOrder.UserId,
                        showDefaultMessages: true);
                    ShowLoader = false;

                    // On a failed update the order gets its previous images back and the page
                    // stays open. Only success navigates back.
                    if (!response.Success)
                    {
                        if (ordersRefreshProvider.CurrentOrder != null)
                            ordersRefreshProvider.CurrentOrder.Images = currentPhotos;

                        return;
                    }

                    navigationAdapter.GoBack();
                });
            }
        }
    }
}
