// Stand-in for Xam.Plugin.Media's CrossMedia: the device's camera and photo gallery.
// There is no camera here: taking or picking a photo returns the image file named by the
// environment variable MIRETRA_PHOTO, or null (as when the user cancels) when it is unset.
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Media();
    }

    public class Media : IMedia
    {
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(ChosenPhoto());

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(ChosenPhoto());

        private static MediaFile ChosenPhoto()
        {
            var path = Environment.GetEnvironmentVariable("MIRETRA_PHOTO");
            return string.IsNullOrEmpty(path) ? null : new MediaFile(path);
        }
    }
}
