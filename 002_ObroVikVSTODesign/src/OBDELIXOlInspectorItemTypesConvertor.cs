/*
 * Converts OBDELIXOlInspectorItemTypes flag values to and from semicolon-separated names for the
 * property grid. ConvertTo takes the flags from the edited property through
 * context.PropertyDescriptor, ignores its value argument, and spells out each set flag.
 * ConvertFrom splits text on ';' and ORs together the flags whose names its tokens match. Both
 * directions use the same seventeen names, and unrecognized text, "Unknown" included, contributes
 * no flags.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
	public class OBDELIXOlInspectorItemTypesConvertor: TypeConverter
	{
        public OBDELIXOlInspectorItemTypesConvertor()
        {
        }

        /// <summary>
        /// Claims every target type is convertible, though only string is handled here and other
        /// types go to the base ConvertTo.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context,  Type sourceType)
        {
            return true;
        }
        
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value,  Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Needs a context whose PropertyDescriptor and Instance identify the edited
                // property, and the stored value is unboxed as OBDELIXOlInspectorItemTypes.
                OBDELIXOlInspectorItemTypes ri = (OBDELIXOlInspectorItemTypes)context.PropertyDescriptor.GetValue(context.Instance);
				// Seventeen checks append names in this fixed order, each with a trailing ';'. A
				// flag is listed only when every one of its bits is set in ri, so if a member
				// spans several bits, all of them must be present.
				string newVal = ((ri & OBDELIXOlInspectorItemTypes.Recipient) == OBDELIXOlInspectorItemTypes.Recipient ? "Recipient;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.Appointment) == OBDELIXOlInspectorItemTypes.Appointment ? "Appointment;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.MeetingRequest) == OBDELIXOlInspectorItemTypes.MeetingRequest ? "MeetingRequest;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.MeetingCancellation) == OBDELIXOlInspectorItemTypes.MeetingCancellation ? "MeetingCancellation;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.MeetingResponseNegative) == OBDELIXOlInspectorItemTypes.MeetingResponseNegative ? "MeetingResponseNegative;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.MeetingResponsePositive) == OBDELIXOlInspectorItemTypes.MeetingResponsePositive ? "MeetingResponsePositive;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.MeetingResponseTentative) == OBDELIXOlInspectorItemTypes.MeetingResponseTentative ? "MeetingResponseTentative;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.Contact) == OBDELIXOlInspectorItemTypes.Contact ? "Contact;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.Journal) == OBDELIXOlInspectorItemTypes.Journal ? "Journal;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.Mail) == OBDELIXOlInspectorItemTypes.Mail ? "Mail;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.Post) == OBDELIXOlInspectorItemTypes.Post ? "Post;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.Task) == OBDELIXOlInspectorItemTypes.Task ? "Task;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.TaskRequest) == OBDELIXOlInspectorItemTypes.TaskRequest ? "TaskRequest;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.TaskRequestUpdate) == OBDELIXOlInspectorItemTypes.TaskRequestUpdate ? "TaskRequestUpdate;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.TaskRequestAccept) == OBDELIXOlInspectorItemTypes.TaskRequestAccept ? "TaskRequestAccept;" : "") +
				    ((ri & OBDELIXOlInspectorItemTypes.TaskRequestDecline) == OBDELIXOlInspectorItemTypes.TaskRequestDecline ? "TaskRequestDecline;" : "") +				
				    ((ri & OBDELIXOlInspectorItemTypes.DistributionList) == OBDELIXOlInspectorItemTypes.DistributionList ? "DistributionList;" : "");

  				// Example: Appointment|Mail builds "Appointment;Mail;", and removing the last ';'
  				// gives "Appointment;Mail". With no matching flag the text is empty and becomes
  				// "Unknown".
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

        /// <summary>
        /// Likewise claims every source type, while ConvertFrom itself parses only strings.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Begins with no flags, and each recognized token adds its flag by OR, so the
                // order and repetition of tokens do not change the result.
                OBDELIXOlInspectorItemTypes retVal = (OBDELIXOlInspectorItemTypes)0;
                string s = (string)value;
                // Splitting "Contact; Journal" yields "Contact" and " Journal", and the loop trims
                // each token before comparing, so surrounding spaces do not matter. An empty
                // string still yields one empty token.
                string[] items = s.Split(';');
                if (items.Length > 0)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        // The else-if chain stops at the first name a token matches through
                        // Globals.CompareADXStrings, so each token adds at most one flag. A token
                        // matching none, such as "Unknown", is ignored.
                        if (Globals.CompareADXStrings(items[i].Trim(), "RECIPIENT"))
                            retVal |= OBDELIXOlInspectorItemTypes.Recipient;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "APPOINTMENT"))
                            retVal |= OBDELIXOlInspectorItemTypes.Appointment;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "MEETINGREQUEST"))
                            retVal |= OBDELIXOlInspectorItemTypes.MeetingRequest;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "MEETINGCANCELLATION"))
                            retVal |= OBDELIXOlInspectorItemTypes.MeetingCancellation;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "MEETINGRESPONSENEGATIVE"))
                            retVal |= OBDELIXOlInspectorItemTypes.MeetingResponseNegative;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "MEETINGRESPONSEPOSITIVE"))
                            retVal |= OBDELIXOlInspectorItemTypes.MeetingResponsePositive;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "MEETINGRESPONSETENTATIVE"))
                            retVal |= OBDELIXOlInspectorItemTypes.MeetingResponseTentative;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "CONTACT"))
                            retVal |= OBDELIXOlInspectorItemTypes.Contact;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "JOURNAL"))
                            retVal |= OBDELIXOlInspectorItemTypes.Journal;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "MAIL"))
                            retVal |= OBDELIXOlInspectorItemTypes.Mail;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "POST"))
                            retVal |= OBDELIXOlInspectorItemTypes.Post;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "TASK"))
                            retVal |= OBDELIXOlInspectorItemTypes.Task;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "TASKREQUEST"))
                            retVal |= OBDELIXOlInspectorItemTypes.TaskRequest;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "TASKREQUESTUPDATE"))
                            retVal |= OBDELIXOlInspectorItemTypes.TaskRequestUpdate;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "TASKREQUESTACCEPT"))
                            retVal |= OBDELIXOlInspectorItemTypes.TaskRequestAccept;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "TASKREQUESTDECLINE"))
                            retVal |= OBDELIXOlInspectorItemTypes.TaskRequestDecline;
                        else if (Globals.CompareADXStrings(items[i].Trim(), "DISTRIBUTIONLIST"))
                            retVal |= OBDELIXOlInspectorItemTypes.DistributionList;
                    }
                }
                return retVal;
            }
            // Non-string input is left to the base TypeConverter.
            return base.ConvertFrom(context, culture, value);
        }
	}
}
