/*
 * Gives the text of a localization key in the session's language, from the table
 * Resources/Localization.csv: first row "key" and one column per language code, one row per key.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizationService : MonoSingleton<LocalizationService>
{
    private string[,] _grid;
    private Dictionary<string, int> _rowByKey;

    public string Localization { get; set; }

    public string GetTextByKey(string key)
    {
        if (_grid == null)
        {
            Load();
        }

        int row;
        if (!_rowByKey.TryGetValue(key, out row))
        {
            return key;
        }

        int column = 1;
        for (int i = 1; i < _grid.GetLength(0); i++)
        {
            if (_grid[i, 0] == Localization)
            {
                column = i;
            }
        }

        return _grid[column, row];
    }

    private void Load()
    {
        _grid = CSVReader.SplitCsvGrid(Resources.Load<TextAsset>("Localization").text);
        _rowByKey = new Dictionary<string, int>();
        for (int row = 1; row < _grid.GetLength(1); row++)
        {
            if (!string.IsNullOrEmpty(_grid[0, row]))
            {
                _rowByKey[_grid[0, row]] = row;
            }
        }
    }
}
