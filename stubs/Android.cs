// Stand-in for the Android API of .NET for Android that MauiLib calls: this machine has no Android
// workload. An app's package is read from a folder, its assets from assets/ and its drawable resources
// from res/drawable/.
using Android.Graphics.Drawables;

namespace Android.App
{
    public static class Application
    {
        // The running app's context, which the host sets.
        public static Content.Context Context { get; set; } = null!;
    }
}

namespace Android.Content
{
    public class Context
    {
        public Context(string packageFolder)
        {
            Assets = new Res.AssetManager(Path.Combine(packageFolder, "assets"));
            var drawables = Path.Combine(packageFolder, "res", "drawable");
            var names = Directory.Exists(drawables) ? Directory.GetFiles(drawables) : [];
            // aapt numbers the drawables of the type 0x7f02 in the order of their names.
            foreach (var name in names.Select(Path.GetFileNameWithoutExtension).Order(StringComparer.Ordinal))
            {
                DrawableIds[name!] = 0x7f020000 + DrawableIds.Count;
            }
        }

        public Res.AssetManager Assets { get; }

        internal Dictionary<string, int> DrawableIds { get; } = new();
    }
}

namespace Android.Content.Res
{
    public class AssetManager(string folder)
    {
        public Stream Open(string fileName)
        {
            var path = Path.Join(folder, fileName);
            return File.Exists(path) ? File.OpenRead(path) : throw new Java.IO.FileNotFoundException(fileName);
        }
    }
}

namespace Android.Graphics.Drawables
{
    // A decoded image: the format that its data was recognised as, and that data.
    public class Drawable(string format, byte[] data)
    {
        public string Format { get; } = format;
        public byte[] Data { get; } = data;
    }
}

namespace Android.Widget
{
    public class ImageView(Content.Context context)
    {
        public Content.Context? Context { get; } = context;

        // What the view shows: a drawable resource's id, or else a drawable.
        public int ResourceId { get; private set; }
        public Drawable? Drawable { get; private set; }

        public void SetImageResource(int resId)
        {
            ResourceId = resId;
            Drawable = null;
        }

        public void SetImageDrawable(Drawable? drawable)
        {
            ResourceId = 0;
            Drawable = drawable;
        }
    }
}
