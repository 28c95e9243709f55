/// <summary>
/// A grid of flags, read and written as Cells[column][row]. Every cell starts false.
/// </summary>
internal sealed class OccupancyGrid
{
	public bool[][] Cells;

	public OccupancyGrid(int columns, int rows)
	{
		Cells = new bool[columns][];
		for (int column = 0; column < columns; column++)
		{
			Cells[column] = new bool[rows];
		}
	}
}
