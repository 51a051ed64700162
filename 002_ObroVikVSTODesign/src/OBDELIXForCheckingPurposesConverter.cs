/*
 * Two string pass-through converters for designer properties. The first reports every conversion
 * as possible and remembers the last string it was given. The derived one refuses conversion from
 * any type but otherwise behaves the same.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
	public class OBDELIXForCheckingPurposesConverter : TypeConverter
	{
        public OBDELIXForCheckingPurposesConverter()
        {
        }

        /// <summary>
        /// Set by each string passed to ConvertFrom and by the NewValue setter, and starts empty.
        /// </summary>
        private string newValue = string.Empty;
        public override bool CanConvertTo(ITypeDescriptorContext context,  Type sourceType)
        {
            return true;
        }
        
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value,  Type destinationType)
        {
            // Strings come back unchanged, and other values or target types go to the base
            // TypeConverter.
            if (destinationType == typeof(string) && value is string)
                return (string)value;
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                this.newValue = (string)value;
                return newValue;
            }
	        return base.ConvertFrom(context, culture, value);
	    }

	    public string NewValue
	    {
	        get
	        {
	            return this.newValue;
	        }
	        set
	        {
	            this.newValue = value;
	        }
	    }
	}

    [ComVisible(false)]
    public class OBDELIXForCheckingPurposesConverter2 : OBDELIXForCheckingPurposesConverter
    {
        public OBDELIXForCheckingPurposesConverter2()
        {
        }

        /// <summary>
        /// Overriding only this check makes the converter decline text input, while the inherited
        /// ConvertFrom still accepts a string if it is called directly.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return false;
        }
    }
}
