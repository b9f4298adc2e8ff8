// Stand-in for the shell's localization assembly (IXVEVO.CSI.Localization): it keeps each extension's
// string table under its name.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Resources;

namespace IXVEVO.CSI.Localization
{
    public static class ResourceManagerService
    {
        public static readonly Dictionary<string, ResourceManager> Managers = new Dictionary<string, ResourceManager>();

        /// <summary>The caller doesn't show what the flag means: it is accepted and left alone.</summary>
        public static void RegisterManager(string name, ResourceManager resourceManager, bool flag)
        {
            lock (Managers)
            {
                Managers[name] = resourceManager;
            }
        }
    }

    /// <summary>The shell's mapping of cultures; extensions import it.</summary>
    [Export]
    public class LocaleMapping
    {
    }
}
