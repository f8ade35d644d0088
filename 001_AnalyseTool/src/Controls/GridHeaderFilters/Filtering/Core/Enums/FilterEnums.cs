namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;

/// <summary>
/// How a text filter compares the cell text with the typed text.
/// </summary>
public enum TextMatchMode
{
    Equals,
    NotEquals,
    Contains,
    StartsWith,
    EndsWith
}

/// <summary>
/// How a number filter compares the cell value with the typed number.
/// </summary>
public enum NumberMatchMode
{
    Equals,
    NotEquals,
    Greater,
    GreaterOrEqual,
    Less,
    LessOrEqual,
    StartsWith,
    EndsWith
}

/// <summary>
/// Exact and Same match one instant; Range takes a lower and/or upper bound.
/// </summary>
public enum DateTimeFilterMode
{
    Exact,
    Range,
    Same
}

/// <summary>
/// Sort direction of a column header.
/// </summary>
public enum OrderType
{
    None,
    Ascending,
    Descending
}

public enum HeaderLayoutMode
{
    Docked
}

public enum HeaderButtonsVisibility
{
    Always
}
