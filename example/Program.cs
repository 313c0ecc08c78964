// Does the host's part of a MAUI app on Android: sets the app, creates MauiLib's FileImageSourceService as
// MAUI's image handler does once the app registers it, and asks it for each image named.
using Android.Graphics.Drawables;
using Android.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: example <app-folder> <name>...");
    return 2;
}
var context = new Android.Content.Context(args[0]);
Android.App.Application.Context = context;
var service = new MauiLib.ImageSourceServices.FileImageSourceService();

foreach (var name in args[1..])
{
    var imageView = new ImageView(context);
    IImageSourceServiceResult? loaded;
    if (name.StartsWith("stream:"))
    {
        var path = name["stream:".Length..];
        var source = new StreamImageSource { Stream = _ => Task.FromResult<Stream>(File.OpenRead(path)) };
        loaded = await service.LoadDrawableAsync(source, imageView);
    }
    else
    {
        var result = await service.GetDrawableAsync(new FileImageSource { File = name }, context);
        Console.WriteLine($"'{name}' GetDrawableAsync: {Describe(result?.Value)} loaded");
        loaded = await service.LoadDrawableAsync(new FileImageSource { File = name }, imageView);
    }
    var shows = imageView.ResourceId != 0 ? $"drawable resource 0x{imageView.ResourceId:x8}" : Describe(imageView.Drawable);
    Console.WriteLine($"'{name}' LoadDrawableAsync: {(loaded == null ? "nothing loaded" : "loaded")}; the ImageView shows {shows}");
}
return 0;

static string Describe(Drawable? drawable) =>
    drawable == null ? "nothing" : $"a {drawable.Format} image of {drawable.Data.Length} bytes";
