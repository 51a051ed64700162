/*
 * A property-grid converter for a string property that names a ribbon context. It offers a fixed
 * drop-down of contextual tab set identifiers, each prefixed with its host. Strings pass through
 * both conversions unchanged, and any other value becomes null without calling the
 * CollectionConverter base. The drop-down is offered only when the context has an instance, and
 * the list is rebuilt on every request.
 */
using System;
using System.Drawing.Design;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	[ComVisible(false)]
    public class OBDELIXRibbonContextConverter : CollectionConverter
    {
        /// <summary>
        /// Every source type is accepted here, but ConvertFrom keeps only strings.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return true;
        }

        /// <summary>
        /// The stored value is exactly the chosen or typed text, with no trimming, case change or
        /// check against the list. Any non-string becomes null instead of reaching the base
        /// converter.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                return (string)value;
            }
            return null;
        }

        /// <summary>
        /// destinationType is not checked. A string value is returned as it is for any target, and
        /// a non-string value, null included, gives null.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is string)
            {
                return (string)value;
            }
            return null;

        }

        /// <summary>
        /// The list does not depend on context, so every instance is offered the same identifiers.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Identifiers are grouped by host prefix: 16 Access, 9 Excel, 12 OutlookItem, 9
            // PowerPoint and 13 Word, 59 in all. They keep this insertion order in the returned
            // collection.
            System.Collections.ArrayList alValues = new System.Collections.ArrayList();
            alValues.Add("Access.TabSetFormToolsLayout");
            alValues.Add("Access.TabSetFormTools");

            alValues.Add("Access.TabSetReportToolsLayout");
            alValues.Add("Access.TabSetReportTools");

            alValues.Add("Access.TabSetRelationshipTools");
            alValues.Add("Access.TabSetQueryTools");
            alValues.Add("Access.TabSetMacroTools");
            alValues.Add("Access.TabSetPivotTableAccess");
            alValues.Add("Access.TabSetPivotChartAccess");
            alValues.Add("Access.TabSetTableToolsDatasheet");
            alValues.Add("Access.TabSetTableToolsDesign");
            alValues.Add("Access.TabSetAdpFunctionAndViewTools");
            alValues.Add("Access.TabSetAdpStoredProcedure");
            alValues.Add("Access.TabSetAdpSqlStatement");
            alValues.Add("Access.TabSetAdpDiagram");
            alValues.Add("Access.TabSetFormReportExtensibility");

            alValues.Add("Excel.TabSetSmartArtTools");
            alValues.Add("Excel.TabSetChartTools");
            alValues.Add("Excel.TabSetDrawingTools");
            alValues.Add("Excel.TabSetPictureTools");
            alValues.Add("Excel.TabSetPivotTableTools");
            alValues.Add("Excel.TabSetHeaderAndFooterTools");
            alValues.Add("Excel.TabSetTableToolsExcel");
            alValues.Add("Excel.TabSetPivotChartTools");
            alValues.Add("Excel.TabSetInkTools");

            alValues.Add("OutlookItem.TabSetSmartArtTools");
            alValues.Add("OutlookItem.TabSetChartTools");
            alValues.Add("OutlookItem.TabSetPictureTools");
            alValues.Add("OutlookItem.TabSetDrawingToolsClassic");
            alValues.Add("OutlookItem.TabSetWordArtTools");
            alValues.Add("OutlookItem.TabSetDiagramTools");
            alValues.Add("OutlookItem.TabSetOrganizationChartTools");
            alValues.Add("OutlookItem.TabSetTextBoxTools");
            alValues.Add("OutlookItem.TabSetTableTools");
            alValues.Add("OutlookItem.TabSetEquationTools");
            alValues.Add("OutlookItem.TabSetPictureToolsClassic");
            alValues.Add("OutlookItem.TabSetInkTools");

            alValues.Add("PowerPoint.TabSetSmartArtTools");
            alValues.Add("PowerPoint.TabSetChartTools");
            alValues.Add("PowerPoint.TabSetDrawingTools");
            alValues.Add("PowerPoint.TabSetPictureTools");
            alValues.Add("PowerPoint.TabSetTableTools");
            alValues.Add("PowerPoint.TabSetSoundTools");
            alValues.Add("PowerPoint.TabSetMovieTools");
            alValues.Add("PowerPoint.TabSetCDAudioTools");
            alValues.Add("PowerPoint.TabSetInkTools");

            alValues.Add("Word.TabSetSmartArtTools");
            alValues.Add("Word.TabSetChartTools");
            alValues.Add("Word.TabSetPictureTools");
            alValues.Add("Word.TabSetDrawingToolsClassic");
            alValues.Add("Word.TabSetWordArtTools");
            alValues.Add("Word.TabSetDiagramTools");
            alValues.Add("Word.TabSetOrganizationChartTools");
            alValues.Add("Word.TabSetTextBoxTools");
            alValues.Add("Word.TabSetTableTools");
            alValues.Add("Word.TabSetHeaderAndFooterTools");
            alValues.Add("Word.TabSetEquationTools");
            alValues.Add("Word.TabSetPictureToolsClassic");
            alValues.Add("Word.TabSetInkTools");

            // The list only suggests choices. To add an identifier, add one more Add call in its
            // host group, because nothing else in this converter refers to these names.
            return new StandardValuesCollection(alValues);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Requires a non-null context. Returns true only when that context carries an
            // instance.
            if (context.Instance != null) return true;
            return false;
        }

    }
}
