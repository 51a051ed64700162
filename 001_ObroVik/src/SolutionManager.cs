/*
 * Adds an assembly reference to a project object through late-bound reflection calls, so it needs
 * no compile-time project type. It reuses a reference found under the display name, or else adds
 * one from the file path. It then clears the reference's SpecificVersion flag if that flag is set.
 * Any exception is caught and written to trace output, so the caller gets no sign of failure.
 */
using System;
using System.Diagnostics;
using Microsoft.VisualStudio.TemplateWizard;
using EnvDTE;
namespace ObroVik
{
	/// <summary>
	/// Provides services for system wizards.
	/// </summary>
	internal class SolutionManager {
      /// <summary>
      /// Adds a reference to targetproject.
      /// </summary>
      /// <param name="TargetProjectObject">The target project.</param>
      /// <param name="ReferenceFile">The reference file.</param>
      /// <param name="ReferenceDisplayName">Display name of the reference.</param>
        internal static void AddReferenceToProject(object TargetProjectObject, string ReferenceFile, string ReferenceDisplayName) {
          try {
              object objReferences = null;
              if (TargetProjectObject != null) {
                  // A project object without a readable References property yields null here, and
                  // the method then does nothing.
                  try {
                      objReferences = TargetProjectObject.GetType().InvokeMember("References", 
                          System.Reflection.BindingFlags.GetProperty, null, TargetProjectObject, null);
                  } catch {
                      objReferences = null;
                  }
              }
              if (objReferences != null) {
                  object vsReference = null;
                  vsReference = objReferences.GetType().InvokeMember("Find",
                      System.Reflection.BindingFlags.InvokeMethod, null, objReferences, new object[] { ReferenceDisplayName });
                  // Add runs only when Find returns null, so a reference already present under the
                  // display name is not added a second time.
                  if (vsReference == null) {
                      vsReference = objReferences.GetType().InvokeMember("Add",
                          System.Reflection.BindingFlags.InvokeMethod, null, 
                          objReferences, new object[] { ReferenceFile });
                  }                  
                  if (vsReference != null) {
                      bool blnIsSpecificVersion = Convert.ToBoolean(vsReference.GetType().InvokeMember(
                          "SpecificVersion", System.Reflection.BindingFlags.GetProperty, null, vsReference, new object[] { }));   
                      // The property is written only when it reads true.
                      if (blnIsSpecificVersion) {
                          vsReference.GetType().InvokeMember("SpecificVersion",
                              System.Reflection.BindingFlags.SetProperty,
                              null, vsReference, new object[] { false });
                      }
                  }                 
              }
          }
          catch (Exception ex) {
              // Only the message is traced, and the method then returns normally.
              Trace.WriteLine(ex.Message);
          } 
        }
	}
}
