/*
 * Drives an export popup: it holds table data as ColumnNames (headers) plus Values (rows of string
 * cells, where cell j belongs to ColumnNames[j]), loaded either from a WPF DataGrid by the
 * constructor or from typed items by GenerateData. Assigning SelectedFormat runs FormatChanged,
 * which switches which options the view enables, sets the save dialog filter and the highlighting,
 * and then calls GeneratePreview. The preview covers at most the first 10 rows: Excel fills
 * GridView, and the other formats fill PreviewText. ColumnNameChecked, SplitChar and
 * HorizontalChecked rebuild the preview when set. The data must therefore be loaded before a
 * format is chosen.
 */
using System ;
using System.Collections.Generic ;
using System.Collections.ObjectModel ;
using System.Data ;
using System.Windows.Controls ;
using System.Windows.Data ;
using AnalyseTool.DataObjects ;
using AnalyseTool.Services ;
using ICSharpCode.AvalonEdit.Highlighting ;
using System.Linq ;
using System.Text.Json ;
using System.Text.Json.Nodes ;
using System.Xml.Linq ;

namespace AnalyseTool.PopUps ;

public class DataGridExportPopUpViewModel : ViewModelBase {
    //Base
    private                 string                 _sourceName = string.Empty ;
    /// <summary>
    /// Format names shown to the user; FormatChanged and GeneratePreview switch on these exact
    /// strings.
    /// </summary>
    private                 ObservableCollection < string > _formatTypes = new () { "Excel" , "CSV" , "JSON" , "Markdown" , "XML" } ;
    private                 string                 _selectedFormat = string.Empty ;
    private                 bool                   _previewEnabled = true ;
    private                 bool                   _exportEnabled = true ;
    private                 bool                   _copyEnabled = true ;
    private                 string                 _filePath = string.Empty ;
    private                 string                 _saveFormat = string.Empty ;
    private                 bool                   _onLoading ;

    //Options normal
    private                 bool                   _horizontalOptionEnabled ;
    private                 bool                   _horizontalChecked ;
    private                 bool                   _columnNameOptionEnabled ;
    private                 bool                   _columnNameChecked ;
    private                 bool                   _saveAndOpenOptionEnabled ;
    private                 bool                   _saveAndOpenChecked ;
    private                 bool                   _excelRunOptionEnabled ;
    private                 bool                   _excelRunChecked ;

    //Options with choices
    private                 bool                   _splitCharOptionEnabled ;
    private                 string                 _splitChar       = string.Empty ;
    /// <summary>
    /// Separator choices offered for CSV; the chosen entry becomes SplitChar and is used verbatim
    /// by string.Join.
    /// </summary>
    private                 ObservableCollection < string > _splitCharTypes = new () { "," , ";" , "*" , "_" , "-" , "¶" , " " , "|" , "/" , "\\" , "#" , "." , ":" } ;
    //Preview
    private                 string                 _previewText = string.Empty ;
    private                 IHighlightingDefinition _syntax      = HighlightingManager.Instance.GetDefinitionByExtension ( "C#" ) ! ;
    /// <summary>
    /// Holds the Excel preview as a DataView; the text preview stays empty for that format.
    /// </summary>
    private                 DataView               _gridView ;
    //Loading
    private                 string                 _loadingText  = "Adatok betöltése..." ;
    /// <summary>
    /// Raised alongside OnPropertyChanged so a listener can receive the new preview text directly.
    /// </summary>
    public   event TextChangedHandler?              PreviewTextChanged ;
    public   event SyntaxChangedHandler?            SyntaxChanged ;

    public string SourceName {
        get => _sourceName ;
        set {
            _sourceName = value ;
            OnPropertyChanged ( "SourceName" ) ;
        }
    }

    public ObservableCollection < string > FormatTypes {
        get => _formatTypes ;
        set {
            _formatTypes = value ;
            OnPropertyChanged ( "FormatTypes" ) ;
        }
    }

