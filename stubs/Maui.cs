// Stand-in for the parts of .NET MAUI (Core and Controls, Android build) that MauiLib calls: NuGet
// serves no Android build of MAUI to this machine.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Java.Lang;
using Microsoft.Extensions.Logging;

namespace Microsoft.Maui
{
    public interface IImageSource
    {
        bool IsEmpty { get; }
    }

    public interface IFileImageSource : IImageSource
    {
        string File { get; }
    }

    public interface IStreamImageSource : IImageSource
    {
        Task<Stream> GetStreamAsync(CancellationToken cancellationToken = default);
    }

    public interface IImageSourceServiceResult : IDisposable { }

    public interface IImageSourceServiceResult<out T> : IImageSourceServiceResult
    {
        T Value { get; }
    }

    public class ImageSourceServiceLoadResult(Action? dispose = null) : IImageSourceServiceResult
    {
        public void Dispose() => dispose?.Invoke();
    }

    public class ImageSourceServiceResult(Drawable drawable, Action? dispose = null)
        : ImageSourceServiceLoadResult(dispose), IImageSourceServiceResult<Drawable>
    {
        public Drawable Value { get; } = drawable;
    }

    public interface IImageLoaderCallback
    {
        void OnComplete(Java.Lang.Boolean? success, Drawable? drawable, IRunnable? dispose);
    }

    public static class ViewExtensions { }

    public class FileImageSourceService(ILogger<FileImageSourceService>? logger = null)
    {
        public ILogger? Logger { get; } = logger;

        /// <summary>
        /// Only a file on disk is decoded in this stub; MAUI's service also looks the name up among
        /// the app's drawable resources.
        /// </summary>
        public virtual Task<IImageSourceServiceResult<Drawable>?> GetDrawableAsync(IImageSource imageSource, Context context,
            CancellationToken cancellationToken = default)
        {
            var drawable = imageSource is IFileImageSource { IsEmpty: false } fileImageSource
                ? PlatformInterop.DecodeFile(fileImageSource.File)
                : null;
            return Task.FromResult<IImageSourceServiceResult<Drawable>?>(drawable == null ? null : new ImageSourceServiceResult(drawable));
        }

        /// <summary>
        /// This stub gives null at once and leaves the ImageView untouched, whereas MAUI's service
        /// loads the image into the view and returns a result.
        /// </summary>
        public virtual Task<IImageSourceServiceResult?> LoadDrawableAsync(IImageSource imageSource, ImageView imageView,
            CancellationToken cancellationToken = default) => Task.FromResult<IImageSourceServiceResult?>(null);
    }
}

namespace Microsoft.Maui.Platform
{
    public static class ContextExtensions
    {
        public static int GetDrawableId(this Context context, string image) =>
            context.DrawableIds.GetValueOrDefault(Path.GetFileNameWithoutExtension(image));
    }
}

namespace Microsoft.Maui.Controls
{
    public class FileImageSource : IFileImageSource
    {
        public string File { get; set; } = "";
        public bool IsEmpty => string.IsNullOrEmpty(File);
    }

    public class StreamImageSource : IStreamImageSource
    {
        public Func<CancellationToken, Task<Stream>>? Stream { get; set; }
        public bool IsEmpty => Stream == null;
        public Task<Stream> GetStreamAsync(CancellationToken cancellationToken = default) => Stream!(cancellationToken);
    }
}
