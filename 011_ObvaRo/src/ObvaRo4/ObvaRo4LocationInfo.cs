using System;

namespace ObvaRo.ObvaRo4 {
    /// <summary>
    /// The obvaRo field is NonSerialized, so after deserialization it is null until code sets it
    /// again.
    /// </summary>
    [Serializable]
    public abstract class ObvaRo4LocationInfo : LocationInfo {
        [NonSerialized] protected IObvaRo4 obvaRo;

        protected ObvaRo4LocationInfo() {
        }

        /// <summary>
        /// The productDescriptor parameter is accepted but not stored or used here.
        /// </summary>
        protected ObvaRo4LocationInfo(ProductDescriptor productDescriptor) {
        }
    }
}
