/*
 * Holds one BatchItem row, read from the store and bound by property name to the warehouse insert;
 * BatchId and StoreId tie it to its Batch.
 */
using System;

namespace InvBatchProc {
  public class BatchItem {
    public int BatchId { get; set; }
    public short StoreId { get; set; }
    public Guid RowId { get; set; }
    public string Upc { get; set; }
    public short? DepartmentId { get; set; }
    public decimal Qty { get; set; }
    public decimal? RegularUnitPrice { get; set; }
    public decimal? RegularUnitCost { get; set; }
    public decimal? PromotedUnitPrice { get; set; }
    public decimal? PromotedUnitCost { get; set; }
    public string ReasonCode { get; set; }
    public string Comments { get; set; }
    public decimal? Deposit { get; set; }
  }
}
