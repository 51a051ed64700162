// Stand-ins for the wizard generators of the product's native Utils.dll. Their IsRegistered is
// the product's activation check; these always answer 2, "not activated", so every install
// that asks them stops at the refusal.
using System.Runtime.InteropServices;

namespace ObroVik.Stubs
{
    /// <summary>The value IsRegistered answers: 2 means the product is not activated.</summary>
    public abstract class WizardGenerator
    {
        public int IsRegistered()
        {
            return 2;
        }
    }

    /// <summary>The wizard generator of the Outlook setup program (005).</summary>
    [ProgId("ADXXNETOL1VSTOPREUtils.ADXOLWizardGenerator")]
    public class OutlookWizardGenerator : WizardGenerator
    {
    }

    /// <summary>The wizard generator of the toolbar controls setup program (008).</summary>
    [ProgId("ADXOLUtils.ADXOLWizardGenerator")]
    public class ToolbarControlsWizardGenerator : WizardGenerator
    {
    }

    /// <summary>The wizard generator of the VSTO wizards' installer action (003) and setup program (009).</summary>
    [ProgId("ADXVSTOUtils.WizardGenerator")]
    public class VSTOWizardGenerator : WizardGenerator
    {
    }
}
