/*
 * Stores a serializable boolean grid as an array of row structs, each wrapping one bool array.
 */
using System;

[System.Serializable]
public class ArrayLayout
{
    [Serializable]
    public struct rowData
    {
        public bool[] row;
    }

    public rowData[] rows;

    public void ChangeSize(int x, int y)
    {
        // Rebuilds the grid from scratch and discards the old values: x rows of y cells each, all
        // false.
        rows = new rowData[x];
        for (int i = 0; i < rows.Length; i++)
        {
            rows[i].row = new bool[y];
        }
    }
}
