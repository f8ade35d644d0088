using System;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// A material with its part type and name.
/// </summary>
public class MaterialInfoBase : QueryResult
{
    public MaterialInfoBase() { }

    /// <summary>
    /// The material integrated in an order.
    /// </summary>
    public MaterialInfoBase(OrderIntegration integration)
    {
        Material = integration.Material;
        PartType = integration.MaterialType;
        PartName = integration.MaterialName;
    }

    public string Material { get; set; }
    public string PartType { get; set; }
    public string PartName { get; set; }
}

/// <summary>
/// MES (WIP) material record of an order.
/// </summary>
public class WipMaterialInfo : MaterialInfoBase
{
    public string DefinitionId { get; set; }
    public string PartGroup { get; set; }
    public string Description { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Updated { get; set; }
}

/// <summary>
/// SAP material record.
/// </summary>
public class SapMaterialInfo : QueryResult
{
    public string SapId { get; set; }
    public string Plant { get; set; }
    public string FocusFactory { get; set; }
    public string ProductFamily { get; set; }
    public string Type { get; set; }
    public string Description { get; set; }
    public string Customer { get; set; }
    public string ProductType { get; set; }
    public string SubGroup { get; set; }
    public double? Price { get; set; }
    public string StorageLocation { get; set; }
    public string SaMag { get; set; }
}
