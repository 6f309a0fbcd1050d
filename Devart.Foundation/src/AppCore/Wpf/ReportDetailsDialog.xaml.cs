using System.Windows;
using System.Windows.Markup;

namespace Devart.AppCore.Wpf {
    /// <summary>
    /// Represents a window which allows to browse an error report.
    /// </summary>
    public partial class ReportDetailsDialog : Window, IComponentConnector {
        #region Private fields

        private static readonly DependencyProperty ErrorReportTextProperty;

        #endregion

        #region Constructors

        static ReportDetailsDialog() {
            ErrorReportTextProperty = DependencyProperty.Register("ErrorReportText", typeof(string), typeof(ReportDetailsDialog));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportDetailsDialog"/> class.
        /// </summary>
        /// <param name="report">The error report text.</param>
        public ReportDetailsDialog(string report) {
            InitializeComponent();
            // The window binds to its own dependency property, so the report text is shown
            // read-only through a one-way binding.
            DataContext = this;
            SetValue(ErrorReportTextProperty, report);
        }

        #endregion
    }
}
