using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Zensatec.Provider;

namespace Torlatro.Acplay.ClientLibrary.Provider
{
    /// <summary>
    /// Finds the comment providers that the plug-ins (Zensatec.Provider.*.dll in the program's
    /// folder or its plugins folder) export through MEF, once, and hands them out. Each provider gets
    /// the shared HttpClientFactory and the live provider settings of ClientConfiguration.
    /// </summary>
    public static class CommentProviderFactory
    {
        private const string PLUGIN_FOLDER = "plugins";
        private const string PLUGIN_PATTERN = "Zensatec.Provider.*.dll";

        private static readonly Lazy<ReadOnlyCollection<ICommentProvider>> m_providers =
            new Lazy<ReadOnlyCollection<ICommentProvider>>(LoadProviders);

        public static ReadOnlyCollection<ICommentProvider> GetAllProviders()
        {
            return m_providers.Value;
        }

        /// <summary>
        /// The first provider that reads the page or local comment file, or null when none does.
        /// </summary>
        public static ICommentProvider GetProviderFromUrl(string url)
        {
            return m_providers.Value.FirstOrDefault(provider => provider.CheckUrl(url));
        }

        private static ReadOnlyCollection<ICommentProvider> LoadProviders()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var pluginDirectory = Path.Combine(baseDirectory, PLUGIN_FOLDER);
            var catalog = new AggregateCatalog(new DirectoryCatalog(baseDirectory, PLUGIN_PATTERN));
            if (Directory.Exists(pluginDirectory))
            {
                catalog.Catalogs.Add(new DirectoryCatalog(pluginDirectory, PLUGIN_PATTERN));
            }
            var container = new CompositionContainer(catalog);
            var providers = container.GetExportedValues<ICommentProvider>().ToList();
            foreach (var provider in providers)
            {
                provider.HttpClientFactory = Tool.HttpClientFactory.Default;
                provider.Configuration = ClientConfiguration.Current.ProviderConfiguration;
            }
            return providers.AsReadOnly();
        }
    }
}
