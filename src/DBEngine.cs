using System;
using System.Data;
using Npgsql;

/// The page's data access: runs the SQL it is handed on the PostgreSQL database of the connection string.
public class DBEngine
{
    string connectionString;

    public DBEngine(string connectionString)
    {
        this.connectionString = connectionString;
    }

    public DataTable GetDataTable(string sql)
    {
        DataTable dt = new DataTable();
        using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sql, connectionString))
        {
            adapter.Fill(dt);
        }
        return dt;
    }

    ///*** Inserts one row; returns the rows inserted
    public int InsurtFieldValue(string tableName, string fieldNames, string fieldValues)
    {
        return ExecuteNonQuery("insert into " + tableName + " (" + fieldNames + ") values (" + fieldValues + ")");
    }

    ///*** Updates the rows of the where clause; returns the rows updated
    public int SetFieldValue(string tableName, string setClause, string whereClause)
    {
        return ExecuteNonQuery("update " + tableName + " set " + setClause + " where " + whereClause);
    }

    ///*** The database server's current date and time
    public DateTime GetDate()
    {
        using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
        using (NpgsqlCommand command = new NpgsqlCommand("select localtimestamp", connection))
        {
            connection.Open();
            return (DateTime)command.ExecuteScalar();
        }
    }

    int ExecuteNonQuery(string sql)
    {
        using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
        using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
        {
            connection.Open();
            return command.ExecuteNonQuery();
        }
    }
}
