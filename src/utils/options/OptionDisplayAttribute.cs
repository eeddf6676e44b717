/*
 * Marks settings properties with display metadata and reads it back by reflection.
 * GetPropertyAttributes walks a settings object's public properties and builds an
 * OptionPropertyBinding for each marked one, carrying the attribute's Category, Name and
 * Description together with the property's current value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace ElraNo.net.obteren.arrow.utils.options
{
    public class OptionDisplayAttribute : Attribute
    {
        public String Category { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }

        public static List<OptionPropertyBinding> GetPropertyAttributes(Object optionsObject)
        {
            List<OptionPropertyBinding> propertyAttributes = new List<OptionPropertyBinding>();
            Type type = optionsObject.GetType();
            PropertyInfo[] props = type.GetProperties();
            
            foreach (PropertyInfo prop in props)
            {
                // Unmarked properties, such as LastOutputType on UIOptions, are skipped and never
                // appear in the list.
                object attr = GetAttributeFromProperty(prop);
                if (attr == null)
                {
                    continue;
                }
                
                OptionDisplayAttribute option = (OptionDisplayAttribute) attr;
                OptionPropertyBinding displayed = new OptionPropertyBinding(prop, optionsObject)
                {
                    Category = option.Category,
                    Description = option.Description,
                    Name = option.Name
                };
                propertyAttributes.Add(displayed);
            }
            return propertyAttributes;
        }

        private static object GetAttributeFromProperty(PropertyInfo prop)
        {
            object[] attributes = prop.GetCustomAttributes(false);

            // The match is on the exact type, so attributes derived from OptionDisplayAttribute
            // are not found; if several were present, only the first is used.
            return attributes.Where(row => row.GetType() == typeof(OptionDisplayAttribute)).FirstOrDefault();
        }
    }
}
