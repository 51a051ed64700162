/*
 * Declares internal enumerations that give fixed integer values to project copy scopes, an execute
 * command, reference kinds, runtime library, structure member alignment, subsystem, terminal
 * server awareness and warning level settings. Every member has an explicit value, so casts depend
 * on those numbers rather than on declaration order.
 */
using System.Configuration.Install;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Build;
using Microsoft.Build.Framework;
using C = EnvDTE;


namespace ObroVik.VSTO.Wizard
{
    internal enum prjCopyProjectOption
    {
        prjRunFiles = 0,
        prjProjectFiles = 1,
        prjAllFiles = 2
    }

    internal enum prjExecCommand
    {
        prjExecCommandHandleInvalidStartupObject = 0
    }

    internal enum prjReferenceType
    {
        prjReferenceTypeAssembly = 0,
        prjReferenceTypeActiveX = 1
    }

    internal enum runtimeLibraryOption
    {
        rtMultiThreaded = 0,
        rtMultiThreadedDebug = 1,
        /// <summary>
        /// Listed out of numeric order: the debug DLL runtime is 3 while the release DLL runtime is
        /// 2.
        /// </summary>
        rtMultiThreadedDebugDLL = 3,
        rtMultiThreadedDLL = 2,
        rtSingleThreaded = 4,
        rtSingleThreadedDebug = 5
    }

    internal enum structMemberAlignOption
    {
        /// <summary>
        /// These values are codes from 1 to 5 for 1 to 16 bytes, not byte counts, so eight-byte
        /// alignment is 4; 0 means not set.
        /// </summary>
        alignEightBytes = 4,
        alignFourBytes = 3,
        alignNotSet = 0,
        alignSingleByte = 1,
        alignSixteenBytes = 5,
        alignTwoBytes = 2
    }

    internal enum subSystemOption
    {
        subSystemConsole = 1,
        subSystemNotSet = 0,
        subSystemWindows = 2
    }

    internal enum termSvrAwarenessType
    {
        termSvrAwareDefault = 0,
        termSvrAwareNo = 1,
        termSvrAwareYes = 2
    }

    internal enum warningLevelOption
    {
        /// <summary>
        /// Each value equals its level number, so level 3 casts to 3.
        /// </summary>
        warningLevel_0 = 0,
        warningLevel_1 = 1,
        warningLevel_2 = 2,
        warningLevel_3 = 3,
        warningLevel_4 = 4
    }
}
