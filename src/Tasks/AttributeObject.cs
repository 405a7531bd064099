using System;
using System.Collections.Generic;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// A row of a workflow table as attributes keyed by column name, with the attributes set
    /// since the last Reset and the values they had before.
    /// </summary>
    public class AttributeObject
    {
        private Dictionary<string, object> _attributes = new Dictionary<string, object>();
        private Dictionary<string, object> _changedAttributes = new Dictionary<string, object>();
        private Dictionary<string, object> _oldAttributes = new Dictionary<string, object>();
        private bool _isNew;

        /// <summary>
        /// isNew is true for an object that is not yet in the database; it is inserted, not
        /// updated, when saved.
        /// </summary>
        public AttributeObject(bool isNew)
        {
            this._isNew = isNew;
        }

        public Dictionary<string, object> Attributes
        {
            get
            {
                return this._attributes;
            }
        }

        public Dictionary<string, object> ChangedAttributes
        {
            get
            {
                return this._changedAttributes;
            }
        }

        public bool IsNew
        {
            get
            {
                return this._isNew;
            }
        }

        public virtual bool Changed
        {
            get
            {
                return this._isNew || this._changedAttributes.Count > 0;
            }
        }

        public object GetAttributeObject(string name)
        {
            object value;
            this._attributes.TryGetValue(name, out value);
            return value;
        }

        public string GetStringAttribute(string name)
        {
            object value = GetAttributeObject(name);
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Gives the value the attribute had before its first change since the last Reset, or
        /// defaultValue when it has not changed.
        /// </summary>
        public string GetOldStringAttribute(string name, string defaultValue)
        {
            object value;
            if (!this._oldAttributes.TryGetValue(name, out value)) return defaultValue;
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Sets an attribute and records it as changed. Values of fields other than TIME ones are
        /// kept as strings, as they are written to character columns.
        /// </summary>
        public void SetAttribute(string name, object value)
        {
            if (value != null && name.IndexOf("TIME") < 0) value = Convert.ToString(value);
            if (!this._oldAttributes.ContainsKey(name)) this._oldAttributes.Add(name, GetAttributeObject(name));
            this._attributes[name] = value;
            this._changedAttributes[name] = value;
        }

        /// <summary>
        /// Takes the current values as the saved state: nothing is changed and the object is no
        /// longer new.
        /// </summary>
        public void Reset()
        {
            this._changedAttributes.Clear();
            this._oldAttributes.Clear();
            this._isNew = false;
        }
    }
}
