using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Autofac;
using Autofac.Core;
using Kiosk.Touchless.Share.Interfaces;
using NLog;

namespace Kiosk.Touchless.Share.Provider
{
    public class IoCProvider : IContainer
    {
        private static IoCProvider _instance;

        public static IoCProvider Instance => _instance ?? (_instance = new IoCProvider());

        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        private IContainer _container;

        private const string EnableServicesResource = "Kiosk.Touchless.Share.EnableServices";
        private const string EnableServicesKey = "Services";

        private IoCProvider()
        {
            Initialize();
        }

        public object ResolveComponent(ResolveRequest request)
        {
            return _container.ResolveComponent(request);
        }

        public IComponentRegistry ComponentRegistry => _container.ComponentRegistry;

        public void Dispose()
        {
            _container.Dispose();
        }

        public System.Threading.Tasks.ValueTask DisposeAsync()
        {
            return _container.DisposeAsync();
        }

        public ILifetimeScope BeginLifetimeScope()
        {
            return _container.BeginLifetimeScope();
        }

        public ILifetimeScope BeginLifetimeScope(object tag)
        {
            return _container.BeginLifetimeScope(tag);
        }

        public ILifetimeScope BeginLifetimeScope(Action<ContainerBuilder> configurationAction)
        {
            return _container.BeginLifetimeScope(configurationAction);
        }

        public ILifetimeScope BeginLifetimeScope(object tag, Action<ContainerBuilder> configurationAction)
        {
            return _container.BeginLifetimeScope(tag, configurationAction);
        }

        public Autofac.Core.IDisposer Disposer => _container.Disposer;
        public object Tag => _container.Tag;
        public System.Diagnostics.DiagnosticListener DiagnosticSource => _container.DiagnosticSource;

        public event EventHandler<Autofac.Core.Lifetime.LifetimeScopeBeginningEventArgs> ChildLifetimeScopeBeginning;
        public event EventHandler<Autofac.Core.Lifetime.LifetimeScopeEndingEventArgs> CurrentScopeEnding;
        public event EventHandler<Autofac.Core.Resolving.ResolveOperationBeginningEventArgs> ResolveOperationBeginning;

        private void Initialize()
        {
            var builder = new ContainerBuilder();

            var assemblies = GetTouchlessAssemblies();
            var enabledServices = GetEnableServices();
            foreach (var assembly in assemblies)
            {
                var services = assembly.GetTypes()
                    .Where(t => t.IsAssignableTo<IService>() && enabledServices.Contains(t.Name)).ToArray();
                if (services.Length != 0)
                    builder.RegisterTypes(services).AsImplementedInterfaces().SingleInstance();

                var presenters = assembly.GetTypes()
                    .Where(t => !t.IsAssignableTo<IService>() && t.GetConstructors().Length != 0).ToArray();
                if (presenters.Length != 0)
                    builder.RegisterTypes(presenters).AsImplementedInterfaces();
            }

            _container = builder.Build();
            _container.ChildLifetimeScopeBeginning += _container_ChildLifetimeScopeBeginning;
            _container.CurrentScopeEnding += _container_CurrentScopeEnding;
            _container.ResolveOperationBeginning += _container_ResolveOperationBeginning;
        }

        private List<string> GetEnableServices()
        {
            try
            {
                Assembly assembly = typeof(IoCProvider).GetTypeInfo().Assembly;
                var resources = new ResourceManager(EnableServicesResource, assembly);
                return new List<string>(resources.GetString(EnableServicesKey).Split(','));
            }
            catch (Exception ex)
            {
                _logger.Error($"Get enable services error, {ex}");
                return null;
            }
        }

        private List<Assembly> GetTouchlessAssemblies()
        {
            List<Assembly> assemblies;
            var frameworkDescription = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
            if (frameworkDescription.StartsWith("Mono", StringComparison.OrdinalIgnoreCase))
            {
                assemblies = GetTouchlessAssembliesOnAndroid();
            }
            else
            {
                assemblies = GetTouchlessAssembliesOnWindows();
            }

            return assemblies;
        }

        private List<Assembly> GetTouchlessAssembliesOnAndroid()
        {
            var currentDomain = AppDomain.CurrentDomain;
            Assembly[] assemblies = currentDomain.GetAssemblies();
            return assemblies.Where(assembly => assembly.FullName.Contains("Kiosk.Touchless.")).ToList();
        }

        private List<Assembly> GetTouchlessAssembliesOnWindows()
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var executingDirectory = Path.GetDirectoryName(new Uri(executingAssembly.CodeBase).LocalPath);

            if (executingDirectory == null)
            {
                _logger.Error("Cannot found executing folder");
                return null;
            }

            var touchlessAssemblies = new List<Assembly>();
            var dllNamePatterns = new List<string> { "Kiosk.Touchless.*.dll" };
            foreach (var pattern in dllNamePatterns)
            {
                var files = Directory.GetFiles(executingDirectory, pattern, SearchOption.AllDirectories);
                var assemblyFileNames = files.Select(file => Path.GetRelativePath(executingDirectory, file)).ToList();
                assemblyFileNames.ForEach(filename =>
                {
                    var assembly = Assembly.LoadFrom(Path.Combine(executingDirectory, filename));
                    touchlessAssemblies.Add(assembly);
                });
            }
            return touchlessAssemblies;
        }
        private void _container_ResolveOperationBeginning(object sender, Autofac.Core.Resolving.ResolveOperationBeginningEventArgs e)
        {
            ResolveOperationBeginning?.Invoke(sender, e);
        }
        private void _container_ChildLifetimeScopeBeginning(object sender, Autofac.Core.Lifetime.LifetimeScopeBeginningEventArgs e)
        {
            ChildLifetimeScopeBeginning?.Invoke(sender, e);
        }
        private void _container_CurrentScopeEnding(object sender, Autofac.Core.Lifetime.LifetimeScopeEndingEventArgs e)
        {
            CurrentScopeEnding?.Invoke(sender, e);
        }
    }
}
