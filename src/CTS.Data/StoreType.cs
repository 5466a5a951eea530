/*
 * Names the run modes: one stand-alone store, or a chain.
 */
namespace CTS.Data {
  public enum StoreType {
    StandAlone,
    Chain
  }
}
