/// <summary>
/// Encapsulation for storage of global variables
/// </summary>
public sealed class Delimiters {
  /// <summary>
  /// Both labels are resolved once, when the class is first used.
  /// </summary>
  public static string StopWords = StringTable.GetString(-123674205);

  public static string SecondaryLabel = StringTable.GetString(-123670677);
}
