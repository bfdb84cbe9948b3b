/*
 * Binds the tree factory interface to its HtmlAgilityPack-based implementation for the Ninject
 * kernel.
 */
using HtmlTree.HtmlAgilityPackBased;
using Ninject.Modules;

namespace HtmlCleaner
{
    class ConfigModule : NinjectModule
    {
        public override void Load()
        {
            Bind<HtmlTree.Meta.IHtmlTreeFactory>().To<HtmlTreeFactory>();
        }
    }
}
