// Stand-in for Xam.Plugin.Media's abstractions: the media interface, the photo options and the
// picked or taken file.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public enum PhotoSize
    {
        /// <summary>
        /// Only Small exists here, while the plugin's PhotoSize also offers Medium, Large and Full.
        /// </summary>
        Small
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public bool SaveMetaData { get; set; } = true;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public bool SaveToAlbum { get; set; }
    }

    public class MediaFile
    {
        private readonly string _path;

        public MediaFile(string path) => _path = path;

        public Stream GetStream() => File.OpenRead(_path);
    }

    public class MediaPermissionException : Exception
    {
    }
}
