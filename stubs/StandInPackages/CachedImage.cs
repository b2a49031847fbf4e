// Stands in for the NuGet package Xamarin.FFImageLoading.Forms (CachedImage): a Xamarin.Forms Image
// with the loader's settings; Source and Aspect are the Image's own.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public TimeSpan? CacheDuration { get; set; }

        public bool DownsampleToViewSize { get; set; }

        public int RetryCount { get; set; } = 3;

        /// <summary>Shown while Source loads.</summary>
        public ImageSource LoadingPlaceholder { get; set; }

        /// <summary>Shown when Source fails to load.</summary>
        public ImageSource ErrorPlaceholder { get; set; }

        public bool FadeAnimationEnabled { get; set; } = true;

        public bool? BitmapOptimizations { get; set; }
    }
}
