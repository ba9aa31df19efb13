// Stand-in for the updater that an update payload ships: it applies the payload by copying its files
// over the plug-in's folder. There is no host to call back, so the callback endpoint is only logged.
using System.IO;
using System.Threading;

namespace Brarovo.Front.Api.Updater
{
	public static class UpdaterPlugin
	{
		public static class SelfUpdate
		{
			public static bool Execute(string applyUpdateCallbackOperationEndpoint, string payloadRoot, CancellationToken cancellationToken)
			{
				var pluginDir = Directory.GetParent(payloadRoot).FullName;
				foreach (var file in Directory.GetFiles(payloadRoot))
				{
					cancellationToken.ThrowIfCancellationRequested();
					File.Copy(file, Path.Combine(pluginDir, Path.GetFileName(file)), true);
				}
				PluginContext.Log.Info($"Update applied to {pluginDir}; callback endpoint: {applyUpdateCallbackOperationEndpoint}");
				return true;
			}
		}
	}
}
