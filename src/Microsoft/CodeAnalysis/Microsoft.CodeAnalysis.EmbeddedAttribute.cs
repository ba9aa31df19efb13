#pragma warning disable
namespace Microsoft.CodeAnalysis
{
   /// <summary>
   /// Indicates code that was copied into the assembly.
   /// </summary>
   [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning", "3.7.112.47971")]
   [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
   [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
   [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
   [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
   internal sealed class EmbeddedAttribute : global::System.Attribute { }
}
