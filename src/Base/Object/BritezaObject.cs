using System;
using System.Collections.Generic;

namespace Briteza.Base.Object
{
    /// <summary>
    /// A property bag: every value is a string and property names are compared ignoring case.
    /// </summary>
    public class BritezaObject
    {
        // The getter hands Json.NET the existing dictionary to fill, so the comparer survives
        // deserialisation.
        public Dictionary<String, String> properties { get; } = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        public long id { get; set; }
        public String type { get; set; }

        public BritezaObject()
        {
        }

        public BritezaObject(BritezaObject _obj)
        {
            this.id = _obj.id;
            this.type = _obj.type;
            foreach (KeyValuePair<String, String> kvp in _obj.properties)
            {
                this.properties[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// True when the property is set, even to an empty value.
        /// </summary>
        public Boolean IsPropDefine(String _strPropName)
        {
            return this.properties.ContainsKey(_strPropName);
        }

        /// <summary>
        /// The value, or "" when the property is not defined.
        /// </summary>
        public String GetPropVal(String _strPropName)
        {
            String strVal;
            return this.properties.TryGetValue(_strPropName, out strVal) && strVal != null ? strVal : "";
        }

        public void SetPropVal(String _strPropName, String _strVal)
        {
            this.properties[_strPropName] = _strVal;
        }
    }

    /// <summary>
    /// The relation of a graph node to its parent, with properties such as "AssemblyQuantity".
    /// </summary>
    public class BritezaLink : BritezaObject
    {
        public long lId { get; set; }
        public String lType { get; set; }
    }
}
