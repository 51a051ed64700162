/*
 * Converts image-list indexes for designer properties between integers and their property-grid
 * text, where any negative index shows as "(none)". ConvertFrom parses typed text and clamps it to
 * the image list it can find. ConvertTo formats an index back to text. GetStandardValues offers
 * every valid index plus -1 as dropdown choices. Both lookups try, in order, the instance's own
 * ImageList when it is an OBDELIXCommandBarButton or IADXRibbonComponent, then an "Images"
 * property on the designer's root component.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
	public class AdvancedImageIndexConverter : ImageIndexConverter
	{
        /// <summary>
        /// Non-string input yields null, while "(none)" (as matched by Globals.CompareADXStrings)
        /// or an empty string yields -1 without any lookup.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                if (!Globals.CompareADXStrings((string)value, "(none)") && ((string)value) != string.Empty)
                {
                    int iImageIndex = -1;
                    // Text that int.Parse rejects, such as "abc" or a number too large for int, is
                    // swallowed here and leaves the index at -1.
                    try
                    {
                        iImageIndex = int.Parse((string)value);
                    }
                    catch { }

                    // Without a designer host no image list can be found, so the parsed number is
                    // returned unclamped, negatives such as -3 included.
                    IDesignerHost host = context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (host != null)
                    {
                        PropertyDescriptor imagesProp;
                        ImageList iList = null;
                        PropertyDescriptorCollection props = TypeDescriptor.GetProperties(host.RootComponent);
                        if (context.Instance is OBDELIXCommandBarButton &&
                            ((context.Instance as OBDELIXCommandBarButton).ImageList != null))
                        {
                            iList = (context.Instance as OBDELIXCommandBarButton).ImageList;
                        }
                        else
                            if (context.Instance is IADXRibbonComponent &&
                            (context.Instance as IADXRibbonComponent).ImageList != null)
                            iList = (context.Instance as IADXRibbonComponent).ImageList;
                        else if ((imagesProp = props.Find("Images", false)) != null)
                            iList = (ImageList)imagesProp.GetValue(host.RootComponent);
                        // Clamp to the list: with 5 images, "7" becomes 4 and "-3" becomes -1, and
                        // with an empty list any non-negative entry becomes -1; when no list was
                        // found the parsed value passes through unchanged.
                        if (iList != null)
                        {
                            if (iImageIndex >= iList.Images.Count)
                                iImageIndex = iList.Images.Count - 1;
                            else
                                if (iImageIndex < 0)
                                    iImageIndex = -1;
                        }
                        return iImageIndex;
                    }
                    return iImageIndex;
                }
                else
                    return -1;
            }
            else
                return null;
        }

        /// <summary>
        /// Only int values are formatted, and anything else gives null whatever destinationType
        /// asks for. 3 becomes "3", and every negative number becomes "(none)", which ConvertFrom
        /// reads back as -1.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is int)
            {
                if ((int)value >= 0)
                    return ((int)value).ToString();
                else
                    return "(none)";
            }
            else
                return null;
        }

        /// <summary>
        /// Always returns a collection, which is empty when there is no instance, no host or no
        /// image list.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            ArrayList values = new ArrayList();
            ImageList iList = null;
            if (context.Instance != null)
            {

                IDesignerHost host = context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (host != null)
                {
                    PropertyDescriptor prop;
                    PropertyDescriptorCollection props = TypeDescriptor.GetProperties(host.RootComponent);
                    if (context.Instance is OBDELIXCommandBarButton &&
                        ((context.Instance as OBDELIXCommandBarButton).ImageList != null))
                    {
                        iList = (context.Instance as OBDELIXCommandBarButton).ImageList;
                    }
                    else
                        if (context.Instance is IADXRibbonComponent &&
                        (context.Instance as IADXRibbonComponent).ImageList != null)
                        iList = (context.Instance as IADXRibbonComponent).ImageList;
                    else if ((prop = props.Find("Images", false)) != null)
                        iList = (ImageList)prop.GetValue(host.RootComponent);
                    else if ((prop = props.Find("Parent", false)) != null)
                    {
                        // This fallback is not used by ConvertFrom: when the root has no "Images"
                        // property, the root's "Parent" object is searched for its own "Images"
                        // property.
                        object obj = prop.GetValue(host.RootComponent);
                        PropertyDescriptorCollection popProps = TypeDescriptor.GetProperties(obj);
                        PropertyDescriptor popProp = popProps.Find("Images", false);
                        if (popProp != null)
                        {
                            iList = (ImageList)popProp.GetValue(obj);
                        }
                    }
                    // Offer each index of the list followed by -1, so three images give the
                    // choices 0, 1, 2, -1.
                    if (iList != null)
                    {
                        for (int i = 0; i < iList.Images.Count; i++)
                        {
                            values.Add(i);
                        }
                        values.Add(-1);
                    }
                }
            }
            TypeConverter.StandardValuesCollection sv = new TypeConverter.StandardValuesCollection((ICollection)values);
            return sv;
        }
        /// <summary>
        /// The dropdown is offered only while a concrete instance is being edited; without one,
        /// GetStandardValues would list nothing anyway.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            if (context.Instance != null)
                return true;
            return false;
        }
    }
}
