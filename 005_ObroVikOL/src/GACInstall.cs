using System;
using System.Runtime.InteropServices;

namespace ObroVik.OL
{
	/// <summary>
	/// Global assembly cache calls through fusion.dll (Windows only). Assemblies are added and
	/// removed with a file-path install reference, so that every product that shares an assembly
	/// holds its own reference and the last one to go removes it.
	/// </summary>
	internal class GACInstall
	{
		private static readonly Guid FUSION_REFCOUNT_FILEPATH_GUID = new Guid("b02f9d65-fb77-4f7a-afa5-b391309f11c9");
		private const uint IASSEMBLYCACHE_INSTALL_FLAG_REFRESH = 0x1;
		private const uint CANOF_PARSE_DISPLAY_NAME = 0x1;

		[DllImport("fusion.dll", CharSet = CharSet.Unicode)]
		private static extern int CreateAssemblyCache(out IAssemblyCache ppAsmCache, uint dwReserved);

		[DllImport("fusion.dll", CharSet = CharSet.Unicode)]
		private static extern int CreateAssemblyNameObject(out IntPtr ppAssemblyNameObj, string szAssemblyName, uint dwFlags, IntPtr pvReserved);

		[DllImport("fusion.dll", CharSet = CharSet.Unicode)]
		private static extern int CreateInstallReferenceEnum(out IInstallReferenceEnum ppRefEnum, IntPtr pName, uint dwFlags, IntPtr pvReserved);

		[ComImport, Guid("56b1a988-7c0c-4aa2-8639-c3eb5a90226f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IInstallReferenceEnum
		{
			[PreserveSig]
			int GetNextInstallReferenceItem([MarshalAs(UnmanagedType.IUnknown)] out object ppRefItem, uint dwFlags, IntPtr pvReserved);
		}

		private static IAssemblyCache GetCache()
		{
			IAssemblyCache cache;
			Marshal.ThrowExceptionForHR(CreateAssemblyCache(out cache, 0));
			return cache;
		}

		/// <summary>Runs action with the install reference marshalled as fusion reads it.</summary>
		private static int WithReference(string reference, Func<IntPtr, int> action)
		{
			FUSION_INSTALL_REFERENCE installReference = new FUSION_INSTALL_REFERENCE();
			installReference.cbSize = (uint)Marshal.SizeOf(typeof(FUSION_INSTALL_REFERENCE));
			installReference.guidScheme = FUSION_REFCOUNT_FILEPATH_GUID;
			installReference.szIdentifier = reference;
			installReference.szNonCannonicalData = string.Empty;
			IntPtr pReference = Marshal.AllocHGlobal((int)installReference.cbSize);
			try
			{
				Marshal.StructureToPtr(installReference, pReference, false);
				return action(pReference);
			}
			finally
			{
				Marshal.DestroyStructure(pReference, typeof(FUSION_INSTALL_REFERENCE));
				Marshal.FreeHGlobal(pReference);
			}
		}

		internal static bool IsInstalled(string assemblyName)
		{
			ASSEMBLY_INFO info = new ASSEMBLY_INFO();
			info.cbAssemblyInfo = (uint)Marshal.SizeOf(typeof(ASSEMBLY_INFO));
			info.cchBuf = 1024;
			info.pszCurrentAssemblyPathBuf = new string('\0', (int)info.cchBuf);
			IntPtr pInfo = Marshal.AllocHGlobal((int)info.cbAssemblyInfo);
			try
			{
				Marshal.StructureToPtr(info, pInfo, false);
				return GetCache().QueryAssemblyInfo(0, assemblyName, pInfo) == 0;
			}
			finally
			{
				Marshal.DestroyStructure(pInfo, typeof(ASSEMBLY_INFO));
				Marshal.FreeHGlobal(pInfo);
			}
		}

		internal static void AddAssemblyToCache(string assemblyPath, string reference)
		{
			IAssemblyCache cache = GetCache();
			Marshal.ThrowExceptionForHR(WithReference(reference,
				pReference => cache.InstallAssembly(IASSEMBLYCACHE_INSTALL_FLAG_REFRESH, assemblyPath, pReference)));
		}

		internal static void RemoveAssemblyFromCache(string assemblyName, string reference)
		{
			IAssemblyCache cache = GetCache();
			uint disposition;
			Marshal.ThrowExceptionForHR(WithReference(reference,
				pReference => cache.UninstallAssembly(0, assemblyName, pReference, out disposition)));
		}

		/// <summary>The number of install references that hold the assembly in the cache.</summary>
		internal static int GetReferenceCount(string assemblyName)
		{
			IntPtr name;
			Marshal.ThrowExceptionForHR(CreateAssemblyNameObject(out name, assemblyName, CANOF_PARSE_DISPLAY_NAME, IntPtr.Zero));
			try
			{
				IInstallReferenceEnum references;
				if (CreateInstallReferenceEnum(out references, name, 0, IntPtr.Zero) != 0)
					return 0;
				int count = 0;
				object item;
				while (references.GetNextInstallReferenceItem(out item, 0, IntPtr.Zero) == 0)
					count++;
				return count;
			}
			finally
			{
				Marshal.Release(name);
			}
		}
	}
}
