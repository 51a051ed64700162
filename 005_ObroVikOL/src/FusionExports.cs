/*
 * Declares the interop types for a native assembly-cache COM interface. The structs use sequential
 * Unicode layout, so their string fields marshal as LPWStr pointers. The flag and index enums have
 * an explicit Int32 backing, so they pass as native integers. IAssemblyCache is bound to its COM
 * interface ID through ComImport. Nothing here holds state or runs code: callers get an
 * IAssemblyCache object, fill the structs and enums, and read back an integer HRESULT from each
 * call.
 */
using System;
using System.Runtime.InteropServices;

namespace ObroVik.OL
{

/// <summary>
/// Field order and types must stay as declared, because sequential layout maps them one-to-one onto
/// the native record. QueryAssemblyInfo takes this record only as a raw IntPtr, so the caller has
/// to marshal it into unmanaged memory and back.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
internal struct ASSEMBLY_INFO
{
    public uint cbAssemblyInfo;
    public uint dwAssemblyFlags;
    public UInt64 uliAssemblySizeInKB;
    [MarshalAs(UnmanagedType.LPWStr)]public
        string pszCurrentAssemblyPathBuf;
    public uint cchBuf;
};

/// <summary>
/// Bit flags meant to be OR-ed together. ASM_CMPF_ALL is the OR of the eight bits from 0x1 to 0x80,
/// which is 0xFF, while ASM_CMPF_DEFAULT at 0x100 lies outside that mask.
/// </summary>
internal enum ASM_CMP_FLAGS : Int32
{
    ASM_CMPF_NAME                   = 0x1,
    ASM_CMPF_MAJOR_VERSION          = 0x2,
    ASM_CMPF_MINOR_VERSION          = 0x4,
    ASM_CMPF_BUILD_NUMBER           = 0x8,
    ASM_CMPF_REVISION_NUMBER        = 0x10,
    ASM_CMPF_PUBLIC_KEY_TOKEN       = 0x20,
    ASM_CMPF_CULTURE                = 0x40,
    ASM_CMPF_CUSTOM                 = 0x80,
    ASM_CMPF_ALL                    = ASM_CMPF_NAME |
                                      ASM_CMPF_MAJOR_VERSION |
                                      ASM_CMPF_MINOR_VERSION |
                                      ASM_CMPF_BUILD_NUMBER |
                                      ASM_CMPF_REVISION_NUMBER |
                                      ASM_CMPF_PUBLIC_KEY_TOKEN |
                                      ASM_CMPF_CULTURE |
                                      ASM_CMPF_CUSTOM,
    ASM_CMPF_DEFAULT                = 0x100
}

#region StructsAndEnums
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
internal struct FUSION_INSTALL_REFERENCE
{
    public uint    cbSize;
    public uint    dwFlags;
    public Guid    guidScheme;
    [MarshalAs(UnmanagedType.LPWStr)]public
        String  szIdentifier;
    [MarshalAs(UnmanagedType.LPWStr)]public
        String  szNonCannonicalData;
};

internal enum ASM_DISPLAY_FLAGS : Int32
{
    ASM_DISPLAYF_VERSION             = 0x1,
    ASM_DISPLAYF_CULTURE             = 0x2,
    ASM_DISPLAYF_PUBLIC_KEY_TOKEN    = 0x4,
    ASM_DISPLAYF_PUBLIC_KEY          = 0x8,
    ASM_DISPLAYF_CUSTOM              = 0x10,
    ASM_DISPLAYF_PROCESSORARCHITECTURE = 0x20,
    ASM_DISPLAYF_LANGUAGEID          = 0x40
}

/// <summary>
/// Values are implicit and count up from 0, so ASM_NAME_MVID is 19 and ASM_NAME_MAX_PARAMS is 20;
/// inserting or moving a member shifts every later value.
/// </summary>
internal enum ASM_NAME : Int32
{
    ASM_NAME_PUBLIC_KEY = 0,
    ASM_NAME_PUBLIC_KEY_TOKEN,
    ASM_NAME_HASH_VALUE,
    ASM_NAME_NAME,
    ASM_NAME_MAJOR_VERSION,
    ASM_NAME_MINOR_VERSION,
    ASM_NAME_BUILD_NUMBER,
    ASM_NAME_REVISION_NUMBER,
    ASM_NAME_CULTURE,
    ASM_NAME_PROCESSOR_ID_ARRAY,
    ASM_NAME_OSINFO_ARRAY,
    ASM_NAME_HASH_ALGID,
    ASM_NAME_ALIAS,
    ASM_NAME_CODEBASE_URL,
    ASM_NAME_CODEBASE_LASTMOD,
    ASM_NAME_NULL_PUBLIC_KEY,
    ASM_NAME_NULL_PUBLIC_KEY_TOKEN,
    ASM_NAME_CUSTOM,
    ASM_NAME_NULL_CUSTOM,
    ASM_NAME_MVID,
    ASM_NAME_MAX_PARAMS // MAX_PARAMS Must be last.
};

internal enum CREATE_ASM_NAME_OBJ_FLAGS : int
{
    CANOF_PARSE_DISPLAY_NAME = 0x1 ,
    CANOF_SET_DEFAULT_VALUES = 0x2
};
#endregion

#region IAssemblyCache
    /// <summary>
    /// PreserveSig on each method returns the raw HRESULT as Int32 instead of throwing, so callers
    /// must test for negative values themselves. The declaration order of the methods fixes their
    /// vtable slots.
    /// </summary>
    [ComImport, Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae"),
              InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAssemblyCache
    {
        [PreserveSig]
        Int32 UninstallAssembly(
            [In] UInt32 dwFlags,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName,
            [In] IntPtr pvReserved,
            out UInt32 pulDisposition);          

        [PreserveSig]
        Int32 QueryAssemblyInfo(
            [In] UInt32 dwFlags,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName,
            [In] IntPtr pAsmInfo);                              

        [PreserveSig]
        Int32 CreateAssemblyCacheItem(
            [In] UInt32 dwFlags,
            [In] IntPtr pvReserved,
            out IntPtr ppAsmItem,
            [In,MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName);   

        [PreserveSig]
        Int32 CreateAssemblyScavenger(
            out object ppAsmScavenger);     

        [PreserveSig]
        Int32 InstallAssembly(
            [In] UInt32 dwFlags,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszManifestFilePath, 
            [In] IntPtr pvReserved);                    
    } // IAssemblyCache
#endregion
} // ObroVik.OL
