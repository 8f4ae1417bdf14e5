// Stand-in for Office's shared library (Microsoft.Office.Core): command bars and their controls,
// the language settings, the ribbon interfaces and the Mso* enums the add-in names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using stdole;

namespace Microsoft.Office
{
    /// <summary>Reads the stand-ins' optional arguments: null and Type.Missing both mean "not given".</summary>
    internal static class Arg
    {
        internal static bool Given(object o) => o != null && !(o is System.Reflection.Missing);
        internal static int Int(object o, int otherwise) => Given(o) ? Convert.ToInt32(o) : otherwise;
        internal static bool Bool(object o, bool otherwise) => Given(o) ? Convert.ToBoolean(o) : otherwise;

        /// <summary>The item named (in any case) or numbered (from 1) by index; a missing one throws, as in Office.</summary>
        internal static T Item<T>(List<T> list, object index, Func<T, string> name) where T : class
        {
            string s = index as string;
            int n = s == null ? Int(index, 0) : 0;
            T item = s != null ? list.Find(x => string.Equals(name(x), s, StringComparison.OrdinalIgnoreCase)) : n >= 1 && n <= list.Count ? list[n - 1] : null;
            if (item == null) throw new COMException("Invalid index: " + index, unchecked((int)0x8002000B));
            return item;
        }
    }
}

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2, msoLanguageIDHelp = 3 }
    public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4, msoBarPopup = 5, msoBarMenuBar = 6 }
    public enum MsoButtonState { msoButtonUp = 0, msoButtonDown = -1, msoButtonMixed = 2 }
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2 }
    public enum MsoControlType { msoControlButton = 1, msoControlEdit = 2, msoControlPopup = 10 }
    public enum MsoTriState { msoFalse = 0, msoTrue = -1 }

    // Only named in using-aliases of the add-in.
    public enum MsoDisplayUnit { msoDisplayUnitNone = 0 }
    public enum MsoPenStyle { msoPenStyleNone = 0 }
    public enum MsoTextEffectAlignment { msoTextEffectAlignmentLeft = 1 }

    /// <summary>Office's languages as LCIDs: those of the machine's user interface culture.</summary>
    public class LanguageSettings
    {
        public int get_LanguageID(MsoAppLanguageID Id) => System.Globalization.CultureInfo.CurrentUICulture.LCID;
    }

    /// <summary>
    /// The application's command bars: at first the "Worksheet Menu Bar", holding the built-in
    /// button 18 (Paste Special, disabled while a cell is edited), and the cell context menu "Cell".
    /// </summary>
    public class CommandBars
    {
        readonly List<CommandBar> bars = new List<CommandBar>();

        public CommandBars()
        {
            CommandBar menu = Add("Worksheet Menu Bar", MsoBarPosition.msoBarMenuBar, true, false);
            menu.Controls.Add(MsoControlType.msoControlButton, 18).Caption = "Paste &Special...";
            Add("Cell", MsoBarPosition.msoBarPopup, false, false);
        }

        /// <summary>A bar by name or 1-based number; throws for a missing one, as Office does.</summary>
        public CommandBar this[object Index] => Arg.Item(bars, Index, b => b.Name);

        /// <summary>Adds a toolbar; a name already taken throws, as in Office.</summary>
        public CommandBar Add(object Name = null, object Position = null, object MenuBar = null, object Temporary = null)
        {
            string name = Arg.Given(Name) ? Name.ToString() : "Custom " + (bars.Count + 1);
            if (bars.Exists(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("A command bar named " + name + " already exists.");
            CommandBar bar = new CommandBar(name, (MsoBarPosition)Arg.Int(Position, (int)MsoBarPosition.msoBarFloating));
            bars.Add(bar);
            return bar;
        }

        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null)
        {
            foreach (CommandBar bar in bars)
            {
                CommandBarControl found = bar.FindControl(Type, Id, Tag, Visible, true);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class CommandBar
    {
        internal CommandBar(string name, MsoBarPosition position)
        {
            Name = name;
            Position = position;
            Controls = new CommandBarControls(this);
        }

        public string Name { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; } = true;
        public MsoBarPosition Position { get; set; }
        public CommandBarControls Controls { get; }

        /// <summary>The first control of the given type, id and tag (only visible ones when Visible is true).</summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            foreach (CommandBarControl c in Controls)
            {
                if (Arg.Given(Type) && Convert.ToInt32(Type) != (int)c.Type) continue;
                if (Arg.Given(Id) && Convert.ToInt32(Id) != c.Id) continue;
                if (Arg.Given(Tag) && Tag.ToString() != c.Tag) continue;
                if (Arg.Bool(Visible, false) && !c.Visible) continue;
                return c;
            }
            return null;
        }
    }

    public class CommandBarControls : IEnumerable
    {
        readonly CommandBar bar;
        readonly List<CommandBarControl> list = new List<CommandBarControl>();

        internal CommandBarControls(CommandBar bar) { this.bar = bar; }

        public int Count => list.Count;
        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
        /// <summary>A control by 1-based number or by caption.</summary>
        public CommandBarControl this[object Index] => Arg.Item(list, Index, x => x.Caption);

        /// <summary>
        /// Adds a control (a CommandBarButton for msoControlButton, the default) before the 1-based
        /// position Before, or at the end. A custom control gets Id 1, as in Office.
        /// </summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            MsoControlType type = (MsoControlType)Arg.Int(Type, (int)MsoControlType.msoControlButton);
            CommandBarControl control = type == MsoControlType.msoControlButton ? new CommandBarButton() : new CommandBarControl();
            control.Type = type;
            control.Id = Arg.Int(Id, 1);
            control.Parameter = Arg.Given(Parameter) ? Parameter.ToString() : string.Empty;
            control.Parent = bar;
            list.Insert(Math.Min(Math.Max(Arg.Int(Before, list.Count + 1) - 1, 0), list.Count), control);
            return control;
        }
    }

    public class CommandBarControl
    {
        internal CommandBarControl() { }

        public string Caption { get; set; } = string.Empty;
        public string Tag { get; set; } = string.Empty;
        public string Parameter { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public int Id { get; internal set; }
        public MsoControlType Type { get; internal set; }
        public CommandBar Parent { get; internal set; }

        /// <summary>Runs the control as a click would. Only buttons do something here.</summary>
        public virtual void Execute() { }
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBarButton : CommandBarControl
    {
        public MsoButtonStyle Style { get; set; }
        public MsoButtonState State { get; set; }
        public IPictureDisp Picture { get; set; }
        public IPictureDisp Mask { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Host: clicks the button, raising Click; a disabled button ignores the click.</summary>
        public override void Execute()
        {
            if (!Enabled) return;
            bool cancelDefault = false;
            Click?.Invoke(this, ref cancelDefault);
        }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>The ribbon control a callback is for; the host implements it.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
        object Context { get; }
    }
}
