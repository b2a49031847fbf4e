using System.Collections.Generic;

namespace evlabex._Logic
{
    /// <summary>
    /// In-memory cache for the app's lifetime, e.g. concepts per center. Nothing expires.
    /// </summary>
    public class CacheManager
    {
        private Dictionary<string, object> _cache = new Dictionary<string, object>();

        #region public interface

        /// <summary>
        /// Null on a miss, or when the stored value is not a T.
        /// </summary>
        public T Get<T>(string key) where T : class
        {
            if (_cache.TryGetValue(key, out object value))
            {
                return value as T;
            }

            return null;
        }

        public void Set<T>(string key, T value)
        {
            _cache[key] = value;
        }

        #endregion
    } //CacheManager

} // namespace evlabex._Logic
