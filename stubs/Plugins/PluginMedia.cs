// Stand-in for Xam.Plugin.Media (not served here): the phone's gallery is the folder Pictures and
// its camera the folder Camera in the phone's storage folder. A phone without a picture there has
// no photos to pick, and one without a camera picture has no camera.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PCLStorage;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium
    }

    public enum CameraDevice
    {
        Front
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; }
        public int CustomPhotoSize { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        /// <summary>
        /// Dispose does nothing in this stub, so GetStream still opens the file afterwards. The
        /// plugin's MediaFile throws ObjectDisposedException from GetStream once it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new PhoneMedia();

        class PhoneMedia : IMedia
        {
            static string FirstPicture(string folder)
            {
                string path = Path.Combine(FileSystem.Current.LocalStorage.Path, folder);
                return Directory.Exists(path) ? Directory.GetFiles(path).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
            }

            public bool IsPickPhotoSupported
            {
                get { return FirstPicture("Pictures") != null; }
            }

            public bool IsCameraAvailable
            {
                get { return FirstPicture("Camera") != null; }
            }

            public bool IsTakePhotoSupported
            {
                get { return true; }
            }

            /// <summary>
            /// The options are ignored: the gallery file itself is returned, not resized for
            /// PhotoSize as the plugin does.
            /// </summary>
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
            {
                string picture = FirstPicture("Pictures");
                return Task.FromResult(picture == null ? null : new MediaFile(picture));
            }

            /// <summary>
            /// Of the options, only Directory is used. Quality, size, album saving and camera
            /// choice are ignored.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                string shot = FirstPicture("Camera");
                if (shot == null)
                    return Task.FromResult<MediaFile>(null);
                // The shot is stored as a new file in the folder the app names, as a camera does.
                string folder = Path.Combine(FileSystem.Current.LocalStorage.Path, options.Directory ?? "");
                Directory.CreateDirectory(folder);
                string photo = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(shot));
                File.Copy(shot, photo, true);
                return Task.FromResult(new MediaFile(photo));
            }
        }
    }
}
