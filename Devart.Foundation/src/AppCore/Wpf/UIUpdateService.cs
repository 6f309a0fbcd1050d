/*
 * A single shared instance drives periodic command-state refresh. Init builds the shared
 * InternalCommandTarget, raises UpdaterRequired so subscribers can register IUIUpdate handlers,
 * and starts a 300 ms DispatcherTimer. On each tick, while the main window is visible and enabled,
 * the target's window adapters are refreshed and every registered item is updated.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf
{
  internal sealed class UIUpdateService
  {
    private UIUpdateService()
    {
    }

    internal static UIUpdateService Current
    {
      get { return m_current; }
    }

    internal event EventHandler UpdaterRequired;

    internal void Init(MainWindow window, ICommandManager commands, IWindowManager windows)
    {
      m_window = window;
      m_target = new InternalCommandTarget(commands, windows);
      m_uiUpdateItems = new List<IUIUpdate>();
      m_timer = new DispatcherTimer();
      m_timer.Interval = TimeSpan.FromMilliseconds(300);
      m_timer.Tick += Timer_Tick;
      m_initialized = true;
      // The event is raised after the list and target exist, so handlers that call AddUIUpdate or
      // GetCommandTarget succeed.
      if (UpdaterRequired != null)
        UpdaterRequired(this, EventArgs.Empty);
      m_timer.Start();
    }

    internal void Close()
    {
      m_timer.Stop();
      m_window = null;
    }

    internal void AddUIUpdate(IUIUpdate control)
    {
      // Null and already registered items are ignored.
      if ((control != null) && (!m_uiUpdateItems.Contains(control)))
        m_uiUpdateItems.Add(control);
    }

    internal ICommandTarget GetCommandTarget()
    {
      // Before Init this returns null; callers such as Item_Clicked then process no command.
      if (m_initialized)
      {
        // The target is refreshed on each call, so it reflects the current main and active
        // windows.
        m_target.Update();
        return m_target;
      }
      else
        return null;
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
      if (m_window.IsVisible && m_window.IsEnabled)
      {
        m_target.Update();
        foreach (IUIUpdate UIupdate in m_uiUpdateItems)
        {
          // A failing item is skipped so that the remaining items still update.
          try
          {
            UIupdate.UpdateUI(m_target);
          }
          catch { /*someone failed to update own commands*/}
        }
      }
    }

    private MainWindow m_window;
    private InternalCommandTarget m_target;
    private DispatcherTimer m_timer;
    private List<IUIUpdate> m_uiUpdateItems;
    private static UIUpdateService m_current = new UIUpdateService();
    private bool m_initialized = false;
  }
}
