using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MauiLib.ImageSourceServices;

/// <summary>
/// Android-specific service that loads an image from a file resource.
/// </summary>
public class FileImageSourceService : Microsoft.Maui.FileImageSourceService
{
    /// <summary>
    /// Create a new <see cref="FileImageSourceService"/> instance.
    /// </summary>
    public FileImageSourceService() { }

    /// <summary>
    /// Create a new <see cref="FileImageSourceService"/> instance.
    /// </summary>
    /// <param name="logger">The optional logger provided by the DI container.</param>
    public FileImageSourceService(ILogger<Microsoft.Maui.FileImageSourceService>? logger = null)
        : base(logger) 
    { }

    /// <inheritdoc />
    public override async Task<IImageSourceServiceResult<Drawable>?> GetDrawableAsync(IImageSource imageSource, Context context,
        CancellationToken cancellationToken = default)
    {
        // Any exception in the fallback lookup is swallowed so that the base service still gets a
        // chance to load the image.
        try
        {
            if (imageSource is not FileImageSource fileImageSource)
            {
                // Only file sources are redirected; every other source type goes straight to the
                // base implementation.
                return await base.GetDrawableAsync(imageSource, context, cancellationToken);
            }
            // Set defined file (needed for deployed debug builds)
            fileImageSource.File = Utils.GetFile(fileImageSource);

            // For files missing default Android directories
            if (!File.Exists(fileImageSource.File))
            {
                // The stream is disposed when this block exits, which happens only after the
                // awaited load below has completed.
                using var res = Utils.GetResourceOrAsset(fileImageSource.File);
                if (res != null)
                {
                    return await Utils.GetDrawableAsync(imageSource, res, context, cancellationToken);
                }
            }
        }
        catch
        {
        }
        // Reached when the file exists, when no resource or asset matched, or when the fallback
        // threw.
        return await base.GetDrawableAsync(imageSource, context, cancellationToken);
    }


    /// <inheritdoc />
    public override Task<IImageSourceServiceResult?> LoadDrawableAsync(IImageSource imageSource, ImageView imageView,
        CancellationToken cancellationToken = default)
    {
        // Stream sources skip the file lookup entirely and are decoded from the stream they
        // supply.
        if (imageSource is StreamImageSource streamImageSource)
        {
            return Utils.LoadDrawableAsync(streamImageSource, imageView, cancellationToken);
        }
        return LoadDrawableBaseImplAsync(imageSource, imageView, cancellationToken);
    }

    // Renamed base method to LoadDrawableBaseImplAsync because of virtual override naming conflict.
    public Task<IImageSourceServiceResult?> LoadDrawableBaseImplAsync(IImageSource imageSource, ImageView imageView,
        CancellationToken cancellationToken = default)
    {
        // This cast throws InvalidCastException if a non-stream, non-file source arrives here, and
        // that happens outside the try block.
        var fileImageSource = (IFileImageSource)imageSource;
        if (!fileImageSource.IsEmpty)
        {
            var file = fileImageSource.File;
            try
            {
                // First try load drawable using a resource name/id - supporting drawable resource names.
                if (!Path.IsPathRooted(file) || !File.Exists(file))
                {
                    // A relative name, or a rooted path that does not exist, is first tried as a
                    // drawable resource name; an id of 0 or less means it was not found.
                    int resourceId = imageView.Context?.GetDrawableId(file) ?? -1;
                    if (resourceId > 0)
                    {
                        imageView.SetImageResource(resourceId);
                        return Task.FromResult<IImageSourceServiceResult?>(new ImageSourceServiceLoadResult());
                    }
                }
                // The callback completes its task once the platform loader reports back, so the
                // returned task finishes asynchronously.
                var imageLoaderResult = new ImageLoaderCallback();
                if (!File.Exists(file))
                {
                    // The fallback folders are tried only when the file as given does not exist.
                    file = Utils.GetFile(fileImageSource);
                    if (!File.Exists(file))
                    {
                        // This stream is handed to the loader and disposed once the load has
                        // finished; it may be null if nothing matched.
                        Stream? res = Utils.GetResourceOrAsset(fileImageSource.File);
                        Utils.LoadImageFromStream(imageView, res, imageLoaderResult);
                        imageLoaderResult.Result.ContinueWith(_ => res?.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
                        return imageLoaderResult.Result;
                    }
                }
                // This is the normal use case of mapped or set file.
                Utils.LoadImageFromFile(imageView, file, imageLoaderResult);
                return imageLoaderResult.Result;
            }
            catch (Exception ex)
            {
                // A failure is logged and produces a null result rather than an exception.
                Logger?.LogWarning(ex, "Unable to load image file '{File}'.", file);
            }
        }

        return Task.FromResult<IImageSourceServiceResult?>(null);
    }

}
