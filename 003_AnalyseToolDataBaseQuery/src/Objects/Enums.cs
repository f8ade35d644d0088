namespace AnalyseTool.DataBase.Query.Objects;

public enum UnitResult { None, Pass, Fail, Scrap, CheckIn }

public enum UnitLocation { None, Wip, WipHistory, Mama, WipMama, Scrap, WipHistoryMama }

public enum UnitState { None, Running }

public enum BuildType { None, Part, Semi }

public enum OrderStepFlowType { None, Yield, Fail, YieldAndFail }

/// <summary>
/// Sort direction; Ascending and Descending are the same values as Asc and Desc.
/// </summary>
public enum QueryOrderType { Asc, Desc, Ascending = Asc, Descending = Desc }

/// <summary>
/// Where orders are searched; Offline is an order no longer online, that is in the history.
/// </summary>
public enum QueryLocator { None, All, Online, History, Offline }

/// <summary>
/// Names of the embedded query files, used through nameof.
/// </summary>
public enum QueryObject { DefaultQueries, TestPlanQueries }

/// <summary>
/// Names of the query blocks in each embedded file, used through nameof.
/// </summary>
public static class Files
{
    public enum DefaultQueries { WipMaterialName, PaMaterialName, MamaInfo, BuildInfo, CarrierInfo, CarriersInfo, OpCarrierSubunitInfo }

    public enum TestPlanQueries { TestSteps, AttributeValues }
}
