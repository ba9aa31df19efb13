/*
 * Each test drives the plug-in as the host would. It lays out payload folders beside the plug-in
 * dll, sets the API versions the host claims to support, and runs the plug-in until it asks to
 * shut down. It then compares the lines the plug-in wrote to the console and checks which files
 * ended up where. Every folder or file a test creates goes into laidOut, so Dispose deletes it
 * after that test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Brarovo.Front.Api.UpdaterAssistant.Tests
{
	/// <summary>
	/// The plug-in reads its payloads from the folder its dll is in, the test output folder here, so
	/// every test is in this one class and they run in sequence.
	/// </summary>
	public class UpdaterAssistantTests : IDisposable
	{
		private const string UpdaterFileName = "Brarovo.Front.Api.Updater.dll";

		/// <summary>
		/// Payload folders are created here as "payload-&lt;name&gt;" subfolders.
		/// </summary>
		private static readonly string PluginDir = Path.GetDirectoryName(typeof(UpdaterAssistant).Assembly.Location);

		/// <summary>
		/// xUnit builds a new instance for each test, so this list holds only the current test's
		/// paths.
		/// </summary>
		private readonly List<string> laidOut = new List<string>();

		[Fact]
		public void UpdateApplied()
		{
			// V6 and V7Preview1 are supported, yet the expected log names only the V7 payload, so
			// these one-byte updater files are never loaded.
			foreach (var api in new[] { "V6", "V7Preview1", "V8" })
			{
				LayOutPayload(api, Manifest(api), (UpdaterFileName, new byte[] { 1 }));
			}
			// The manifest has no FileName, and the expected log opens with the error for this
			// folder.
			var broken = LayOutPayload("Broken", "<Manifest><ApiVersion>V7</ApiVersion></Manifest>");
			var updater = ReadUpdaterAssembly();
			// The run is expected to rename "X.nuspec_" to "X.nuspec" inside the payload (checked
			// below).
			var payload = LayOutPayload("V7", Manifest("V7"), (UpdaterFileName, updater), ("X.nuspec_", new byte[] { 1 }));
			// The updater stub copies every file in the payload root into PluginDir, so those
			// copies are registered for deletion too.
			laidOut.AddRange(new[] { UpdaterFileName, "manifest.xml", "X.nuspec" }.Select(file => Path.Combine(PluginDir, file)));

			var log = RunPlugin("V6", "V7", "V7Preview1");

			Assert.Equal(
				new[]
				{
					"ERROR Failed to load payload manifest System.InvalidOperationException: Invalid plugin manifest: " + Path.Combine(broken, "manifest.xml"),
					"INFO Payload for update: " + payload,
					$"INFO Update applied to {PluginDir}; callback endpoint: UpdaterAssistant/ApplyUpdateCallback",
					"INFO Shutdown.",
				},
				log);
			Assert.False(File.Exists(Path.Combine(payload, "X.nuspec_")));
			Assert.True(File.Exists(Path.Combine(payload, "X.nuspec")));
			Assert.Equal(updater, File.ReadAllBytes(Path.Combine(PluginDir, UpdaterFileName)));
			Assert.True(File.Exists(Path.Combine(PluginDir, "X.nuspec")));
		}

		[Fact]
		public void NothingToApply()
		{
			Assert.Equal(new[] { "INFO Payload for update is not found.", "INFO Shutdown." }, RunPlugin("V7"));

			LayOutPayload("V8", Manifest("V8"), (UpdaterFileName, ReadUpdaterAssembly()));
			// Neither V6 nor V7 matches the V8 payload, so no updater is copied.
			Assert.Equal(new[] { "INFO Payload for update is not found.", "INFO Shutdown." }, RunPlugin("V6", "V7"));
			Assert.False(File.Exists(Path.Combine(PluginDir, UpdaterFileName)));
		}

		[Fact]
		public void BrokenPayload()
		{
			var noFileName = LayOutPayload("NoFileName", "<Manifest><ApiVersion>V7</ApiVersion></Manifest>");
			var log = RunPlugin("V7");
			Assert.Equal(3, log.Length);
			Assert.StartsWith("ERROR Failed to load payload manifest System.InvalidOperationException: Invalid plugin manifest: ", log[0]);
			Assert.Equal(new[] { "INFO Payload for update is not found.", "INFO Shutdown." }, log.Skip(1));
			// Deleted now so the next run sees only the NotAssembly payload; Dispose's File.Delete
			// on the missing path does nothing.
			Directory.Delete(noFileName, true);

			var notAssembly = LayOutPayload("NotAssembly", Manifest("V7"), (UpdaterFileName, new byte[] { 1, 2, 3 }));
			log = RunPlugin("V7");
			Assert.Equal(3, log.Length);
			Assert.Equal("INFO Payload for update: " + notAssembly, log[0]);
			// The payload is found, but three bytes are not an assembly; the plug-in still shuts
			// down.
			Assert.StartsWith("ERROR Update process failed: System.BadImageFormatException", log[1]);
			Assert.Equal("INFO Shutdown.", log[2]);
		}

		public void Dispose()
		{
			foreach (var path in laidOut)
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
				else
				{
					File.Delete(path);
				}
			}
		}

		private static string Manifest(string apiVersion)
		{
			return $"<Manifest><FileName>{UpdaterFileName}</FileName><ApiVersion>{apiVersion}</ApiVersion></Manifest>";
		}

		private static byte[] ReadUpdaterAssembly()
		{
			// The real updater dll is embedded as a resource named after its file name.
			using (var resource = typeof(UpdaterAssistantTests).Assembly.GetManifestResourceStream(UpdaterFileName))
			using (var buffer = new MemoryStream())
			{
				resource.CopyTo(buffer);
				return buffer.ToArray();
			}
		}

		private string LayOutPayload(string name, string manifest, params (string Name, byte[] Content)[] files)
		{
			var root = Path.Combine(PluginDir, "payload-" + name);
			// Registered before anything is written, so a failed write still gets cleaned up.
			laidOut.Add(root);
			Directory.CreateDirectory(root);
			File.WriteAllText(Path.Combine(root, "manifest.xml"), manifest);
			foreach (var file in files)
			{
				File.WriteAllBytes(Path.Combine(root, file.Name), file.Content);
			}
			return root;
		}

		/// <summary>
		/// Plays the host: creates the plug-in, waits for its shutdown request, disposes it, and returns
		/// the lines it logged.
		/// </summary>
		private static string[] RunPlugin(params string[] supportedApiVersions)
		{
			var output = new StringWriter();
			var stdout = Console.Out;
			Console.SetOut(output);
			try
			{
				PluginContext.Integration.SetSupportedApiVersions(supportedApiVersions);
				var plugin = new UpdaterAssistant();
				// The 30-second limit fails a hung plug-in instead of blocking the run.
				Assert.True(PluginContext.WaitForShutdown(TimeSpan.FromSeconds(30)));
				plugin.Dispose();
			}
			finally
			{
				// Restored in finally so a failed assertion does not leave the console redirected.
				Console.SetOut(stdout);
			}
			// Empty entries are dropped, so the trailing newline yields no empty line.
			return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
