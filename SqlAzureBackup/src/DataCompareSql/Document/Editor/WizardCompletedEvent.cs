/*
 * Signature for a wizard-completed event, passing the wizard object and an integer completion
 * code.
 */
namespace Devart.DataCompareSql.Document.Editor
{
    public delegate void WizardCompletedEventHandler(object wizard, int completeCode);
}
