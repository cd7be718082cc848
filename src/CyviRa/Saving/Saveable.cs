/*
 * Holds one saved value under its key. The untyped base lets the SaveManager keep values of any
 * type in one dictionary and write each one out as JSON on Save.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CyviRa.Saving
{
    /// <summary>
    /// A live value kept by the SaveManager under its key.
    /// </summary>
    public abstract class Saveable
    {
        public string Key { get; }

        protected Saveable(string key)
        {
            Key = key;
        }

        internal abstract JsonNode ToJson();
    }

    public class Saveable<T> : Saveable
    {
        public T Value { get; set; }

        public Saveable(string key, T value) : base(key)
        {
            Value = value;
        }

        /// <summary>
        /// Serializes whatever Value holds when Save runs, so setting Value changes the file only
        /// at the next Save.
        /// </summary>
        internal override JsonNode ToJson() => JsonSerializer.SerializeToNode(Value);
    }
}
