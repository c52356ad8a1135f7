/*
 * Stand-in for the add-in runtime's add-in base class, and for the part of the runtime that loads
 * an add-in. The host hands in a service provider that serves its host objects (the application)
 * by type. Start plays the runtime's load: the generated Initialize, the ribbons (created,
 * registered for the ribbon collections and loaded), the add-in's automation object, then Startup.
 * Stop raises Shutdown and unloads the ribbons.
 */
using System;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// Base of an add-in's entry class.
    /// </summary>
    public abstract class AddInBase
    {
        private readonly IServiceProvider _serviceProvider;
        private IRibbonExtension[] _ribbons = new IRibbonExtension[0];

        protected AddInBase(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Raised once the add-in is loaded.
        /// </summary>
        public event EventHandler Startup;

        /// <summary>
        /// Raised when the add-in is about to be unloaded.
        /// </summary>
        public event EventHandler Shutdown;

        /// <summary>
        /// The object that the add-in offers to other programs through the host, as returned by
        /// RequestComAddInAutomationService at start.
        /// </summary>
        public object AutomationObject { get; private set; }

        /// <summary>
        /// Loads the add-in and starts it.
        /// </summary>
        public void Start()
        {
            Initialize();

            _ribbons = CreateRibbonObjects();
            lock (RibbonCollectionBase.LoadedRibbons)
            {
                RibbonCollectionBase.LoadedRibbons.AddRange(_ribbons);
            }

            foreach (IRibbonExtension ribbon in _ribbons)
            {
                RibbonBase ribbonBase = ribbon as RibbonBase;
                if (ribbonBase != null)
                {
                    ribbonBase.OnLoad();
                }
            }

            AutomationObject = RequestComAddInAutomationService();
            OnStartup();
        }

        /// <summary>
        /// Shuts the add-in down and unloads its ribbons.
        /// </summary>
        public void Stop()
        {
            OnShutdown();

            lock (RibbonCollectionBase.LoadedRibbons)
            {
                foreach (IRibbonExtension ribbon in _ribbons)
                {
                    RibbonCollectionBase.LoadedRibbons.Remove(ribbon);
                    IDisposable disposable = ribbon as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }

            _ribbons = new IRibbonExtension[0];
        }

        /// <summary>
        /// Returns the host object of type T that the host serves, or null.
        /// </summary>
        protected T GetHostItem<T>() where T : class
        {
            return _serviceProvider.GetService(typeof(T)) as T;
        }

        /// <summary>
        /// Sets up the add-in's host objects before anything else runs.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Creates the add-in's ribbons; none by default.
        /// </summary>
        protected virtual IRibbonExtension[] CreateRibbonObjects()
        {
            return new IRibbonExtension[0];
        }

        /// <summary>
        /// Returns the object the add-in offers to other programs; none by default.
        /// </summary>
        protected virtual object RequestComAddInAutomationService()
        {
            return null;
        }

        protected virtual void OnStartup()
        {
            EventHandler handler = Startup;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnShutdown()
        {
            EventHandler handler = Shutdown;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
