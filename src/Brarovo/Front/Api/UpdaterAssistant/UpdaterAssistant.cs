/*
 * Runs one self-update as soon as the plugin is created. A background task picks the payload
 * folder beside this assembly whose manifest declares a supported API version, makes that folder a
 * source for assembly resolution, loads its startup assembly, restores its package spec file and
 * passes the folder to the updater's self-update. Whether the update succeeds, finds no payload or
 * fails, the task then shuts the plugin context down. Dispose shares the task and its cancellation
 * source, so it can stop and wait for a running update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Updater;

namespace Brarovo.Front.Api.UpdaterAssistant
{
	/// <summary>
	/// The plugin does its work in the constructor: the update runs on a background task as soon as
	/// the plugin is created, and the plugin shuts itself down when that task ends.
	/// </summary>
	[PluginLicenseModuleId(PluginLicenseModuleId)]
	public class UpdaterAssistant : IFrontPlugin, IDisposable
	{
		private const int PluginLicenseModuleId = 21035101;
		private const string ApplyUpdateCallbackOperationEndpoint = "UpdaterAssistant/ApplyUpdateCallback";

		/// <summary>
		/// Dispose lets a running update continue for this long before the token is cancelled.
		/// </summary>
		private static readonly TimeSpan UpdateShutdownTimeout = TimeSpan.FromSeconds(5);
		private static readonly string WorkingDir = Path.GetDirectoryName(typeof(UpdaterAssistant).Assembly.Location);

		private readonly Task updateWorker;
		private readonly CancellationTokenSource ctsUpdateTerminator = new CancellationTokenSource();

		public UpdaterAssistant()
		{
			updateWorker = Task.Run(() => ProcessUpdate(ctsUpdateTerminator.Token));
		}

		private void ProcessUpdate(CancellationToken token)
		{
			PayloadInfo payload = null;
			try
			{
				// A null result becomes a FileNotFoundException so the filtered catch logs it as
				// informational. Because the filter requires payload to be null, a
				// FileNotFoundException thrown later is logged as a failure instead.
				payload = GetPayloadInfo() ?? throw new FileNotFoundException();
				PluginContext.Log.Info("Payload for update: " + payload.Root);
				EnableAssemblyResolution(payload.Root);
				// The resolver is registered first, so references of this assembly that normal
				// probing misses can be found in the payload folder.
				Assembly.LoadFrom(payload.StartupPath);
				InvokePayload(payload, token);
			}
			catch (FileNotFoundException) when (payload == null)
			{
				PluginContext.Log.Info("Payload for update is not found.");
			}
			catch (Exception ex)
			{
				if (ex is AggregateException aggregateException)
				{
					// Flatten merges nested aggregates, so the InnerException logged below is the
					// first underlying error rather than another wrapper.
					ex = aggregateException.Flatten();
				}
				PluginContext.Log.Error("Update process failed:", ex.InnerException ?? ex);
			}
			// Every catch falls through to here, so the plugin is shut down after success and
			// after failure alike.
			PluginContext.Shutdown();
		}

		public void Dispose()
		{
			if (!updateWorker.IsCompleted)
			{
				// Cancelling only signals the token, and Wait then blocks until the worker ends. A
				// worker that never checks the token keeps Dispose waiting.
				ctsUpdateTerminator.CancelAfter(UpdateShutdownTimeout);
				updateWorker.Wait();
			}
			PluginContext.Log.Info("Shutdown.");
		}

		private static bool InvokePayload(PayloadInfo payload, CancellationToken cancellationToken)
		{
			var nuspecFile = new DirectoryInfo(payload.Root)
								.EnumerateFiles("*.nuspec_", SearchOption.TopDirectoryOnly).FirstOrDefault();
			// TrimEnd drops every trailing underscore, so "pkg.nuspec_" becomes "pkg.nuspec". The
			// rename is skipped when that file already exists.
			var nuspecPath = nuspecFile?.FullName.TrimEnd('_');
			if (nuspecPath != null && !File.Exists(nuspecPath))
			{
				nuspecFile.MoveTo(nuspecPath);
			}
			return UpdaterPlugin.SelfUpdate.Execute(ApplyUpdateCallbackOperationEndpoint, payload.Root, cancellationToken);
		}

		private static void EnableAssemblyResolution(string probePath)
		{
			// The cache is filled on the first resolve, keyed by full name, from the assemblies
			// already loaded. Assemblies loaded by this handler are added to it later.
			var asmCache = new Lazy<Dictionary<string, Assembly>>(() => AppDomain.CurrentDomain.GetAssemblies().ToDictionary(assembly => assembly.FullName));
			AppDomain.CurrentDomain.AssemblyResolve += (object sender, ResolveEventArgs args) =>
			{
				if (asmCache.Value.TryGetValue(args.Name, out var loadedAsm))
				{
					return loadedAsm;
				}

				var asmName = new AssemblyName(args.Name);
				// A null or dynamic requester has no usable location, so the probe falls back to
				// this assembly's folder.
				var requestingAsmLocation = !args.RequestingAssembly?.IsDynamic == true ? args.RequestingAssembly.Location : Assembly.GetExecutingAssembly().Location;
				var probePaths = new[] { Path.GetDirectoryName(requestingAsmLocation), probePath };
				// The requester's folder is probed before the payload root, and only by simple
				// name plus ".dll".
				var asmPath = probePaths.Select(dir => Path.Combine(dir, $"{asmName.Name}.dll")).FirstOrDefault(File.Exists);
				if (asmPath != null)
				{
					var probedAsmName = AssemblyName.GetAssemblyName(asmPath);
					// A file whose identity does not match the request is ignored, and returning
					// null leaves the load to fail normally.
					if (AssemblyName.ReferenceMatchesDefinition(probedAsmName, asmName))
					{
						loadedAsm = Assembly.Load(probedAsmName);
						asmCache.Value.Add(args.Name, loadedAsm);
						return loadedAsm;
					}
				}
				return null;
			};
		}

		private static PayloadInfo GetPayloadInfo()
		{
			PayloadInfo payload = null;

			try
			{
				var supportedApi = PluginContext.Integration.GetSupportedApiVersions();
				var payloadUpdates =
								(from itemDir in Directory.EnumerateDirectories(WorkingDir, "*", SearchOption.TopDirectoryOnly)
								from manifestPath in Directory.EnumerateFiles(itemDir, "manifest.xml")
								select CreatePayloadInfo(manifestPath) into info
								where info != null && supportedApi.Contains(info.Api)
								select info)
								.OrderByDescending(info => info.Api + "R", StringComparer.OrdinalIgnoreCase);

				// This is null when no folder qualifies, or when enumeration throws.
				payload = payloadUpdates.FirstOrDefault();
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error("Failed to load payload manifest", ex);
			}

			return payload;
		}

		private static PayloadInfo CreatePayloadInfo(string manifestPath)
		{
			// One broken payload folder is skipped so that it does not hide a valid payload beside it.
			try
			{
				return PayloadInfo.Create(manifestPath);
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error("Failed to load payload manifest", ex);
				return null;
			}
		}

		sealed class PayloadInfo
		{
			private PayloadInfo(FileInfo startupFile, string api)
			{
				if (startupFile == null) throw new ArgumentNullException(nameof(startupFile));
				if (startupFile.Directory == null) throw new InvalidOperationException("Invalid payload location: " + startupFile.FullName);

				Root = startupFile.DirectoryName;
				StartupPath = startupFile.FullName;
				Api = api ?? throw new ArgumentNullException(nameof(api));
			}

			public string Root { get; }

			public string StartupPath { get; }

			public string Api { get; }

			public static PayloadInfo Create(string manifestPath)
			{
				var manifest = XDocument.Load(manifestPath);
				// A missing FileName or ApiVersion element throws here, and CreatePayloadInfo then
				// skips the folder.
				var startupFileName = manifest.XPathSelectElement("Manifest/FileName")?.Value ?? throw new InvalidOperationException("Invalid plugin manifest: " + manifestPath);
				var startupFilePath = Path.Combine(Path.GetDirectoryName(manifestPath), startupFileName);
				var startupFile = new FileInfo(startupFilePath);
				if (!startupFile.Exists) throw new FileNotFoundException(startupFilePath);
				return new PayloadInfo(startupFile, manifest.XPathSelectElement("Manifest/ApiVersion").Value);
			}
		}
	}
}
