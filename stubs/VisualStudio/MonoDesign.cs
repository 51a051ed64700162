// What the stand-in designer host supplies of the .NET Framework's System.Design that Mono leaves
// unwritten. Mono's ComponentDocumentDesigner (the base of a module's root designer) throws
// NotImplementedException from Initialize, Dispose and PreFilterProperties; on the .NET Framework
// each begins with ComponentDesigner's own, which Mono has. On Mono the host patches the three to run
// just that, so a root designer derived from it initializes, offers its verbs, follows component
// changes and is disposed as in Visual Studio. The rest of that class (its document view with the
// component tray, its type-descriptor filter) stays unwritten: the host shows its own tray instead.
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using HarmonyLib;

namespace ObroVik.Stubs.VisualStudio
{
    internal static class MonoDesign
    {
        private static bool supplied;
        private static readonly Action<ComponentDesigner, IComponent> initialize =
            AccessTools.MethodDelegate<Action<ComponentDesigner, IComponent>>(AccessTools.Method(typeof(ComponentDesigner), "Initialize"), null, false);
        private static readonly Action<ComponentDesigner, bool> dispose =
            AccessTools.MethodDelegate<Action<ComponentDesigner, bool>>(AccessTools.Method(typeof(ComponentDesigner), "Dispose", new[] { typeof(bool) }), null, false);
        private static readonly Action<ComponentDesigner, IDictionary> preFilterProperties =
            AccessTools.MethodDelegate<Action<ComponentDesigner, IDictionary>>(AccessTools.Method(typeof(ComponentDesigner), "PreFilterProperties"), null, false);

        internal static void Supply()
        {
            if (supplied || Type.GetType("Mono.Runtime") == null) return;
            supplied = true;
            Harmony harmony = new Harmony("ObroVik.Stubs.VisualStudio");
            harmony.Patch(AccessTools.Method(typeof(ComponentDocumentDesigner), "Initialize"), new HarmonyMethod(typeof(MonoDesign), "Initialize"));
            harmony.Patch(AccessTools.Method(typeof(ComponentDocumentDesigner), "Dispose", new[] { typeof(bool) }), new HarmonyMethod(typeof(MonoDesign), "Dispose"));
            harmony.Patch(AccessTools.Method(typeof(ComponentDocumentDesigner), "PreFilterProperties"), new HarmonyMethod(typeof(MonoDesign), "PreFilterProperties"));
        }

        private static bool Initialize(ComponentDesigner __instance, IComponent component)
        {
            initialize(__instance, component);
            return false;
        }

        private static bool Dispose(ComponentDesigner __instance, bool disposing)
        {
            dispose(__instance, disposing);
            return false;
        }

        private static bool PreFilterProperties(ComponentDesigner __instance, IDictionary properties)
        {
            preFilterProperties(__instance, properties);
            return false;
        }
    }
}
