// Stand-in for the host time tracker's service container (IObjectBuilder, IServiceLocator,
// IServiceRegistry): keeps the services it is given or that plug-ins register, and builds classes
// by constructor injection from them.
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.Plugins;

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }

    public class ServiceContainer : IServiceRegistry, IServiceLocator, IObjectBuilder
    {
        private readonly List<object> instances = new List<object>();
        private readonly List<Type> typesToBuild = new List<Type>();

        public ServiceContainer(params object[] services)
        {
            instances.Add(this);
            instances.AddRange(services);
        }

        public void RegisterInstance<T>(T instance) => instances.Add(instance);

        /// <summary>Registers T to be built, from what is registered by then, when it is first asked for.</summary>
        public void RegisterInstance<T>() => typesToBuild.Add(typeof(T));

        /// <summary>The service registered as T (the latest one), else a T built for the caller.</summary>
        public T Resolve<T>() => (T)Resolve(typeof(T));

        public T Build<T>() => (T)Build(typeof(T));

        private object Resolve(Type type)
        {
            var instance = instances.LastOrDefault(type.IsInstanceOfType);
            if (instance != null)
                return instance;
            var typeToBuild = typesToBuild.LastOrDefault(type.IsAssignableFrom);
            if (typeToBuild == null)
                return Build(type);
            typesToBuild.Remove(typeToBuild);
            instance = Build(typeToBuild);
            instances.Add(instance);
            return instance;
        }

        private object Build(Type type)
        {
            if (type.IsAbstract || type.IsInterface || type.IsValueType || type == typeof(string))
                throw new InvalidOperationException("Nothing is registered as " + type.Name);
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
