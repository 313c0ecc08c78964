/*
 * Turns the platform image loader's OnComplete callback into a task: the base class picks
 * OnSuccess or OnFailure from the boxed flag and completes Result, and each subclass shapes the
 * success result.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using Java.Lang;
using Microsoft.Maui;

namespace MauiLib.ImageSourceServices;

internal abstract class ImageLoaderCallbackBase<T> : Java.Lang.Object, IImageLoaderCallback where T : IImageSourceServiceResult
{
    readonly TaskCompletionSource<T?> _tcsResult = new ();
    public Task<T?> Result => _tcsResult.Task;

    public void OnComplete(Java.Lang.Boolean? success, Drawable? drawable, IRunnable? dispose)
    {
        try
        {
            Action? disposeAction = dispose == null ? null : dispose.Run;
            // A null flag counts as failure; OnFailure returns default unless overridden, so
            // Result then yields null.
            var result = success?.BooleanValue() == true ?
                OnSuccess(drawable!, disposeAction) :
                OnFailure(drawable!, disposeAction);
            _tcsResult.SetResult(result);
        }
        catch (System.Exception ex)
        {
            // Exceptions from OnSuccess or OnFailure fault Result rather than escaping into the
            // loader.
            _tcsResult.SetException(ex);
        }
    }

    protected abstract T? OnSuccess(Drawable drawable, Action? dispose);
    protected virtual T? OnFailure(Drawable errorDrawable, Action? dispose) => default;
}

internal class ImageLoaderCallback : ImageLoaderCallbackBase<IImageSourceServiceResult>
{
    protected override IImageSourceServiceResult OnSuccess(Drawable drawable, Action? dispose) =>
        new ImageSourceServiceLoadResult(dispose);
}

internal class ImageLoaderResultCallback : ImageLoaderCallbackBase<IImageSourceServiceResult<Drawable>>
{
    /// <summary>
    /// A null drawable yields a null result even when the loader reports success.
    /// </summary>
    protected override IImageSourceServiceResult<Drawable>? OnSuccess(Drawable drawable, Action? dispose) =>
        drawable == null ? null : new ImageSourceServiceResult(drawable, dispose);
}
