/*
 * Converts an OBDELIXLoadBehavior flags property to and from a ';'-separated list of its four flag
 * names for a property grid. ConvertTo reads the current value through the context's property
 * descriptor and ignores its value argument. ConvertFrom splits the text, trims each piece and ORs
 * in the flag whose token the piece matches.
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
    public class OBDELIXLoadBehaviorConvertor : TypeConverter
    {

        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Requires a non-null context that carries a property descriptor and an instance.
                // The enum is unboxed as int so it can be masked.
                int nItems = (int)context.PropertyDescriptor.GetValue(context.Instance);
                // Each test needs every bit of its flag to be set. Names are appended in this
                // fixed order, each followed by ';'. For example, _Connected plus _LoadOnDemand
                // gives "Connected;LoadOnDemand;" before the last ';' is cut.
                string strReturn =
                        ((nItems & (int)OBDELIXLoadBehavior._Connected) == (int)OBDELIXLoadBehavior._Connected ? "Connected;" : "") +
                        ((nItems & (int)OBDELIXLoadBehavior._LoadAtStartup) == (int)OBDELIXLoadBehavior._LoadAtStartup ? "LoadAtStartup;" : "") +
                        ((nItems & (int)OBDELIXLoadBehavior._LoadOnDemand) == (int)OBDELIXLoadBehavior._LoadOnDemand ? "LoadOnDemand;" : "") +
                        ((nItems & (int)OBDELIXLoadBehavior._ConnectFirstTime) == (int)OBDELIXLoadBehavior._ConnectFirstTime ? "ConnectFirstTime;" : "");

                // With no flag set the grid shows "Disconnected". That text is none of the
                // ConvertFrom tokens, so it adds no flag when parsed.
                if (strReturn.Length > 0)
                {
                    if (strReturn[strReturn.Length - 1] == ';')
                        strReturn = strReturn.Remove(strReturn.Length - 1, 1);
                }
                else
                    strReturn = "Disconnected";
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
                OBDELIXLoadBehavior result = 0;
                string lb = (string)value;

                string[] behaviors = lb.Split(new Char[] { ';' });
                if (behaviors.Length > 0)
                {
                    for (int i = 0; i < behaviors.Length; i++)
                    {
                        // The else-if chain lets a trimmed piece set at most one flag. Unknown or
                        // empty pieces are skipped, and a repeated name ORs the same bit again.
                        // Example: "Connected; LoadAtStartup" sets _Connected and _LoadAtStartup.
                        if (Globals.CompareADXStrings(behaviors[i].Trim(), "CONNECTED"))
                            result |= OBDELIXLoadBehavior._Connected;
                        else if (Globals.CompareADXStrings(behaviors[i].Trim(), "LOADATSTARTUP"))
                            result |= OBDELIXLoadBehavior._LoadAtStartup;
                        else if (Globals.CompareADXStrings(behaviors[i].Trim(), "LOADONDEMAND"))
                            result |= OBDELIXLoadBehavior._LoadOnDemand;
                        else if (Globals.CompareADXStrings(behaviors[i].Trim(), "CONNECTFIRSTTIME"))
                            result |= OBDELIXLoadBehavior._ConnectFirstTime;
                    }
                }

                return result;
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