    /// <summary>
    /// Every assignment, including one that repeats the current value, reruns FormatChanged and so
    /// rebuilds the preview.
    /// </summary>
    public string? SelectedFormat {
        get => _selectedFormat ;
        set {
            _selectedFormat = value ! ;
            OnPropertyChanged ( "SelectedFormat" ) ;
            FormatChanged () ;
        }
    }

    /// <summary>
    /// A name not handled by the switch leaves every flag as it was, and GeneratePreview then
    /// clears the text preview and returns.
    /// </summary>
    private void FormatChanged () {
        switch ( SelectedFormat ) {
        case "Excel" :
            PreviewEnabled            = false ;
            CopyEnabled               = false ;
            ExcelRunOptionEnabled     = true ;
            SaveAndOpenOptionEnabled  = false ;
            HorizontalOptionEnabled   = false ;
            ColumnNameOptionEnabled   = false ;
            SplitCharOptionEnabled    = false ;
            SaveFormat                = "Excel (*.xlsx)|*.xlsx" ;
            break ;
        case "CSV" :
            PreviewEnabled            = true ;
            CopyEnabled               = true ;
            ExcelRunOptionEnabled     = false ;
            SaveAndOpenOptionEnabled  = false ;
            HorizontalOptionEnabled   = false ;
            ColumnNameOptionEnabled   = true ;
            SplitCharOptionEnabled    = true ;
            SaveFormat                = "CSV (*.csv)|*.csv" ;
            // Null Syntax means the preview is shown without highlighting.
            Syntax                    = null ! ;
            break ;
        case "HTML" :
            PreviewEnabled            = true ;
            CopyEnabled               = true ;
            ExcelRunOptionEnabled     = false ;
            SaveAndOpenOptionEnabled  = true ;
            HorizontalOptionEnabled   = false ;
            ColumnNameOptionEnabled   = false ;
            SplitCharOptionEnabled    = false ;
            SaveFormat                = "HTML (*.html)|*.html" ;
            Syntax                    = HighlightingManager.Instance.GetDefinition ( "ASP/XHTML" ) ;

            break ;

        case "JSON" :
            PreviewEnabled           = true ;
            CopyEnabled              = true ;
            ExcelRunOptionEnabled    = false ;
            SaveAndOpenOptionEnabled = false ;
            HorizontalOptionEnabled  = false ;
            ColumnNameOptionEnabled  = false ;
            SplitCharOptionEnabled   = false ;
            SaveFormat               = "JSON (*.json)|*.json" ;
            Syntax                   = HighlightingManager.Instance.GetDefinition ( "Json" ) ;

            break ;

        case "Markdown" :
            PreviewEnabled           = true ;
            CopyEnabled              = true ;
            ExcelRunOptionEnabled    = false ;
            SaveAndOpenOptionEnabled = false ;
            HorizontalOptionEnabled  = false ;
            ColumnNameOptionEnabled  = false ;
            SplitCharOptionEnabled   = false ;
            SaveFormat               = "Markdown (*.md)|*.md" ;
            Syntax                   = null ! ;

            break ;

        case "XML" :
            PreviewEnabled           = true ;
            CopyEnabled              = true ;
            ExcelRunOptionEnabled    = false ;
            SaveAndOpenOptionEnabled = false ;
            HorizontalOptionEnabled  = false ;
            ColumnNameOptionEnabled  = false ;
            SplitCharOptionEnabled   = false ;
            SaveFormat               = "XML (*.xml)|*.xml" ;
            Syntax                   = HighlightingManager.Instance.GetDefinition ( "XmlDoc" ) ;
            break ;
        }

        // Runs after the flags and Syntax are set, so the preview is built for the new format.
        GeneratePreview () ;
    }

    public bool PreviewEnabled {
        get => _previewEnabled ;
        set {
            _previewEnabled = value ;
            OnPropertyChanged ( "PreviewEnabled" ) ;
        }
    }

