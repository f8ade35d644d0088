using System.Collections.Generic;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Full object data related to a unit
/// </summary>
public class UnitInfo : QueryResult
{
    /// <summary>
    /// Order was terminated at some point by the users
    /// </summary>
    public bool OrderIsTerminated { get; set; }

    /// <summary>
    /// Order is currently locked
    /// </summary>
    public bool OrderIsLocked { get; set; }

    /// <summary>
    /// Carrier unit info of this unit, if any
    /// </summary>
    public CarrierSubUnitInfo? CarrierUnitInfo { get; set; }

    /// <summary>
    /// All carrier unit infos, if any
    /// </summary>
    public List<CarrierSubUnitInfo>? CurrentCarrierUnitInfos { get; set; } = new();

    public UnitLocation? Location { get; set; }

    public LockInfo? LockInfo { get; set; }
    public LockInfoShort? LockInfoShort { get; set; }

    /// <summary>
    /// Locked status depends only on LockInfoShort having an Id; LockInfo is not checked.
    /// </summary>
    public bool IsLocked => LockInfoShort?.Id is not null;

    public MamaInfo? MamaInfo { get; set; }

    public List<WipInfo>? WipInfo { get; set; }
    public WipInfo? ActualWipInfo { get; set; }

    public List<EvaInfo>? EvaInfo { get; set; }

    /// <summary>
    /// All Builds that were queried in this analyze. Can be null.
    /// </summary>
    public List<BuildInfo>? BuildInfos { get; set; }
    
    /// <summary>
    /// All possible product analyze entries related to this unit.
    /// </summary>
    public List<ProductAnalyzeInfo>? ProductAnalyzeInfo { get; set; }
    
    /// <summary>
    /// The Unit ID of this unit.
    /// </summary>
    public string UnitId { get; set; } = string.Empty;
    
    /// <summary>
    /// The previous Unit ID, if any.
    /// </summary>
    public string BeforeUnitId { get; set; } = string.Empty;

    /// <summary>
    /// The next Unit ID, if any.
    /// </summary>
    public string AfterUnitId { get; set; } = string.Empty;
    
    /// <summary>
    /// The type of the Unit ID of this unit.
    /// </summary>
    public string UnitIdType { get; set; } = string.Empty;
    
    /// <summary>
    /// The Material number of this unit.
    /// </summary>
    public string Material { get; set; } = string.Empty;
    
    /// <summary>
    /// The Order number of this unit, if it has any order associated.
    /// </summary>
    public string Order { get; set; } = string.Empty;

    /// <summary>
    /// The full formatted description of the material of this unit.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    // Filled by the single UnitInfo query (GetUnitBaseInfo).
    public string Product { get; set; }
    public string ProductDesc { get; set; }
    public UnitResult LastStatus { get; set; }
    public string LastHistMainline { get; set; }
    public string LastHistStep { get; set; }
    public string LastStepId { get; set; }
    public System.DateTime? LastHistDate { get; set; }
    public System.DateTime? LastDate { get; set; }
    public string Bitrag { get; set; }
    public bool BitragState { get; set; }
}
