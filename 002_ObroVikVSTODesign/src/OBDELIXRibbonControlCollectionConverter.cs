/*
 * Shows any collection value as the fixed label "(Controls)" when a string is requested, and
 * passes every other value or destination type to CollectionConverter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
    public class OBDELIXRibbonControlCollectionConverter : CollectionConverter
    {
        public OBDELIXRibbonControlCollectionConverter()
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ICollection)
                return "(Controls)";
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
