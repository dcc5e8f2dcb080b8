// Stand-in for Android.OS.Bundle: named values handed between components (intent extras).
using System.Collections.Generic;

namespace Android.OS
{
    public sealed partial class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => values.Keys;

        public void PutBoolean(string key, bool value) => values[key] = value;

        public bool GetBoolean(string key) => values.TryGetValue(key, out var value) && value is bool b && b;

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;
    }
}
