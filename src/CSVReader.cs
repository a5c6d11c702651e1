/*
 * Parses CSV text into a string grid indexed [column, row], using a regular expression on each
 * line that handles quoted fields.
 */
using System.Linq;
using UnityEngine;

public class CSVReader {
    public static string[,] SplitCsvGrid(string csvText)
    {
        // Lines are split only on the platform's newline sequence.
        string[] lines = System.Text.RegularExpressions.Regex.Split(csvText, System.Environment.NewLine);
        int maxCols = 0;
        for (int i = 0; i < lines.Length; ++i)
        {
            string[] row = SplitCsvLine(lines[i]);
            maxCols = Mathf.Max(maxCols, row.Length);
        }

        // The first pass found the widest row; shorter rows leave their extra cells null.
        string[,] outputGrid = new string[maxCols, lines.Length + 1];
        for (int i = 0; i < lines.Length; ++i)
        {
            string[] row = SplitCsvLine(lines[i]);
            for (int j = 0; j < row.Length; ++j)
            {
                outputGrid[j, i] = row[j];

                // Doubled quotes inside a field become a single quote.
                outputGrid[j, i] = outputGrid[j, i].Replace("\"\"", "\"");
            }
        }

        return outputGrid;
    }

    public static string[] SplitCsvLine(string line)
    {
        // Each match is one field; a quoted field is returned without its outer quotes and may
        // contain commas.
        return (from System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(line,
        @"(((?<x>(?=[,\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)",
        System.Text.RegularExpressions.RegexOptions.ExplicitCapture)
                select m.Groups[1].Value).ToArray();
    }

}
