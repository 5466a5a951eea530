using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using CTS.Data;
using CydeRex.Shared.Dal.EntityClasses;

namespace CydeRex.Shared.Biz {
  public class StoreService {
    /// <summary>
    /// The StoreConfig rows of the default (head-office) database.
    /// </summary>
    public List<StoreConfigEntity> GetStoreEntities() {
      using var cn = new SqlConnection(DataController.DefaultConnection.ConnectString);
      return cn.Query<StoreConfigEntity>("select * from StoreConfig").ToList();
    }
  }
}
