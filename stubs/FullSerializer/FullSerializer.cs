// Stand-in for the FullSerializer library, over Newtonsoft.Json: public fields and properties,
// enums by name.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
    public class fsData
    {
        internal fsData(JToken token) { Token = token; }
        internal JToken Token { get; }
    }

    public struct fsResult
    {
        private readonly Exception _error;
        internal fsResult(Exception error) { _error = error; }
        public bool Succeeded => _error == null;

        /// <summary>
        /// Throws only on an error; a FullSerializer result can also carry warnings, and this call
        /// throws on those too.
        /// </summary>
        public void AssertSuccessWithoutWarnings()
        {
            if (_error != null) throw new Exception("fsResult failed: " + _error.Message, _error);
        }
    }

    public class fsSerializer
    {
        private static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() }
        });

        public fsResult TrySerialize(object instance, out fsData data)
        {
            data = null;
            try { data = new fsData(instance == null ? JValue.CreateNull() : JToken.FromObject(instance, Json)); }
            catch (Exception e) { return new fsResult(e); }
            return new fsResult(null);
        }

        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            try { instance = data.Token.ToObject<T>(Json); }
            catch (Exception e) { return new fsResult(e); }
            return new fsResult(null);
        }
    }

    public static class fsJsonParser
    {
        public static fsData Parse(string input) => new(JToken.Parse(input));
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data) => data.Token.ToString(Formatting.None);
    }
}
