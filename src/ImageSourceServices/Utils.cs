/*
 * Loads Android drawables for image sources by passing streams or files to MAUI's internal
 * PlatformInterop loader through reflection, then awaiting the callback task that the loader
 * completes. GetDrawableAsync returns the drawable itself, and LoadDrawableAsync applies the image
 * to an ImageView. GetFile and GetResourceOrAsset locate files placed outside the default Android
 * directories.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Microsoft.Maui;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace MauiLib.ImageSourceServices;

internal static class Utils
{
    /// <summary>
    /// A non-empty stream source always takes priority; res is used only when imageSource is not
    /// one, and it is not disposed here, so the caller keeps ownership.
    /// </summary>
    public static async Task<IImageSourceServiceResult<Drawable>?> GetDrawableAsync(
        IImageSource imageSource,
        Stream? res,
        Context context,
        CancellationToken cancellationToken = default)
    {
        if (imageSource is IStreamImageSource streamImageSource && !streamImageSource.IsEmpty)
        {
            Stream? stream = null;
            try
            {
                stream = await streamImageSource.GetStreamAsync(cancellationToken).ConfigureAwait(false);

                var imageLoaderResult = new ImageLoaderResultCallback();

                LoadImageFromStream(context, stream, imageLoaderResult);

                var result = await imageLoaderResult.Result.ConfigureAwait(false);

                // The stream is closed only after the loader's task completes, since loading reads
                // it asynchronously; if that task faults, disposal is skipped.
                stream?.Dispose();

                return result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (stream != null)
                {
                    // Keeps the stream object reachable up to this point, including on the
                    // faulting path.
                    GC.KeepAlive(stream);
                }
            }

        }

        if (res != null)
        {
            var imageLoaderResult = new ImageLoaderResultCallback();

            LoadImageFromStream(context, res, imageLoaderResult);
            return await imageLoaderResult.Result.ConfigureAwait(false);
        }

        return null;
    }

    public static async Task<IImageSourceServiceResult?> LoadDrawableAsync(
        IStreamImageSource streamImageSource,
        ImageView imageView,
        CancellationToken cancellationToken = default)
    {
        // An empty source returns null without calling the loader; otherwise the same open, await,
        // dispose sequence as GetDrawableAsync follows.
        if (!streamImageSource.IsEmpty)
        {
            Stream? stream = null;
            try
            {
                stream = await streamImageSource.GetStreamAsync(cancellationToken);

                var imageLoaderResult = new ImageLoaderCallback();
                LoadImageFromStream(imageView, stream, imageLoaderResult);

                var result = await imageLoaderResult.Result;

                stream?.Dispose();

                return result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (stream != null)
                {
                    GC.KeepAlive(stream);
                }
            }
        }

        return null;
    }

    // Required because of inbuilt resource stream creation that fails deployed builds.
    public static void LoadImageFromStream(Context context, Stream stream, IImageLoaderCallback callback)
    {
        // The type and method are looked up by name on each call; if either is absent, the
        // null-forgiving operator leads to a NullReferenceException, and exceptions thrown by the
        // target arrive wrapped in TargetInvocationException.
        typeof(Microsoft.Maui.ViewExtensions).Assembly.GetType("Microsoft.Maui.PlatformInterop")!
            .GetMethod("LoadImageFromStream", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, new[] { typeof(Context), typeof(Stream), typeof(IImageLoaderCallback) })!
            .Invoke(null, new object?[] {context, stream, callback});
    }

    /// <summary>
    /// Unlike the Context overload, the stream may be null here, as the file service passes when no
    /// resource or asset matched.
    /// </summary>
    public static void LoadImageFromStream(ImageView imageView, Stream? stream, IImageLoaderCallback callback)
    {
        typeof(Microsoft.Maui.ViewExtensions).Assembly.GetType("Microsoft.Maui.PlatformInterop")!
            .GetMethod("LoadImageFromStream", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, new[] { typeof(ImageView), typeof(Stream), typeof(IImageLoaderCallback) })!
            .Invoke(null, new object?[] {imageView, stream, callback});
    }

    public static void LoadImageFromFile(ImageView imageView, string file, IImageLoaderCallback callback)
    {
        typeof(Microsoft.Maui.ViewExtensions).Assembly.GetType("Microsoft.Maui.PlatformInterop")!
            .GetMethod("LoadImageFromFile", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, new[] { typeof(ImageView), typeof(string), typeof(IImageLoaderCallback) })!
            .Invoke(null, new object?[] { imageView, file, callback });
    }

    /// <summary>
    /// Provide path to defined FileImageSource file path, correcting for missing Android directories.
    /// </summary>
    public static string GetFile(IFileImageSource src)
    {
        // Checks three folders under the current directory in order and returns the first
        // candidate that exists; for a missing "logo.png" that is assets/logo.png, then
        // Assets/logo.png, then Resources/Raw/logo.png, otherwise the original path is returned
        // unchanged.
        if (!File.Exists(src.File))
        {
            var file = src.File;
            var backup = Path.Combine(Directory.GetCurrentDirectory(), "assets", file); // Android emulator 
            if (!File.Exists(backup))
            {
                backup = Path.Combine(Directory.GetCurrentDirectory(), "Assets", file); // iPhone emulator 
                if (!File.Exists(backup))
                {
                    backup = Path.Combine(Directory.GetCurrentDirectory(), "Resources", "Raw", file); // iPhone / macOS emulator / MacOS configuration
                }
            }

            // This check is repeated because backup holds the last candidate tried even when none
            // of them exists.
            if (File.Exists(backup))
            {
                return backup;
            }
        }
        return src.File;
    }

#nullable enable
    // Needed for files missing default Android directories
    internal static Stream? GetResourceOrAsset(
        string file)
    {
        try
        {
            // Any exception from Ui.GetEmbedded is swallowed, and a null from it falls through to
            // Ui.GetAsset, whose exceptions are not caught.
            var res = Ui.GetEmbedded(file);
            if (res != null)
            {
                return res;
            }
        }
        catch
        {
        }

        return Ui.GetAsset(file);
    }
#nullable disable
}
