/*
 * Runs SQL over ODBC in two ways. One is a shared connection that opens lazily from the string
 * given to ResetConnection. The other is a throwaway connection that each OnNewConnection call
 * opens, closes and disposes. Shared-connection methods call OpenDBConnection first and return a
 * default (nothing, 0, an empty table or an empty string) while no connection string is set.
 * Commands and int queries run in a transaction that commits on success or rolls back before the
 * original exception is rethrown; table and string queries run without one.
 */
using System;
using System.Data.Odbc;
using System.Data;


// handler zoomtags db

internal sealed class OdbcDatabase
{
	private string _connectionString = String.Empty;
	
	private OdbcConnection _conn = null;

	internal OdbcDatabase()
	{
	}
	
	internal string GetConnectionString()
	{
		return _connectionString;
	}

	/// <summary>
	/// Closes the old connection, ignoring errors, and opens the new one at once, so a bad string
	/// throws here. An empty string leaves no connection, and later calls return defaults.
	/// </summary>
	internal void ResetConnection(string value)
	{
		_connectionString = value;
		try
		{
			if (_conn != null)
			{
				_conn.Close();
			}
		}
		catch (Exception) { }
		// Clearing _conn is what lets OpenDBConnection build a connection from the new string; it
		// never replaces an existing one by itself.
		_conn = null;
		OpenDBConnection();
	}

	#region DBMS commands

	/// <summary>
	/// Returns silently without running anything while no connection string is set; a failure inside
	/// the command rolls back and rethrows the original exception.
	/// </summary>
	internal void ExecuteCommand(string sql)
	{
		if (! this.OpenDBConnection())
			return ;
		
		OdbcTransaction trans = _conn.BeginTransaction();
		OdbcCommand cmd = null;
		try
		{
			cmd = new OdbcCommand(sql, _conn, trans);
			cmd.ExecuteNonQuery();
			trans.Commit();
		}
		catch (Exception)
		{
			try
			{
				trans.Rollback();
			}
			catch (Exception) { }
			throw;
		}
		finally
		{
			if (cmd != null)
				cmd.Dispose();
			trans.Dispose();
		}
	}

	internal void ExecuteCommandWithParameter(string sql, OdbcParameter p)
	{
		if (! this.OpenDBConnection())
			return ;
		
		OdbcTransaction trans = _conn.BeginTransaction();
		OdbcCommand cmd = null;
		try
		{
			cmd = new OdbcCommand(sql, _conn, trans);
			cmd.Parameters.Add(p);
			cmd.ExecuteNonQuery();
			trans.Commit();
		}
		catch (Exception)
		{
			try
			{
				trans.Rollback();
			}
			catch (Exception) { }
			throw;
		}
		finally
		{
			if (cmd != null)
				cmd.Dispose();
			trans.Dispose();
		}
	}

	internal void ExecuteCommandOnNewConnection(string sql, string connStr) 
	{
		OdbcConnection conn = new OdbcConnection(connStr);
		OdbcTransaction trans = null;
		OdbcCommand cmd = null;
		try 
		{
			// If Open throws, trans is still null. The Rollback call then fails inside the inner
			// catch, which swallows it, and the Open error is rethrown.
			conn.Open();
			trans = conn.BeginTransaction();
			cmd = new OdbcCommand(sql, conn, trans);

			cmd.ExecuteNonQuery();
			trans.Commit();
		}
		catch (Exception)
		{
			try
			{
				trans.Rollback();
			}
			catch (Exception) { }
			throw;
		}
		finally 
		{
			// Closing goes through CloseDBConnection, so a close error cannot stop the disposals
			// below.
			CloseDBConnection(conn);
			if (cmd != null)
				cmd.Dispose();
			if (trans != null)
				trans.Dispose();
			conn.Dispose();
		}
	}

	internal void ExecuteCommandWithParameterOnNewConnection(string sql, OdbcParameter p, string connStr)
	{
		OdbcConnection conn = new OdbcConnection(connStr);
		OdbcTransaction trans = null;
		OdbcCommand cmd = null;
		try
		{
			conn.Open();
			trans = conn.BeginTransaction();
			cmd = new OdbcCommand(sql, conn, trans);
			cmd.Parameters.Add(p);

			cmd.ExecuteNonQuery();
			trans.Commit();
		}
		catch (Exception)
		{
			try
			{
				trans.Rollback();
			}
			catch (Exception) { }
			throw;
		}
		finally
		{
			CloseDBConnection(conn);
			if (cmd != null)
				cmd.Dispose();
			if (trans != null)
				trans.Dispose();
			conn.Dispose();
		}
	}

	/// <summary>
	/// Returns 0 when no connection string is set, when the scalar is null, or when its text does not
	/// parse as an int, so 0 cannot be told apart from a real zero.
	/// </summary>
	internal int QueryInt(string sql)
	{
		int ret_val = 0;
		
		if (!this.OpenDBConnection())
			return ret_val;			
		
		OdbcTransaction trans = null;
		OdbcCommand cmd = null;
		try 
		{
			// BeginTransaction sits inside the try, so if it fails the catch sees a null trans;
			// that failed Rollback is swallowed and the original error rethrown.
			trans = _conn.BeginTransaction();
			cmd = new OdbcCommand(sql, _conn, trans);
			// The scalar is converted through text: a long 42 gives "42" and then 42, while a
			// decimal 3.5 or a value beyond int range fails TryParse, which leaves ret_val at 0.
			int.TryParse(System.Convert.ToString(cmd.ExecuteScalar()), out ret_val);
			trans.Commit();
			return ret_val;
		}
		catch (Exception) 
		{
			try
			{
				trans.Rollback();
			}
			catch (Exception) { }
			throw;
		}
		finally 
		{
			if (cmd != null)
				cmd.Dispose();
			if (trans != null)
				trans.Dispose();
		}
	}

