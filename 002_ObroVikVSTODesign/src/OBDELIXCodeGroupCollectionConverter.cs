/*
 * Shows any collection value as the fixed text "(Code Groups)" in a property grid instead of
 * listing its items. Non-collection values and non-string targets are passed to
 * CollectionConverter.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
    public class OBDELIXCodeGroupCollectionConverter : CollectionConverter
    {
        public OBDELIXCodeGroupCollectionConverter() { }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is System.Collections.ICollection)
            {
                return "(Code Groups)";
            }
            else
                return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
