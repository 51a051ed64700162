/*
 * Shows any collection value as the fixed label "(Items)" when a string is requested, and passes
 * every other value or destination type to CollectionConverter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
    public class OBDELIXRibbonItemCollectionConverter : CollectionConverter
    {
        public OBDELIXRibbonItemCollectionConverter()
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ICollection)
                return "(Items)";
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
