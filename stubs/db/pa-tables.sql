-- Stand-in for the ProductAnalyse (SQL Server) tables that 003's DefaultQueries.sql reads, created in PostgreSQL
-- (see README, stubs/).
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE TABLE dbo.ProductAnalyse (Plant text, Building text, FocusFactory text, ProductFamily text,
  AccountingProductFamily text, UnitId text, UnitIdType text, SubsetId text, SAP_ID text, Location text,
  OrderName text, ProductionVersion text, Customer text, ProductType text, Subgroup text, DetectionProduction text,
  DetectionLine text, DetectionStation text, DetectionOperationNumber text, DetectionWorkCenterGroup text,
  DetectedFault text, DetectionParams text, Status text, AnalyzeState text, Shift text, Message text,
  CauserBuilding text, CauserProduction text, CauserLine text, CauserStation text, CauserFault text,
  CauserParams text, Status2 text, Protocol text, ProtocolType text, CostCollector text, Price text,
  ComputerName text, UserName text, FullName text, UserName2 text, FullName2 text, MESStation text,
  PredictedPrice text, CarrierID text, CarrirerPosition text, TransactionType text, DetectionDate timestamp,
  Date2 timestamp, MESDate timestamp, Week int);
CREATE TABLE dbo.SapMaterials (SAP_ID text, MATERIAL_NAME text, Plant text, FocusFactory text, ProductFamily text,
  Type text, Description text, Customer text, ProductType text, Subgroup text, StorageLocation text, SAMAG text,
  Price float);
CREATE TABLE dbo.Bom (MATERIAL text, WORKCENTER text, PROCESS_STEP text, PART_NUMBER text, PART_TYPE text,
  PART_GROUP text, PART_NAME text, PART_QTY float);
