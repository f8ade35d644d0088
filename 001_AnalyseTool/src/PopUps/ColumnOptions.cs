/*
 * Collects column definitions that turn objects of type T into rows of text cells. The static
 * For<T> only lets the compiler infer T from a sequence; each Set call appends one Column in call
 * order and returns the same builder, so calls can be chained. Each Column pairs a header with a
 * selector and a formatter, and GetString runs the selector and then the formatter on one item.
 */
using System ;
using System.Collections.Generic ;

namespace AnalyseTool.PopUps ;

public static class ColumnOptions {
    /// <summary>
    /// The items argument only fixes T by type inference; it is never enumerated.
    /// </summary>
    public static ColumnOptions < T > For < T > ( IEnumerable < T > items ) {
        return new ColumnOptions < T > () ;
    }
}

public sealed class ColumnOptions < T > {
    private readonly List < Column < T > > _columns = [ ] ;
    public IReadOnlyList < Column < T > > Columns => _columns ;
    public ColumnOptions < T > Set ( string header , Func < T , object? > selector , Func < object? , string > formatter = null! ) {
        _columns.Add ( new Column < T > ( header , selector , formatter ) ) ;
        return this ;
    }

    public ColumnOptions < T > Set ( string header , Func < T , string > selector ) {
        // Wraps the string selector as an object selector and passes no formatter, so the Column
        // falls back to DefaultFormatter.
        _columns.Add ( new Column < T > ( header , x => selector ( x ) , null ! ) ) ;
        return this ;
    }
}

public sealed class Column < T > {
    private readonly Func < T , object? > _selector ;
    private readonly Func < object? , string > _formatter ;
    public string Header { get ; }

    public Column ( string header , Func < T , object? > selector , Func < object? , string > formatter ) {
        Header     = header   ?? throw new ArgumentNullException ( nameof ( header ) ) ;
        _selector  = selector ?? throw new ArgumentNullException ( nameof ( selector ) ) ;
        // A null formatter selects DefaultFormatter, so both Set overloads can omit it.
        _formatter = formatter ?? DefaultFormatter ;
    }

    public string GetString ( T item ) => _formatter ( _selector ( item ) ) ;

    private static string DefaultFormatter ( object? value ) {
        if ( value == null ) return string.Empty ;

        // DateTime and DateTimeOffset are IFormattable, so their arms must come before the
        // IFormattable arm to get the fixed pattern. Invariant culture keeps output independent of
        // the user's locale: a decimal 1.5 always prints "1.5".
        return value switch { DateTime dt => dt.ToString ( "yyyy-MM-dd HH:mm:ss" , System.Globalization.CultureInfo.InvariantCulture ) , DateTimeOffset dto => dto.ToString ( "yyyy-MM-dd HH:mm:ss zzz" , System.Globalization.CultureInfo.InvariantCulture ) , bool b => b ? "True" : "False" , IFormattable f => f.ToString ( null , System.Globalization.CultureInfo.InvariantCulture ) ?? string.Empty , _ => value.ToString () ?? string.Empty } ;
    }
}
