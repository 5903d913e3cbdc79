// Stand-in for the Xam.Plugin.Media package (not served here): only the members Civic calls.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new PickedFileMedia();
    }

    // The phone's camera and gallery: both hand back the file named by CIVIC_PICK_FILE,
    // or null (the user cancelled) when it is unset or empty.
    sealed class PickedFileMedia : IMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Pick());

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Pick());

        static MediaFile Pick()
        {
            var path = Environment.GetEnvironmentVariable("CIVIC_PICK_FILE");
            return string.IsNullOrEmpty(path) ? null : new MediaFile(path, File.ReadAllBytes(path));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public enum CameraDevice { Rear, Front }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public int CompressionQuality { get; set; }
        public string Name { get; set; }
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; }
    }

    // The file's bytes are read once when picked; every GetStream call gives a new stream over them.
    public class MediaFile : IDisposable
    {
        readonly byte[] bytes;

        internal MediaFile(string path, byte[] bytes)
        {
            Path = path;
            this.bytes = bytes;
        }

        public string Path { get; }

        public Stream GetStream() => new MemoryStream(bytes, false);

        public void Dispose() { }
    }
}
