/*
 * Shows any collection value as the fixed label "(Modules)" when a string is requested, and passes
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
    public class OBDELIXAddinAdditionalModuleCollectionConverter : CollectionConverter
    {
        public OBDELIXAddinAdditionalModuleCollectionConverter()
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ICollection)
                return "(Modules)";
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
