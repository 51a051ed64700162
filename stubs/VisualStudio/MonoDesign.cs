// What the stand-in designer host supplies of the .NET Framework's System.Design that Mono leaves
// unwritten. Mono's ComponentDocumentDesigner (the base of a module's root designer) throws
// NotImplementedException from Initialize, Dispose and PreFilterProperties; on the .NET Framework
// each begins with ComponentDesigner's own, which Mono has. On Mono the host patches the three to run
// just that, so a root designer derived from it initializes, offers its verbs, follows component
// changes and is disposed as in Visual Studio. The rest of that class (its document view with the
// component tray, its type-descriptor filter) stays unwritten: the host shows its own tray instead.
// For the host's undo engine it also supplies what Mono's property grid and CodeDom serializers leave
// out, so that a cancelled designer transaction is rolled back (each patch says what it supplies).
using System;
using System.CodeDom;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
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
            Type gridEntry = typeof(PropertyGrid).Assembly.GetType("System.Windows.Forms.PropertyGridInternal.GridEntry");
            harmony.Patch(AccessTools.Method(gridEntry, "System.ComponentModel.ITypeDescriptorContext.OnComponentChanging"), new HarmonyMethod(typeof(MonoDesign), "OnComponentChanging"));
            harmony.Patch(AccessTools.Method(gridEntry, "System.ComponentModel.ITypeDescriptorContext.OnComponentChanged"), new HarmonyMethod(typeof(MonoDesign), "OnComponentChanged"));
            harmony.Patch(AccessTools.Method(typeof(CollectionCodeDomSerializer), "SerializeCollection"), null, new HarmonyMethod(typeof(MonoDesign), "SerializeCollection"));
            harmony.Patch(AccessTools.Method(typeof(CodeDomSerializer).Assembly.GetType("System.ComponentModel.Design.Serialization.PropertyCodeDomSerializer"), "SerializeContentProperty"),
                new HarmonyMethod(typeof(MonoDesign), "SerializeContentProperty"));
            harmony.Patch(AccessTools.Method(typeof(ImageListCodeDomSerializer), "Serialize"), new HarmonyMethod(typeof(MonoDesign), "SerializeImageList"));
            harmony.Patch(AccessTools.Method(typeof(ImageListCodeDomSerializer), "Deserialize"), new HarmonyMethod(typeof(MonoDesign), "DeserializeImageList"));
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

        // The property grid's context of an editor tells the designer that the property's owner changes
        // (Mono's leaves both empty), so the undo engine records the edited property.
        private static bool OnComponentChanging(object __instance, ref bool __result)
        {
            ITypeDescriptorContext context = (ITypeDescriptorContext)__instance;
            IComponentChangeService changes = (IComponentChangeService)context.GetService(typeof(IComponentChangeService));
            if (changes != null) changes.OnComponentChanging(context.Instance, context.PropertyDescriptor);
            __result = true;
            return false;
        }

        private static bool OnComponentChanged(object __instance)
        {
            ITypeDescriptorContext context = (ITypeDescriptorContext)__instance;
            IComponentChangeService changes = (IComponentChangeService)context.GetService(typeof(IComponentChangeService));
            if (changes != null) changes.OnComponentChanged(context.Instance, context.PropertyDescriptor, null, null);
            return false;
        }

        // A collection written whole (as the undo engine records a changed member) begins with Clear(), so
        // reading it back puts back just those items; Mono's writes only the Adds.
        private static void SerializeCollection(IDesignerSerializationManager manager, CodeExpression targetExpression, ref object __result)
        {
            if (manager.Context[typeof(SerializeAbsoluteContext)] == null) return;
            CodeStatementCollection statements = __result as CodeStatementCollection ?? new CodeStatementCollection();
            statements.Insert(0, new CodeExpressionStatement(new CodeMethodInvokeExpression(targetExpression, "Clear")));
            __result = statements;
        }

        // A content property without a value (a ribbon control's Items where it has none) writes nothing; Mono's throws.
        private static bool SerializeContentProperty(object instance, PropertyDescriptor descriptor)
        {
            return descriptor.GetValue(instance) != null;
        }

        // Mono's ImageListCodeDomSerializer is unwritten: an image list is written and read as any component is.
        private static bool SerializeImageList(IDesignerSerializationManager manager, object value, ref object __result)
        {
            __result = ((CodeDomSerializer)manager.GetSerializer(typeof(Component), typeof(CodeDomSerializer))).Serialize(manager, value);
            return false;
        }

        private static bool DeserializeImageList(IDesignerSerializationManager manager, object codeObject, ref object __result)
        {
            __result = ((CodeDomSerializer)manager.GetSerializer(typeof(Component), typeof(CodeDomSerializer))).Deserialize(manager, codeObject);
            return false;
        }
    }
}
