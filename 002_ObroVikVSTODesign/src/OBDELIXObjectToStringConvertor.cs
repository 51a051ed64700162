/*
 * Displays a property's current value as text and accepts typed text back unchanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
	public class OBDELIXObjectToStringConvertor : TypeConverter
	{
        public OBDELIXObjectToStringConvertor()
        {
        }

        public override bool CanConvertTo(ITypeDescriptorContext context,  Type sourceType)
        {
            return true;
        }
        
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value,  Type destinationType)
        {
            // The value argument is ignored: the text comes from reading
            // context.PropertyDescriptor on context.Instance, so both must be set. The property
            // must hold a string or null, because the result is cast to string, and null shows as
            // an empty string.
            if (destinationType == typeof(string))
            {
                object obj = context.PropertyDescriptor.GetValue(context.Instance);
                if (obj ==null)
                    return string.Empty;
                else
                    return (string)obj;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Strings pass through unchanged, and other inputs go to the base converter.
            if (value is string)
            {
                return (string)value;
            }
            return base.ConvertFrom(context, culture, value);
	    }
	}
}