    public bool ExportEnabled {
        get => _exportEnabled ;
        set {
            _exportEnabled = value ;
            OnPropertyChanged ( "ExportEnabled" ) ;
        }
    }

    public bool CopyEnabled {
        get => _copyEnabled ;
        set {
            _copyEnabled = value ;
            OnPropertyChanged ( "CopyEnabled" ) ;
        }
    }

    public string FilePath {
        get => _filePath ;
        set {
            _filePath = value ;
            OnPropertyChanged ( "FilePath" ) ;
        }
    }

    public string SaveFormat {
        get => _saveFormat ;
        set {
            _saveFormat = value ;
            OnPropertyChanged ( "SaveFormat" ) ;
        }
    }



    public bool OnLoading {
        get => _onLoading ;
        set {
            _onLoading = value ;
            OnPropertyChanged ( "OnLoading" ) ;
        }
    }

    //Horizontal Option
    public bool HorizontalOptionEnabled {
        get => _horizontalOptionEnabled ;
        set {
            _horizontalOptionEnabled = value ;
            OnPropertyChanged ( "HorizontalOptionEnabled" ) ;
        }
    }

    public bool HorizontalChecked {
        get => _horizontalChecked ;
        set {
            _horizontalChecked = value ;
            OnPropertyChanged ( "HorizontalChecked" ) ;
            // Rebuilds the preview even though no preview branch reads this flag.
            GeneratePreview () ;
        }
    }

    //ColumnName Option
    public bool ColumnNameOptionEnabled {
        get => _columnNameOptionEnabled ;
        set {
            _columnNameOptionEnabled = value ;
            OnPropertyChanged ( "ColumnNameOptionEnabled" ) ;
        }
    }

    public bool ColumnNameChecked {
        get => _columnNameChecked ;
        set {
            _columnNameChecked = value ;
            OnPropertyChanged ( "ColumnNameChecked" ) ;
            // Only the CSV preview reads this flag, to decide whether a header line goes first.
            GeneratePreview () ;
        }
    }

    //SaveAndOpen Option
    public bool SaveAndOpenOptionEnabled {
        get => _saveAndOpenOptionEnabled ;
        set {
            _saveAndOpenOptionEnabled = value ;
            OnPropertyChanged ( "SaveAndOpenOptionEnabled" ) ;
        }
    }

    public bool SaveAndOpenChecked {
        get => _saveAndOpenChecked ;
        set {
            _saveAndOpenChecked = value ;
            OnPropertyChanged ( "SaveAndOpenChecked" ) ;
        }
    }

    //ExcelRun Option
    public bool ExcelRunOptionEnabled {
        get => _excelRunOptionEnabled ;
        set {
            _excelRunOptionEnabled = value ;
            OnPropertyChanged ( "ExcelRunOptionEnabled" ) ;
        }
    }

    public bool ExcelRunChecked {
        get => _excelRunChecked ;
        set {
            _excelRunChecked = value ;
            OnPropertyChanged ( "ExcelRunChecked" ) ;
        }
    }

    //SplitChar Option
    public bool SplitCharOptionEnabled {
        get => _splitCharOptionEnabled ;
        set {
            _splitCharOptionEnabled = value ;
            OnPropertyChanged ( "SplitCharOptionEnabled" ) ;
        }
    }

    public string? SplitChar {
        get => _splitChar ;
        set {
            _splitChar = value ! ;
            OnPropertyChanged ( "SplitChar" ) ;
            // Rebuilds the CSV preview with the new separator.
            GeneratePreview () ;
        }
    }

    public ObservableCollection < string > SplitCharTypes {
        get => _splitCharTypes ;
        set {
            _splitCharTypes = value ;
            OnPropertyChanged ( "SplitCharTypes" ) ;
        }
    }

