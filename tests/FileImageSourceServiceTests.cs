/*
 * Each test builds a temporary folder holding an app package, with the asset asset.png and the
 * drawable resource icon.png, plus a work folder that becomes the current directory. It then
 * points the global Android context at that package. It then drives MauiLib's
 * FileImageSourceService through GetDrawableAsync and LoadDrawableAsync. Every written file holds
 * a PNG signature followed by its own relative name, so a comparison of the decoded bytes shows
 * which place the data was read from. Dispose puts back the earlier current directory and deletes
 * the folder.
 */
using Android.Content;
using Android.Widget;
using MauiLib.ImageSourceServices;
using Microsoft.Maui.Controls;
using Xunit;

// Utils.GetFile reads the current directory and the app's context is global, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MauiLib.Tests;

public class FileImageSourceServiceTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Captured before the constructor changes it, so that Dispose can restore the directory the
    /// runner started in.
    /// </summary>
    readonly string _currentDirectory = Directory.GetCurrentDirectory();
    readonly Context _context;
    readonly FileImageSourceService _service = new();

    public FileImageSourceServiceTests()
    {
        Write("app/assets/asset.png");
        Write("app/res/drawable/icon.png");
        _context = new Context(Path.Combine(_root, "app"));
        Android.App.Application.Context = _context;
        // Relative names that are not resources or assets then resolve under work. The tests for
        // local.png and Resources/Raw/raw.png depend on this.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(_root, "work")).FullName);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(_currentDirectory);
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// For example, Png("image.png") gives the 8 signature bytes and then the 9 bytes of the name,
    /// 17 in all. Decode takes this as PNG and keeps every byte, so two files never compare equal.
    /// </summary>
    static byte[] Png(string name) => [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, .. System.Text.Encoding.UTF8.GetBytes(name)];

    string Write(string name, byte[]? data = null)
    {
        var path = Path.Combine(_root, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, data ?? Png(name));
        return path;
    }

    async Task<byte[]?> GetDrawableAsync(FileImageSource source) =>
        (await _service.GetDrawableAsync(source, _context))?.Value.Data;

    [Fact]
    public async Task GetDrawableAsync_LoadsFromTheFileTheAppsFoldersTheEmbeddedResourcesAndTheAssets()
    {
        var file = Write("image.png");
        Assert.Equal(Png("image.png"), await GetDrawableAsync(new FileImageSource { File = file }));

        var underAssets = Write("work/assets/local.png");
        var source = new FileImageSource { File = "local.png" };
        Assert.Equal(Png("work/assets/local.png"), await GetDrawableAsync(source));
        // The test expects the service to write the path it found back onto the source.
        Assert.Equal(underAssets, source.File);

        // Passes only when some loaded assembly embeds a resource whose name ends in .embedded.png
        // and which holds Png("embedded").
        Assert.Equal(Png("embedded"), await GetDrawableAsync(new FileImageSource { File = "embedded.png" }));
        Assert.Equal(Png("app/assets/asset.png"), await GetDrawableAsync(new FileImageSource { File = "asset.png" }));
    }

    [Fact]
    public async Task GetDrawableAsync_GivesNullForANameFoundNowhere()
    {
        Assert.Null(await _service.GetDrawableAsync(new FileImageSource { File = "missing.png" }, _context));
    }

    [Fact]
    public async Task LoadDrawableAsync_ShowsAStreamADrawableResourceAFileUnderResourcesRawAndAnAsset()
    {
        var view = new ImageView(_context);
        var stream = new StreamImageSource { Stream = _ => Task.FromResult<Stream>(new MemoryStream(Png("stream"))) };
        Assert.NotNull(await _service.LoadDrawableAsync(stream, view));
        Assert.Equal(Png("stream"), view.Drawable!.Data);

        Assert.NotNull(await _service.LoadDrawableAsync(new FileImageSource { File = "icon.png" }, view));
        // icon is the only file under res/drawable, so the Context stub gives it the first id,
        // 0x7f020000.
        Assert.Equal(0x7f020000, view.ResourceId);

        Write("work/Resources/Raw/raw.png");
        Assert.NotNull(await _service.LoadDrawableAsync(new FileImageSource { File = "raw.png" }, view));
        Assert.Equal(Png("work/Resources/Raw/raw.png"), view.Drawable!.Data);

        Assert.NotNull(await _service.LoadDrawableAsync(new FileImageSource { File = "asset.png" }, view));
        Assert.Equal(Png("app/assets/asset.png"), view.Drawable!.Data);
        // Opening the file with FileShare.None throws while any other stream still holds it open,
        // so this line checks that the asset stream was closed.
        File.Open(Path.Combine(_root, "app/assets/asset.png"), FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
    }

    [Fact]
    public async Task LoadDrawableAsync_GivesNullForAnEmptySourceAndForDataThatDoesNotDecode()
    {
        var view = new ImageView(_context);
        // A FileImageSource with no File keeps the empty string, so IsEmpty is true.
        Assert.Null(await _service.LoadDrawableAsync(new FileImageSource(), view));

        var file = Write("bad.png", "not an image"u8.ToArray());
        Assert.Null(await _service.LoadDrawableAsync(new FileImageSource { File = file }, view));
        // The view was fresh, and a failed decode does not set a drawable, so it still shows none.
        Assert.Null(view.Drawable);
    }
}
