/*
 * Wraps one text value as a query result, which RawValue reads and sets from any object's string
 * form.
 */
namespace AnalyseTool.DataBase.Query.Objects;

public class StringResult : QueryResult
{
    public string Value { get; set; } = string.Empty;
    
    public StringResult()
    {
        
    }
    
    public StringResult(string value)
    {
        Value = value;
    }

    public override string ToString()
    {
        return Value;
    }
    
    public object RawValue
    {
        get => Value ?? string.Empty;
        // A ToString returning null leaves Value empty.
        set => Value = value.ToString() ?? string.Empty;
    }
}
