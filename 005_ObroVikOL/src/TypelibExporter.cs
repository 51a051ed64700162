using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ObroVik.OL
{
	/// <summary>
	/// Exports the type library of an assembly to a .tlb file beside it; TLBName is the file
	/// written by the last ExportAssembly.
	/// </summary>
	internal class TypelibExporter : ITypeLibExporterNotifySink
	{
		internal string TLBName = string.Empty;

		internal ITypeLib ExportAssembly(Assembly assembly)
		{
			TLBName = Path.ChangeExtension(assembly.Location, ".tlb");
			object typeLib = new TypeLibConverter().ConvertAssemblyToTypeLib(assembly, TLBName, TypeLibExporterFlags.None, this);
			((ICreateTypeLib)typeLib).SaveAllChanges();
			return (ITypeLib)typeLib;
		}

		public void ReportEvent(ExporterEventKind eventKind, int eventCode, string eventMsg)
		{
		}

		public object ResolveRef(Assembly assembly)
		{
			return null;
		}

		/// <summary>
		/// The part of oleaut32's ICreateTypeLib that writes the library to its file; the slots
		/// before SaveAllChanges keep the native vtable order.
		/// </summary>
		[ComImport, Guid("00020406-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface ICreateTypeLib
		{
			void CreateTypeInfo();
			void SetName();
			void SetVersion();
			void SetGuid();
			void SetDocString();
			void SetHelpFileName();
			void SetHelpContext();
			void SetLcid();
			void SetLibFlags();
			void SaveAllChanges();
		}
	}
}
