// Stand-in for the program's hidden string table, which the first commit does not hold.
// Nothing is decoded: every id gives the placeholder "_" + id, the same for the same id.
public static class StringTable
{
	public static string GetString(int id)
	{
		return "_" + id;
	}
}
