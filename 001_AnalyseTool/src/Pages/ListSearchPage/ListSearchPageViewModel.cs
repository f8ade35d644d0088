/*
 * Holds the state for a page that takes a list of unit identifiers, one per line, in SearchText,
 * looks each one up in turn through a Query and appends the results to SearchResultUnits, which
 * the grid filters through DataGridFilterSet. Commands edit the list (clear after confirmation,
 * clipboard copy and paste, text file import) and open an export popup for the DataGrid passed as
 * parameter. IsBusy and LoadingCounterText report progress, and IsBusy changes are copied to the
 * hosting page's IsWorkingOn flag when that page is found. A running search ends when the Stop
 * command cancels its token or when a new search starts, because each search creates a new _cts
 * and _qry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CodingSeb.Localization;
using AnalyseTool.Controls;
using AnalyseTool.Controls.GridHeaderFilters.Filtering;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;
using AnalyseTool.Logging;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using AnalyseTool.Pages.UnitSearchPage;

namespace AnalyseTool.Pages.ListSearchPage;

public class ListSearchPageViewModel : ViewModelBase
{


    /// <summary>
    /// Raw list text; SearchUnits splits it on '\n', so with Windows line endings each piece keeps
    /// a trailing '\r' until Trim removes it.
    /// </summary>
    private string _searchText;

    public string SearchText
    {
        get { return _searchText; }
        set
        {
            _searchText = value;
            OnPropertyChanged("SearchText");
        }
    }

    private bool _isBusy = false;

    public bool IsBusy
    {
        get { return _isBusy; }
        set
        {
            _isBusy = value;
            OnPropertyChanged("IsBusy");
        }
    }

    /// <summary>
    /// "0 / 0" is the idle text; during a search it becomes "done / total", and import shows a
    /// caption here while its file dialog is open.
    /// </summary>
    private string _loadingCounterText = "0 / 0";

    public string LoadingCounterText
    {
        get { return _loadingCounterText; }
        set
        {
            _loadingCounterText = value;
            OnPropertyChanged("LoadingCounterText");
        }
    }

    /// <summary>
    /// Its PropertyChanged is raised again as a change of this property in the constructor, so
    /// bindings on nested visibility values re-read them.
    /// </summary>
    private ListSearchDataGridVis _listSearchDataGridVis = new ListSearchDataGridVis();

    public ListSearchDataGridVis ListSearchDataGridVis
    {
        get { return _listSearchDataGridVis; }
        set
        {
            _listSearchDataGridVis = value;
            OnPropertyChanged("ListSearchDataGridVis");
        }
    }


    public ICommand RowDoubleClickCommand { get; }
    public ICommand SearchButtonCommand { get; }
    public ICommand StopSearchButtonCommand { get; }
    public ICommand ClearButtonCommand { get; }
    public ICommand CopyButtonCommand { get; }
    public ICommand PasteButtonCommand { get; }
    public ICommand ImportButtonCommand { get; }
    public ICommand ExportButtonCommand { get; }

    public ObservableCollection<ListSearchUnitInfo> SearchResultUnits { get; } = new ObservableCollection<ListSearchUnitInfo>();

    public DataGridFilterSet<ListSearchUnitInfo> DataGridFilterSet { get; set; } = new DataGridFilterSet<ListSearchUnitInfo>();

    string _srcUnitId = string.Empty;

    /// <summary>
    /// Starts as a live source, so Stop has something to cancel before the first search; each
    /// search swaps in its own source, and the finally block compares against this field.
    /// </summary>
    CancellationTokenSource _cts = new CancellationTokenSource();

    /// <summary>
    /// Built with the token of the _cts current at that moment, so cancelling that source affects
    /// this query's lookups.
    /// </summary>
    private Query _qry;


    public ListSearchPageViewModel()
    {
        // Each key gets a selector that reads that column from a row; date and number columns
        // register raw values (WipDateRaw, EvaDateRaw, PaRecordsCountInt), while GetValByKey
        // returns the formatted strings for the same keys.
        DataGridFilterSet.RegisterText("UNIT_ID", x => x.UnitInfo?.UnitId);
        DataGridFilterSet.RegisterText("UNIT_ID_TYPE", x => x.UnitInfo?.UnitIdType);
        DataGridFilterSet.RegisterText("MATERIAL", x => x.UnitInfo?.Material);
        DataGridFilterSet.RegisterText("DESC", x => x.UnitInfo?.Description);
        DataGridFilterSet.RegisterText("CARRIER", x => x.UnitInfo?.CarrierUnitInfo?.CarrierId);
        DataGridFilterSet.RegisterText("ORDER", x => x.UnitInfo?.Order);
        DataGridFilterSet.RegisterText("ORDER_TERM", x => x.OrderTerminated);
        DataGridFilterSet.RegisterText("LOCATION", x => x.UnitInfo.Location.ToString());
        DataGridFilterSet.RegisterText("LOCK", x => x.IsLocked);
        DataGridFilterSet.RegisterText("WIP_STATION", x => x.WipStation);
        DataGridFilterSet.RegisterText("WIP_RES", x => x.WipResult);
        DataGridFilterSet.RegisterDateTime("WIP_DATE", x => x.WipDateRaw);
        DataGridFilterSet.RegisterText("EVA_STATION", x => x.EvaStation);
        DataGridFilterSet.RegisterText("EVA_RES", x => x.EvaResult);
        DataGridFilterSet.RegisterDateTime("EVA_DATE", x => x.EvaDateRaw);
        DataGridFilterSet.RegisterText("F_FAIL_ID", x => x.FirstFailId);
        DataGridFilterSet.RegisterText("F_FAIL_NAME", x => x.FirstFailName);
        DataGridFilterSet.RegisterText("F_FAIL_VALUE", x => x.FirstFailValue);
        DataGridFilterSet.RegisterText("L_FAIL_ID", x => x.LastFailId);
        DataGridFilterSet.RegisterText("L_FAIL_NAME", x => x.LastFailName);
        DataGridFilterSet.RegisterText("L_FAIL_VALUE", x => x.LastFailValue);
        DataGridFilterSet.RegisterNumber("PA_REC_COUNT", x => x.PaRecordsCountInt);
        DataGridFilterSet.RegisterText("PA_REC_STAT", x => x.PaRecordsStatus1);
        DataGridFilterSet.RegisterText("PA_ANA_STAT", x => x.PaRecordsStatus2);
        DataGridFilterSet.RegisterText("PA_ANA_MSG", x => x.PaRecordsComment);


        // Lets a nested visibility change refresh anything bound through ListSearchDataGridVis.
        ListSearchDataGridVis.PropertyChanged += (_, _) =>
        {
            OnPropertyChanged("ListSearchDataGridVis");
        };


        RowDoubleClickCommand = new RelayCommand(arg =>
        {
            // Arguments that are not a result row are ignored.
            if (arg is ListSearchUnitInfo item)
            {
                UnitSearchPageHelper.GoToPageAndSearch(item.UnitInfo.UnitId);
            }
        });

        SearchButtonCommand = new RelayCommand(_ =>
        {
            SearchUnits();
        });

        StopSearchButtonCommand = new RelayCommand(_ =>
        {
            // Only cancels; _cts is not replaced here, so the stopped search still matches _cts in
            // its finally block and clears IsBusy itself.
            _cts?.Cancel();
        });

        ClearButtonCommand = new RelayCommand(_ =>
        {
            // An empty list skips the confirmation dialog entirely.
            if (string.IsNullOrWhiteSpace(SearchText))
                return;
            var msgbox = new MsgBox(new MsgBoxArgs()
            {
                Buttons = MsgBoxButtons.YesNoCancel,
                Caption = Loc.Tr("Pages.ListSearch.ListDelete", "Lista törlése"),
                Type = MsgBoxType.Question,
                Message = Loc.Tr("Pages.ListSearch.ListDeleteMessage", "Biztos törölni szeretné a lista tartalmát?"),
            }, Application.Current.MainWindow);
            msgbox.ShowDialog();
            // Only a true DialogResult clears the list; any other result leaves it unchanged.
            if (msgbox.DialogResult == true)
            {
                SearchText = string.Empty;
            }
        });

        CopyButtonCommand = new RelayCommand(_ =>
        {
            // Clipboard.SetText rejects null, so an unset list is copied as an empty string.
            Clipboard.SetText(SearchText ?? string.Empty);
            SnackBarHelper.ShowSnackBar(this, Loc.Tr("Pages.ListSearch.ListCopyMessage", "Lista másolva"), SnackBarMessageType.Info);
        });

        PasteButtonCommand = new RelayCommand(_ =>
        {
            // Replaces the whole list with the clipboard text rather than appending to it.
            SearchText = Clipboard.GetText();
        });

        ImportButtonCommand = new RelayCommand(async _ =>
        {
            // Blocks an import while a search or another import holds IsBusy.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                LoadingCounterText = Loc.Tr("Pages.ListSearch.ListImport", "Lista importálása");
                string txtContent = string.Empty;
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*",
                    Title = Loc.Tr("Pages.ListSearch.ListImport", "Lista importálása")
                };
                if (dialog.ShowDialog() == true)
                {
                    // Joining the lines with Environment.NewLine makes the file's line endings
                    // uniform before they go into SearchText.
                    var lines = File.ReadAllLines(dialog.FileName);
                    txtContent = string.Join(Environment.NewLine, lines);
                }

                // A cancelled dialog or an empty file leaves SearchText as it was; the finally
                // block still resets the busy state.
                if (string.IsNullOrWhiteSpace(txtContent))
                    return;

                SearchText = txtContent;
                IsBusy = false;
                LoadingCounterText = "0 / 0";
            }
            catch (Exception ex)
            {
                // Read errors are only logged; the list keeps its previous content.
                LogManager.For("App").Error("ListSearch", "Import error", ex);
            }
            finally
            {
                IsBusy = false;
                LoadingCounterText = "0 / 0";
                // Returns focus to the main window after the file dialog closes.
                Application.Current?.MainWindow?.Focus();

            }
        });

        ExportButtonCommand = new RelayCommand(dg =>
        {
            // The command parameter must be the grid itself; anything else does nothing.
            if (dg is not DataGrid grid) return;

            // Offers one extra export column, index 0 for the list position, which the user may
            // change.
            var cols = new[]
            {
                new ExportColumnOption(0,  Loc.Tr("Pages.ListSearch.SearchDataGrid.InListOrder",  "Sorrend"),    null, changeable: true),
            };

            var popup = new DataGridExportPopUp("LIST_SEARCH", grid, cols);
            // ContentFactory builds a separate popup with the same arguments, apart from the
            // Content instance.
            PopUpHelper.ShowPopUp(new InternalPopUpArgs()
            {
                VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                ExternalWindowHeight = 500,
                ExternalWindowWidth = 900,
                MinHeight = 500,
                MinWidth = 700,
                Content = popup,
                ContentFactory = () => new DataGridExportPopUp("LIST_SEARCH", grid, cols)
            });
        });

        PropertyChanged += (_, e) =>
        {
            // Only IsBusy is handled; the page is looked up by name on each change, and nothing
            // happens if it is not found.
            switch (e.PropertyName)
            {
                case nameof(IsBusy):
                    var page = PagesHost.GetPage("ListSearch");
                    if (page != null)
                        page.IsWorkingOn = IsBusy;
                    break;
            }
        };


        // F5 reruns the search on the current list text.
        KeyBindingHelper.AddKeyBinding(new AnalyseTool.Services.KeyBinding("Refresh",
                                                      "ListSearchPage",
                                                      typeof(ListSearchPage),
                                                       Key.F5,
                                                       ModifierKeys.None,
                                                       () =>
                                                       {
                                                           SearchUnits();
                                                       }));

        // Ctrl+Shift+C runs the import command with a null parameter, which the import lambda
        // ignores.
        KeyBindingHelper.AddKeyBinding(new AnalyseTool.Services.KeyBinding("Import",
                                                     "ListSearchPage",
                                                     typeof(ListSearchPage),
                                                      Key.C,
                                                      ModifierKeys.Control | ModifierKeys.Shift,
                                                      () => 
                                                      {
                                                          ImportButtonCommand.Execute(null);
                                                      }));

    }

    /// <summary>
    /// Maps the same column keys used by the filters to display strings for a row; any key without
    /// a case returns string.Empty.
    /// </summary>
    private string GetValByKey(ListSearchUnitInfo item, string key)
    {
        return key switch
        {
            "UNIT_ID" => item.UnitInfo?.UnitId,
            "UNIT_ID_TYPE" => item.UnitInfo?.UnitIdType,
            "MATERIAL" => item.UnitInfo?.Material,
            "DESC" => item.UnitInfo?.Description,
            "CARRIER" => item.UnitInfo?.CarrierUnitInfo?.CarrierId,
            "ORDER" => item.UnitInfo?.Order,
            "ORDER_TERM" => item.OrderTerminated,
            "LOCATION" => item.UnitInfo?.Location?.ToString("G"),
            "LOCK" => item.IsLocked,
            "WIP_STATION" => item.WipStation,
            "WIP_RES" => item.WipResult,
            "WIP_DATE" => item.WipDate,
            "EVA_STATION" => item.EvaStation,
            "EVA_RES" => item.EvaResult,
            "EVA_DATE" => item.EvaDate,
            "F_FAIL_ID" => item.FirstFailId,
            "F_FAIL_VALUE" => item.FirstFailValue,
            "L_FAIL_ID" => item.LastFailId,
            "L_FAIL_VALUE" => item.LastFailValue,
            "PA_REC_COUNT" => item.PaRecordsCount,
            "PA_REC_STAT" => item.PaRecordsStatus1,
            "PA_ANA_STAT" => item.PaRecordsStatus2,
            "PA_ANA_MSG" => item.PaRecordsComment,
            _ => string.Empty
        };
    }

    /// <summary>
    /// With units null, the list comes from SearchText; a blank SearchText returns early even when
    /// units are passed. Example: "A\r\n\r\nB" splits into "A\r", "\r", "B"; the whitespace-only
    /// piece is dropped, idMax is 2, and the trimmed ids "A" and "B" become rows 1 and 2, with the
    /// counter reading "1 / 2", then "2 / 2".
    /// </summary>
    private async void SearchUnits(string[] units = null)
    {
        
        if (string.IsNullOrWhiteSpace(SearchText))
            return;


        if (units == null)
            units = SearchText.Split('\n');

        // Remembers which source this call created, so the finally block can tell whether a newer
        // search has taken over.
        CancellationTokenSource cts = null;
        try
        {
            IsBusy = true;

            // Cancels the token held by the previous Query before a new source replaces it. A
            // search that is still running then sees its own token cancelled rather than the new
            // one, and leaves IsBusy to the search that replaced it.
            _cts?.Cancel();
            _cts = cts = new CancellationTokenSource();
            _qry = new Query(_cts.Token);

            // Rows from the previous search are removed before any new lookup starts.
            SearchResultUnits.Clear();

            int idx = 0;
            // Uses the same blank filter as the loop, so the counter ends at idMax when all
            // lookups finish.
            int idMax = units.Count(id => !string.IsNullOrWhiteSpace(id));
            LoadingCounterText = $"0 / {idMax}";

            foreach (var id in units.Where(id => !string.IsNullOrWhiteSpace(id)))
            {
                idx++;
                // Each lookup is awaited before the next starts, so rows are added in list order
                // and idx matches the position among non-blank lines.
                var info = await _qry.GetUnitInfo(id.Trim());
                var listItem = new ListSearchUnitInfo(idx, info);
                LoadingCounterText = $"{idx} / {idMax}";
                SearchResultUnits.Add(listItem);
            }
        }
        catch (Exception ex)
        {
            // A failed lookup ends the loop; rows already added stay in the grid.
            LogManager.For("App").Error("ListSearch", "Query error", ex);
        }
        finally
        {
            if (_cts == cts)
                IsBusy = false;

        }

    }

    /// <summary>
    /// Loads lines into the list without starting a search; a null or empty array keeps the current
    /// text.
    /// </summary>
    public void SetSearchText(string[] lines)
    {
        if (lines == null || lines.Length == 0)
            return;

        SearchText = string.Join(Environment.NewLine, lines);
    }
}
