/*
 * Lets a property grid show and edit the PowerPoint presentation bit of an OBDELIXRibbons
 * property. ConvertTo ignores its value argument and tests that bit in the value read through the
 * context's property descriptor. ConvertFrom splits the text on ';', trims the pieces and sets the
 * bit when one of them matches the token. Other bits of the property are not read, shown or
 * returned here.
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
	/// Shows and parses the PowerPoint presentation flag of a OBDELIXRibbons value as
	/// "PowerPointPresentation" or "(None)".
	/// </summary>
	[ComVisible(false)]
    public class OBDELIXRibbonsPowerPointConvertor : TypeConverter
    {

        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Precondition: context must carry both a property descriptor and an instance. The
                // enum is unboxed as int so it can be masked.
                int nItems = (int)context.PropertyDescriptor.GetValue(context.Instance);
                string strReturn =
                        ((nItems & (int)OBDELIXRibbons.FromPowerPointPresentation) == (int)OBDELIXRibbons.FromPowerPointPresentation ? "PowerPointPresentation;" : "");

                // With the bit set the text is "PowerPointPresentation;" and the cut leaves
                // "PowerPointPresentation". With the bit clear the text is empty and becomes
                // "(None)".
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
                        // The token is the display name in upper case. Example: "
                        // PowerPointPresentation " matches after Trim, while a piece that is none
                        // of the tokens, such as "(None)", adds nothing and leaves the result at
                        // 0.
                        if (Globals.CompareADXStrings(ribs[i].Trim(), "POWERPOINTPRESENTATION"))
                            result |= OBDELIXRibbons.FromPowerPointPresentation;

                    }
                }

                return result;
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
