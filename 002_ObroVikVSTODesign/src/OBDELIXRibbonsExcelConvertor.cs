/*
 * Maps one bit of an OBDELIXRibbons property to a property-grid string and back. ConvertTo reads
 * the current value through the context's property descriptor and tests only FromExcelWorkbook.
 * ConvertFrom splits the text on ';' and sets that bit when a trimmed piece matches its token.
 * Other bits of the property are neither shown here nor carried in the parsed result.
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
	/// Shows and parses the Excel workbook flag of a OBDELIXRibbons value as "ExcelWorkbook" or
	/// "(None)".
	/// </summary>
	[ComVisible(false)]
    public class OBDELIXRibbonsExcelConvertor : TypeConverter
    {

        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Needs a context that has a property descriptor and an instance; the value
                // argument is not read. The boxed enum is unboxed as int for masking.
                int nItems = (int)context.PropertyDescriptor.GetValue(context.Instance);
                string strReturn =
                        ((nItems & (int)OBDELIXRibbons.FromExcelWorkbook) == (int)OBDELIXRibbons.FromExcelWorkbook ? "ExcelWorkbook;" : "");

                // The single possible name always ends in ';'. A set bit therefore shows as
                // "ExcelWorkbook" after the cut, and a clear bit shows as "(None)".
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
                        // Example: "Other; ExcelWorkbook" sets the bit from its trimmed second
                        // piece. An empty string splits into one empty piece, matches nothing and
                        // gives 0.
                        if (Globals.CompareADXStrings(ribs[i].Trim(), "EXCELWORKBOOK"))
                            result |= OBDELIXRibbons.FromExcelWorkbook;

                    }
                }

                return result;
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
