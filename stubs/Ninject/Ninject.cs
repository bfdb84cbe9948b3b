// Заглушка Ninject: NuGet не отдаёт пакет Ninject, поэтому здесь только те члены,
// которые вызывают ConfigModule и HtmlCleanerProcessor. Связывание и создание объектов
// выполняет Microsoft.Extensions.DependencyInjection.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        internal IServiceCollection Services { get; set; }

        public abstract void Load();

        public Binding<T> Bind<T>()
        {
            return new Binding<T>(Services);
        }
    }

    public class Binding<T>
    {
        readonly IServiceCollection services;

        internal Binding(IServiceCollection services)
        {
            this.services = services;
        }

        public void To<TImplementation>() where TImplementation : T
        {
            services.AddTransient(typeof(T), typeof(TImplementation));
        }
    }
}

namespace Ninject
{
    public class StandardKernel
    {
        readonly IServiceProvider provider;

        public StandardKernel(params Modules.NinjectModule[] modules)
        {
            var services = new ServiceCollection();
            foreach (var module in modules)
            {
                module.Services = services;
                module.Load();
            }
            provider = services.BuildServiceProvider();
        }

        /// <summary>
        /// A type that was never bound throws here, while Ninject itself creates an unbound
        /// concrete class through implicit self-binding.
        /// </summary>
        public T Get<T>()
        {
            return provider.GetRequiredService<T>();
        }
    }
}
