#pragma warning disable
using System;
using global::System.Reflection;

/// <summary>
/// Provides strongly-typed access to MSBuild properties within your compilation.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.7.112.47971")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
static class ThisAssembly {
	/// <summary>
	/// Gets the Git commit Id.
	/// </summary>
	internal const string GitCommitId = "cfc0856301d24770769d09848302f63a68490536";
	/// <summary>
	/// Gets the Build AssemblyConfiguration.
	/// </summary>
	internal const string AssemblyConfiguration = "Updater.V7";
	/// <summary>
	/// Gets the Build AssemblyFileVersion.
	/// </summary>
	internal const string AssemblyFileVersion = "9.1.28.53184";
	/// <summary>
	/// Gets the Build AssemblyInformationalVersion.
	/// </summary>
	internal const string AssemblyInformationalVersion = "9.1.28+cfc0856301";
	/// <summary>
	/// Gets the Build AssemblyName.
	/// </summary>
	internal const string AssemblyName = "Brarovo.Front.Api.UpdaterAssistant";
	/// <summary>
	/// Gets the Build AssemblyTitle.
	/// </summary>
	internal const string AssemblyTitle = "Brarovo.Front.Api.UpdaterAssistant";
	/// <summary>
	/// Gets the Build AssemblyVersion.
	/// </summary>
	internal const string AssemblyVersion = "9.1.0.0";
	/// <summary>
	/// Gets the Build RootNamespace.
	/// </summary>
	internal const string RootNamespace = "Brarovo.Front.Api.UpdaterAssistant";
	/// <summary>
	/// Gets the Git commit date.
	/// </summary>
	internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(639100184460000000, global::System.DateTimeKind.Utc);
	/// <summary>
	/// Gets the Git commit author date.
	/// </summary>
	internal static readonly global::System.DateTime GitCommitAuthorDate = new global::System.DateTime(639100184460000000, global::System.DateTimeKind.Utc);
	/// <summary>
	/// Gets the Build IsPublicRelease.
	/// </summary>
	internal const bool IsPublicRelease = true;
	/// <summary>
	/// Gets the Build IsPrerelease.
	/// </summary>
	internal const bool IsPrerelease = false;
}
