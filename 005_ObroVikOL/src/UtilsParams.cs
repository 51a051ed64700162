/*
 * Carries fixed identifiers and names for one type library and three COM classes in it. The
 * constructor assigns every field and builds each FULLNAME as the library name, a dot and the
 * class name, for example TypeLibrary_NAME + "." + "DTTools".
 */
namespace ObroVik.OL
{
    public class UtilsParams
    {
        public string TypeLibrary_ID;
        public string TypeLibrary_NAME;

        public string UtilsTemplateGenerator_CLSID;
        public string UtilsTemplateGenerator_NAME;
        public string UtilsTemplateGenerator_FULLNAME;

        public string UtilsWizardGenerator_CLSID;
        public string UtilsWizardGenerator_NAME;
        public string UtilsWizardGenerator_FULLNAME;

        public string UtilsDTTools_CLSID;
        public string UtilsDTTools_NAME;
        public string UtilsDTTools_FULLNAME;

        public UtilsParams()
        {
            this.TypeLibrary_ID = "{72BFD07A-0003-4CB4-8FEA-3A597CB15727}";
            this.TypeLibrary_NAME = "ADXXNETOL1VSTOPREUtils";

            this.UtilsTemplateGenerator_CLSID = "{40761DA5-0003-4D6D-834B-405D298B569C}";
            this.UtilsTemplateGenerator_NAME = "ADXOLTemplateGenerator";
            // The fields are public and writable, so changing TypeLibrary_NAME later does not
            // update FULLNAME values already built here.
            this.UtilsTemplateGenerator_FULLNAME = this.TypeLibrary_NAME + "." + this.UtilsTemplateGenerator_NAME;

            this.UtilsWizardGenerator_CLSID = "{2ED3D537-0003-4329-97EC-4711C007069D}";
            this.UtilsWizardGenerator_NAME = "ADXOLWizardGenerator";
            // Yields "ADXXNETOL1VSTOPREUtils.ADXOLWizardGenerator", the same ProgID
            // WizardInstaller passes to CreateObject as a literal instead of reading it from here.
            this.UtilsWizardGenerator_FULLNAME = this.TypeLibrary_NAME + "." + this.UtilsWizardGenerator_NAME;

            this.UtilsDTTools_CLSID = "{8E6C7B4D-0003-48C4-B8CC-E2EFF0FF5D37}";
            this.UtilsDTTools_NAME = "DTTools";
            this.UtilsDTTools_FULLNAME = this.TypeLibrary_NAME + "." + this.UtilsDTTools_NAME;
        } // UtilsParams
    } // class UtilsParams
} // ObroVik.OL
