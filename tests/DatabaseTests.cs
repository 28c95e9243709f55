/*
 * Runs OdbcDatabase against the PostgreSQL server whose connection string comes from
 * WORDCLOUD_TEST_ODBC. NoServer points at port 1 so that connecting fails. xUnit makes a new
 * instance for each test, so the constructor rebuilds edit_words every time. The tests check the
 * EditWords dialog's database load, the first-value query helpers and their defaults, the shared
 * and new-connection command forms, and the rollback of a command that fails part way.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Against the PostgreSQL server of tests/run.sh. Each test starts from the table edit_words, made
/// through the parameter methods: apple 2.5 " red ", pear 4 "green" (data 01-02-03), apple 1 "x".
/// </summary>
public class DatabaseTests
{
	private static readonly string Conn = Environment.GetEnvironmentVariable("WORDCLOUD_TEST_ODBC");
	private const string NoServer = "Driver={PostgreSQL Unicode};Server=localhost;Port=1;";
	private readonly OdbcDatabase db = new OdbcDatabase();

	public DatabaseTests()
	{
		db.ResetConnection(Conn);
		db.ExecuteCommand("DROP TABLE IF EXISTS edit_words");
		db.ExecuteCommand("CREATE TABLE edit_words (id serial, word varchar(40), weight real, note varchar(40), data bytea)");
		// Each row is built by one INSERT and two UPDATEs. Rows made earlier already have a weight
		// and a note, so the IS NULL filters reach only the newest row.
		foreach (object[] row in new[] { new object[] { "apple", 2.5f, " red " }, new object[] { "pear", 4f, "green" }, new object[] { "apple", 1f, "x" } })
		{
			db.ExecuteCommandWithParameter("INSERT INTO edit_words (word) VALUES (?)", P(row[0]));
			db.ExecuteCommandWithParameter("UPDATE edit_words SET weight = ? WHERE weight IS NULL", P(row[1]));
			db.ExecuteCommandWithParameter("UPDATE edit_words SET note = ? WHERE note IS NULL", P(row[2]));
		}
		// The largest weight is 4, so only pear gets the bytes, and it gets them through a
		// separate connection.
		db.ExecuteCommandWithParameterOnNewConnection("UPDATE edit_words SET data = ? WHERE weight = (SELECT max(weight) FROM edit_words)", P(new byte[] { 1, 2, 3 }), Conn);
	}

	private static OdbcParameter P(object value)
	{
		// ODBC binds ? markers by position, so every parameter can share the name "p".
		return new OdbcParameter("p", value);
	}

	/// <summary>Load from database in the dialog: the grid's rows, "|", the message boxes, "|".</summary>
	private static string Load(string query, string connection = null)
	{
		// The dialog opens seeded with one word. The connection box falls back to Conn, and the
		// result joins the grid rows and the message-box texts with "|".
		string shown = null;
		EditWords.Run("seed", form =>
		{
			EditWords.Get<TextBox>(form, "connectionTextBox").Text = connection ?? Conn;
			EditWords.Get<TextBox>(form, "queryTextBox").Text = query;
			EditWords.Click(form, "loadDatabaseButton");
			shown = EditWords.Rows(form) + "|" + EditWords.Boxes + "|";
		});
		return shown;
	}

	[Fact]
	public void LoadFromDatabase_FillsTheGrid()
	{
		// The two apple rows merge: 2.5 + 1 = 3.5. Apple keeps the first note with its spaces
		// trimmed, and the later "x" is dropped.
		Assert.Equal("apple:3.5:red,pear:4:green||", Load("SELECT word, weight, note FROM edit_words ORDER BY id"));
	}

	[Theory]
	[InlineData("SELECT nosuch FROM edit_words", "seed:1:|ERROR [42703]")]
	[InlineData("SELECT word, note FROM edit_words", "seed:1:|_-123695323|")]
	[InlineData("SELECT word FROM edit_words WHERE false", "seed:1:||")]
	[InlineData("SELECT word FROM edit_words", "seed:1:|ERROR [08001]", NoServer)]
	public void LoadFromDatabase_Failing_KeepsTheGrid(string query, string shown, string connection = null)
	{
		// In every failing case the seed row survives. Error messages begin with their SQLSTATE
		// (42703 for an unknown column, 08001 for a failed connection), so a prefix match is
		// enough. An empty result shows no message.
		Assert.StartsWith(shown, Load(query, connection));
	}

	[Theory]
	[InlineData(0, "SELECT count(*) FROM edit_words", "3")]
	[InlineData(0, "SELECT max(word) FROM edit_words", "0")]
	[InlineData(0, "SELECT NULL", "0")]
	[InlineData(1, "SELECT note, word FROM edit_words ORDER BY id", " red ")]
	[InlineData(1, "SELECT word FROM edit_words WHERE false", "")]
	[InlineData(2, "SELECT data FROM edit_words WHERE data IS NOT NULL", "01-02-03")]
	[InlineData(2, "SELECT data FROM edit_words WHERE data IS NULL", "null")]
	[InlineData(2, "SELECT data FROM edit_words WHERE false", "null")]
	public void Queries_ReadTheFirstValue(int query, string sql, string expected)
	{
		// Selects the helper by number: 0 is QueryInt, 1 is QueryString and 2 is QueryBytes.
		object value = query == 0 ? db.QueryInt(sql) : query == 1 ? (object)db.QueryString(sql) : db.QueryBytes(sql);
		// The expectations show the helpers' fallbacks. A non-numeric or NULL value gives 0 from
		// QueryInt, no rows give "" from QueryString, and QueryBytes gives null for a NULL value
		// or no rows. QueryString returns the first column untrimmed.
		Assert.Equal(expected, value is byte[] ? BitConverter.ToString((byte[])value) : value == null ? "null" : value.ToString());
	}

	[Fact]
	public void ParameterAndNewConnectionForms()
	{
		// Two of the three rows are apple.
		Assert.Equal(2, db.QueryIntWithParameter("SELECT count(*) FROM edit_words WHERE word = ?", P("apple")));
		// Only pear got data in the constructor, so deleting the data-less rows leaves pear alone.
		db.ExecuteCommandOnNewConnection("DELETE FROM edit_words WHERE data IS NULL", Conn);
		DataTable table = db.QueryTableOnNewConnection("SELECT word FROM edit_words", Conn);
		Assert.Equal("pear", table.Rows[0][0]);
		Assert.Equal(1, table.Rows.Count);
		// QueryBytes on a text column throws rather than converting the value.
		Assert.Throws<InvalidCastException>(() => db.QueryBytes("SELECT word FROM edit_words"));
	}

	[Fact]
	public void WithoutConnectionString_TheSharedFormsGiveDefaults()
	{
		// With an empty connection string, the shared forms do nothing: the DROP is not run, as
		// the count of 3 after reconnecting shows.
		db.ResetConnection("");
		db.ExecuteCommand("DROP TABLE edit_words");
		Assert.Equal(0, db.QueryInt("SELECT count(*) FROM edit_words"));
		Assert.Equal("", db.QueryString("SELECT word FROM edit_words"));
		Assert.Equal(0, db.QueryTable("SELECT word FROM edit_words").Rows.Count);
		Assert.Null(db.QueryBytes("SELECT data FROM edit_words"));
		db.ResetConnection(Conn);
		Assert.Equal(3, db.QueryInt("SELECT count(*) FROM edit_words"));
	}

	[Fact]
	public void UnreachableServer_TheSharedFormsReportIt()
	{
		// A failed reset throws, and the shared connection stays unusable for later commands until
		// it is reset with a working string.
		Assert.Contains("Connection refused", Assert.Throws<OdbcException>(() => db.ResetConnection(NoServer)).Message);
		Assert.Contains("Connection refused", Assert.Throws<OdbcException>(() => db.ExecuteCommand("DROP TABLE edit_words")).Message);
		db.ResetConnection(Conn);
		Assert.Equal(3, db.QueryInt("SELECT count(*) FROM edit_words"));
	}

	[Theory]
	[InlineData(0, null)]
	[InlineData(1, null)]
	[InlineData(2, null)]
	[InlineData(3, null)]
	[InlineData(4, null)]
	[InlineData(5, null)]
	[InlineData(2, NoServer)]
	[InlineData(3, NoServer)]
	[InlineData(6, NoServer)]
	public void FailingCommand_RollsBack_AndRethrowsItsError(int command, string connection)
	{
		// Each statement first changes rows and then fails on the unknown column within the same
		// batch.
		const string change = "DELETE FROM edit_words; SELECT nosuch FROM edit_words";
		const string changeWith = "UPDATE edit_words SET word = ?; SELECT nosuch FROM edit_words";
		Action[] commands =
		{
			() => db.ExecuteCommand(change),
			() => db.ExecuteCommandWithParameter(changeWith, P("z")),
			() => db.ExecuteCommandOnNewConnection(change, connection ?? Conn),
			() => db.ExecuteCommandWithParameterOnNewConnection(changeWith, P("z"), connection ?? Conn),
			() => db.QueryInt(change),
			() => db.QueryIntWithParameter(changeWith, P("z")),
			() => db.QueryTableOnNewConnection("SELECT word FROM edit_words", connection),
		};
		// Indexes 0 to 5 run against the real server and fail on "nosuch". Cases 2, 3 and 6 also
		// run with NoServer and fail on connecting instead.
		OdbcException error = Assert.Throws<OdbcException>(commands[command]);
		Assert.Contains(connection == null ? "nosuch" : "Connection refused", error.Message);
		// Two distinct words remain only if nothing stuck: the DELETE would leave none, and the
		// UPDATE to "z" would leave one.
		Assert.Equal(2, db.QueryInt("SELECT count(DISTINCT word) FROM edit_words"));
	}
}
