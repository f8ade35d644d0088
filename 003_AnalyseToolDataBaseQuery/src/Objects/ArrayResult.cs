using System.Collections.Generic;

namespace AnalyseTool.DataBase.Query.Objects;

public class ArrayResult<T> : QueryResult
{
    /// <summary>
    /// Array of values
    /// </summary>
    public List<T> Values { get; set; } = new();

    /// <summary>
    /// Override for ToString method, that joins all values in an array as a string
    /// </summary>
    public override string ToString()
    {
        // Each element is formatted through its ToString and joined with ", ".
        return string.Join(", ", Values);
    }
}
