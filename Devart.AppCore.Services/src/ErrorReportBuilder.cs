/*
 * Assembles a plain-text error report by asking every registered error information provider for
 * its text on each report area. BuildReport walks the ErrorReportKind values and has BuildSection
 * join the providers' pieces for each area. It puts a dash-framed, centered heading above every
 * area that produced text. BuildSection is also called on its own to get only the
 * exception-details part, with no product information. A provider that throws or returns nothing
 * simply contributes nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Devart.AppCore.Contracts;

/// <summary>
/// Builds the text of an error report from the registered error information providers.
/// </summary>
internal static class ErrorReportBuilder
{
    /// <summary>
    /// Both the dash rule and the centering of heading text are measured against this width.
    /// </summary>
    private const  int AreaHeaderWidth = 70;
    private const  char AreaHeaderDelimiter = '-';
    private static readonly string AreaHeaderPrefix = new string(AreaHeaderDelimiter, AreaHeaderWidth);

    internal static string BuildReport(
        IList<IErrorInfoProvider> infoProviders,
        Exception error, 
        object item, 
        IProductInfo productInfo)
    {
        // productInfo is required here but not in BuildSection, which passes it to providers as
        // given, null included.
        if (infoProviders == null)
        {
            throw new ArgumentNullException("infoProviders");
        }

        if (error == null)
        {
            throw new ArgumentNullException("error");
        }

        if (productInfo == null)
        {
            throw new ArgumentNullException("productInfo");
        }

        StringBuilder sb = new StringBuilder();

        // Enum.GetValues returns the areas sorted by their underlying value, so that order, not
        // the switch in GetAreaHeaderText, fixes the order of sections in the report.
        Array infoAreas = Enum.GetValues(typeof (ErrorReportKind));
        for (int i = 0; i < infoAreas.Length; i++)
        {
            ErrorReportKind currentArea = (ErrorReportKind)infoAreas.GetValue(i);

            string text = BuildSection(
                currentArea, infoProviders, error, item, productInfo);

            // An area where no provider wrote anything gets neither a heading nor a blank line.
            if (!string.IsNullOrEmpty(text))
            {
                string areaHeader = GetAreaHeaderText(currentArea);
                if (!string.IsNullOrEmpty(areaHeader))
                {
                    sb.AppendLine(areaHeader);
                }

                sb.AppendLine(text);
            }
        }

        string result = sb.ToString();
        sb.Length = 0;
        return result;
    }

    internal static string BuildSection(
        ErrorReportKind infoArea,
        IList<IErrorInfoProvider> infoProviders,
        Exception error,
        object item,
        IProductInfo productInfo)
    {
        if (infoProviders == null)
        {
            throw new ArgumentNullException("infoProviders");
        }

        if (error == null)
        {
            throw new ArgumentNullException("error");
        }

        StringBuilder sb = new StringBuilder();
        // Providers are asked in list order, and null entries are skipped. Their pieces are joined
        // by a line break, with none added after the last list entry.
        for (int i = 0; i < infoProviders.Count; i++)
        {
            IErrorInfoProvider currentProvider = infoProviders[i];
            if (currentProvider != null)
            {
                string text = null;
                // A provider that throws is treated as having nothing to add, so one failing
                // provider does not stop the rest of the section.
                try
                {
                    text = currentProvider.BuildReport(
                        infoArea, error, item, productInfo);
                }
                catch
                { }

                if (!string.IsNullOrEmpty(text))
                {
                    sb.Append(text);

                    if (i != infoProviders.Count - 1)
                    {
                        sb.AppendLine();
                    }
                }
            }
        }

        if (sb.Length == 0)
        {
            return string.Empty;
        }

        // Text made only of spaces or line breaks counts as empty, so BuildReport drops the whole
        // area, heading included.
        bool isOnlyWhiteSpaceText = true;
        for (int i = 0; i < sb.Length; ++i)
        {
            if (!char.IsWhiteSpace(sb[i]))
            {
                isOnlyWhiteSpaceText = false;
                break;
            }
        }

        if (isOnlyWhiteSpaceText)
        {
            return string.Empty;
        }

        string result = sb.ToString();
        sb.Length = 0;
        return result;
    }

    private static string GetAreaHeaderText(
        ErrorReportKind infoArea)
    {
        string areaHeader = null;
        switch (infoArea)
        {
            case ErrorReportKind.Description:
                areaHeader = "Application Information";
                break;
            case ErrorReportKind.ExceptionDetails:
                areaHeader = "Exception Details";
                break;
            case ErrorReportKind.Environment:
                areaHeader = "Environment and Settings";
                break;
            case ErrorReportKind.OperationSystem:
                areaHeader = "Operation System and Hardware";
                break;
            case ErrorReportKind.Miscellaneous:
                areaHeader = "Miscellaneous";
                break;
        }

        // An area without a named heading, such as an enum value not listed above, gets a single
        // dash rule.
        if (string.IsNullOrEmpty(areaHeader))
        {
            return AreaHeaderPrefix;
        }

        // Centers the heading. For "Exception Details" (17 characters), padWidth is (70 - 17) / 2
        // = 26, so PadLeft(43) adds 26 leading spaces. A heading of 69 or 70 characters gets
        // padWidth 0 and no padding.
        int padWidth = (AreaHeaderWidth - areaHeader.Length) /2;
        if (padWidth > 0)
        {
            areaHeader = areaHeader.PadLeft(padWidth + areaHeader.Length);
        }

        // The result spans three lines: rule, heading, rule. BuildReport then writes a line break
        // after it.
        return string.Concat(
            AreaHeaderPrefix,
            Environment.NewLine,
            areaHeader,
            Environment.NewLine,
            AreaHeaderPrefix);
    }
}
