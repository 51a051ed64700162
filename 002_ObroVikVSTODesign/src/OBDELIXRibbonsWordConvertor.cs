/*
 * Gives a property grid a text form of the Word document bit of an OBDELIXRibbons property.
 * ConvertTo reads the current value through the context's property descriptor, not from its value
 * argument, and names the bit if it is set. ConvertFrom rebuilds a value from ';'-separated text
 * that holds only this bit, set when any trimmed piece matches its token.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// Shows and parses the Word document flag of a OBDELIXRibbons value as "WordDocument" or
	/// "(None)".
	/// </summary>
	[ComVisible(false)]
    public class OBDELIXRibbonsWordConvertor : TypeConverter
    {

        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Requires both context.PropertyDescriptor and context.Instance. The boxed enum is
                // unboxed as int so it can be masked.
                int nItems = (int)context.PropertyDescriptor.GetValue(context.Instance);
                string strReturn =
                        ((nItems & (int)OBDELIXRibbons.FromWordDocument) == (int)OBDELIXRibbons.FromWordDocument ? "WordDocument;" : "");

                // The one possible name carries a trailing ';' that is removed, so the grid shows
                // "WordDocument", or "(None)" when the bit is clear.
                if (strReturn.Length > 0)
                {
                    if (strReturn[strReturn.Length - 1] == ';')
                        strReturn = strReturn.Remove(strReturn.Length - 1, 1);
                }
                else
                    strReturn = "(None)";
                return strReturn;
            }
            else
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
                OBDELIXRibbons result = 0;
                string ribbons = (string)value;

                string[] ribs = ribbons.Split(new Char[] { ';' });
                if (ribs.Length > 0)
                {
                    for (int i = 0; i < ribs.Length; i++)
                    {
                        // Unknown pieces are ignored, and repeats set the same bit. Example:
                        // "WordDocument;WordDocument" and "WordDocument" both give
                        // FromWordDocument, while an empty string splits into one empty piece and
                        // gives 0.
                        if (Globals.CompareADXStrings(ribs[i].Trim(), "WORDDOCUMENT"))
                            result |= OBDELIXRibbons.FromWordDocument;
                    }
                }

                return result;
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
