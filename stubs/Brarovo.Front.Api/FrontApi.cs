// Stand-in for the plug-in API of the host program Brarovo Front, which is not rebuilt here: only the
// members that the plug-in calls, plus what a host needs to play its part (the API versions it
// supports, and a wait for the plug-in's request to be unloaded).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Brarovo.Front.Api
{
	public interface IFrontPlugin : IDisposable
	{
	}

	public static class PluginContext
	{
		private static readonly SemaphoreSlim shutdownRequests = new SemaphoreSlim(0);

		public static PluginLog Log { get; } = new PluginLog();

		public static PluginIntegration Integration { get; } = new PluginIntegration();

		/// <summary>
		/// The plug-in asks the host to unload it.
		/// </summary>
		public static void Shutdown()
		{
			shutdownRequests.Release();
		}

		/// <summary>
		/// Host side: waits until a plug-in has called <see cref="Shutdown"/>; false on timeout.
		/// </summary>
		public static bool WaitForShutdown(TimeSpan timeout)
		{
			return shutdownRequests.Wait(timeout);
		}
	}

	public sealed class PluginLog
	{
		public void Info(string message)
		{
			Console.WriteLine("INFO " + message);
		}

		public void Error(string message, Exception ex)
		{
			Console.WriteLine($"ERROR {message} {ex.GetType().FullName}: {ex.Message}");
		}
	}

	public sealed class PluginIntegration
	{
		private string[] supportedApiVersions = new string[0];

		/// <summary>
		/// Host side: the API version names that the host supports, e.g. "V7".
		/// </summary>
		public void SetSupportedApiVersions(params string[] versions)
		{
			supportedApiVersions = versions;
		}

		public IEnumerable<string> GetSupportedApiVersions()
		{
			return supportedApiVersions;
		}
	}
}

namespace Brarovo.Front.Api.Attributes
{
	/// <summary>
	/// The licence module id that the host reads from a plug-in class; metadata only.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class PluginLicenseModuleIdAttribute : Attribute
	{
		public PluginLicenseModuleIdAttribute(int moduleId)
		{
			ModuleId = moduleId;
		}

		public int ModuleId { get; }
	}
}
