/*
 * Holds one Batch row; Dapper fills it from store queries and binds its properties by name to the
 * warehouse insert parameters, so property names must match the columns.
 */
using System;

namespace InvBatchProc {
  public class Batch {
    public int BatchId { get; set; }
    public short StoreId { get; set; }
    public string BatchType { get; set; }
    public string ShortDescription { get; set; }
    public DateTime CreateDatetime { get; set; }
    public string CreateLoginName { get; set; }
    public DateTime? ClosedDatetime { get; set; }
    public DateTime? PolledDatetime { get; set; }
    public DateTime? CertifyDatetime { get; set; }
    public string CertifyLoginName { get; set; }
    public string Comments { get; set; }
    public DateTime? HistoryDatetime { get; set; }
    public string HistoryLoginName { get; set; }
  }
}
