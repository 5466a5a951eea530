/*
 * One StoreConfig row: store id, item status and connect string.
 */
namespace CydeRex.Shared.Dal.EntityClasses {
  public class StoreConfigEntity {
    public short StoreId { get; set; }
    public string ItemStatus { get; set; }
    public string ConnectString { get; set; }
  }
}
