/*
 * Runs the built program end to end: Run rebuilds the named databases and the t_dw warehouse from
 * schema.sql plus seed SQL, writes a temporary settings file and starts InvBatchProc.dll on it,
 * and each test then checks the exit code and the rows left behind with single-value queries
 * through Sql.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Npgsql;
using Xunit;

namespace InvBatchProc.Tests {
  /// <summary>
  /// Runs the built program against databases made from db/schema.sql on the server that
  /// stubs/start-db.sh started.
  /// </summary>
  public class InvBatchProcTests {
    /// <summary>
    /// Server part of every connect string, with no database; Cs adds one.
    /// </summary>
    static readonly string Server = Environment.GetEnvironmentVariable("INVBATCHPROC_DB") ?? "Host=localhost;Port=54329;Username=postgres";
    /// <summary>
    /// Closed batch 1 with items A (price 1) and B (price 5); string.Format puts the store id at
    /// each {0}.
    /// </summary>
    const string Closed = "insert into Batch (BatchId, StoreId, ShortDescription, CreateDatetime, ClosedDatetime) values (1, {0}, 'store', now(), now());"
      + "insert into BatchItem (BatchId, StoreId, RowId, Upc, Qty, RegularUnitPrice) values (1, {0}, gen_random_uuid(), 'A', 2.5, 1), (1, {0}, gen_random_uuid(), 'B', 1, 5);";

    static string Cs(string db) => $"{Server};Database={db};Pooling=false";

    /// <summary>
    /// Runs one or more statements and returns the first column of the first row, DBNull for SQL
    /// null.
    /// </summary>
    static object Sql(string db, string sql) {
      using var cn = new NpgsqlConnection(Cs(db));
      cn.Open();
      return new NpgsqlCommand(sql, cn).ExecuteScalar();
    }

    /// <summary>
    /// Makes the warehouse and each database anew from the schema and runs its SQL in it, then runs
    /// the program.
    /// </summary>
    static int Run(string storeType, string defaultDb, string dwSql, params (string db, string sql)[] dbs) {
      // The warehouse t_dw is rebuilt last, seeded with dwSql.
      foreach (var (db, sql) in dbs.Append(("t_dw", dwSql))) {
        // Drop and create run from the postgres database; with (force) ends sessions still open on
        // the old one.
        Sql("postgres", $"drop database if exists {db} with (force)");
        Sql("postgres", $"create database {db}");
        Sql(db, File.ReadAllText("schema.sql") + sql);
      }
      var settings = Path.GetTempFileName();
      // With $$, single braces stay literal and {{...}} interpolates, so "Chain" becomes
      // "StoreType":"Chain" next to the default database's connect string.
      File.WriteAllText(settings, $$"""{"StoreType":"{{storeType}}","StoreNumber":1,"DefaultConnectString":"{{Cs(defaultDb)}}","DwConnectString":"{{Cs("t_dw")}}"}""");
      using var p = Process.Start("dotnet", ["InvBatchProc.dll", settings]);
      p.WaitForExit();
      return p.ExitCode;
    }

    [Fact]
    public void StandAloneStoreBatchIsCopiedPricedAndPolled() {
      var open = "insert into Batch (BatchId, StoreId, CreateDatetime) values (2, 1, now());";
      Assert.Equal(0, Run("StandAlone", "t_s1", "insert into ItemPrice values (1, 'A', 9, 8, 7, 6)", ("t_s1", string.Format(Closed, 1) + open)));
      Assert.Equal("1", Sql("t_dw", "select string_agg(BatchId::text, ',') from Batch"));
      // A takes price and cost from the warehouse ItemPrice row (9 8 7 6); B has none, keeps its
      // price 5, and concat_ws drops its null fields.
      Assert.Equal("A 9 8 7 6,B 5", Sql("t_dw", "select string_agg(concat_ws(' ', Upc, RegularUnitPrice, RegularUnitCost, PromotedUnitPrice, PromotedUnitCost), ',' order by Upc) from BatchItem"));
      // One poll time is written to both store and warehouse.
      Assert.Equal(Sql("t_dw", "select PolledDatetime from Batch"), Sql("t_s1", "select PolledDatetime from Batch where BatchId = 1"));
      Assert.Equal(DBNull.Value, Sql("t_s1", "select PolledDatetime from Batch where BatchId = 2"));
    }

    [Fact]
    public void ChainCollectsOnlineStoresAndSkipsOfflineAndFailingOnes() {
      // Store 2 points at t_none, which is never created, so its connection fails; store 4 has
      // ItemStatus '1'; both are expected to be skipped.
      var stores = $"insert into StoreConfig values (1, '0', '{Cs("t_s1")}'), (2, '0', '{Cs("t_none")}'), (3, '0', '{Cs("t_s3")}'), (4, '1', '{Cs("t_s4")}');";
      Assert.Equal(0, Run("Chain", "t_ho", "", ("t_ho", stores), ("t_s1", string.Format(Closed, 1)), ("t_s3", string.Format(Closed, 3)), ("t_s4", string.Format(Closed, 4))));
      Assert.Equal("1,3", Sql("t_dw", "select string_agg(StoreId::text, ',' order by StoreId) from Batch"));
      Assert.Equal(DBNull.Value, Sql("t_s4", "select PolledDatetime from Batch"));
    }

    [Fact]
    public void RunReturnsMinusOneWhileAnotherProcessHoldsTheMutex() {
      var mutex = new Mutex(true, "InvBatchProc");
      var exitCode = Run("StandAlone", "t_s1", "", ("t_s1", string.Format(Closed, 1)));
      mutex.ReleaseMutex();
      // 255 is -1 in the low 8 bits that an exit status keeps on Unix-like systems.
      Assert.Equal(255, exitCode);
      Assert.Equal(DBNull.Value, Sql("t_s1", "select PolledDatetime from Batch"));
    }

    [Fact]
    public void RerunReplacesStaleWarehouseCopy() {
      var stale = "insert into Batch (BatchId, StoreId, ShortDescription, CreateDatetime) values (1, 1, 'stale', now());"
        + "insert into BatchItem (BatchId, StoreId, RowId, Upc, Qty) values (1, 1, gen_random_uuid(), 'C', 1);";
      // The warehouse already holds an unclosed batch 1 for store 1, described 'stale', with item
      // C.
      Assert.Equal(0, Run("StandAlone", "t_s1", stale, ("t_s1", string.Format(Closed, 1))));
      Assert.Equal("store", Sql("t_dw", "select string_agg(ShortDescription, ',') from Batch"));
      // C is gone, so the old items are replaced, not merged.
      Assert.Equal("A,B", Sql("t_dw", "select string_agg(Upc, ',' order by Upc) from BatchItem"));
    }

    [Fact]
    public void EmptyConnectStringStopsTheRunBeforeAnyStoreIsCollected() {
      var stores = $"insert into StoreConfig values (1, '0', '{Cs("t_s1")}'), (2, '0', '');";
      // Store 1 has a good connect string, yet the run exits 255 and the warehouse stays empty.
      Assert.Equal(255, Run("Chain", "t_ho", "", ("t_ho", stores), ("t_s1", string.Format(Closed, 1))));
      Assert.Equal(0L, Sql("t_dw", "select count(*) from Batch"));
    }
  }
}
