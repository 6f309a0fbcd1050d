/*
 * Implements the command and command-group objects behind ICommand and ICommandGroup. A Command
 * takes its initial visible, enabled and checked values from its flags. Its text and hint are
 * looked up lazily from resource tags and cached until Refresh clears them. GetCommandState
 * snapshots these five values, and CompareCommandState later compares such a snapshot with the
 * current values, returning the fields that differ as a bit set. CommandGroup resolves its text in
 * the same lazy way but never clears it.
 */
using System;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf {
#pragma warning disable 414
  internal class Command : ICommand {
    internal readonly bool AddedAtRuntime;

    private readonly string context;
    private readonly string name;
    private readonly string group;
    private readonly string uid;
    private string txt;
    private readonly string txtTag;
    private string hnt;
    private readonly string hntTag;
    private readonly string icon;
    private readonly CommandFlags flags;
    private bool visible;
    private bool enabled;
    private bool isChecked;
    private readonly IStringResourceManager strResManager;

    public Command(
      string context,
      string name,
      string group,
      bool addedAtRuntime,
      string textTag,
      string hintTag,
      string icon,
      CommandFlags flags,
      IStringResourceManager strResManager
    ) {
      this.strResManager = strResManager;
      this.context = string.Intern(context);
      this.name = string.Intern(name);
      this.group = string.Intern(group);
      // The UID is the group and name joined by a dot: group "Edit" and name "Copy" give
      // "Edit.Copy". string.Intern throws on null, so context, name and group must all be
      // non-null.
      this.uid = string.Intern(group + "." + name);
      this.AddedAtRuntime = addedAtRuntime;
      this.txtTag = textTag;
      this.hntTag = hintTag;
      this.icon = icon;
      this.flags = flags;
      // Refresh sets the flag-based state and leaves text and hint unresolved until they are first
      // read.
      Refresh();
    }

    internal void Refresh() {
      // Clearing the cached strings makes the next Text or Hint read look the tags up again, which
      // discards any value assigned through the setters.
      this.txt = null;
      this.hnt = null;
      // Each state bit is tested by masking. Example: flags Hidden|Checked give visible false,
      // enabled true and isChecked true. Visible and enabled are true when their flag is absent.
      this.visible = (((int)flags & (int)CommandFlags.Hidden) != (int)CommandFlags.Hidden);
      this.enabled = (((int)flags & (int)CommandFlags.Disabled) != (int)CommandFlags.Disabled);
      this.isChecked = (((int)flags & (int)CommandFlags.Checked) == (int)CommandFlags.Checked);
    }

    internal CommandState GetCommandState() {
      return this.GetCommandStateNew();
    }
    /// <summary>
    /// Returns which fields of the given state differ from the current one; it does not assign
    /// anything.
    /// </summary>
    internal CommandStateChanges CompareCommandState(CommandState value) {
      // The given snapshot is the left side and the current state the right. Only inequality is
      // tested, so the order doesn't change the result.
      CommandState state = this.GetCommandStateNew();
      return this.GetCommandStateChanges(value, state);
    }

    internal virtual CommandState GetCommandStateNew() {
      // The snapshot reads the fields directly. A text never read yet is null here and becomes the
      // resolved string after the first Text read, so a later comparison reports Text as changed.
      return new CommandState() {
        txt = this.txt,
        hnt = this.hnt,
        visible = this.visible,
        enabled = this.enabled,
        isChecked = this.isChecked,
      };
    }
    internal virtual CommandStateChanges GetCommandStateChanges(CommandState lhs, CommandState rhs) {
      CommandStateChanges changes = CommandStateChanges.None;
      // Each differing field sets its own bit. Example: if only visibility and checked state
      // differ, the result is Visible|Checked.
      if (lhs.txt != rhs.txt) {
        changes |= CommandStateChanges.Text;
      }
      if (lhs.hnt != rhs.hnt) {
        changes |= CommandStateChanges.Hint;
      }
      if (lhs.visible != rhs.visible) {
        changes |= CommandStateChanges.Visible;
      }
      if (lhs.enabled != rhs.enabled) {
        changes |= CommandStateChanges.Enabled;
      }
      if (lhs.isChecked != rhs.isChecked) {
        changes |= CommandStateChanges.Checked;
      }
      return changes;
    }

    private string GetString(string tag) {
      string value = null;
      // The lookup falls back to the tag itself when there is no manager or the manager returns
      // null, and a null tag gives the empty string. The result is therefore never null, so the
      // lazy getters resolve only once per Refresh.
      if (this.strResManager != null) {
        value = this.strResManager.GetByKey(tag);
      }
      if (value == null) {
        value = tag ?? string.Empty;
      }
      return value;
    }

    #region ICommand Members

    public string UID {
      get { return this.uid; }
    }
    string ICommand.UID {
      get { return this.UID; }
    }

    public string Name {
      get { return this.name; }
    }
    public string Group {
      get { return this.group; }
    }
    string ICommand.Group {
      get { return this.Group; }
    }
    public string PluginID {
      get { return context; }
    }
    string ICommand.PluginID {
      get { return this.PluginID; }
    }

    public string Text {
      get {
        if (this.txt == null) {
          this.txt = this.GetString(this.txtTag);
        }
        return this.txt;
      }
      set {
        // Null is refused because a null field means "not resolved yet" and would trigger a fresh
        // lookup.
        if (value == null) {
          throw new ArgumentNullException("The command text cannot be NULL.");
        }
        this.txt = value;
      }
    }
    string ICommand.Text {
      get { return this.Text; }
      set { this.Text = value; }
    }
    public string Hint {
      get {
        if (this.hnt == null) {
          this.hnt = this.GetString(this.hntTag);
        }
        return this.hnt;
      }
      set {
        if (value == null) {
          throw new ArgumentNullException("The command hint cannot be NULL.");
        }
        this.hnt = value;
      }
    }
    string ICommand.Hint {
      get { return this.Hint; }
      set { this.Hint = value; }
    }
    public string Icon {
      get { return this.icon; }
    }
    string ICommand.Icon {
      get { return this.Icon; }
    }

    public bool Visible {
      get {
        return this.visible;
      }
      set {
        this.visible = value;
      }
    }
    /// <summary>
    /// Through ICommand, Visible can only be read, while Enabled and Checked can also be set.
    /// </summary>
    bool ICommand.Visible {
      get { return this.Visible; }
    }
    public bool Enabled {
      get {
        return this.enabled;
      }
      set {
        this.enabled = value;
      }
    }
    bool ICommand.Enabled {
      get { return this.Enabled; }
      set { this.Enabled = value; }
    }
    public bool Checked {
      get {
        return this.isChecked;
      }
      set {
        this.isChecked = value;
      }
    }
    bool ICommand.Checked {
      get { return this.Checked; }
      set { this.Checked = value; }
    }
    #endregion
  }

  internal sealed class CommandGroup : ICommandGroup {
    private readonly string context;
    private readonly string name;
    private readonly string textTag;

    private string text;
    private readonly IStringResourceManager strResManager;

    public CommandGroup(
      string context,
      string name,
      string textTag,
      IStringResourceManager strResManager
    ) {
      this.strResManager = strResManager;
      // Unlike Command, a null context is kept as null here. The name still must not be null,
      // because Intern throws on null.
      this.context = context == null ? null : string.Intern(context);
      this.name = string.Intern(name);
      this.textTag = textTag;
    }

    internal string PluginID {
      get { return this.context; }
    }
    public string Name {
      get { return this.name; }
    }
    string ICommandGroup.Name {
      get { return this.Name; }
    }
    public string Text {
      get {
        // The text is resolved once and cached for the object's lifetime, since there is no
        // Refresh. A null tag with no resource gives empty text.
        if (this.text == null) {
          if (this.strResManager != null) {
            this.text = this.strResManager.GetByKey(this.textTag);
          }
          if (this.text == null) {
            this.text = this.textTag ?? string.Empty;
          }
        }
        return this.text;
      }
    }
    string ICommandGroup.Text {
      get { return this.Text; }
    }

  }
#pragma warning restore 414
}
