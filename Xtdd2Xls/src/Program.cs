/*
 * Console entry point. It takes an xtdd file path and an optional output path, builds a report
 * control tree from the file's schema, fills it with the file's values, and then exports to Excel
 * or opens a print preview. Any exception is caught and printed, so the process ends normally
 * either way.
 */
using torbetra.Common.ControlModel;
using System;
namespace Xtdd2Xls
{
    class Program
    {
        /// <summary>
        /// Windows Forms dialogs such as the print preview need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Console.OutputEncoding = System.Text.Encoding.UTF8;
                if (args.Length < 1 || args.Length > 2)
                {
                    throw new ArgumentOutOfRangeException("Неправильное количество параметров");
                }

                XtddFile xtdd = new XtddFile(args[0]);
                Console.WriteLine("Model: {0}; RootName: {1}; Version: {2}",xtdd.XsdModel,xtdd.XsdRootName,xtdd.Version);

                ReportGenerator generator = new ReportGenerator(XsdHelper.GetSchema(xtdd));
                Report report = generator.Generate();
                ReportReader reader = new ReportReader(report);
                reader.Read(xtdd);

                Printing printing = new Printing(report);

                // A second argument is the Excel output path; without it the preview opens, and
                // the success line is printed after either branch.
                if (args.Length == 2)
                {
                    printing.ExportToXls(args[1]);
                }
                else
                {
                    printing.Print();
                }

                Console.WriteLine("Successfuly exported");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Xtdd2Xls raise exception: {0}", ex);
            }
        }
    }
}
