// Stand-in for the diagnostic host's debug-option engine: a model of submodels of options that
// are read from the system, turned on or off, committed, saved and loaded, and the actions that
// go with them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A product's debug settings: the host reads them, turns them on or off and commits them.
    /// </summary>
    public abstract class DebugModel
    {
        protected abstract IEnumerable<DebugSubmodel> Submodels { get; }

        public abstract bool Equals(DebugModel obj);
        public abstract DebugModel Clone();
        public abstract ICollection<IDebugActionItem> DebugActionsOn { get; set; }
        public abstract ICollection<IDebugActionItem> DebugActionsOff { get; set; }

        public bool RequiresReboot
        {
            get { return Submodels.Any(s => s.RequiresReboot); }
        }

        public void ReadFromSystem()
        {
            foreach (DebugSubmodel s in Submodels)
                s.ReadFromSystem();
        }

        public void SetDefaultEnabledValue()
        {
            foreach (DebugSubmodel s in Submodels)
                s.SetDefaultEnabledValue();
        }

        public void SetDisabledValue()
        {
            foreach (DebugSubmodel s in Submodels)
                s.SetDisabledValue();
        }

        public void PreCommit()
        {
            foreach (DebugSubmodel s in Submodels)
                s.PreCommit();
        }

        public void Commit(bool restoring)
        {
            foreach (DebugSubmodel s in Submodels)
                s.Commit(restoring);
        }

        public void SaveValues(Dictionary<string, object> value_list)
        {
            foreach (DebugSubmodel s in Submodels)
                s.SaveValues(value_list);
        }

        public void LoadValues(Dictionary<string, object> value_list)
        {
            foreach (DebugSubmodel s in Submodels)
                s.LoadValues(value_list);
        }
    }

    /// <summary>
    /// A group of debug options.
    /// </summary>
    public abstract class DebugSubmodel
    {
        public List<DebugOption> Controls { get; protected set; }

        protected DebugSubmodel()
        {
            Controls = new List<DebugOption>();
        }

        /// <summary>
        /// Copy constructor: clones each option.
        /// </summary>
        protected DebugSubmodel(DebugSubmodel that)
        {
            Controls = that.Controls.ConvertAll(c => c.Clone());
        }

        public virtual bool RequiresReboot
        {
            get { return Controls.Any(c => c.RequiresReboot); }
        }

        public virtual ICollection<IDebugActionItem> DebugActionsOn { get; set; }
        public virtual ICollection<IDebugActionItem> DebugActionsOff { get; set; }

        public abstract void SaveValues(Dictionary<string, object> value_list);
        public abstract void LoadValues(Dictionary<string, object> value_list);

        public void ReadFromSystem()
        {
            Controls.ForEach(c => c.ReadFromSystem());
        }

        public void SetDefaultEnabledValue()
        {
            Controls.ForEach(c => c.SetDefaultEnabledValue());
        }

        public void SetDisabledValue()
        {
            Controls.ForEach(c => c.SetDisabledValue());
        }

        public virtual void PreCommit()
        {
            Controls.ForEach(c => c.PreCommit());
        }

        public virtual void Commit(bool restoring)
        {
            Controls.ForEach(c => c.Commit());
        }
    }

    /// <summary>
    /// One debug option: its Value is what Commit puts in place.
    /// </summary>
    public abstract class DebugOption : INotifyPropertyChanged
    {
        /// <summary>
        /// A value that leaves the setting as it is.
        /// </summary>
        public static readonly object NoChange = new object();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public bool Visible { get; set; } = true;
        public virtual object Value { get; set; }
        public virtual object InitialDisabledValue { get; set; }
        public virtual object InterpretIfMissingValue { get; set; }
        public virtual object DefaultDebugEnabledValue { get; set; }

        public virtual object DisplayValue
        {
            get { return Value; }
            set { Value = value; }
        }

        public string DisplayStringValue
        {
            get { return Convert.ToString(Value); }
        }

        public virtual string DisplayType
        {
            get { return "TextBox"; }
        }

        public virtual bool RequiresReboot
        {
            get { return false; }
        }

        public virtual bool IsDefaultEnabled
        {
            get { return Equals(Value, DefaultDebugEnabledValue); }
        }

        public virtual bool IsAtLeastDefaultEnabled
        {
            get { return IsDefaultEnabled; }
        }

        public virtual bool IsDebugDisabled
        {
            get { return !IsDefaultEnabled; }
        }

        public virtual ICollection<IDebugActionItem> DebugActionsOn
        {
            get { return null; }
        }

        public virtual ICollection<IDebugActionItem> DebugActionsOff
        {
            get { return null; }
        }

        public virtual bool RequiresServiceRestart(bool Restoring = false)
        {
            return false;
        }

        public virtual void ReadFromSystem()
        {
        }

        public virtual void SetDefaultEnabledValue()
        {
            Value = DefaultDebugEnabledValue;
        }

        public virtual void SetDisabledValue()
        {
            Value = InitialDisabledValue;
        }

        public virtual void PreCommit()
        {
        }

        public virtual void Commit()
        {
        }

        public virtual DebugOption Clone()
        {
            return (DebugOption)MemberwiseClone();
        }

        public void LoadValue(Dictionary<string, object> value_list, string key)
        {
            Value = value_list[key];
        }
    }

    /// <summary>
    /// A registry value as a debug option.
    /// </summary>
    public class DebugRegValue : DebugOption
    {
        private readonly string _Key;
        private readonly string _ValueName;
        private readonly RegValueKind _Kind;
        private readonly SystemView _View;

        public DebugRegValue(string name, string key, string valueName, RegValueKind kind, SystemView view, object condition)
        {
            _Key = key;
            _ValueName = valueName;
            _Kind = kind;
            _View = view;
        }

        /// <summary>
        /// Reads the value, or InterpretIfMissingValue when it is missing, and keeps it as the
        /// value to restore.
        /// </summary>
        public override void ReadFromSystem()
        {
            RegValue value = null;
            RegKey key = RegKey.Open(_Key, _View);
            Value = key != null && key.TryGetValue(_ValueName, out value) ? value.Value : InterpretIfMissingValue;
            InitialDisabledValue = Value;
        }

        public override void Commit()
        {
            if (Value != null)
                RegKey.Create(_Key, _View).SetValue(_ValueName, _Kind, Value);
        }
    }

    public enum DebugActionRebootType
    {
        None
    }

    /// <summary>
    /// The host's worker that runs actions and commands.
    /// </summary>
    public class ScriptBackgroundWorker : BackgroundWorker
    {
    }

    /// <summary>
    /// An action that the host takes when debug logging is turned on or off.
    /// </summary>
    public interface IDebugActionItem
    {
        string Name { get; }
        string StatusText { get; }
        SdCmdTbl.Status RunStatus { get; }
        void TakeAction(ScriptBackgroundWorker bw);
    }

    public abstract class DebugActionItem : IDebugActionItem
    {
        protected DebugActionItem(DebugActionRebootType rebootType)
        {
            RunStatus = SdCmdTbl.Status.NotStarted;
        }

        public virtual string Name { get; protected set; }

        public virtual string StatusText
        {
            get { return RunStatus.ToString(); }
        }

        public virtual bool ConfirmationRequired
        {
            get { return true; }
        }

        public SdCmdTbl.Status RunStatus { get; private set; }

        public void TakeAction(ScriptBackgroundWorker bw)
        {
            RunStatus = SdCmdTbl.Status.Running;
            RunStatus = OnTakeAction(bw);
        }

        protected abstract SdCmdTbl.Status OnTakeAction(ScriptBackgroundWorker bw);
    }
}

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// A debug option shown as a combo box.
    /// </summary>
    public class DebugOptionComboBox : DebugOption
    {
        public virtual int SelectedIndex { get; set; }
    }
}