    public string? PreviewText {
        get => _previewText ;
        set {
            _previewText = value ! ;
            OnPropertyChanged ( "PreviewText" ) ;
            // Passes the raw value to listeners, so they can receive null even though the field is
            // stored as non-null.
            PreviewTextChanged ? .Invoke ( value ) ;
        }
    }

    public IHighlightingDefinition? Syntax {
        get => _syntax ;
        set {
            _syntax = value ! ;
            OnPropertyChanged ( "Syntax" ) ;
            // Listeners receive null for CSV and Markdown.
            SyntaxChanged ? .Invoke ( value ) ;
        }
    }

    public delegate void SyntaxChangedHandler ( IHighlightingDefinition? syntax ) ;

    public delegate void TextChangedHandler ( string newText ) ;

    public string LoadingText {
        get => _loadingText ;
        set {
            _loadingText = value ;
            OnPropertyChanged ( "LoadingText" ) ;
        }
    }

    public DataView GridView {
        get => _gridView ;
        set {
            _gridView = value ;
            OnPropertyChanged ( "GridView" ) ;
        }
    }

    /// <summary>
    /// Clears PreviewText first, so any branch that returns early leaves an empty preview instead
    /// of a stale one.
    /// </summary>
    private void GeneratePreview () {
        PreviewText = string.Empty ;

        switch ( SelectedFormat ) {
        case "Excel" : {
            if ( ColumnNames is null ) return ;
            // Without headers or at least one row, the Excel branch returns before touching
            // GridView, so the previous grid stays in place.
            if ( Values is not { Count: > 0 } ) return ;

            var dataTable = new DataTable () ;
            // Headers come from GetName and are made unique because a DataTable will not accept
            // two columns with the same name.
            var headers = MakeUnique ( ColumnNames.Select ( x => x.GetName ).ToList () ) ;

            foreach ( var h in headers )
                dataTable.Columns.Add ( h, typeof(string) ) ;

            // Takes at most 10 rows: with 25 rows this is GetRange(0, 10), and with 4 rows it is
            // GetRange(0, 4).
            var rowsPreview = Values?.GetRange ( 0 , Values.Count > 10 ? 10 : Values.Count ) ;
            if ( rowsPreview is null ) return ;

            foreach ( var rowValues in rowsPreview ) {
                var dr = dataTable.NewRow () ;

                for ( var c = 0 ; c < headers.Count ; c ++ ) {
                    // Rows shorter than the header list are padded with empty strings. Cells past
                    // the header count are dropped.
                    dr [ c ] = rowValues is not null && c < rowValues.Count ? rowValues [ c ] : string.Empty ;
                }

                dataTable.Rows.Add ( dr ) ;
            }

            GridView    = dataTable.DefaultView ;
            // The Excel preview lives in GridView only, so the text preview is kept empty.
            PreviewText = string.Empty ;

            break ;
        }

        case "CSV" : {
            var result = string.Empty ;

            if ( ColumnNameChecked )
                result += string.Join ( SplitChar! , ColumnNames! ) + Environment.NewLine ;

            // Stops at 10 rows or at the end of Values, whichever comes first.
            for ( var i = 0 ; i < 10 ; i ++ ) {
                if ( i >= Values!.Count ) break ;
                result += string.Join ( SplitChar! , Values [ i ] ) + Environment.NewLine ;
            }

            PreviewText = result ;

            break ;
        }

        case "JSON" : {
            var json = new JsonArray () ;
            // Without columns, the preview is an empty JSON array.
            if ( ColumnNames?.Count > 0 ) {
                for ( var i = 0 ; i < Math.Min ( 10 , Values!.Count ) ; i ++ ) {
                    var jsonObject = new JsonObject () ;
                    for ( var j = 0 ; j < ColumnNames.Count ; j ++ ) {
                        var columnName = ColumnNames [ j ]! ;
                        // Keys are GetName values, so two columns with the same name end up as one
                        // key holding the later value. A null cell is written as an empty string.
                        jsonObject [ columnName.ToString() ] = Values! [ i ] [ j ] ?? string.Empty ;
                    }

                    json.Add ( jsonObject ) ;
                }
            }

            var options = new JsonSerializerOptions {
                                                        WriteIndented = true ,
                                                    } ;

            PreviewText = JsonSerializer.Serialize ( json , options ) ;

            break ;
        }

        case "Markdown" : {
            if ( ColumnNames?.Count > 0 ) {
                // Names pass through GetName, which has already turned "*" into "_", so a header
                // "a*b" becomes "a_b" and is written as "a\_b".
                var columnStrings = ColumnNames.Select ( x => x.ToString ().Replace ( "_" , "\\_" ) ).Select ( x => x.Replace ( "*" , "\\*" ) ).ToList () ;
                PreviewText += "|" + string.Join ( "|" , columnStrings ) + "|" + Environment.NewLine ;
                // Adds one "|--" per column and then a closing "|", so 3 columns give
                // "|--|--|--|".
                PreviewText =  ColumnNames.Aggregate ( PreviewText , ( current , _ ) => current + "|--" ) ;

                PreviewText += "|" + Environment.NewLine ;
            }

            if ( Values?.Count > 0 ) {
                // Cells are escaped like the headers and limited to the first 10 rows; each row
                // becomes a "|"-separated line.
                var rows = Values.GetRange ( 0 , Values.Count > 10 ? 10 : Values.Count ).Select ( x => x.Select ( y => y!.Replace ( "_" , "\\_" ) ).Select ( y => y.Replace ( "*" , "\\*" ) ).ToList () ).ToList () ;
                PreviewText = rows.Aggregate ( PreviewText , ( current , item ) => current + "|" + string.Join ( "|" , item ) + "|" + Environment.NewLine ) ;
            }

            break ;
        }

        case "XML" : {
            if ( ColumnNames?.Count > 0 && Values?.Count > 0 ) {
                // Each row becomes a <row> element with one child per cell, named by the column's
                // GetName, or COL_i when that name is blank. Blank or whitespace cells are written
                // as "NULL".
                var datas = Values.GetRange ( 0 , Values.Count > 10 ? 10 : Values.Count ).Select ( x => new XElement ( "row" , x.Select ( ( y , i ) => new XElement ( string.IsNullOrWhiteSpace ( ColumnNames [ i ].ToString () ) ? $"COL_{i}" : ColumnNames [ i ].ToString () , string.IsNullOrWhiteSpace ( y ) ? "NULL" : y ) ) ) ).ToList () ;
                var xml   = new XElement ( "data" , datas ) ;
                var xDoc  = new XDocument ( new XDeclaration ( "1.0" , "utf-8" , "yes" ) , xml ) ;
                PreviewText = xDoc.ToString () ;
            }

            break ;
        }

        default:
            return ;
        }
    }

