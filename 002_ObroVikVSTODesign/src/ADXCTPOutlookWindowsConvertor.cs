/*
 * Converts an ADXCTPOutlookWindow flags property to and from a ';'-separated text for a property
 * grid. ConvertTo reads the live value through the context's property descriptor instead of its
 * value argument and names each set flag. ConvertFrom rebuilds the flags by looking for each name
 * in the whole text.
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
	[ComVisible(false)]
    public class ADXCTPOutlookWindowsConvertor : TypeConverter
    {
        /// <summary>
        /// Every destination type is reported as supported. Only string is handled here, and the
        /// rest goes to the base converter.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                string strReturn = string.Empty;

                // Needs a context that has both a property descriptor and an instance. The enum
                // read from the instance is unboxed as int so each flag can be masked.
                int nItems = (int)context.PropertyDescriptor.GetValue(context.Instance);
                strReturn =
                        ((nItems & (int)ADXCTPOutlookWindow.FromExplorers) == (int)ADXCTPOutlookWindow.FromExplorers ? "Explorers;" : "") +
                        ((nItems & (int)ADXCTPOutlookWindow.FromInspectors) == (int)ADXCTPOutlookWindow.FromInspectors ? "Inspectors;" : "");
                // Example: with both flags set the text is "Explorers;Inspectors;", and cutting
                // the last ';' gives "Explorers;Inspectors". With neither flag set it becomes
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
                ADXCTPOutlookWindow result = 0;
                string commandBars = (string)value;

                // The text is not split. A non-negative result from Globals.IndexOfADXString for a
                // name sets that flag, so the names may appear in any order.
                if (Globals.IndexOfADXString(commandBars, "EXPLORERS") >= 0)
                    result |= ADXCTPOutlookWindow.FromExplorers;

                if (Globals.IndexOfADXString(commandBars, "INSPECTORS") >= 0)
                    result |= ADXCTPOutlookWindow.FromInspectors;

                return result;
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
