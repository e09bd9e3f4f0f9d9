/*
 * Reads the settings and prints them, then loads the page-layout patterns and lists each one's
 * page offsets and line coordinates. Settings come first, so they are printed even when loading
 * fails. A load failure prints only the exception message to standard error and ends with exit
 * code 1, before any pattern is listed.
 */
using System;

namespace PDFin1
{
    static class Program
    {
        static int Main()
        {
            Setting setting = new Setting();
            Console.WriteLine("output suffix: " + setting.outputSuffix);
            Console.WriteLine("output folder: " + setting.outputFolder);
            Console.WriteLine("auto end: " + setting.autoEnd);
            Console.WriteLine("silent mode: " + setting.silentMode);
            try
            {
                // Patterns.Instance is read only after this call returns without throwing.
                Patterns.LoadFromXmlFile();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            // Sizes are printed as numbers; the tests expect "h25%" on an 800-high page to show as
            // 200.
            foreach (Pattern pattern in Patterns.Instance.patternList)
            {
                Console.WriteLine("pattern: " + pattern.name);
                foreach (PageInfo pageInfo in pattern.pageInfoList)
                {
                    Console.WriteLine("  page: " + pageInfo.xValue + ", " + pageInfo.yValue);
                }
                foreach (LineInfo lineInfo in pattern.lineInfoList)
                {
                    foreach (Line line in lineInfo.lineList)
                    {
                        Console.WriteLine("  line: " + line.x1Value + ", " + line.y1Value + ", " + line.x2Value + ", " + line.y2Value);
                    }
                }
            }
            return 0;
        }
    }
}