    /// <summary>
    /// Headers in output order; ToString on each entry gives the exported name.
    /// </summary>
    public List < ExportColumnOption > ? ColumnNames { get ; set ; }
    /// <summary>
    /// One inner list per row, aligned by position with ColumnNames.
    /// </summary>
    public List < List < string? > > ? Values { get ; set ; }

    public DataGridExportPopUpViewModel () {
    }

    /// <summary>
    /// A null grid leaves the view model empty, as the parameterless constructor does.
    /// </summary>
    public DataGridExportPopUpViewModel ( DataGrid? dataGrid , IEnumerable < ExportColumnOption >? columnOptions = null ) {
        if ( dataGrid is null ) return ;

        // OnLoading stays true while the grid is read and is reset to false at the end.
        OnLoading = true ;

        var columns = dataGrid.Columns.Cast < DataGridColumn > ().ToList () ;

        PreviewText = string.Empty ;

        // With options, a column is dropped only when the first option matching its header text or
        // its DisplayIndex has Viewable false. A kept column uses that option, or a new one built
        // from its header. Without options, every column is kept under its header. Columns follow
        // the grid's Columns collection order.
        ColumnNames = columnOptions is not null
            ? columns.FindAll ( x => columnOptions.FirstOrDefault ( y => y.TargetName == x.Header ? .ToString () || y.TargetIndex == x.DisplayIndex ) ? .Viewable ?? true ).Select ( column => columnOptions.FirstOrDefault ( x => x.TargetName == column.Header ? .ToString () || x.TargetIndex == column.DisplayIndex ) ?? new ExportColumnOption ( $"{column.Header}" ) ).ToList ()
            : columns.Select ( column => new ExportColumnOption ( $"{column.Header}" ) ).ToList () ;

        // Applies the same Viewable filter as ColumnNames so cells line up with headers: one cell
        // per column, read through the column's Binding path or, for a template column, its
        // SortMemberPath (empty when it has none). The new-item placeholder row is skipped.
        Values = dataGrid.Items.Cast < object > ().Where ( row => row != CollectionView.NewItemPlaceholder ).Select ( row => columns.FindAll ( x => columnOptions ? .FirstOrDefault ( y => y.TargetName == x.Header ? .ToString () || y.TargetIndex == x.DisplayIndex ) ? .Viewable ?? true ).Select ( static x => ( x as DataGridBoundColumn ) ? .Binding is Binding binding ? binding.Path.Path : x.SortMemberPath ).Select ( propertyName => PropertyPathReader.GetValue ( row , propertyName ) ).Select ( value => ( string? ) $"{value}" ).ToList () ).ToList () ;

        // No format is selected here, so no preview exists until SelectedFormat is assigned.
        OnLoading = false ;
    }

