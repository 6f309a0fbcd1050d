using System;
using System.Collections.Generic;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf
{
  /// <summary>
  /// The command filters of the command manager; the first filter that returns true handles the
  /// command.
  /// </summary>
  internal sealed class FilterCollection : List<ICommandTarget>
  {
    internal bool ProcessCommand(ICommand command, object parameter, object sender)
    {
      foreach (ICommandTarget filter in this.ToArray())
      {
        if (filter.ProcessCommand(command, parameter, sender))
          return true;
      }
      return false;
    }

    internal bool UpdateCommand(ICommand command, object parameter, object sender)
    {
      foreach (ICommandTarget filter in this.ToArray())
      {
        if (filter.UpdateCommand(command, parameter, sender))
          return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Hands commands to an object (a plug-in service or a window view) when it is a command target;
  /// with a factory, the object is created on first use from the key.
  /// </summary>
  internal sealed class DelegateTargetAdapter : ICommandTarget
  {
    private object target;
    private Func<object, object> factory;
    private object key;

    internal DelegateTargetAdapter(object target)
    {
      this.target = target;
    }

    internal DelegateTargetAdapter(Func<object, object> factory, object key)
    {
      if (factory == null)
        throw new ArgumentNullException("factory");
      this.factory = factory;
      this.key = key;
    }

    private ICommandTarget Target
    {
      get
      {
        if (this.target == null && this.factory != null)
        {
          this.target = this.factory(this.key);
          this.factory = null;
        }
        return this.target as ICommandTarget;
      }
    }

    public bool ProcessCommand(ICommand command, object parameter, object sender)
    {
      ICommandTarget commandTarget = this.Target;
      return commandTarget != null && commandTarget.ProcessCommand(command, parameter, sender);
    }

    public bool UpdateCommand(ICommand command, object parameter, object sender)
    {
      ICommandTarget commandTarget = this.Target;
      return commandTarget != null && commandTarget.UpdateCommand(command, parameter, sender);
    }
  }

  /// <summary>
  /// The shell's command target: a handler (and optionally a state handler) per command UID.
  /// </summary>
  internal sealed class ShellCommandTarget : ICommandTarget
  {
    private readonly Dictionary<string, CommandProcessHandler> handlers = new Dictionary<string, CommandProcessHandler>();
    private readonly Dictionary<string, CommandStateHandler> stateHandlers = new Dictionary<string, CommandStateHandler>();

    internal void RegisterCommand(string uid, CommandProcessHandler handler)
    {
      RegisterCommand(uid, handler, null);
    }

    internal void RegisterCommand(string uid, CommandProcessHandler handler, CommandStateHandler stateHandler)
    {
      if (string.IsNullOrEmpty(uid))
        throw new ArgumentNullException("uid");
      if (handler == null)
        throw new ArgumentNullException("handler");
      this.handlers[uid] = handler;
      if (stateHandler != null)
        this.stateHandlers[uid] = stateHandler;
    }

    public bool ProcessCommand(ICommand command, object parameter, object sender)
    {
      CommandProcessHandler handler;
      return command != null && this.handlers.TryGetValue(command.UID, out handler) && handler(command, parameter, sender);
    }

    /// <summary>
    /// A command without a state handler stays as it is but counts as handled.
    /// </summary>
    public bool UpdateCommand(ICommand command, object parameter, object sender)
    {
      if (command == null || !this.handlers.ContainsKey(command.UID))
        return false;
      CommandStateHandler stateHandler;
      if (this.stateHandlers.TryGetValue(command.UID, out stateHandler))
        return stateHandler(command, parameter, sender);
      return true;
    }
  }
}
