/*
 * Contract for a wizard page: it validates before a move, told why (GoNext, GoBack or Action), and
 * gets show and hide hooks.
 */
using System;
using System.Windows.Controls;

namespace Devart.DataCompareSql.Document.Editor
{
  public interface IWizardPage
  {
    bool Validate(ValidationReason reason);
    void OnShow();
    void OnHide(bool closingWizard);
  }

  public enum ValidationReason
  {
    GoNext,
    GoBack,
    Action
  }
}
