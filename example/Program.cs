// Plays the host's part: Program <plug-in dll> <supported API versions...>
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brarovo.Front.Api;

PluginContext.Integration.SetSupportedApiVersions(args.Skip(1).ToArray());
var pluginType = Assembly.LoadFrom(args[0]).GetExportedTypes().First(type => typeof(IFrontPlugin).IsAssignableFrom(type));
var plugin = (IFrontPlugin)Activator.CreateInstance(pluginType);
// The plug-in calls Shutdown() from its own task; Dispose waits for that task, so it runs here.
PluginContext.WaitForShutdown(Timeout.InfiniteTimeSpan);
plugin.Dispose();
return 0;
