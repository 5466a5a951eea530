// Stand-in for SQL Server's client: SQL Server does not run here, so each SqlConnection hands its
// work on to a PostgreSQL connection (Npgsql), and connect strings are in Npgsql's form.
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient {
  public sealed class SqlConnection : DbConnection {
    readonly NpgsqlConnection connection;

    public SqlConnection(string connectString) => connection = new NpgsqlConnection(connectString);

    public override string ConnectionString { get => connection.ConnectionString; set => connection.ConnectionString = value; }
    public override string Database => connection.Database;
    public override string DataSource => connection.DataSource;
    public override string ServerVersion => connection.ServerVersion;
    public override ConnectionState State => connection.State;
    public override void ChangeDatabase(string databaseName) => connection.ChangeDatabase(databaseName);
    public override void Open() => connection.Open();
    public override void Close() => connection.Close();
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => connection.BeginTransaction(isolationLevel);
    protected override DbCommand CreateDbCommand() => connection.CreateCommand();

    protected override void Dispose(bool disposing) {
      if (disposing) connection.Dispose();
      base.Dispose(disposing);
    }
  }
}
