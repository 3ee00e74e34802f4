namespace ObvaRo.Util {
    /// <summary>
    /// Class representing the result of a deserialization operation
    /// </summary>
    /// <typeparam name="T">The type of the object being deserialized</typeparam>
    public class DeserializationResult<T> {
        /// <summary>
        /// False when the root element name does not match T, when a file path does not exist, or
        /// when a download fails.
        /// </summary>
        public bool Successful { get; set; }
        public T Object { get; set; }
        /// <summary>
        /// Name of the first XML element read, or null when the input holds no element.
        /// </summary>
        public string EncounteredType { get; set;}
    }
}
