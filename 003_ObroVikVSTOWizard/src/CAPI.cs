using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    /// The Windows CryptoAPI (advapi32, crypt32, kernel32) as the certificate code calls it: the
    /// structures and constants here, the calls in the classes below.
    /// </summary>
    internal abstract class CAPIBase
    {
        internal const string ADVAPI32 = "advapi32.dll";
        internal const string CRYPT32 = "crypt32.dll";
        internal const string KERNEL32 = "kernel32.dll";

        internal const uint PROV_RSA_FULL = 1;
        internal const uint CRYPT_NEWKEYSET = 0x00000008;
        internal const uint CRYPT_DELETEKEYSET = 0x00000010;
        internal const uint CRYPT_MACHINE_KEYSET = 0x00000020;
        internal const uint LPTR = 0x0040;
        internal const string szOID_ENHANCED_KEY_USAGE = "2.5.29.37";

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRYPTOAPI_BLOB
        {
            internal uint cbData;
            internal IntPtr pbData;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CRYPT_KEY_PROV_INFO
        {
            internal string pwszContainerName;
            internal string pwszProvName;
            internal uint dwProvType;
            internal uint dwFlags;
            internal uint cProvParam;
            internal IntPtr rgProvParam;
            internal uint dwKeySpec;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRYPT_ALGORITHM_IDENTIFIER
        {
            [MarshalAs(UnmanagedType.LPStr)]
            internal string pszObjId;
            internal CRYPTOAPI_BLOB Parameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_EXTENSION
        {
            [MarshalAs(UnmanagedType.LPStr)]
            internal string pszObjId;
            internal bool fCritical;
            internal CRYPTOAPI_BLOB Value;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_EXTENSIONS
        {
            internal uint cExtensions;
            internal IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct SYSTEMTIME
        {
            internal ushort wYear;
            internal ushort wMonth;
            internal ushort wDayOfWeek;
            internal ushort wDay;
            internal ushort wHour;
            internal ushort wMinute;
            internal ushort wSecond;
            internal ushort wMilliseconds;
        }
    }

    internal abstract class CAPISafe : CAPIBase
    {
        [DllImport(ADVAPI32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CryptGetDefaultProviderW")]
        internal static extern bool CryptGetDefaultProvider(uint dwProvType, IntPtr pdwReserved, uint dwFlags, StringBuilder pszProvName, ref uint pcbProvName);

        [DllImport(ADVAPI32, SetLastError = true)]
        internal static extern bool CryptGenKey(SafeCryptProvHandle hProv, uint Algid, uint dwFlags, ref SafeCryptProvHandle phKey);

        [DllImport(ADVAPI32, SetLastError = true, EntryPoint = "CryptDestroyKey")]
        private static extern bool DestroyKey(IntPtr hKey);

        /// <summary>Destroys a key handle; the handle is done with afterwards.</summary>
        internal static bool CryptDestroyKey(SafeCryptProvHandle hKey)
        {
            bool result = DestroyKey(hKey.DangerousGetHandle());
            hKey.SetHandleAsInvalid();
            return result;
        }
    }

    internal abstract class CAPIUnsafe : CAPISafe
    {
        [DllImport(CRYPT32, SetLastError = true)]
        internal static extern SafeCertContextHandle CertCreateSelfSignCertificate(SafeCryptProvHandle hProv, IntPtr pSubjectIssuerBlob, uint dwFlags,
            IntPtr pKeyProvInfo, IntPtr pSignatureAlgorithm, IntPtr pStartTime, IntPtr pEndTime, IntPtr pExtensions);
    }

    internal abstract class CAPI : CAPIUnsafe
    {
        [DllImport(ADVAPI32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CryptAcquireContextW")]
        internal static extern bool CryptAcquireContext(ref SafeCryptProvHandle hCryptProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport(KERNEL32, SetLastError = true)]
        internal static extern SafeLocalAllocHandle LocalAlloc(uint uFlags, uint sizetdwBytes);
    }

    internal sealed class SafeCryptProvHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeCryptProvHandle() : base(true)
        {
        }

        internal static SafeCryptProvHandle InvalidHandle
        {
            get { return new SafeCryptProvHandle(); }
        }

        [DllImport(CAPIBase.ADVAPI32, SetLastError = true)]
        private static extern bool CryptReleaseContext(IntPtr hCryptProv, uint dwFlags);

        protected override bool ReleaseHandle()
        {
            return CryptReleaseContext(handle, 0);
        }
    }

    internal sealed class SafeLocalAllocHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeLocalAllocHandle() : base(true)
        {
        }

        [DllImport(CAPIBase.KERNEL32, SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr handle);

        protected override bool ReleaseHandle()
        {
            return LocalFree(handle) == IntPtr.Zero;
        }
    }

    internal sealed class SafeCertContextHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeCertContextHandle() : base(true)
        {
        }

        internal static SafeCertContextHandle InvalidHandle
        {
            get { return new SafeCertContextHandle(); }
        }

        [DllImport(CAPIBase.CRYPT32, SetLastError = true)]
        private static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        protected override bool ReleaseHandle()
        {
            return CertFreeCertificateContext(handle);
        }
    }
}
