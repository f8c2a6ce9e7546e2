// Stand-in for Office's core types (command bars, tri-state enums), written so the add-in can run
// here on Mono without Office. This is not Microsoft's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Keeps named command bars whose buttons sit in ordered lists: Add inserts a button at a
    /// 1-based position clamped to the list, Delete takes it off its parent bar, and Execute raises
    /// the button's Click event only while it is enabled.
    /// </summary>
    public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoCTrue = 1, msoTriStateMixed = -2, msoTriStateToggle = -3 }

    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();

        internal CommandBars(params string[] names)
        {
            foreach (string n in names) bars.Add(new CommandBar(n));
        }

        public CommandBar this[object Index]
        {
            get
            {
                string name = Index as string;
                CommandBar bar = name != null
                    ? bars.Find(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
                    : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= bars.Count ? bars[Convert.ToInt32(Index) - 1] : null;
                if (bar == null) throw new ArgumentException("Invalid command bar: " + Index);
                return bar;
            }
        }
    }

    public class CommandBar
    {
        internal CommandBar(string name)
        {
            Name = name;
            Controls = new CommandBarControls(this);
        }

        public string Name { get; set; }
        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarControls : IEnumerable
    {
        internal readonly List<CommandBarControl> items = new List<CommandBarControl>();

        internal CommandBarControls(CommandBar parent) { Parent = parent; }

        public CommandBar Parent { get; private set; }

        public CommandBarControl Add([Optional] object Type, [Optional] object Id, [Optional] object Parameter,
            [Optional] object Before, [Optional] object Temporary)
        {
            MsoControlType type = Given(Type) ? (MsoControlType)Convert.ToInt32(Type) : MsoControlType.msoControlButton;
            CommandBarControl c;
            // Only buttons can be added in this stub; Office also builds popup controls
            // (msoControlPopup), which are refused here with an ArgumentException.
            if (type == MsoControlType.msoControlButton) c = new CommandBarButton();
            else throw new ArgumentException("Unsupported control type: " + type);
            c.Parent = Parent;
            int pos = Given(Before) ? Convert.ToInt32(Before) : items.Count + 1;
            items.Insert(Math.Max(0, Math.Min(items.Count, pos - 1)), c);
            return c;
        }

        public IEnumerator GetEnumerator() { return items.ToArray().GetEnumerator(); }

        private static bool Given(object o) { return o != null && !(o is System.Reflection.Missing); }
    }

    public class CommandBarControl
    {
        internal CommandBarControl()
        {
            Caption = "";
            Enabled = true;
        }

        public string Caption { get; set; }
        public bool Enabled { get; set; }
        public CommandBar Parent { get; internal set; }

        public void Delete([Optional] object Temporary)
        {
            if (Parent != null) Parent.Controls.items.Remove(this);
            Parent = null;
        }

        /// <summary>Runs the control as a click would (also what the host calls for a menu click).</summary>
        public virtual void Execute() { }
    }

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public override void Execute()
        {
            if (!Enabled) return;
            bool cancelDefault = false;
            var handler = Click;
            if (handler != null) handler(this, ref cancelDefault);
        }
    }
}