    /// <summary>
    /// Replaces ColumnNames and Values with one row per item and one cell per column, in Set order.
    /// The preview is not rebuilt, so SelectedFormat has to be assigned afterwards to show the new
    /// data.
    /// </summary>
    public void GenerateData < T > ( IEnumerable < T > items , ColumnOptions < T > options ) {
        if (items is null)
            throw new ArgumentNullException(nameof(items));

        if (options is null)
            throw new ArgumentNullException(nameof(options));
        
        var columns = options.Columns;

        // Each header becomes an ExportColumnOption by name, so its exported name is the header
        // passed through GetName.
        ColumnNames = columns.Select ( x => new ExportColumnOption ( x.Header ) ).ToList () ;

        Values = new List < List < string? > > () ;

        foreach ( var item in items ) {
            var line = new List < string? > ( columns.Count ) ;
            // GetString applies each column's selector and formatter to this item; items is
            // enumerated only once.
            line.AddRange ( columns.Select ( t => t.GetString ( item ) ) ) ;
            Values.Add ( line ) ;
        }
    }

    /// <summary>
    /// Makes names unique without regard to case, trimming them and mapping blank ones to "Column".
    /// For example, "Id", "id", " Name", "", " " become "Id", "id_2", "Name", "Column", "Column_2".
    /// </summary>
    private static List < string > MakeUnique ( IList < string > names ) {
        var result = new List < string > ( names.Count ) ;
        var seen = new Dictionary < string , int > ( StringComparer.OrdinalIgnoreCase ) ;

        foreach ( var raw in names ) {
            var baseName = string.IsNullOrWhiteSpace ( raw ) ? "Column" : raw.Trim () ;

            if ( ! seen.TryGetValue ( baseName , out var count ) ) {
                seen [ baseName ] = 1 ;
                result.Add ( baseName ) ;
            }
            else {
                // The count for the trimmed base name is stored, and the number after "_" grows
                // with each further repeat of that name.
                seen [ baseName ] = count + 1 ;
                result.Add ( $"{baseName}_{count + 1}" ) ;
            }
        }

        return result ;
    }
}
