/*
 * Converts enum values to and from the friendly strings given by EnumFriendlyValueAttribute on
 * their fields, falling back to the standard enum conversion for anything not mapped. The
 * constructor builds the value-to-string map once; ConvertTo reads it forward and ConvertFrom
 * searches it backward.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    public class EnumFriendlyValueConverter : EnumConverter
    {
        //---------------------------------------------------------------------
        private readonly IDictionary<object, string> _descriptionMap;
        //---------------------------------------------------------------------
        public EnumFriendlyValueConverter(Type enumType) : base(enumType)
        {
            _descriptionMap = new Dictionary<object, string>();
            foreach (var fieldInfo in EnumType.GetFields())
            {
                foreach (EnumFriendlyValueAttribute attribute in fieldInfo.GetCustomAttributes(typeof(EnumFriendlyValueAttribute), false))
                {
                    // Only the first attribute on a field is used; two fields sharing one value,
                    // both marked, make Add throw.
                    _descriptionMap.Add(fieldInfo.GetValue(null), attribute.FriendlyValue);
                    break;
                }
            }
        }
        //---------------------------------------------------------------------
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value, Type destinationType)
        {
            string friendlyValue;
            if (value != null && EnumType.Equals(value.GetType()) 
                && destinationType == typeof(string) 
                && _descriptionMap.TryGetValue(value, out friendlyValue))
            {
                return friendlyValue;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
        //---------------------------------------------------------------------
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,
            object value)
        {
            // A string is matched exactly and case-sensitively against the friendly values; an
            // unmatched string, including a plain field name, is passed to the base parser.
            if (value is string)
            {
                foreach (var fieldInfo in _descriptionMap)
                {
                    if (object.Equals(fieldInfo.Value, value))
                    {
                        return fieldInfo.Key;
                    }
                }

                return base.ConvertFrom(context, culture, value);
            }

            return base.ConvertFrom(context, culture, value);
        }
        //---------------------------------------------------------------------
    }

    public class EnumFriendlyValueConverter<TEnum> : EnumFriendlyValueConverter
    {
        /// <summary>
        /// The parameterless form lets the enum type be fixed by the type argument.
        /// </summary>
        public EnumFriendlyValueConverter() : base(typeof(TEnum))
        {

        }
    }
}
