/*
 * Reports that conversion to any type is possible and from any type is not, and leaves the
 * conversions themselves to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
	public class OBDELIXNewGuidConvertor : TypeConverter
	{
        public override bool CanConvertTo(ITypeDescriptorContext context,  Type sourceType)
        {
            return true;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return false;
        }
    }
}
