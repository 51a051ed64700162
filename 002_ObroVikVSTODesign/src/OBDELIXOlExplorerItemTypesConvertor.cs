/*
 * Converts OBDELIXOlExplorerItemTypes flag values to and from semicolon-separated names for the
 * property grid. ConvertTo reads the flags from the edited property rather than from its value
 * argument and lists each set flag by name. ConvertFrom splits such text into tokens and ORs
 * together the flags they name. Text the parser does not recognize contributes nothing, so
 * "Unknown" reads back as no flags.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
	public class OBDELIXOlExplorerItemTypesConvertor: TypeConverter
	{
        public OBDELIXOlExplorerItemTypesConvertor()
        {
        }

        public override bool CanConvertTo(ITypeDescriptorContext context,  Type sourceType)
        {
            return true;
        }
        
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value,  Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Requires a context whose PropertyDescriptor and Instance identify the edited
                // property. Names are appended in a fixed order (Mail, Appointment, Contact, Task,
                // Journal, Note, Post, DistributionList), each followed by ';', and a flag counts
                // only when all of its bits are set.
                OBDELIXOlExplorerItemTypes ri = (OBDELIXOlExplorerItemTypes)context.PropertyDescriptor.GetValue(context.Instance);
                string newVal = ((ri & OBDELIXOlExplorerItemTypes.Mail) == OBDELIXOlExplorerItemTypes.Mail ? "Mail;" : "") +
                    ((ri & OBDELIXOlExplorerItemTypes.Appointment) ==
                    OBDELIXOlExplorerItemTypes.Appointment ? "Appointment;" : "");
                        newVal += ((ri & OBDELIXOlExplorerItemTypes.Contact) == OBDELIXOlExplorerItemTypes.Contact ? "Contact;" : "");
                        newVal += ((ri & OBDELIXOlExplorerItemTypes.Task) == OBDELIXOlExplorerItemTypes.Task ? "Task;" : "");
                        newVal += ((ri & OBDELIXOlExplorerItemTypes.Journal) == OBDELIXOlExplorerItemTypes.Journal ?"Journal;" : "");
                        newVal += ((ri & OBDELIXOlExplorerItemTypes.Note) == OBDELIXOlExplorerItemTypes.Note ? "Note;" : "");
                        newVal += ((ri & OBDELIXOlExplorerItemTypes.Post) == OBDELIXOlExplorerItemTypes.Post ? "Post;" : "");
                        newVal += ((ri & OBDELIXOlExplorerItemTypes.DistributionList) == OBDELIXOlExplorerItemTypes.DistributionList ? "DistributionList;" : "");
  				// Drop the final separator: Mail|Task first builds "Mail;Task;" and then becomes
  				// "Mail;Task". When no flag is set the result is "Unknown".
  				if (newVal.Length >0)
				{
					if (newVal[newVal.Length - 1] == ';')
						newVal = newVal.Remove(newVal.Length - 1, 1);
				}
				else
					newVal= "Unknown";
                return newVal;
            }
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
                // Starts from zero, so unmatched or empty text yields a value with no flags set.
                OBDELIXOlExplorerItemTypes retVal = (OBDELIXOlExplorerItemTypes)0;
                string s = (string)value;
                // Split always returns at least one element, so "" becomes a single empty token
                // that matches no name.
                string[] items = s.Split(';');
                if (items.Length > 0)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        // Each token is trimmed before comparison, so "Mail; Task" gives the same
                        // tokens as "Mail;Task". A token matching no name is skipped, and
                        // repeating a name adds nothing because the flags are ORed.
                        if (Globals.CompareADXStrings(items[i].Trim(), "MAIL"))
                            retVal |= OBDELIXOlExplorerItemTypes.Mail;
                        else
                            if (Globals.CompareADXStrings(items[i].Trim(), "APPOINTMENT"))
                            retVal |= OBDELIXOlExplorerItemTypes.Appointment;
                        else
                            if (Globals.CompareADXStrings(items[i].Trim(), "CONTACT"))
                            retVal |= OBDELIXOlExplorerItemTypes.Contact;
                        else
                            if (Globals.CompareADXStrings(items[i].Trim(), "TASK"))
                            retVal |= OBDELIXOlExplorerItemTypes.Task;
                        else
                            if (Globals.CompareADXStrings(items[i].Trim(), "JOURNAL"))
                            retVal |= OBDELIXOlExplorerItemTypes.Journal;
                        else
                            if (Globals.CompareADXStrings(items[i].Trim(), "NOTE"))
                            retVal |= OBDELIXOlExplorerItemTypes.Note;
                        else
                            if (Globals.CompareADXStrings(items[i].Trim(), "POST"))
                            retVal |= OBDELIXOlExplorerItemTypes.Post;
                        else
                            if (Globals.CompareADXStrings(items[i].Trim(), "DISTRIBUTIONLIST"))
                            retVal |= OBDELIXOlExplorerItemTypes.DistributionList;
                    }
                }
                return retVal;
            }
            return base.ConvertFrom(context, culture, value);
        }
	}
}
