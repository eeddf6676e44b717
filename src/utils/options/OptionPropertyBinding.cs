/*
 * Binds one reflected property to a settings object, reading its value at construction and writing
 * new values back through SetValue.
 */
using System;
using System.Reflection;

namespace ElraNo.net.obteren.arrow.utils.options
{
    public class OptionPropertyBinding
    {
        private Object optionsObject;

        public OptionPropertyBinding(PropertyInfo property, Object optionsObject)
        {
            // Value holds what the property returned at this point; SetValue writes to the object
            // but does not update Value.
            Value = property.GetValue(optionsObject, null);
            Property = property;
            this.optionsObject = optionsObject;
        }

        private string name = "";
        public string Name {
            get {
                // A null or empty name, which is the case when the attribute gives no Name, falls
                // back to the property's own name.
                if (string.IsNullOrEmpty(name))
                    return Property.Name;
                return name;
            }
            set {
                name = value;
            }
        }
        public string Category { get; set; }
        public Object Value { get; set; }
        public PropertyInfo Property { get; set; }
        public string Description { get; set; }

        public void SetValue(object value)
        {
            Property.SetValue(optionsObject, value);
        }
    }
}
