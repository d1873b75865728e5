// Stand-in for the maker's startup-service framework (Finkit.ManicTime.Shared.StartupServices):
// only the members the migrator calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace Finkit.ManicTime.Shared.StartupServices
{
    public enum StartupServiceStartResult
    {
        /// <summary>Started; the next service starts.</summary>
        Success,
        /// <summary>Done with its start work; the next service starts as well.</summary>
        Finished,
        /// <summary>Nothing more is started.</summary>
        Fail
    }

    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    public interface IStartupServiceRegistry
    {
        IStartupServiceRegistry Add<T>() where T : IStartupService;

        IReadOnlyList<Type> ServiceTypes { get; }
    }

    /// <summary>The service types in the order they were added.</summary>
    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<Type> serviceTypes = new List<Type>();

        public IReadOnlyList<Type> ServiceTypes => serviceTypes;

        public IStartupServiceRegistry Add<T>() where T : IStartupService
        {
            serviceTypes.Add(typeof(T));
            return this;
        }
    }

    /// <summary>
    /// Starts the registered services in order, each resolved only when its turn comes (a service may
    /// register what a later one needs), and stops the started ones in reverse order.
    /// </summary>
    public class StartupServiceController
    {
        private readonly IStartupServiceRegistry registry;
        private readonly ILifetimeScope scope;
        private readonly List<IStartupService> started = new List<IStartupService>();

        public StartupServiceController(IStartupServiceRegistry registry, ILifetimeScope scope)
        {
            this.registry = registry;
            this.scope = scope;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            foreach (var serviceType in registry.ServiceTypes)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var service = (IStartupService)Resolve(serviceType);
                started.Add(service);
                if (await service.StartAsync(cancellationToken).ConfigureAwait(false) == StartupServiceStartResult.Fail)
                    return StartupServiceStartResult.Fail;
            }
            return StartupServiceStartResult.Success;
        }

        public async Task StopAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            for (var i = started.Count - 1; i >= 0; i--)
                await Task.WhenAny(started[i].StopAsync(cancellationToken), Task.Delay(timeout, cancellationToken)).ConfigureAwait(false);
            started.Clear();
        }

        private object Resolve(Type serviceType)
        {
            if (!scope.IsRegistered(serviceType))
            {
                var builder = new ContainerBuilder();
                builder.RegisterType(serviceType).AsSelf();
#pragma warning disable CS0618
                builder.Update(scope.ComponentRegistry);
#pragma warning restore CS0618
            }
            return scope.Resolve(serviceType);
        }
    }
}
