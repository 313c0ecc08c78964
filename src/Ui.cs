using System;
using System.IO;
using System.Linq;

namespace MauiLib;

/// <summary>
/// Finds the app's own files among its embedded resources and its Android assets.
/// </summary>
internal static class Ui
{
    /// <summary>
    /// The stream of the app's embedded resource for the file, or null when no loaded assembly embeds it.
    /// </summary>
    public static Stream? GetEmbedded(string file)
    {
        // The build names a resource by its path, with the separators turned into dots, behind the
        // assembly's root namespace.
        var name = "." + file.Replace('/', '.').Replace('\\', '.');
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
        {
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(name, StringComparison.Ordinal));
            if (resource != null)
            {
                return assembly.GetManifestResourceStream(resource);
            }
        }
        return null;
    }

    /// <summary>
    /// The app's Android asset of that name, or null when the app has no such asset.
    /// </summary>
    public static Stream? GetAsset(string file)
    {
        try
        {
            return Android.App.Application.Context.Assets.Open(file);
        }
        catch (Java.IO.FileNotFoundException)
        {
            return null;
        }
    }
}
