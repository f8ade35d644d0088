/*
 * Lets the user export the rows of a WPF DataGrid, or a list handed over later, as CSV, JSON,
 * Markdown, XML or an Excel workbook, to the clipboard, to a file picked in a save dialog, or into
 * an open Excel window. Each constructor builds a DataGridExportPopUpViewModel and passes it to
 * ModelSetup, which makes it the DataContext and routes its preview text and syntax definition
 * into the PreviewField editor. The button handlers read the chosen format, column list, rows and
 * divider from that model, set its OnLoading flag, run one ExportTo method on a thread-pool thread
 * and clear the flag afterwards. The export methods do their work synchronously and return already
 * completed tasks, and they also write the result when given a file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;
using AnalyseTool.Workers;
using CodingSeb.Localization;
using AnalyseTool.Services;
using Microsoft.Win32;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;
using Task = System.Threading.Tasks.Task;

namespace AnalyseTool.PopUps;

public partial class DataGridExportPopUp : UserControl
{
    private DependencyObject _viewSource;
    
    #region Constructors
    
    /// <summary>
    /// Builds the model straight from a grid the caller already holds; columnOptions, when given,
    /// is passed on to the model together with the grid.
    /// </summary>
    public DataGridExportPopUp(string sourceName, DataGrid dataGrid, ExportColumnOption[] columnOptions = null)
    {
        InitializeComponent();
        DataGridExportPopUpViewModel model = new DataGridExportPopUpViewModel(dataGrid, columnOptions) { SourceName = sourceName };
        ModelSetup(model);
    }
    
    /// <summary>
    /// Looks the grid up by name below viewSource. When viewSource is null or no grid of that name
    /// is found, the pop-up is closed and the constructor returns early, so no model is created and
    /// DataContext stays unset; every handler below then returns at its DataContext check.
    /// </summary>
    public DataGridExportPopUp(string sourceName, string dataGridName, DependencyObject viewSource)
    {
        if (viewSource == null)
        {
            PopUpHelper.ClosePopUp();
            return;
        }
        _viewSource = viewSource;
        InitializeComponent();
        DataGrid dataGrid = viewSource.FindChild<DataGrid>(dataGridName);

        if (dataGrid == null)
        {
            PopUpHelper.ClosePopUp();
            return;
        }

        DataGridExportPopUpViewModel model = new DataGridExportPopUpViewModel(dataGrid) { SourceName = sourceName };
        ModelSetup(model);
    }

    /// <summary>
    /// Creates a model with no rows; the data is supplied afterwards through SetDataList.
    /// </summary>
    public DataGridExportPopUp(string sourceName ) 
    {
        InitializeComponent();
        DataGridExportPopUpViewModel model = new DataGridExportPopUpViewModel() { SourceName = sourceName};
        ModelSetup(model); 
    }

    /// <summary>
    /// Hands a typed list and optional column options to the model's GenerateData. Does nothing
    /// when DataContext is not the export view model, as after an early return in the grid-name
    /// constructor.
    /// </summary>
    public void SetDataList<T>(List<T> dataList, ColumnOptions<T> columnOptions = null)
    {
        if (DataContext is DataGridExportPopUpViewModel model)
        {
            model.GenerateData(dataList, columnOptions);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The two model events push text and highlighting into PreviewField, so the preview is only
    /// refreshed through the model and never read back from the editor.
    /// </summary>
    private void ModelSetup(DataGridExportPopUpViewModel model)
    {
        model.PreviewTextChanged += s => { PreviewField.Text = s; };
        model.SyntaxChanged += syntax => { PreviewField.SyntaxHighlighting = Recolorize(syntax); };
        DataContext = model;
        // Loaded can be raised again each time the control re-enters the visual tree, so both
        // combo boxes go back to their first entry every time it does.
        Loaded += (_, _) =>
        {
            FormatTypeBox.SelectedIndex = 0;
            DividerChar.SelectedIndex = 0;
        };
    }

    /// <summary>
    /// Overrides the foreground of named colors inside the given definition and returns that same
    /// instance, so the changes stay on the definition object for anyone else using it. Only
    /// definitions whose Name is exactly PHP, Json, MarkDown or XmlDoc are changed; other names
    /// pass through untouched and null returns null.
    /// </summary>
    private IHighlightingDefinition? Recolorize(IHighlightingDefinition? highlighting)
    {
        if(highlighting == null) return null;
        switch (highlighting.Name)
        {
            case "PHP":
                highlighting.GetNamedColor("Comment").Foreground   = new SimpleHighlightingBrush(System.Windows.Media.Colors.Red);
                highlighting.GetNamedColor("String").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Blue);
                highlighting.GetNamedColor("NumberLiteral").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Green);
                highlighting.GetNamedColor("Punctuation").Foreground = new SimpleHighlightingBrush(System.Windows.Media.Colors.Black);
                highlighting.GetNamedColor("FunctionCall").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Blue);
                highlighting.GetNamedColor("AccessKeywords").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Black);
                highlighting.GetNamedColor("OperatorKeywords").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Black);
                highlighting.GetNamedColor("SelectionStatements").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Black);
                highlighting.GetNamedColor("IterationStatements").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Black);
                highlighting.GetNamedColor("JumpStatements").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Black);
                highlighting.GetNamedColor("ControlStatements").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Black);
                highlighting.GetNamedColor("ValueTypes").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Black);
                highlighting.GetNamedColor("OtherTypes").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Black);
                highlighting.GetNamedColor("AccessModifiers").Foreground  = new SimpleHighlightingBrush(System.Windows.Media.Colors.Black);
                break;
            case "Json":
                highlighting.GetNamedColor("Bool").Foreground = new SimpleHighlightingBrush(Colors.Red);
                // The string color is taken from the theme's MaterialDesignBody brush so it
                // matches the body text; FindResource throws if that resource cannot be found.
                highlighting.GetNamedColor("String").Foreground = new SimpleHighlightingBrush(((System.Windows.Media.SolidColorBrush)FindResource("MaterialDesignBody")).Color);
                highlighting.GetNamedColor("Number").Foreground = new SimpleHighlightingBrush(Colors.Green);
                highlighting.GetNamedColor("Null").Foreground = new SimpleHighlightingBrush(Colors.BurlyWood);
                highlighting.GetNamedColor("FieldName").Foreground = new SimpleHighlightingBrush(Colors.CornflowerBlue);
                highlighting.GetNamedColor("Punctuation").Foreground = new SimpleHighlightingBrush(Colors.DarkOrange);
                break;
            case "MarkDown":
                highlighting.GetNamedColor("Heading").Foreground =  new SimpleHighlightingBrush(Colors.Blue);
                highlighting.GetNamedColor("Emphasis").Foreground  = new SimpleHighlightingBrush(Colors.Yellow);
                highlighting.GetNamedColor("StrongEmphasis").Foreground = new SimpleHighlightingBrush(Colors.Red);
                highlighting.GetNamedColor("Code").Foreground = new SimpleHighlightingBrush(Colors.Green);
                highlighting.GetNamedColor("BlockQuote").Foreground = new SimpleHighlightingBrush(Colors.AntiqueWhite);
                highlighting.GetNamedColor("Link").Foreground = new SimpleHighlightingBrush(Colors.CornflowerBlue);
                highlighting.GetNamedColor("Image").Foreground = new SimpleHighlightingBrush(Colors.DimGray);
                highlighting.GetNamedColor("LineBreak").Foreground = new SimpleHighlightingBrush(Colors.Black);
                break;
            case "XmlDoc":
                highlighting.GetNamedColor("XmlString").Foreground = new SimpleHighlightingBrush(((System.Windows.Media.SolidColorBrush)FindResource("MaterialDesignBody")).Color);
                highlighting.GetNamedColor("DocComment").Foreground = new SimpleHighlightingBrush(Colors.CornflowerBlue);
                highlighting.GetNamedColor("XmlPunctuation").Foreground = new SimpleHighlightingBrush(Colors.CadetBlue);
                highlighting.GetNamedColor("KnownDocTags").Foreground = new SimpleHighlightingBrush(Colors.Red);
                break;
        }

        return highlighting;
    }

    /// <summary>
    /// Each export runs on a thread-pool thread, but the await resumes on the UI thread, where
    /// Clipboard.SetText has to run. Only the CSV branch honours the column-name checkbox and the
    /// divider; JSON, Markdown and XML always receive the column names. For Excel nothing is copied
    /// and the flag is just cleared.
    /// </summary>
    private async  void CopyButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not DataGridExportPopUpViewModel model) return;
        model.OnLoading = true;
        switch (model.SelectedFormat)
        {
            case "CSV":
                Clipboard.SetText(await Task.Run(() =>
                    ExportToCsv(model.ColumnNameChecked ? model.ColumnNames : null, model.Values, model.SplitChar)));
                break;
            case "JSON":
                // The array is copied without indentation here, whereas the file written by
                // ExportToJson is indented.
                Clipboard.SetText((await Task.Run(() => ExportToJson(model.ColumnNames, model.Values))).ToJsonString());
                break;
            case "Markdown":
                Clipboard.SetText(await Task.Run(() => ExportToMd(model.ColumnNames, model.Values)));
                break;
            case "XML":
                Clipboard.SetText(await Task.Run(() => ExportToXml(model.ColumnNames, model.Values)));
                break;
            case "Excel":
                break;
        }
        model.OnLoading = false;
    }

    /// <summary>
    /// Nothing is exported until the user confirms a file name; the export itself happens in the
    /// FileOk handler, not after ShowDialog returns.
    /// </summary>
    private async void SaveButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not DataGridExportPopUpViewModel model) return;
        // The filter is the model's SaveFormat entry followed by an all-files entry, and the
        // suggested file name is the source name.
        SaveFileDialog saveDialog = new()
        {
            Filter = model.SaveFormat + "|Összes (*.*)|*.*",
            FileName = model.SourceName,
            AddExtension = true,
            FilterIndex = 0,
        };
        // FileOk fires when the user confirms a name, before the dialog closes; a new dialog, and
        // so a new handler, is created on every click.
        saveDialog.FileOk += async (_, _) =>
        {
            model.OnLoading = true;
            // A file that cannot be written (locked, no rights) is reported here; an exception
            // escaping this async void handler would end the application.
            try
            {
                switch (model.SelectedFormat)
                {
                    case "Excel":
                        // The ExportTo methods finish their work before returning a completed
                        // task, so Wait only confirms completion. An exception thrown inside them
                        // faults the Task.Run task and is rethrown by the await into the catch
                        // below.
                        await Task.Run(() => ExportToExcel(model.ColumnNames, model.Values,saveDialog.FileName).Wait());
                        break;
                    case "CSV":
                        await Task.Run(() => ExportToCsv(model.ColumnNameChecked ? model.ColumnNames : null, model.Values, model.SplitChar, saveDialog.FileName).Wait());
                        break;
                    case "JSON":
                        await Task.Run(() => ExportToJson(model.ColumnNames, model.Values, false, saveDialog.FileName).Wait());
                        break;
                    case "Markdown":
                        await Task.Run(() => ExportToMd(model.ColumnNames, model.Values, false, saveDialog.FileName).Wait());
                        break;
                    case "XML":
                        await Task.Run(() => ExportToXml(model.ColumnNames, model.Values, false, saveDialog.FileName).Wait());
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            model.OnLoading = false;
        };
        saveDialog.ShowDialog();
    }

    /// <summary>
    /// Called from the worker thread during the Excel export; Dispatcher.Invoke runs the update on
    /// the UI thread and blocks the worker until the bound LoadingText has been set.
    /// </summary>
    private void SetLoadingText(string text)
    {
        Dispatcher.Invoke(() =>
        {
            DataGridExportPopUpViewModel model = DataContext as DataGridExportPopUpViewModel;
            if (model == null) return;
            model.LoadingText = text;
        });
    }

    /// <summary>
    /// Calls ExportToExcel without a file path, so the finished workbook is shown in a visible
    /// Excel window instead of being saved.
    /// </summary>
    private async void RunExcelButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not DataGridExportPopUpViewModel model) return;
        model.OnLoading = true;
        await Task.Run(() => ExportToExcel(model.ColumnNames, model.Values).Wait());
        model.OnLoading = false;
    }

    /// <summary>
    /// With a file path, the workbook is saved and Excel quits; without one, the hidden instance is
    /// made visible and left open for the user. Errors close the workbook unsaved, quit Excel and
    /// are shown in a message box; the task still completes normally.
    /// </summary>
    private Task ExportToExcel(List<ExportColumnOption> columnNames = null, List<List<string>> rows = null, string filePath = null)
    {
        Microsoft.Office.Interop.Excel.Application xlApp = null;
        Microsoft.Office.Interop.Excel.Workbook xlWorkBook = null;
        try
        {
            SetLoadingText(Loc.Tr("App.ExportWindow.ExcelLoad", "Excel betöltése"));
            // Excel starts hidden with alerts off, so building the sheet shows no window and no
            // prompts; this code runs on the thread-pool thread of the caller's Task.Run.
            xlApp = new(){Visible = false,DisplayAlerts = false};
            xlWorkBook = xlApp.Workbooks.Add(Type.Missing);
            Microsoft.Office.Interop.Excel.Worksheet xlWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlWorkBook.Sheets[1];
            SetLoadingText(Loc.Tr("App.ExportWindow.CreateTableData", "Tábla adatok létrehozása"));
            // A comparison with columnNames?.Count is false when the list is null, so a null list
            // skips this and the later loops. Excel cells are 1-based and the headers take row 1.
            for (int i = 0; i < columnNames?.Count; i++) xlWorkSheet.Cells[1, i + 1] = columnNames[i].ToString();
            // Data starts at row 2: rows[0][0] lands in cell (2,1) and rows[3][1] in (5,2).
            // Columns are counted from columnNames, so each row needs at least that many entries
            // or the index throws.
            for (int i = 0; i < rows?.Count; i++)
                for (int k = 0; k < columnNames?.Count; k++)
                {
                    Microsoft.Office.Interop.Excel.Range currentCell = (Microsoft.Office.Interop.Excel.Range)xlWorkSheet.Cells[i + 2, k + 1];
                    // The text format @ is set before the value is written, so Excel keeps the
                    // value as typed; 007 keeps its leading zeros instead of becoming the number
                    // 7.
                    currentCell.NumberFormat = "@";
                    currentCell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                    currentCell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                    xlWorkSheet.Cells[i + 2, k + 1] = rows[i][k]??"";
                }
            // AutoFit runs only after every value is in place, so each column width fits its
            // longest content.
            for (int i = 1; i <= columnNames?.Count; i++)
                ((Microsoft.Office.Interop.Excel.Range)xlWorkSheet.Columns[i]).AutoFit();
            if (!string.IsNullOrEmpty(filePath))
            {
                SetLoadingText(Loc.Tr("App.ExportWindow.SaveExcelFile", "Excel fájl mentése..."));
                xlWorkBook.SaveAs(filePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);
                // After saving, the workbook is closed and Excel quits, so no hidden instance is
                // left running.
                xlWorkBook.Close(Type.Missing, Type.Missing, Type.Missing);
                xlApp.Quit();
            }
            else
            {
                SetLoadingText(Loc.Tr("App.ExportWindow.OpenExcel", "Excel megnyitása"));
                // Without a path Excel stays open and visible, and the user takes over the unsaved
                // workbook from here.
                xlApp.Visible = true;
            }

            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            // Close(false) discards the workbook unsaved; both calls are null-guarded because the
            // failure may happen before Excel or the workbook exists.
            xlWorkBook?.Close(false, Type.Missing, Type.Missing);
            xlApp?.Quit();
            System.Windows.MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return Task.CompletedTask;
    }
        
        
    /// <summary>
    /// Writes one line per row with values joined by splitChar, after an optional header line; when
    /// filePath is set, the same text is written to that file and also returned.
    /// </summary>
    private Task<string> ExportToCsv(List<ExportColumnOption> columnNames = null,  List<List<string>> rows = null, string? splitChar = null, string filePath = null)
    {
        StringBuilder sb = new();
        if (columnNames is {Count: > 0})
            _= sb.AppendLine(string.Join($"{splitChar ?? ";"}", columnNames));
        // With no rows the header text, or an empty string, is returned before the file step, so
        // no file is written in that case.
        if (rows is not {Count: > 0}) return Task.FromResult(sb.ToString());
        foreach (string x in rows.Select(item => string.Join($"{splitChar ?? ";"}", item)))
            _ = sb.AppendLine(x);
        if (string.IsNullOrEmpty(filePath))
            return Task.FromResult(sb.ToString());
        File.Create(filePath).Close();
        File.WriteAllText(filePath, sb.ToString());
        return Task.FromResult(sb.ToString());
    }


    /// <summary>
    /// Turns each row into one JSON object keyed by column name and collects the objects in an
    /// array; with no columns the array stays empty.
    /// </summary>
    private Task<JsonArray> ExportToJson(List<ExportColumnOption> columnNames, List<List<string>> rows, bool horizontal = false , string filePath = null)
    {
        JsonArray jArr = new();
        if (columnNames is {Count: > 0})
        {
            foreach (List<string> cRow in rows)
            {
                JsonObject jObj = new();
                for (int i = 0; i < columnNames.Count; i++)
                {
                    string cName = columnNames[i].ToString();
                    // Values are matched to columns by position. The indexer replaces an earlier
                    // entry, so duplicate column names keep the last value, and a null cell
                    // becomes an empty string.
                    jObj[cName] = cRow[i] ?? string.Empty;
                }
                jArr.Add(jObj);
            }
        }

        // Indentation applies only to the file written below; the returned array is the
        // unformatted node tree.
        JsonSerializerOptions options = new() {WriteIndented = true};

        if (string.IsNullOrEmpty(filePath))
            return Task.FromResult(jArr);
        File.Create(filePath).Close();
        File.WriteAllText(filePath, JsonSerializer.Serialize(jArr, options));
        return Task.FromResult(jArr);
    }
        
    /// <summary>
    /// Builds a Markdown table: a header row, a separator row, then one pipe-delimited line per
    /// data row.
    /// </summary>
    private Task<string> ExportToMd(List<ExportColumnOption> columnNames, List<List<string>> rows = null, bool horizontal = false , string filePath = null)
    {
        StringBuilder sb = new();
        if (columnNames is {Count: > 0})
        {
            // Underscores and asterisks are backslash-escaped so Markdown does not read them as
            // emphasis; a column named a_b is shown as a\_b.
            List<string> cols = columnNames.Select(x => x.ToString()).Select(x => x.Replace("_","\\_")).Select(x => x.Replace("*","\\*")).ToList();
            _=sb.AppendLine("|" + string.Join("|", cols) + "|");
            // Appends one |-- per column without looking at its value, and the next line closes
            // the row: three columns give |--|--|--|.
            _ = columnNames.Aggregate(sb, (_, _) => sb.Append("|--"));
            _=sb.AppendLine("|");
        }
        if (rows is not {Count: > 0}) return Task.FromResult(sb.ToString());
        // Cells get the same escaping as the headers; Replace is called on every cell, so cells
        // here must not be null, unlike in the JSON and Excel paths.
        foreach(string str in rows.Select(x=>x.Select(y=>y.Replace("_", "\\_")).Select(y=>y.Replace("*","\\*")).ToList()).Select(item => "|" + string.Join("|", item) + "|"))
            _ = sb.AppendLine(str);
        if (string.IsNullOrEmpty(filePath))
            return Task.FromResult(sb.ToString());
        File.Create(filePath).Close();
        File.WriteAllText(filePath, sb.ToString());
        return Task.FromResult(sb.ToString());
    }

    /// <summary>
    /// Builds an XML document with a data root holding one row element per data row.
    /// </summary>
    private Task<string> ExportToXml(List<ExportColumnOption> columnNames, List<List<string>> rows = null, bool horizontal = false, string filePath = null)
    {
        StringBuilder sb = new();
        // An empty column list or an empty row list gives an empty string right away.
        if (columnNames is {Count: <= 0}) return Task.FromResult(sb.ToString());
        if (rows is {Count: <= 0}) return Task.FromResult(sb.ToString());
        // Each value becomes an element named after its column (COL_i when blank, as in the preview),
        // so a name must be a valid XML name or XElement throws. Blank values are written as NULL.
        List<System.Xml.Linq.XElement> rowList =rows.Select(x=> new System.Xml.Linq.XElement("row",x.Select((y,i)=> new System.Xml.Linq.XElement(string.IsNullOrWhiteSpace(columnNames[i].ToString())?$"COL_{i}":columnNames[i].ToString(),string.IsNullOrWhiteSpace(y)?"NULL":y)))).ToList();
        // All row elements go under a single data root, with a declaration of version 1.0, utf-8
        // and standalone yes.
        System.Xml.Linq.XDocument xDoc = new(new System.Xml.Linq.XDeclaration("1.0", "utf-8","yes"), new System.Xml.Linq.XElement("data",rowList));
        if (string.IsNullOrEmpty(filePath))
            return Task.FromResult(xDoc.ToString());
        File.Create(filePath).Close();
        File.WriteAllText(filePath, xDoc.ToString());
        return Task.FromResult(sb.ToString());
    }

    #endregion
}
