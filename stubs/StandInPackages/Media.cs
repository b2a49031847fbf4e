// Stands in for the NuGet package Xam.Plugin.Media: the camera and the photo gallery give the file the
// host names in PhotoPath; with none named, the user is taken to have cancelled (null).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public int CompressionQuality { get; set; } = 100;
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public int CompressionQuality { get; set; } = 100;
    }

    public class MediaFile : IDisposable
    {
        bool _disposed;

        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>A new read stream on the file each call.</summary>
        public Stream GetStream()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(MediaFile));
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public class MediaImplementation : IMedia
    {
        /// <summary>The file the camera or gallery gives; null means the user cancels.</summary>
        public string PhotoPath { get; set; }

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(PhotoPath == null ? null : new MediaFile(PhotoPath));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(PhotoPath == null ? null : new MediaFile(PhotoPath));
        }
    }

    public static class CrossMedia
    {
        static readonly MediaImplementation _current = new MediaImplementation();

        public static IMedia Current => _current;
    }
}
