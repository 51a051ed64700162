/*
 * Adds, finds and names assembly references on a Visual Studio project object by one of two routes
 * chosen by IsChrome. When it is true, objects are cast to the COM interfaces declared here and
 * called through them. When it is false, the same members are reached by name with reflection's
 * InvokeMember. AddReferenceToProject calls FindReference first, so an existing reference with the
 * given name is returned instead of being added again. ExistsReference runs the same lookup only
 * to answer yes or no. No state is kept between calls.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Resources;
using EnvDTE;
using Microsoft.Win32;


namespace ObroVik.OL
{
	class SolutionManager
	{
		#region ' *** Interops for Dynamic Helpers ***
		/// <summary>
		/// Values follow declaration order (0, 1, 2) and reach COM as those integers, so reordering
		/// members changes what CopyProject receives.
		/// </summary>
		internal enum prjCopyProjectOption
		{
			prjRunFiles,
			prjProjectFiles,
			prjAllFiles
		}

		/// <summary>
		/// Casting a COM object to this ComImport interface queries it by this Guid. Calls then go
		/// through slots fixed by member order, so members must keep this order and these DispIds.
		/// </summary>
		[Guid("35D6FB50-35B6-4C81-B91C-3930B0D95386"), ComImport]
		internal interface Reference
		{
			[DispId(1)]
			object DTE { [DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(2)]
			SolutionManager.References Collection { [DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(3)]
			object ContainingProject { [DispId(3)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(4)]
			void Remove();
			[DispId(5)]
			string Name { [DispId(5)] [return: MarshalAs(UnmanagedType.BStr)] get; }
			[DispId(6)]
			SolutionManager.prjReferenceType Type { [DispId(6)] get; }
			[DispId(7)]
			string Identity { [DispId(7)] [return: MarshalAs(UnmanagedType.BStr)] get; }
			[DispId(8)]
			string Path { [DispId(8)] [return: MarshalAs(UnmanagedType.BStr)] get; }
			[DispId(9)]
			string Description { [DispId(9)] [return: MarshalAs(UnmanagedType.BStr)] get; }
			[DispId(10)]
			string Culture { [DispId(10)] [return: MarshalAs(UnmanagedType.BStr)] get; }
			[DispId(11)]
			int MajorVersion { [DispId(11)] get; }
			[DispId(12)]
			int MinorVersion { [DispId(12)] get; }
			[DispId(13)]
			int RevisionNumber { [DispId(13)] get; }
			[DispId(14)]
			int BuildNumber { [DispId(14)] get; }
			[DispId(15)]
			bool StrongName { [DispId(15)] get; }
			[DispId(16)]
			object SourceProject { [DispId(16)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(17)]
			bool CopyLocal { [DispId(17)] get; [param: In] [DispId(17)] set; }
			[DispId(18)]
			object this[string ExtenderName] { [DispId(18)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
			[DispId(19)]
			object ExtenderNames { [DispId(19)] [return: MarshalAs(UnmanagedType.Struct)] get; }
			[DispId(20)]
			string ExtenderCATID { [DispId(20)] [return: MarshalAs(UnmanagedType.BStr)] get; }
			[DispId(21)]
			string PublicKeyToken { [DispId(21)] [return: MarshalAs(UnmanagedType.BStr)] get; }
			[DispId(22)]
			string Version { [DispId(22)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		}

		/// <summary>
		/// Item takes its index as a VARIANT, and DefaultMember marks it as the collection's
		/// default member.
		/// </summary>
		[Guid("B8758EE4-0553-4BC9-8432-440449D35C14"), DefaultMember("Item"), ComImport]
		internal interface References : System.Collections.IEnumerable
		{
			[DispId(1)]
			object DTE { [DispId(1)] [return: MarshalAs(UnmanagedType.Interface)]	get; }
			[DispId(2)]
			object Parent { [DispId(2)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
			[DispId(3)]
			object ContainingProject { [DispId(3)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(4)]
			int Count { [DispId(4)] get; }
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			SolutionManager.Reference Item([In, MarshalAs(UnmanagedType.Struct)] object index);
			/// <summary>
			/// DispId -4 is the standard enumerator id. The custom marshaler wraps the COM
			/// enumerator as an IEnumerator so foreach can walk the collection.
			/// </summary>
			[DispId(-4)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler))]
			System.Collections.IEnumerator GetEnumerator();
			[DispId(5)]
			[return: MarshalAs(UnmanagedType.Interface)]
			SolutionManager.Reference Find([In, MarshalAs(UnmanagedType.BStr)] string bstrIdentity);
			[DispId(6)]
			[return: MarshalAs(UnmanagedType.Interface)]
			SolutionManager.Reference Add([In, MarshalAs(UnmanagedType.BStr)] string bstrPath);
			[DispId(7)]
			[return: MarshalAs(UnmanagedType.Interface)]
			SolutionManager.Reference AddActiveX([In, MarshalAs(UnmanagedType.BStr)] string bstrTypeLibGuid, [In] int lMajorVer = 0, [In] int lMinorVer = 0, [In] int lLocaleId = 0, [In, MarshalAs(UnmanagedType.BStr)] string bstrWrapperTool = "");
			[DispId(8)]
			[return: MarshalAs(UnmanagedType.Interface)]
			SolutionManager.Reference AddProject([In, MarshalAs(UnmanagedType.Interface)] object pProject);
		}

		internal enum prjExecCommand
		{
			prjExecCommandHandleInvalidStartupObject
		}

		internal enum prjReferenceType
		{
			prjReferenceTypeAssembly,
			prjReferenceTypeActiveX
		}

		/// <summary>
		/// The IsChrome routes cast the project object straight to this interface. An object that
		/// does not expose it throws InvalidCastException at the cast.
		/// </summary>
		[Guid("2CFB826F-F6BF-480D-A546-95A0381CC411"), ComImport]
		internal interface VSProject
		{
			[DispId(1)]
			SolutionManager.References References { [DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(2)]
			object BuildManager { [DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(3)]
			object DTE { [DispId(3)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(4)]
			object Project { [DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(5)]
			[return: MarshalAs(UnmanagedType.Interface)]
			object CreateWebReferencesFolder();
			[DispId(6)]
			object WebReferencesFolder { [DispId(6)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(7)]
			[return: MarshalAs(UnmanagedType.Interface)]
			object AddWebReference([In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);
			[DispId(8)]
			string TemplatePath { [DispId(8)] [return: MarshalAs(UnmanagedType.BStr)] get; }
			[DispId(9)]
			void Refresh();
			[DispId(10)]
			bool WorkOffline { [DispId(10)] set; }
			[DispId(11)]
			object Imports { [DispId(11)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(12)]
			object Events { [DispId(12)] [return: MarshalAs(UnmanagedType.Interface)] get; }
			[DispId(13)]
			void CopyProject([In, MarshalAs(UnmanagedType.BStr)] string bstrDestFolder, [In, MarshalAs(UnmanagedType.BStr)] string bstrDestUNCPath, [In] SolutionManager.prjCopyProjectOption copyProjectOption, [In, MarshalAs(UnmanagedType.BStr)] string bstrUsername, [In, MarshalAs(UnmanagedType.BStr)] string bstrPassword);
			[DispId(14)]
			void Exec([In] SolutionManager.prjExecCommand command, int bSuppressUI, [In, MarshalAs(UnmanagedType.Struct)] object varIn, [MarshalAs(UnmanagedType.Struct)] out object pVarOut);
			[DispId(15)]
			void GenerateKeyPairFiles([In, MarshalAs(UnmanagedType.BStr)] string strPublicPrivateFile, [In, MarshalAs(UnmanagedType.BStr)] string strPublicOnlyFile = "0");
			[DispId(16)]
			[return: MarshalAs(UnmanagedType.BStr)]
			string GetUniqueFilename([In, MarshalAs(UnmanagedType.IDispatch)] object pDispatch, [In, MarshalAs(UnmanagedType.BStr)] string bstrRoot, [In, MarshalAs(UnmanagedType.BStr)] string bstrDesiredExt);
		}
		#endregion

		/// <summary>
		/// Returns the reference named ReferenceDisplayName, adding ReferenceFile only when Find
		/// returns null. Returns null when the project is null, References cannot be read, or any
		/// later step throws, in which case the message goes to Trace. Called twice with the same
		/// name, the second call returns the reference the first one added.
		/// </summary>
		internal static object AddReferenceToProject(object TargetProjectObject, string ReferenceFile, string ReferenceDisplayName, bool IsChrome)
		{
			try
			{
				object References = null;
				if (TargetProjectObject != null)
				{
					// A failed cast or missing References property is swallowed and becomes null,
					// so the method returns null without logging.
					try
					{
						if (IsChrome) References = ((VSProject)TargetProjectObject).References;
						else References = TargetProjectObject.GetType().InvokeMember("References",
							BindingFlags.GetProperty, null, TargetProjectObject, null);
					}
					catch { References = null; }
				}
				if (References != null)
				{
					object reference = null;			
					reference = FindReference(References, ReferenceDisplayName, IsChrome);
					if (reference == null)
					{
						if (IsChrome)
						  reference = ((References)References).Add(ReferenceFile);
						else
						   reference = References.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, References, new object[] { ReferenceFile });
					}
					// SpecificVersion is read on both routes, but only the non-Chrome route sets
					// it to false. A missing property or a rejected write lands in the empty
					// catch, and the reference is still returned.
					if (reference != null)
					{
						try
						{
							Boolean fSpecificVersion = Convert.ToBoolean(reference.GetType().InvokeMember("SpecificVersion",
								BindingFlags.GetProperty, null, reference, new object[0]));
							if (fSpecificVersion)
							{
								if (IsChrome)
								{ ;}
								else
									reference.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, reference,
										new object[] { false });
							}
						}
						catch { }
					}
					return reference;					
				}
			}
			catch(Exception ex) { Trace.WriteLine(ex.Message); }
			return null;
		}

		/// <summary>
		/// Uses the same References lookup but only calls Find. A null project, an unreadable
		/// collection or any exception all give false, so false does not by itself mean the
		/// reference is absent.
		/// </summary>
		internal static bool ExistsReference(object TargetProjectObject, string ReferenceDisplayName, bool IsChrome)
		{
			try
			{
				object References = null;
				if (TargetProjectObject != null)
				{
					try
					{
						if (IsChrome) References = ((VSProject)TargetProjectObject).References;
						else References = TargetProjectObject.GetType().InvokeMember("References",
							BindingFlags.GetProperty, null, TargetProjectObject, null);
					}
					catch { References = null; }
				}
				if (References != null)
				{
					object reference = null;
					if (IsChrome)
						reference = ((References)References).Find(ReferenceDisplayName);
					else
						reference = References.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, References,
							new object[] { ReferenceDisplayName });
					return reference != null;
				}
				else
					return false;
			}
			catch(Exception ex) { Trace.WriteLine(ex.Message); } 
			return false;
		}


		/// <summary>
		/// Has no try/catch, so a rejected cast or a throwing Find reaches the caller. Only a null
		/// collection is handled, by returning null.
		/// </summary>
		internal static object FindReference(object refManager, string bstrIdentity, bool IsChrome)
		{
			if (refManager == null) return null;
			object reference = null;
			if (IsChrome)
				reference = ((References)refManager).Find(bstrIdentity);
			else
				reference = refManager.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, refManager,
								new object[] { bstrIdentity });
			return reference;
		}

		/// <summary>
		/// Returns string.Empty for a null reference. On the late-bound route, Convert.ToString
		/// also turns a null Name into string.Empty.
		/// </summary>
		internal static string ReferenceName(object adxxReference, bool IsChrome)
		{
			if (adxxReference == null) return string.Empty;
			string name = string.Empty;
			if (IsChrome)
				name = ((Reference)adxxReference).Name;
			else
				name = Convert.ToString(adxxReference.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, 
							adxxReference, new object[0]));
			return name;
		}

		/// <summary>
		/// Has no null check or catch: a null vsProject throws NullReferenceException on either
		/// route.
		/// </summary>
		internal static object GetReferences(object vsProject, bool IsChrome)
		{
			object references = null;
			if (IsChrome)
				references = ((VSProject)vsProject).References;
			else
				references = vsProject.GetType().InvokeMember("References", BindingFlags.GetProperty, null, vsProject, null);
			return references;
		}
	}
}
