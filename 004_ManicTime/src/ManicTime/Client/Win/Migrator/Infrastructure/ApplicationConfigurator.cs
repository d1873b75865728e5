/*
 * Collects assemblies and ready-made instances through chained calls, then builds one Autofac
 * container from them in Configure and wraps it in an IServiceLocator. Each instance is registered
 * under the service types gathered for it. The container itself is registered as IContainer,
 * SqliteDatabaseProvider as itself and as ISqliteDatabaseProvider, and each assembly's modules are
 * registered. Configure can succeed only once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Ioc;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
	public class ApplicationConfigurator
	{
		private readonly List<Assembly> assembliesToRegister = new List<Assembly>();
		private readonly Dictionary<object, List<Type>> instancesToRegisterAsSelf = new Dictionary<object, List<Type>>();

		private bool configuratorWasUsed;


		public ApplicationConfigurator WithAssembly(Assembly assembly)
		{
			// Adding an assembly that is already in the list throws instead of being silently
			// ignored.
			if (assembliesToRegister.Contains(assembly))
			{
				throw new ApplicationException($"Assembly must have only one registration. This one is already registered: {assembly}");
			}

			assembliesToRegister.Add(assembly);

			return this;
		}


		public ApplicationConfigurator WithInstance(object instance)
		{
			// Uses the runtime type, so a subclass instance is exposed as the subclass and not as
			// the declared base type.
			return WithInstance(instance, instance.GetType());
		}

		public ApplicationConfigurator WithInstance<TService>(object instance)
		{
			return WithInstance(instance, typeof(TService));
		}

		public ApplicationConfigurator WithInstance(object instance, params Type[] serviceTypes)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			// Repeated calls with an instance the dictionary treats as equal append to one shared
			// list, so service types accumulate and can repeat.
			if (!instancesToRegisterAsSelf.TryGetValue(instance, out List<Type> serviceTypesList))
			{
				serviceTypesList = new List<Type>();
				instancesToRegisterAsSelf.Add(instance, serviceTypesList);
			}

			serviceTypesList.AddRange(serviceTypes);

			return this;
		}


		public IServiceLocator Configure()
		{
			if (configuratorWasUsed)
			{
				throw new ApplicationException("Double application configuration is not allowed");
			}

			IContainer container = null;
			var containerBuilder = new ContainerBuilder();

			instancesToRegisterAsSelf.Each(keyValue => containerBuilder.RegisterInstance(keyValue.Key).As(keyValue.Value.ToArray()));
			// The lambda reads the captured variable when the service is resolved. By then the
			// Build call below has assigned it.
			containerBuilder.Register(_ => container).As<IContainer>();
			containerBuilder.RegisterType<SqliteDatabaseProvider>().AsSelf().As<ISqliteDatabaseProvider>();

			RegisterAssemblies(containerBuilder);

			container = containerBuilder.Build(ContainerBuildOptions.None);

			// The flag is set only after Build returns. If Build throws, a later call to Configure
			// can try again.
			configuratorWasUsed = true;

			return new AutofacServiceLocator(container);
		}


		private void RegisterAssemblies(ContainerBuilder containerBuilder)
		{
			foreach (var assemblyToRegister in assembliesToRegister)
			{
				// Registers the Autofac modules found in each assembly, in the order the
				// assemblies were added.
				containerBuilder.RegisterAssemblyModules(assemblyToRegister);
			}
		}
	}
}
