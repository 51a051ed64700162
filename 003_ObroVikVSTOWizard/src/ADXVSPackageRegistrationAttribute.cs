using System;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    /// An attribute on the package class that writes what Visual Studio needs to know of the package
    /// into its registry root when the package is registered, and takes it out again.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    internal abstract class ADXVSPackageRegistrationAttribute : Attribute
    {
        public abstract void Register(ADXRegistrationContext context);

        public abstract void Unregister(ADXRegistrationContext context);

        /// <summary>
        /// The package being registered and the registry root under which its keys go, for
        /// example "Software\Microsoft\VisualStudio\9.0" in HKLM.
        /// </summary>
        public class ADXRegistrationContext
        {
            private readonly Type componentType;
            private readonly string rootKey;

            public ADXRegistrationContext(Type componentType, string rootKey)
            {
                this.componentType = componentType;
                this.rootKey = rootKey;
            }

            public Type ComponentType
            {
                get { return componentType; }
            }

            public Key CreateKey(string name)
            {
                return new Key(ADXRegistry.LocalMachine.CreateKey(rootKey + "\\" + name));
            }

            public void RemoveValue(string keyName, string valueName)
            {
                using (ADXRegistry reg = ADXRegistry.LocalMachine.OpenKey(rootKey + "\\" + keyName, true))
                    if (reg.CurrentKey != null)
                        reg.CurrentKey.DeleteValue(valueName, false);
            }
        }

        /// <summary>A key under the registry root, open for writing until Close.</summary>
        public class Key
        {
            private readonly ADXRegistry reg;

            internal Key(ADXRegistry reg)
            {
                this.reg = reg;
            }

            public void SetValue(string name, object value)
            {
                reg.CurrentKey.SetValue(name, value);
            }

            public void Close()
            {
                ((IDisposable)reg).Dispose();
            }
        }
    }
}
