-- One schema for the head-office, store and warehouse databases (PostgreSQL stands in for SQL Server).
-- Column order matters: the warehouse inserts name no columns.
create table Batch (
  BatchId int,
  StoreId smallint,
  BatchType text,
  ShortDescription text,
  CreateDatetime timestamp not null,
  CreateLoginName text,
  ClosedDatetime timestamp,
  PolledDatetime timestamp,
  CertifyDatetime timestamp,
  CertifyLoginName text,
  Comments text,
  HistoryDatetime timestamp,
  HistoryLoginName text,
  primary key (BatchId, StoreId)
);

create table BatchItem (
  BatchId int,
  StoreId smallint,
  RowId uuid,
  Upc text,
  DepartmentId smallint,
  Qty numeric not null,
  RegularUnitPrice numeric,
  RegularUnitCost numeric,
  PromotedUnitPrice numeric,
  PromotedUnitCost numeric,
  ReasonCode text,
  Comments text,
  Deposit numeric,
  primary key (BatchId, StoreId, RowId)
);

create table StoreConfig (
  StoreId smallint primary key,
  ItemStatus text,
  ConnectString text
);

-- The warehouse's item prices.
create table ItemPrice (
  StoreId smallint,
  Upc text,
  RegularUnitPrice numeric,
  RegularUnitCost numeric,
  PromotedUnitPrice numeric,
  PromotedUnitCost numeric,
  primary key (StoreId, Upc)
);

-- Sets the prices and costs of a batch's items from ItemPrice; items with no price row keep the store's.
create procedure InventoryBatch_SetPriceAndCost("BatchId" int, "StoreId" smallint) language sql as $$
  update BatchItem i set
    RegularUnitPrice = p.RegularUnitPrice,
    RegularUnitCost = p.RegularUnitCost,
    PromotedUnitPrice = p.PromotedUnitPrice,
    PromotedUnitCost = p.PromotedUnitCost
  from ItemPrice p
  where i.BatchId = "BatchId" and i.StoreId = "StoreId" and p.StoreId = i.StoreId and p.Upc = i.Upc;
$$;
