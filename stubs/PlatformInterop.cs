// Stand-in for MAUI's Android image loader: it decodes PNG, JPEG and GIF data by their signatures, shows
// the drawable in the ImageView and reports back through the callback.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;

namespace Microsoft.Maui;

/// <summary>
/// This stub knows only PNG, JPEG and GIF signatures, and it decodes and calls back before
/// returning; MAUI's loader hands the work to Glide, which handles more formats and completes
/// later.
/// </summary>
public static class PlatformInterop
{
    public static void LoadImageFromStream(Context context, Stream? stream, IImageLoaderCallback callback) =>
        Complete(Decode(stream), callback);

    public static void LoadImageFromStream(ImageView imageView, Stream? stream, IImageLoaderCallback callback) =>
        Show(imageView, Decode(stream), callback);

    public static void LoadImageFromFile(ImageView imageView, string file, IImageLoaderCallback callback) =>
        Show(imageView, DecodeFile(file), callback);

    internal static Drawable? DecodeFile(string file)
    {
        using var stream = File.Exists(file) ? File.OpenRead(file) : null;
        return Decode(stream);
    }

    internal static Drawable? Decode(Stream? stream)
    {
        if (stream == null)
        {
            return null;
        }
        using var data = new MemoryStream();
        stream.CopyTo(data);
        var bytes = data.ToArray();
        var format = bytes.AsSpan() switch
        {
            var b when b.StartsWith(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }) => "PNG",
            var b when b.StartsWith(new byte[] { 0xFF, 0xD8, 0xFF }) => "JPEG",
            var b when b.StartsWith("GIF87a"u8) || b.StartsWith("GIF89a"u8) => "GIF",
            _ => null
        };
        return format == null ? null : new Drawable(format, bytes);
    }

    static void Show(ImageView imageView, Drawable? drawable, IImageLoaderCallback callback)
    {
        if (drawable != null)
        {
            imageView.SetImageDrawable(drawable);
        }
        Complete(drawable, callback);
    }

    static void Complete(Drawable? drawable, IImageLoaderCallback callback) =>
        callback.OnComplete(new Java.Lang.Boolean(drawable != null), drawable, null);
}
