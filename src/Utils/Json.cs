/*
 * Wraps FullSerializer with one shared serializer. Load reads a file from the plugin data folder,
 * Parse reads JSON text, and Dump writes compact JSON. Every path throws on failure or warnings
 * instead of returning partial data.
 */
using System.IO;
using FullSerializer;

namespace TeslRebornPlugin.Utils;

public static class Json
{
    private static readonly fsSerializer _serializer = new();

    public static T Load<T>(string filename)
    {
        var filePath = Path.Combine(Plugin.GetDataPath(), filename);

        if (!File.Exists(filePath))
        {
            // A missing file throws rather than yielding default(T).
            throw new FileNotFoundException($"File {filePath} does not exist.");
        }

        using var sr = new StreamReader(filePath);
        var data = fsJsonParser.Parse(sr.ReadToEnd());
        
        T result = default;

        // Throws on any deserialization warning as well as on failure; the reader is still closed
        // when this throws.
        _serializer.TryDeserialize(data, ref result).AssertSuccessWithoutWarnings();

        return result;
    }

    public static string Dump(object obj)
    {
        // Serialization is held to the same strictness as deserialization: any warning throws.
        _serializer.TrySerialize(obj, out var data).AssertSuccessWithoutWarnings();

        // The output has no whitespace or indentation.
        return fsJsonPrinter.CompressedJson(data); 
    }

    /// <summary>
    /// Behaves like Load but takes JSON text directly, without touching the file system.
    /// </summary>
    public static T Parse<T>(string input)
    {
        var data = fsJsonParser.Parse(input);
        
        T result = default;

        _serializer.TryDeserialize(data, ref result).AssertSuccessWithoutWarnings();
        
        return result;
    }
}
