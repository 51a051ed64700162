/*
 * Registers the decorated package class to load automatically when a given command UI context
 * becomes active. It writes the class's GUID as a zero-valued entry under that context's
 * AutoLoadPackages key, and removes the entry again on unregistration.
 */
using System;

namespace ObroVik.VSTO.Wizard
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    internal sealed class ADXRegisterAutoLoadAttribute : ADXVSPackageRegistrationAttribute
    {
        private Guid loadGuid = Guid.Empty;

        /// <summary>
        /// The Guid constructor throws when the string is not in a valid GUID format.
        /// </summary>
        public ADXRegisterAutoLoadAttribute(string cmdUiContextGuid)
        {
            this.loadGuid = new Guid(cmdUiContextGuid);
        }

        public Guid LoadGuid
        {
            get { return loadGuid; }
        }

        /// <summary>
        /// Builds "AutoLoadPackages\{GUID}" with the braced GUID upper-cased; Register and
        /// Unregister both use this name.
        /// </summary>
        private string RegKeyName
        {
            get
            {
                return String.Format("AutoLoadPackages\\{0}",
                    NativeMethods.ToUpperADXString(loadGuid.ToString("B")));
            }
        }

        public override void Register(ADXVSPackageRegistrationAttribute.ADXRegistrationContext context)
        {
            ADXVSPackageRegistrationAttribute.Key key = context.CreateKey(RegKeyName);
            // The value name is the component's braced, upper-cased GUID, and its data is 0.
            key.SetValue(NativeMethods.ToUpperADXString(context.ComponentType.GUID.ToString("B")), 0);
            key.Close();
        }

        public override void Unregister(ADXVSPackageRegistrationAttribute.ADXRegistrationContext context)
        {
            context.RemoveValue(RegKeyName, NativeMethods.ToUpperADXString(context.ComponentType.GUID.ToString("B")));
        }
    }
}
