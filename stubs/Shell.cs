// Stand-in for the shell (IXVEVO.CSI.Shell): the host's part that composes the extensions by MEF,
// takes the enabled tab, activates it and attaches its view. It has no WPF here.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using IXVEVO.CSI.Contracts;

namespace IXVEVO.CSI.Shell
{
    public static class App
    {
        /// <summary>The program's own arguments as one string.</summary>
        public static string CommandLineArgsRaw { get; set; } = "";
    }

    public class ShellHost
    {
        /// <summary>
        /// Composes one container from the types that each assembly in the folder can load (no WPF
        /// type loads under Mono) and one event aggregator, and takes the enabled tab.
        /// </summary>
        public ShellHost(string folder)
        {
            var catalog = new AggregateCatalog();
            foreach (var file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                catalog.Catalogs.Add(new TypeCatalog(types));
            }

            Container = new CompositionContainer(catalog);
            EventAggregator = new EventAggregator();
            Container.ComposeExportedValue(EventAggregator);

            Tab = Container.GetExports<IExtension, IExtensionMetadata>()
                .Where(e => e.Metadata.TypeofExtension == ExtensionType.Tab && e.Metadata.IsEnabled)
                .OrderBy(e => e.Metadata.Priority).ThenBy(e => e.Metadata.Order)
                .First().Value;
        }

        public CompositionContainer Container { get; private set; }

        public IEventAggregator EventAggregator { get; private set; }

        public IExtension Tab { get; private set; }

        /// <summary>Activates the tab and attaches a view, as the shell's Caliburn view does, so that its view is loaded.</summary>
        public void Start()
        {
            Tab.ActivateAsync().Wait();
            ((IViewAware)Tab).AttachView(new object());
        }
    }
}
