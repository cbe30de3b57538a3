/*
 * Per-scope key/value bag that WebModule registers once per lifetime scope, so everything resolved
 * in one scope shares it. Reads of a missing key return null instead of throwing.
 */
using System.Collections;

namespace Oblatix.CyveTor.Server.Web;

    public class RequestSate : IRequestSate
    {
        private readonly IDictionary<string, object> _state = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                // TryGetValue leaves result null when the key is absent, so a missing key and a
                // stored null look the same to callers.
                _state.TryGetValue(key, out var result);
                return result;
            }
            // Setting an existing key overwrites its value instead of throwing.
            set { _state[key] = value; }
        }

        public bool ContainsKey(string key)
        {
            return _state.ContainsKey(key);
        }

        /// <summary>
        /// Removing a key that is not present does nothing.
        /// </summary>
        public void Remove(string key)
        {
            _state.Remove(key);
        }

        public IEnumerable<string> Keys => _state.Keys;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _state.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
