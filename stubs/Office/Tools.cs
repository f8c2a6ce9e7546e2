// Stand-in for the VSTO runtime's base classes (Microsoft.Office.Tools, .Ribbon and .Excel), written
// to load and run the add-in on this machine, where VSTO doesn't exist. Not Microsoft's code: only
// the members the add-in calls, plus the few the host program needs to do the runtime's part.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Microsoft.Office.Tools.Excel
{
    /// <summary>What the runtime hands to an add-in: the host application and its ribbon factory.</summary>
    public class ApplicationFactory
    {
        private readonly Ribbon.RibbonFactory ribbonFactory = new Ribbon.RibbonFactory();

        public ApplicationFactory(Microsoft.Office.Interop.Excel.Application application)
        {
            Application = application;
        }

        public Microsoft.Office.Interop.Excel.Application Application { get; private set; }

        public Ribbon.RibbonFactory GetRibbonFactory()
        {
            return ribbonFactory;
        }
    }
}

namespace Microsoft.Office.Tools
{
    /// <summary>The calls the runtime makes on an add-in, in this order: Initialize, FinishInitialization,
    /// CreateRibbonObjects; OnShutdown when the host closes.</summary>
    public interface IAddInEntryPoint
    {
        void Initialize();
        void FinishInitialization();
        Ribbon.RibbonBase[] CreateRibbonObjects();
        void OnShutdown();
    }

    public class AddInBase : Component, IAddInEntryPoint
    {
        private readonly Excel.ApplicationFactory factory;

        protected AddInBase(Excel.ApplicationFactory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.factory = factory;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual void Initialize() { }

        protected virtual void FinishInitialization() { }

        protected virtual void OnStartup()
        {
            if (Startup != null) Startup(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            if (Shutdown != null) Shutdown(this, EventArgs.Empty);
        }

        protected T GetHostItem<T>(Type type, string cookie)
        {
            return (T)(object)factory.Application;
        }

        /// <summary>As VSTO does by default: one instance of every ribbon class in the add-in's assembly.</summary>
        protected virtual Ribbon.RibbonBase[] CreateRibbonObjects()
        {
            return GetType().Assembly.GetTypes()
                .Where(t => typeof(Ribbon.RibbonBase).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (Ribbon.RibbonBase)Activator.CreateInstance(t, true))
                .ToArray();
        }

        void IAddInEntryPoint.Initialize() { Initialize(); }
        void IAddInEntryPoint.FinishInitialization() { FinishInitialization(); }
        Ribbon.RibbonBase[] IAddInEntryPoint.CreateRibbonObjects() { return CreateRibbonObjects(); }
        void IAddInEntryPoint.OnShutdown() { OnShutdown(); }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; private set; }
    }

    public class RibbonUIEventArgs : EventArgs { }

    public enum RibbonControlIdType { Custom, Office }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
        public string OfficeId { get; set; }
    }

    /// <summary>Creates the ribbon's controls and remembers every ribbon built with it.</summary>
    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();

        public RibbonTab CreateRibbonTab() { return new RibbonTab(); }
        public RibbonGroup CreateRibbonGroup() { return new RibbonGroup(); }
        public RibbonButton CreateRibbonButton() { return new RibbonButton(); }
    }

    public class RibbonControl
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public class RibbonTab : RibbonControl
    {
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonControl
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonButton : RibbonControl
    {
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public event RibbonControlEventHandler Click;

        /// <summary>A user's click: a disabled button does nothing.</summary>
        public void PerformClick()
        {
            if (Enabled && Click != null) Click(this, new RibbonControlEventArgs(this));
        }
    }

    public class RibbonBase : Component
    {
        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Ribbons.Add(this);
        }

        public RibbonFactory Factory { get; private set; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public event RibbonUIEventHandler Load;

        /// <summary>Raised by the host once the ribbon is shown.</summary>
        public void PerformLoad()
        {
            if (Load != null) Load(this, new RibbonUIEventArgs());
        }

        /// <summary>The host's look-up of a button by its Name.</summary>
        public RibbonButton FindButton(string name)
        {
            return Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonButton>().FirstOrDefault(b => b.Name == name);
        }
    }

    public class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            this.factory = factory;
        }

        protected T GetRibbon<T>() where T : RibbonBase
        {
            return factory.Ribbons.OfType<T>().LastOrDefault();
        }
    }
}
