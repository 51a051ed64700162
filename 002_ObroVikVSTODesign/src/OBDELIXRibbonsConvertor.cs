/*
 * Converts OBDELIXRibbons flag values to and from semicolon-separated names, showing only the
 * flags that apply to the kind of add-in being designed. Both directions ask the designer host for
 * its root component and branch on its type. An OBDELIXExcelAddin, OBDELIXWordAddin or
 * OBDELIXPowerPointAddin has one relevant flag each, and an OBDELIXOutlookAddin has nineteen.
 * ConvertTo reads the stored flags through context.PropertyDescriptor and lists the relevant ones,
 * while ConvertFrom ORs together the flags named by tokens from the current root's set. Flags
 * outside that set are neither shown nor accepted from text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
	public class OBDELIXRibbonsConvertor : TypeConverter
	{
        public OBDELIXRibbonsConvertor()
        {
        }

        /// <summary>
        /// Reports every target type as convertible, but only string is produced here and other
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
                // The displayed text comes from the property's stored value, read via
                // context.PropertyDescriptor on context.Instance, and the value argument is not
                // used.
                OBDELIXRibbons ri = (OBDELIXRibbons)context.PropertyDescriptor.GetValue(context.Instance);
                string newVal = string.Empty;
                // Without a host, or with a root component of none of the four checked types,
                // newVal stays empty and the result is "(None)".
                IDesignerHost host = context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (host != null)
                {
                    // Only the flags of the root's own application are considered, so an
                    // OBDELIXExcelAddin root with both ExcelWorkbook and WordDocument set shows
                    // just "ExcelWorkbook". The type checks run in this order and the first match
                    // wins; for an Outlook root the nineteen names follow the fixed order of the
                    // chain.
                    if (host.RootComponent is OBDELIXExcelAddin)
                        newVal = ((ri & OBDELIXRibbons.ExcelWorkbook) == OBDELIXRibbons.ExcelWorkbook ? "ExcelWorkbook;" : "");
                    else if (host.RootComponent is OBDELIXWordAddin)
                        newVal = ((ri & OBDELIXRibbons.WordDocument) == OBDELIXRibbons.WordDocument ? "WordDocument;" : "");
                    else if (host.RootComponent is OBDELIXPowerPointAddin)
                        newVal = ((ri & OBDELIXRibbons.PowerPointPresentation) == OBDELIXRibbons.PowerPointPresentation ? "PowerPointPresentation;" : "");
                    else if (host.RootComponent is OBDELIXOutlookAddin)
                        newVal = ((ri & OBDELIXRibbons.OutlookMailRead) == OBDELIXRibbons.OutlookMailRead ? "OutlookMailRead;" : "") +
                            ((ri & OBDELIXRibbons.OutlookMailCompose) == OBDELIXRibbons.OutlookMailCompose ? "OutlookMailCompose;" : "") +
                            ((ri & OBDELIXRibbons.OutlookMeetingRequestRead) == OBDELIXRibbons.OutlookMeetingRequestRead ? "OutlookMeetingRequestRead;" : "") +
                            ((ri & OBDELIXRibbons.OutlookMeetingRequestSend) == OBDELIXRibbons.OutlookMeetingRequestSend ? "OutlookMeetingRequestSend;" : "") +
                            ((ri & OBDELIXRibbons.OutlookAppointment) == OBDELIXRibbons.OutlookAppointment ? "OutlookAppointment;" : "") +
                            ((ri & OBDELIXRibbons.OutlookContact) == OBDELIXRibbons.OutlookContact ? "OutlookContact;" : "") +
                            ((ri & OBDELIXRibbons.OutlookJournal) == OBDELIXRibbons.OutlookJournal ? "OutlookJournal;" : "") +
                            ((ri & OBDELIXRibbons.OutlookTask) == OBDELIXRibbons.OutlookTask ? "OutlookTask;" : "") +
                            ((ri & OBDELIXRibbons.OutlookDistributionList) == OBDELIXRibbons.OutlookDistributionList ? "OutlookDistributionList;" : "") +
                            ((ri & OBDELIXRibbons.OutlookReport) == OBDELIXRibbons.OutlookReport ? "OutlookReport;" : "") +
                            ((ri & OBDELIXRibbons.OutlookResend) == OBDELIXRibbons.OutlookResend ? "OutlookResend;" : "") +
                            ((ri & OBDELIXRibbons.OutlookResponseRead) == OBDELIXRibbons.OutlookResponseRead ? "OutlookResponseRead;" : "") +
                            ((ri & OBDELIXRibbons.OutlookResponseCompose) == OBDELIXRibbons.OutlookResponseCompose ? "OutlookResponseCompose;" : "") +
                            ((ri & OBDELIXRibbons.OutlookResponseCounterPropose) == OBDELIXRibbons.OutlookResponseCounterPropose ? "OutlookResponseCounterPropose;" : "") +
                            ((ri & OBDELIXRibbons.OutlookRSS) == OBDELIXRibbons.OutlookRSS ? "OutlookRSS;" : "") +
                            ((ri & OBDELIXRibbons.OutlookPostRead) == OBDELIXRibbons.OutlookPostRead ? "OutlookPostRead;" : "") +
                            ((ri & OBDELIXRibbons.OutlookPostCompose) == OBDELIXRibbons.OutlookPostCompose ? "OutlookPostCompose;" : "") +
                            ((ri & OBDELIXRibbons.OutlookSharingRead) == OBDELIXRibbons.OutlookSharingRead ? "OutlookSharingRead;" : "") +
                            ((ri & OBDELIXRibbons.OutlookSharingCompose) == OBDELIXRibbons.OutlookSharingCompose ? "OutlookSharingCompose;" : "");
                }
                // Example for an Outlook root with OutlookMailRead|OutlookTask: the text is built
                // as "OutlookMailRead;OutlookTask;" and the final ';' is removed. An empty result
                // becomes "(None)", whereas the item-type converters show "Unknown".
                if (newVal.Length >0)
				{
					if (newVal[newVal.Length - 1] == ';')
						newVal = newVal.Remove(newVal.Length - 1, 1);
				}
				else
					newVal= "(None)";
                return newVal;
            }
            return base.ConvertTo(context, culture, value, destinationType);
	 }
        /// <summary>
        /// Every source type is reported convertible, but ConvertFrom parses only strings and
        /// leaves other input to the base converter.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Starts with no flags, which is also what comes back when there is no designer
                // host, whatever the text says.
                OBDELIXRibbons retVal = (OBDELIXRibbons)0;
                IDesignerHost host = context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (host != null)
                {
                    string s = (string)value;
                    // Tokens are split on ';' and trimmed before comparison, and an empty string
                    // still gives one empty token, which matches nothing.
                    string[] items = s.Split(';');
                    if (items.Length > 0)
                    {
                        for (int i = 0; i < items.Length; i++)
                        {
                            // The root type is rechecked for each token and decides which names
                            // are compared. For an OBDELIXWordAddin root,
                            // "WordDocument;ExcelWorkbook" yields only WordDocument, because the
                            // Excel name is never tested. "(None)" matches no name and gives zero
                            // flags.
                            if (host.RootComponent is OBDELIXExcelAddin)
                            {
                                if (Globals.CompareADXStrings(items[i].Trim(), "EXCELWORKBOOK"))
                                    retVal |= OBDELIXRibbons.ExcelWorkbook;
                            }
                            else if (host.RootComponent is OBDELIXWordAddin)
                            {
                                if (Globals.CompareADXStrings(items[i].Trim(), "WORDDOCUMENT"))
                                    retVal |= OBDELIXRibbons.WordDocument;
                            }
                            else if (host.RootComponent is OBDELIXPowerPointAddin)
                            {
                                if (Globals.CompareADXStrings(items[i].Trim(), "POWERPOINTPRESENTATION"))
                                    retVal |= OBDELIXRibbons.PowerPointPresentation;
                            }
                            else if (host.RootComponent is OBDELIXOutlookAddin)
                            {
                                // For an Outlook root the else-if chain adds at most one flag per
                                // token, the first name it matches through
                                // Globals.CompareADXStrings, and repeated tokens change nothing
                                // because the flags are ORed.
                                if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKMAILREAD"))
                                    retVal |= OBDELIXRibbons.OutlookMailRead;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKMAILCOMPOSE"))
                                    retVal |= OBDELIXRibbons.OutlookMailCompose;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKMEETINGREQUESTREAD"))
                                    retVal |= OBDELIXRibbons.OutlookMeetingRequestRead;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKMEETINGREQUESTSEND"))
                                    retVal |= OBDELIXRibbons.OutlookMeetingRequestSend;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKAPPOINTMENT"))
                                    retVal |= OBDELIXRibbons.OutlookAppointment;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKCONTACT"))
                                    retVal |= OBDELIXRibbons.OutlookContact;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKJOURNAL"))
                                    retVal |= OBDELIXRibbons.OutlookJournal;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKTASK"))
                                    retVal |= OBDELIXRibbons.OutlookTask;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKDISTRIBUTIONLIST"))
                                    retVal |= OBDELIXRibbons.OutlookDistributionList;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKREPORT"))
                                    retVal |= OBDELIXRibbons.OutlookReport;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKRESEND"))
                                    retVal |= OBDELIXRibbons.OutlookResend;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKRESPONSEREAD"))
                                    retVal |= OBDELIXRibbons.OutlookResponseRead;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKRESPONSECOMPOSE"))
                                    retVal |= OBDELIXRibbons.OutlookResponseCompose;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKRESPONSECOUNTERPROPOSE"))
                                    retVal |= OBDELIXRibbons.OutlookResponseCounterPropose;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKRSS"))
                                    retVal |= OBDELIXRibbons.OutlookRSS;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKPOSTREAD"))
                                    retVal |= OBDELIXRibbons.OutlookPostRead;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKPOSTCOMPOSE"))
                                    retVal |= OBDELIXRibbons.OutlookPostCompose;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKSHARINGREAD"))
                                    retVal |= OBDELIXRibbons.OutlookSharingRead;
                                else if (Globals.CompareADXStrings(items[i].Trim(), "OUTLOOKSHARINGCOMPOSE"))
                                    retVal |= OBDELIXRibbons.OutlookSharingCompose;
                            }
                        }
                    }
                }
                // The result holds only flags valid for the current root, so flags of other
                // applications, which ConvertTo never shows, cannot come back from text.
                return retVal;
            }
            // Non-string input is left to the base TypeConverter.
            return base.ConvertFrom(context, culture, value);
        }
	}
}
