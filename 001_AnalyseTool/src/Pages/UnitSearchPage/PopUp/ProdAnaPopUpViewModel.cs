/*
 * Loads the product-analysis records of a unit and publishes the record at a given index for a
 * popup to bind to. It also turns that record's two status texts into UnitResult values. Init
 * starts the load without being awaited. InitAsync builds a fresh CancellationTokenSource and
 * Query, fetches the list, then sets SelectedPaInfo, DetectionResult and CauserResult, each
 * raising a property-change notice through ViewModelBase. IsBusy is true while the load runs, and
 * LoadCancelCommand cancels the token the Query was built with. On any error the message is shown
 * in an error dialog and the popup is closed.
 */
using AnalyseTool.Controls;
using AnalyseTool.Controls.GridHeaderFilters.Filtering;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Logging;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class ProdAnaPopUpViewModel : AnalyseTool.DataObjects.ViewModelBase
    {
        private bool _isBusy;
        /// <summary>
        /// Its token is handed to the Query in InitAsync. LoadCancelCommand cancels it and drops
        /// the reference, so a second cancel does nothing.
        /// </summary>
        private CancellationTokenSource _cts;
        private Query _query;
        private ProductAnalyzeAllInfo _selectedPaInfo;
        private bool _extendList;
        private UnitResult _detectionResult;
        private UnitResult _causerResult;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        public ObservableCollection<ProductAnalyzeAllInfo> PaInfos { get; }
        public ProductAnalyzeAllInfo SelectedPaInfo
        {
            get => _selectedPaInfo;
            set
            {
                _selectedPaInfo = value;
                OnPropertyChanged(nameof(SelectedPaInfo));
            }
        }
        public bool ExtendList
        {
            get => _extendList;
            set
            {
                _extendList = value;
                OnPropertyChanged(nameof(ExtendList));
            }
        }
        public UnitResult DetectionResult
        {
            get => _detectionResult;
            set
            {
                _detectionResult = value;
                OnPropertyChanged(nameof(DetectionResult));
            }
        }
        public UnitResult CauserResult
        {
            get => _causerResult;
            set
            {
                _causerResult = value;
                OnPropertyChanged(nameof(CauserResult));
            }
        }

        public ICommand LoadCancelCommand { get; }

        public ProdAnaPopUpViewModel()
        {
            LoadCancelCommand = new RelayCommand((_) =>
            {
                _cts?.Cancel();
                _cts = null;
            });
        }

        /// <summary>
        /// Being async void, this cannot be awaited by the caller, so it catches whatever escapes
        /// InitAsync itself.
        /// </summary>
        public async void Init(string unitId, int index)
        {
            try
            {
                await InitAsync(unitId, index);
            }
            catch (Exception)
            {
            }
        }

        private async Task InitAsync(string unitId, int index)
        {
            try
            {
                IsBusy = true;
                _cts = new CancellationTokenSource();
                _query = new(_cts.Token);

                ArrayResult<ProductAnalyzeAllInfo> paInfos = await _query.GetProductAnalyseAllInfo(unitId);
                var infoList = paInfos.Values;
                // index must lie inside the returned list. An out-of-range index or missing Values
                // throws, and the catch below turns that into an error dialog and closes the
                // popup.
                SelectedPaInfo = infoList[index];
                // Both status texts use the same mapping. For example, a Status of "Selejt" gives
                // UnitResult.Scrap, and any unlisted text, null included, falls to the discard and
                // gives None.
                DetectionResult = infoList[index].Status switch
                {
                    "Analízis" => UnitResult.Fail,
                    "Selejt" => UnitResult.Scrap,
                    "Vissza a gyártásba" => UnitResult.Pass,
                    _ => UnitResult.None,
                };
                CauserResult = infoList[index].Status2 switch
                {
                    "Analízis" => UnitResult.Fail,
                    "Selejt" => UnitResult.Scrap,
                    "Vissza a gyártásba" => UnitResult.Pass,
                    _ => UnitResult.None,
                };
            }
            catch (Exception e)
            {
                // The dialog is modal, so the popup is closed only after the user presses OK.
                new MsgBox(new()
                {
                    Buttons = MsgBoxButtons.Ok,
                    Type = MsgBoxType.Error,
                    Message = e.Message,
                    Caption = "Hiba"
                }).ShowDialog();
                PopUpHelper.ClosePopUp();
            }
            finally
            {
                // Runs after the dialog and the popup close too, so the busy flag never stays set
                // after a failure.
                IsBusy = false;
            }
        }
    }
}
