/*
 * Prints text slips and prepared documents through System.Drawing.Printing and reports problems as
 * message strings instead of throwing, where an empty string means the job was sent. The text
 * overload of Print asks formatSlip for a PrintDocument, then checks the printer with
 * PrinterSettings.IsValid and getPrinterErrorMsg, and prints only if both pass. formatSlip picks a
 * monospace font by slip type, appends a footer, and attaches a PrintPage handler. That handler
 * paginates by cutting the drawn characters off a captured string. The document overload only
 * forces zero margins and portrait before printing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using Infrastructure.Common.Enums;

namespace PrintingService.SlipPrinters
{
    public class FormattedPrinting
    {
        public FormattedPrinting()
        {
        }

        /// <summary>
        /// An InvalidPrinterException message is returned unchanged, while other print errors get a
        /// prefix. The outer catch covers failures while applying settings, such as a null
        /// document.
        /// </summary>
        public string Print(PrintDocument pPrintDocument)
        {
            string errorMsg = "";

            try
            {
                pPrintDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                pPrintDocument.OriginAtMargins = false;
                pPrintDocument.DefaultPageSettings.Landscape = false;

                try
                {
                    pPrintDocument.Print();
                }
                catch(InvalidPrinterException exInvalidPrinter)
                {
                    return exInvalidPrinter.Message;
                }
                catch (Exception exPrint)
                {
                    return "Could not complete formatted printing: " + exPrint.Message;
                }
            }
            catch (Exception pex)
            {
                errorMsg = pex.Message;
            }

            return errorMsg;
        }

        public string Print(SlipTypes pSlipType, string pPrinterName, string pPrintText)
        {
            string errorMsg = "";

            try
            {
                PrintDocument document = formatSlip(pSlipType, pPrinterName, pPrintText);

                // formatSlip returns null when either the printer name or the text is empty, and
                // both cases get this message.
                if (document == null)
                {
                    errorMsg = "No printer provided for printing. Please check the printer name.";
                    return errorMsg;
                }

                if (!document.PrinterSettings.IsValid)
                {
                    // The exception is built only to reuse its standard message and is never
                    // thrown.
                    errorMsg = new InvalidPrinterException(document.PrinterSettings).Message;
                }
                else
                {
                    // Printing goes ahead only when every check in getPrinterErrorMsg passes and
                    // it returns an empty string.
                    errorMsg = getPrinterErrorMsg(document);

                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        document.Print();
                    }
                }
            }
            catch (Exception ex)
            {
                // formatSlip wraps its failures in an outer Exception, so the inner exception's
                // message is preferred here.
                errorMsg = (ex.InnerException ?? ex).Message;
            }

            return errorMsg;
        }

        /// <summary>
        /// The checks run in order and the first one that fails decides the message. Exceptions
        /// thrown while checking are mapped to fixed messages by type.
        /// </summary>
        private string getPrinterErrorMsg(PrintDocument pPrintDocument)
        {
            try
            {
                if (pPrintDocument?.PrinterSettings == null)
                {
                    return "Could not complete formatted printing: Invalid printer settings";
                }
                if (string.IsNullOrWhiteSpace(pPrintDocument.PrinterSettings.PrinterName))
                {
                    return "Could not complete formatted printing: Printer not selected on terminal";
                }
                if (!pPrintDocument.PrinterSettings.IsValid)
                {
                    return "Could not complete formatted printing: Invalid printer name";
                }
                // The name must match an installed printer, ignoring case.
                if (!PrinterSettings.InstalledPrinters.Cast<string>()
                    .Any(p => string.Equals(p, pPrintDocument.PrinterSettings.PrinterName, StringComparison.OrdinalIgnoreCase)))
                {
                    return "Could not complete formatted printing: Printer not installed";
                }
                return "";
            }
            catch (InvalidPrinterException)
            {
                return "Could not complete formatted printing: Invalid printer name";
            }
            catch (UnauthorizedAccessException)
            {
                return "Could not complete formatted printing: Access denied";
            }
            catch (Exception)
            {
                return "Could not complete formatted printing: Unexpected error";
            }
        }

        private PrintDocument formatSlip(SlipTypes pSlipType, string pPrinterName, string pPintText)
        {
            if (string.IsNullOrEmpty(pPrinterName) || string.IsNullOrEmpty(pPintText))
            {
                return null;
            }

            try
            {
                // This 18-pixel font is kept for any slip type other than Printer, ZOUT and
                // Customer.
                Font prtFont = new Font(FontFamily.GenericMonospace, 18.0f, FontStyle.Bold, GraphicsUnit.Pixel);

                if(pSlipType == SlipTypes.Printer)
                {
                    prtFont = new Font(FontFamily.GenericMonospace, 10.0f, FontStyle.Bold, GraphicsUnit.Point);
                }
                else if (pSlipType == SlipTypes.ZOUT || pSlipType == SlipTypes.Customer)
                {
                    prtFont = new Font(FontFamily.GenericMonospace, 8.0f, FontStyle.Bold, GraphicsUnit.Point);
                }

                SmoothingMode sm = SmoothingMode.HighSpeed;

                string printText = pPintText;

                // Every slip type except Customer gets the footer after three blank lines.
                if (pSlipType != SlipTypes.Customer)
                {
                    printText += "\n\n\n-- End of Report --";
                }

                PrintDocument document = new PrintDocument();
                document.PrinterSettings.PrinterName = pPrinterName;
                document.DocumentName = "POS Slip";
                document.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                document.OriginAtMargins = false;
                document.DefaultPageSettings.Landscape = false;


                // Each page measures how many characters fit in the margin bounds, draws the text
                // clipped to those bounds, and removes the measured characters. For example, with
                // 1200 characters of which 500 fit, page one shows the first 500 and leaves 700,
                // so HasMorePages becomes true. This continues until nothing is left.
                document.PrintPage += (sender, args) =>
                {
                    int charactersOnPage = 0;
                    int linesPerPage = 0;

                    var graphics = args.Graphics;

                    graphics.SmoothingMode = sm;

                    // Measuring and drawing use the same GenericTypographic format, so the count
                    // that is cut off matches what was drawn.
                    graphics.MeasureString(printText, prtFont, args.MarginBounds.Size, StringFormat.GenericTypographic,
                        out charactersOnPage, out linesPerPage);

                    graphics.DrawString(printText, prtFont, Brushes.Black, args.MarginBounds, StringFormat.GenericTypographic);

                    // printText is captured by the handler, so the remaining text carries over
                    // from one PrintPage call to the next.
                    printText = printText.Substring(charactersOnPage);
                    args.HasMorePages = printText.Length > 0;
                };

                return document;
            }
            catch (Exception ex)
            {
                // Print's catch unwraps this wrapper and reports the inner exception's message.
                throw new Exception("Could not get formatted printing slip", ex);
            }
        }

    }
}
