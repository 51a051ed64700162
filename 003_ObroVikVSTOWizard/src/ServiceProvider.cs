/*
 * Adapts a COM IOleServiceProvider to the .NET IServiceProvider interface and also acts as an
 * IObjectWithSite. GetService maps a type to its GUID and answers two interface IDs itself. Every
 * other request goes to QueryService, and the returned IUnknown is wrapped as a managed object.
 * SetSite can replace the wrapped provider, and Dispose drops it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Debug = System.Diagnostics.Debug;

namespace ObroVik.VSTO.Wizard
{
    internal sealed class ServiceProvider : IServiceProvider, IDisposable, IObjectWithSite
    {
        private IOleServiceProvider serviceProvider;
        private static TraceSwitch TRACESERVICE = new TraceSwitch("TRACESERVICE", "ServiceProvider: Trace service provider requests.");

        public ServiceProvider(IOleServiceProvider sp)
        {
            if (sp == null)
            {
                throw new ArgumentNullException("sp");
            }
            this.serviceProvider = sp;
        }

        public void Dispose()
        {
            if (this.serviceProvider != null)
            {
                this.serviceProvider = null;
            }
        }

        /// <summary>
        /// After Dispose, returns null instead of querying.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            if (this.serviceProvider == null) return null;

            return this.GetService(serviceType.GUID, serviceType);
        }

        public object GetService(Guid guid)
        {
            return this.GetService(guid, null);
        }

        private object GetService(Guid guid, Type serviceType)
        {
            object service = null;

            // An empty GUID returns null without querying.
            if (guid.Equals(Guid.Empty))
            {
                return null;
            }

            if (guid.Equals(NativeMethods.IID_IServiceProvider))
            {
                return this.serviceProvider;
            }
            else if (guid.Equals(NativeMethods.IID_IObjectWithSite))
            {
                return this;
            }
            else
            {
                IntPtr ptr;
                Guid riid = NativeMethods.IID_IUnknown;
                // Asks for IUnknown; the managed wrapper is built from that pointer and the raw
                // reference is released in finally, so on success only the wrapper keeps the COM
                // object alive. A failed HRESULT yields null.
                int hr = this.serviceProvider.QueryService(ref guid, ref riid, out ptr);
                if (NativeMethods.Succeeded(hr))
                {
                    try
                    {
                        service = Marshal.GetObjectForIUnknown(ptr);
                    }
                    finally
                    {
                        Marshal.Release(ptr);
                    }
                }
                else
                {
                    service = null;
                }

                return service;
            }

        }

        /// <summary>
        /// Looks up the service whose ID is riid and fails with E_NOINTERFACE when there is none.
        /// It then queries that object for riid itself; the temporary IUnknown is released, and ppv
        /// carries the new reference.
        /// </summary>
        void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppv)
        {
            Object objectWithSite = this.GetService(riid);
            if (objectWithSite == null)
            {
                Marshal.ThrowExceptionForHR(NativeMethods.E_NOINTERFACE);
            }
            IntPtr pUnknownForObjectWithSite = Marshal.GetIUnknownForObject(objectWithSite);
            int hr = Marshal.QueryInterface(pUnknownForObjectWithSite, ref riid, out ppv);
            Marshal.Release(pUnknownForObjectWithSite);

            if (NativeMethods.Failed(hr))
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        void IObjectWithSite.SetSite(Object pUnkSite)
        {
            // A site that does not implement IOleServiceProvider is ignored, and the current
            // provider is kept.
            if (pUnkSite is IOleServiceProvider)
            {
                this.serviceProvider = (IOleServiceProvider)pUnkSite;
            }
        }
    }
}
