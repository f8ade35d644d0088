/*
 * A bindable setting for one exported column: it names a grid column by header text or by index,
 * may carry a rename, and raises PropertyChanged on each set. GetName, which ToString also
 * returns, gives the name used as a header or element name in exports. It takes RenameTo when that
 * is non-empty, or TargetName otherwise, and passes the value through StringValidation.
 */
using System ;
using System.ComponentModel ;
using System.Runtime.CompilerServices ;
using System.Text.RegularExpressions ;

namespace AnalyseTool.PopUps ;

public class ExportColumnOption : INotifyPropertyChanged {
    private string _targetName = string.Empty ;
    private int    _targetIndex ;
    private string _renameTo = string.Empty ;
    private Type   _type = typeof ( string ) ;
    private bool   _exportEnabled = true ;
    private bool   _changeable = true ;
    /// <summary>
    /// The DataGrid constructor of the export view model drops a column only when its matching
    /// option has this set to false.
    /// </summary>
    private bool   _viewable = true ;
    public ExportColumnOption () {
    }

    public ExportColumnOption ( string targetName , string? renameTo = null , Type? type = null , bool changeable = true ) {
        TargetName = targetName ;
        RenameTo   = renameTo ! ;
        // A null type argument is stored as null, replacing the typeof(string) default.
        Type       = type ! ;
        Changeable = changeable ;
    }

    public ExportColumnOption ( int targetIndex , string? renameTo = null , Type? type = null , bool changeable = true ) {
        // TargetName stays empty here, so GetName falls back to an empty string unless RenameTo is
        // given.
        TargetIndex = targetIndex ;
        RenameTo    = renameTo ! ;
        Type        = type ! ;
        Changeable  = changeable ;
    }

    public string TargetName {
        get => _targetName ;
        set {
            _targetName = value ;
            OnPropertyChanged () ;
        }
    }

    public int TargetIndex {
        get => _targetIndex ;
        set {
            _targetIndex = value ;
            OnPropertyChanged () ;
        }
    }

    public string RenameTo {
        get => _renameTo ;
        set {
            _renameTo = value ;
            OnPropertyChanged () ;
        }
    }

    /// <summary>
    /// A rename "2nd Value" gives "_2nd_Value". With no rename, TargetName "Total Sum" gives
    /// "Total_Sum".
    /// </summary>
    public string GetName => ! string.IsNullOrEmpty ( RenameTo ) ? StringValidation ( RenameTo ) : StringValidation ( TargetName ) ;

    public Type Type {
        get => _type ;
        set {
            _type = value ;
            OnPropertyChanged () ;
        }
    }

    public bool ExportEnabled {
        get => _exportEnabled ;
        set {
            _exportEnabled = value ;
            OnPropertyChanged () ;
        }
    }

    public bool Changeable {
        get => _changeable ;
        set {
            _changeable = value ;
            OnPropertyChanged () ;
        }
    }

    public bool Viewable {
        get => _viewable ;
        set {
            _viewable = value ;
            OnPropertyChanged () ;
        }
    }

    private string StringValidation ( string value ) {
        if ( value == null ) return string.Empty ;
        // A header of exactly "#" maps to the fixed name "Sorrend" instead of becoming "_".
        if ( value == "#" ) return "Sorrend" ;
        // Every character other than a word character, hyphen or dot becomes "_", one for one.
        value = Regex.Replace ( value , @"[^\w\-\.]" , "_" ) ;
        // A leading digit gets a "_" prefix, so "1A" becomes "_1A".
        if ( value.Length > 0 && char.IsDigit ( value [ 0 ] ) ) value = "_" + value ;
        return value ;
    }

    public event PropertyChangedEventHandler? PropertyChanged ;

    protected void OnPropertyChanged ( [ CallerMemberName ] string? propertyName = null ) {
        PropertyChanged ? .Invoke ( this , new PropertyChangedEventArgs ( propertyName ) ) ;
    }

    /// <summary>
    /// Export code that joins or selects columns as text therefore gets the sanitized GetName, not
    /// the raw header.
    /// </summary>
    public override string ToString () {
        return GetName ;
    }
}