	internal int QueryIntWithParameter(string sql, OdbcParameter p)
	{
		int ret_val = 0;
		
		if (! this.OpenDBConnection())
			return ret_val;
		
		OdbcTransaction trans = null;
		OdbcCommand cmd = null;
		try 
		{
			trans = _conn.BeginTransaction();
			cmd = new OdbcCommand(sql, _conn, trans);
			cmd.Parameters.Add(p);
			int.TryParse(System.Convert.ToString(cmd.ExecuteScalar()), out ret_val);
			trans.Commit();

			return ret_val;
		}
		catch (Exception) 
		{
			try
			{
				trans.Rollback();
			}
			catch (Exception) { }
			throw;
		}
		finally 
		{
			if (cmd != null)
				cmd.Dispose();
			if (trans != null)
				trans.Dispose();
		}
	}

	/// <summary>
	/// Returns an empty table, not null, when no connection string is set. The fill runs without a
	/// transaction.
	/// </summary>
	internal DataTable QueryTable(string sql) 
	{
		DataTable dt = new DataTable("table");
		
		if (! this.OpenDBConnection())
			return dt;
		
		OdbcDataAdapter da = null;
		try 
		{
			da = new OdbcDataAdapter(sql, _conn);
			da.Fill(dt);
		}
		catch (Exception) 
		{
			throw;
		}
		finally 
		{
			if (da != null)
				da.Dispose();
		}
		return dt;
	}

	internal DataTable QueryTableOnNewConnection(string sql, string connStr) 
	{
		OdbcConnection conn = new OdbcConnection(connStr);
		OdbcDataAdapter da = null;
		DataTable dt = new DataTable("table");
		
		try
		{
			conn.Open();
			
			da = new OdbcDataAdapter(sql, conn);
			da.Fill(dt);
		}
		catch (Exception)
		{
			throw;
		}
		finally
		{
			CloseDBConnection(conn);
			if (da != null)
				da.Dispose();
			conn.Dispose();
		}
		return dt;
	}
	
	internal string QueryString(string sql) 
	{
		string ret_string = String.Empty;
		
		if (! this.OpenDBConnection())
			return ret_string;
		
		OdbcCommand cmd = null;
		OdbcDataReader rdr = null;
		
		try 
		{
			// Unlike QueryInt, this read runs without a transaction.
			cmd = new OdbcCommand(sql, _conn);
			rdr = cmd.ExecuteReader();
			// Only the first row's first column is read. No rows leaves the empty string, and a
			// database null also becomes empty through Convert.ToString.
			while (rdr.Read()) 
			{
				ret_string = System.Convert.ToString(rdr.GetValue(0));
				break;
			}
		}
		catch (Exception) 
		{
			throw;
		}
		finally 
		{
			if (cmd != null)
				cmd.Dispose();
			
			if (rdr != null)
				rdr.Dispose();
		}
		return ret_string;
	}

	internal byte[] QueryBytes(string sql)
	{
		DataTable dt = null;
		bool isNull = false;
		byte[] rtnByte = null;
		
		try 
		{
			// The whole result is loaded through QueryTable, so a missing connection string, no
			// rows or a null first column all give null.
			dt = QueryTable(sql);
			if (dt.Rows.Count > 0)
			{
				DataRow dr = dt.Rows[0];
				isNull = dr.IsNull(0);
				if (!isNull)
				{
					// The cast throws when the column holds anything other than a byte array.
					rtnByte = (byte[])dr[0];
				}
			}
		}
		catch (Exception) 
		{
			throw;
		}
		
		return rtnByte;
	}
	#endregion

	#region Database handling methods
	
	/// <summary>
	/// Swallows close errors so the callers' finally blocks can finish their cleanup.
	/// </summary>
	private void CloseDBConnection(OdbcConnection conn)
	{
		try
		{
			if (conn != null)
				conn.Close();
		}
		catch (Exception) { }
	}

	/// <summary>
	/// Creates the shared connection lazily and reopens it whenever it is not Open. Reports false
	/// only while no connection string is set; a failure to open is thrown to the caller.
	/// </summary>
	private bool OpenDBConnection()
	{
		bool retVal = false;
		
		try 
		{
			if	(_conn == null)
			{
				// The string is read only while _conn is null, which ResetConnection arranges.
				if (this._connectionString.Length > 0)
				{
					_conn = new OdbcConnection(this._connectionString);
				}
			}

			if (_conn != null)
			{
				if (_conn.State != ConnectionState.Open)
				{
					// A broken connection opens again only after Close.
					_conn.Close();
					_conn.Open();
				}
				retVal = true;
			}
		}
		catch (Exception) 
		{
			throw;
		}
		return retVal;
	}
	#endregion
}
