/*
 * Copies closed but not yet polled inventory batches, with their items, from each store database
 * into the warehouse database, then marks them polled at the store. Main guards the run with a
 * mutex and calls DoWork, which picks either the stand-alone store or every configured chain
 * store; each site then goes through ProcessSite. For every batch, existing warehouse rows are
 * deleted, fresh ones are inserted and a stored procedure is run on them, and only then is the
 * store's PolledDatetime written.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Dapper;
using CTS.Data;
using InvBatchProc;
using CydeRex.Shared.Dal;
using CydeRex.Shared.Dal.EntityClasses;

namespace CydeRex {
  class InvBatchProcProgram {
    static int Main(string[] args) {
      try {
        using (var context = new ConsoleApp(args, false)) {
          // If the mutex cannot be acquired, the run exits with -1 and does no work.
          if (!context.AcquireMutex()) return -1;
          return DoWork();
        }
      } catch (Exception ex) {
        ExceptionHandler.Handle(ex, null, Serilog.Events.LogEventLevel.Fatal);
        return -1;
      }
    }

    static int DoWork() {
      // Applies a 300-second timeout to every Dapper command issued after this point.
      SqlMapper.Settings.CommandTimeout = 300;
      if (Settings.Licensing.StoreType == StoreType.StandAlone)
        ProcessStandAloneStore();
      else
        ProcessChainStores();
      return 0; //success
    }

    static void ProcessStandAloneStore() {
      ProcessSite($"{Settings.Shared.StoreNumber:g0}", DataController.DefaultConnection.ConnectString);
    }

    static void ProcessChainStores() {
      var siteLookup = new Dictionary<string, string>();
      var storeEntities = new Shared.Biz.StoreService().GetStoreEntities();
      foreach (StoreConfigEntity storeEntity in storeEntities) {
        // Stores with ItemStatus "1" are logged as offline and skipped.
        if (storeEntity.ItemStatus == "1") {
          Log.Warning($"Store {storeEntity.StoreId} is configured for OFFLINE");
          continue;
        }
        // All stores are checked before any is processed, so one missing connect string aborts the
        // whole run.
        if (string.IsNullOrEmpty(storeEntity.ConnectString))
          throw new ArgumentException($"Missing connect string: StoreConfig.ConnectString[StoreId={storeEntity.StoreId}]");
        // Add throws on a repeated StoreId, which also aborts the run before any site is
        // processed.
        siteLookup.Add($"{storeEntity.StoreId:g0}", storeEntity.ConnectString);
      }
      foreach (var site in siteLookup)
        ProcessSite(site.Key, site.Value);
    }

    static void ProcessSite(string siteName, string connectString) {
      // Errors are logged here and not rethrown, so a failing site does not stop the remaining
      // sites; batches after the failing one at that site wait for the next run.
      try {
        Log.Debug("checking {0} for un-polled batches", siteName);
        using var dwcn = new SqlConnection(CydeRex.App.Instance.Connection.DwConnectString);
        using var cn = new SqlConnection(connectString);
        cn.Open();
        var sql = "select * from Batch where ClosedDatetime is not null and PolledDatetime is null";
        var batches = cn.Query<Batch>(sql).ToList();
        if (batches.Count == 0) {
          Log.Debug("no batches to process at {0}", siteName);
          return;
        }
        var cnt = 0;
        foreach (var batch in batches) {
          cnt++;
          Log.Debug("processing batch {0} of {1}:  BatchId:{2}, StoreId:{3}, Description:{4}, Comments:{5}", cnt, batches.Count, batch.BatchId, batch.StoreId, batch.ShortDescription, batch.Comments);
          // A warehouse copy left by an earlier run is deleted, items before the batch row, so the
          // inserts below replace it instead of duplicating it.
          var existingBatch = dwcn.Query<Batch>("select * from Batch where BatchId=@p1 and StoreId=@p2", new { p1 = batch.BatchId, p2 = batch.StoreId }).SingleOrDefault();
          if (existingBatch != null) {
            Log.Debug("  delete existing dw BatchItem for BatchId:{0}, StoreId:{1}", existingBatch.BatchId, existingBatch.StoreId);
            int rows = dwcn.Execute("delete from BatchItem where BatchId=@p1 and StoreId=@p2", new { p1 = existingBatch.BatchId, p2 = existingBatch.StoreId });
            Log.Debug("  {0} BatchItem rows deleted", rows);
            Log.Debug("  delete existing dw Batch for BatchId:{0}, StoreId:{1}", existingBatch.BatchId, existingBatch.StoreId);
            rows = dwcn.Execute("delete from Batch where BatchId=@p1 and StoreId=@p2", new { p1 = existingBatch.BatchId, p2 = existingBatch.StoreId });
            Log.Debug("  {0} Batch rows deleted", rows);
          }
          Log.Debug("getting store details for BatchId:{0}, StoreId:{1}", batch.BatchId, batch.StoreId);
          var batchItems = cn.Query<BatchItem>("select * from BatchItem where BatchId=@p1 and StoreId=@p2", new { p1 = batch.BatchId, p2 = batch.StoreId }).ToList();
          Log.Debug("  {0} batch items found", batchItems.Count);
          Log.Debug("  insert dw Batch for  BatchId:{0}, StoreId:{1}", batch.BatchId, batch.StoreId);
          // The time is stamped once, so the warehouse copy and the store row get the same polled
          // time.
          batch.PolledDatetime = DateTime.Now;
          // This is a positional insert, so the parameter order must match the table's column
          // order; Dapper fills each @name from the Batch property of the same name.
          dwcn.Execute(@"insert into Batch values (
	@BatchId
	,@StoreId
	,@BatchType
	,@ShortDescription
	,@CreateDatetime
	,@CreateLoginName
	,@ClosedDatetime
	,@PolledDatetime
	,@CertifyDatetime
	,@CertifyLoginName
	,@Comments
	,@HistoryDatetime
	,@HistoryLoginName
)", batch);
          Log.Debug("  insert {0} Batchtems for  BatchId:{1}, StoreId:{2}", batchItems.Count, batch.BatchId, batch.StoreId);
          foreach (BatchItem batchItem in batchItems)
            dwcn.Execute(@"insert into BatchItem values (
	@BatchId
	,@StoreId
	,@RowId
	,@Upc
	,@DepartmentId
	,@Qty
	,@RegularUnitPrice
	,@RegularUnitCost
	,@PromotedUnitPrice
	,@PromotedUnitCost
	,@ReasonCode
	,@Comments
	,@Deposit
)", batchItem);
          Log.Debug("  {0} inserted", batchItems.Count);
          // Runs on the warehouse rows just inserted for this batch.
          dwcn.Execute("InventoryBatch_SetPriceAndCost", new { batch.BatchId, batch.StoreId }, commandType: System.Data.CommandType.StoredProcedure);
          Log.Debug("  set PolledDateTime at store for BatchId:{0}, StoreId:{1}", batch.BatchId, batch.StoreId);
          // The batch is marked polled last, so a failure in any earlier step leaves it unpolled
          // and it is copied again on the next run.
          cn.Execute("update Batch set PolledDatetime=@p3 where BatchId=@p1 and StoreId=@p2", new { p1 = batch.BatchId, p2 = batch.StoreId, p3 = batch.PolledDatetime });
        }
        Log.Debug("{0} batches retrieved from {1}", cnt, siteName);

      } catch (Exception ex) {
        Log.Error("{0}: {1}", ex.GetType().Name, ex.Message);
        ExceptionHandler.Handle(ex, null, Serilog.Events.LogEventLevel.Error);
      }
    }
  }
}
