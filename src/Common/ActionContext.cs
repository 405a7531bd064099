using System.Collections.Generic;

namespace VALRELIO.Workflow.Common.Actions
{
    /// <summary>
    /// The named values that an action and its caller exchange.
    /// </summary>
    public class ActionContext
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Gives the value stored under name. A missing name gives the default of T when
        /// defaultIfMissing is set, and throws KeyNotFoundException otherwise.
        /// </summary>
        public T TryGetT<T>(string name, bool defaultIfMissing)
        {
            object value;
            if (this._values.TryGetValue(name, out value)) return (T)value;
            if (!defaultIfMissing) throw new KeyNotFoundException(name);
            return default(T);
        }

        public void Set(string name, object value)
        {
            this._values[name] = value;
        }
    }
}
