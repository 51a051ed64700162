/*
 * Converts the nineteen Outlook item-window flags of an OBDELIXRibbons property for a property
 * grid. ConvertTo reads the current value through the context's property descriptor, ignores its
 * value argument, and appends a name for each set flag in a fixed order. ConvertFrom splits the
 * text on ';', trims each piece and ORs in the flag whose token the piece matches. Bits of the
 * property outside these nineteen are not shown and are not carried into the parsed result.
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
	/// Shows and parses the Outlook item-window flags of OBDELIXRibbons as a ';'-separated list,
	/// for example "OutlookMailRead;OutlookTask".
	/// </summary>
	[ComVisible(false)]
    public class OBDELIXRibbonsOutlookConvertor : TypeConverter
    {
        /// <summary>
        /// Every destination type is reported as supported, but only string is produced here.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        /// <summary>
        /// For a string target the text is built from the live property value; any other target is
        /// handed to the base TypeConverter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Precondition: context, its PropertyDescriptor and its Instance must all be set.
                // The enum is unboxed as int so each flag can be masked.
                int nItems = (int)context.PropertyDescriptor.GetValue(context.Instance);
                // Each test requires every bit of its flag. Names come out in this declared order,
                // whatever order they were typed in. Example: FromOlMailCompose and FromOlRSS set
                // give "OutlookMailCompose;OutlookRSS;" at this point.
                string strReturn =
                        ((nItems & (int)OBDELIXRibbons.FromOlMailRead) == (int)OBDELIXRibbons.FromOlMailRead ? "OutlookMailRead;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlMailCompose) == (int)OBDELIXRibbons.FromOlMailCompose ? "OutlookMailCompose;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlMeetingRequestRead) == (int)OBDELIXRibbons.FromOlMeetingRequestRead ? "OutlookMeetingRequestRead;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlMeetingRequestSend) == (int)OBDELIXRibbons.FromOlMeetingRequestSend ? "OutlookMeetingRequestSend;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlAppointment) == (int)OBDELIXRibbons.FromOlAppointment ? "OutlookAppointment;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlContact) == (int)OBDELIXRibbons.FromOlContact ? "OutlookContact;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlJournal) == (int)OBDELIXRibbons.FromOlJournal ? "OutlookJournal;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlTask) == (int)OBDELIXRibbons.FromOlTask ? "OutlookTask;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlDistributionList) == (int)OBDELIXRibbons.FromOlDistributionList ? "OutlookDistributionList;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlReport) == (int)OBDELIXRibbons.FromOlReport ? "OutlookReport;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlResend) == (int)OBDELIXRibbons.FromOlResend ? "OutlookResend;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlResponseRead) == (int)OBDELIXRibbons.FromOlResponseRead ? "OutlookResponseRead;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlResponseCompose) == (int)OBDELIXRibbons.FromOlResponseCompose ? "OutlookResponseCompose;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlResponseCounterPropose) == (int)OBDELIXRibbons.FromOlResponseCounterPropose ? "OutlookResponseCounterPropose;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlRSS) == (int)OBDELIXRibbons.FromOlRSS ? "OutlookRSS;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlPostRead) == (int)OBDELIXRibbons.FromOlPostRead ? "OutlookPostRead;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlPostCompose) == (int)OBDELIXRibbons.FromOlPostCompose ? "OutlookPostCompose;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlSharingRead) == (int)OBDELIXRibbons.FromOlSharingRead ? "OutlookSharingRead;" : "") +
                        ((nItems & (int)OBDELIXRibbons.FromOlSharingCompose) == (int)OBDELIXRibbons.FromOlSharingCompose ? "OutlookSharingCompose;" : "");

                // The trailing ';' left by the last name is cut. With no flag set the text becomes
                // "(None)", which is none of the ConvertFrom tokens and adds no flag.
                if (strReturn.Length > 0)
                {
                    if (strReturn[strReturn.Length - 1] == ';')
                        strReturn = strReturn.Remove(strReturn.Length - 1, 1);
                }
                else
                    strReturn = "(None)";
                // The output contains no spaces and uses only names that ConvertFrom has tokens
                // for, so it can be edited in the grid and parsed again.
                return strReturn;
            }
            else
                return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Any source type is reported as convertible; only strings are parsed here, and the rest
        /// go to the base converter.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Starts with no flags; each matching piece adds its bit.
                OBDELIXRibbons result = 0;
                string ribbons = (string)value;

                // Text without ';' splits into one piece, the whole string, so a single name needs
                // no separator.
                string[] ribs = ribbons.Split(new Char[] { ';' });
                if (ribs.Length > 0)
                {
                    // Trim runs before each comparison, so spaces around a name, as in
                    // "OutlookContact ; OutlookJournal", do not stop a match.
                    for (int i = 0; i < ribs.Length; i++)
                    {
                        // Tokens are the ConvertTo names in upper case, tried in the same order.
                        // The else-if chain lets a piece set at most one flag, and unknown or
                        // empty pieces are skipped. Example: "OutlookTask; junk;OutlookTask" sets
                        // only FromOlTask, because the repeat ORs the same bit.
                        if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKMAILREAD"))
                            result |= OBDELIXRibbons.FromOlMailRead;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKMAILCOMPOSE"))
                            result |= OBDELIXRibbons.FromOlMailCompose;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKMEETINGREQUESTREAD"))
                            result |= OBDELIXRibbons.FromOlMeetingRequestRead;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKMEETINGREQUESTSEND"))
                            result |= OBDELIXRibbons.FromOlMeetingRequestSend;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKAPPOINTMENT"))
                            result |= OBDELIXRibbons.FromOlAppointment;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKCONTACT"))
                            result |= OBDELIXRibbons.FromOlContact;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKJOURNAL"))
                            result |= OBDELIXRibbons.FromOlJournal;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKTASK"))
                            result |= OBDELIXRibbons.FromOlTask;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKDISTRIBUTIONLIST"))
                            result |= OBDELIXRibbons.FromOlDistributionList;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKREPORT"))
                            result |= OBDELIXRibbons.FromOlReport;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKRESEND"))
                            result |= OBDELIXRibbons.FromOlResend;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKRESPONSEREAD"))
                            result |= OBDELIXRibbons.FromOlResponseRead;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKRESPONSECOMPOSE"))
                            result |= OBDELIXRibbons.FromOlResponseCompose;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKRESPONSECOUNTERPROPOSE"))
                            result |= OBDELIXRibbons.FromOlResponseCounterPropose;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKRSS"))
                            result |= OBDELIXRibbons.FromOlRSS;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKPOSTREAD"))
                            result |= OBDELIXRibbons.FromOlPostRead;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKPOSTCOMPOSE"))
                            result |= OBDELIXRibbons.FromOlPostCompose;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKSHARINGREAD"))
                            result |= OBDELIXRibbons.FromOlSharingRead;
                        else if (Globals.CompareADXStrings(ribs[i].Trim(), "OUTLOOKSHARINGCOMPOSE"))
                            result |= OBDELIXRibbons.FromOlSharingCompose;
                    }
                }

                // The result holds only the flags named in the text, so leaving a name out of the
                // string means that flag is not set in the returned value.
                return result;
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
