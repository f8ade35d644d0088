/*
 * Loads and shows the details of one EVA test run in a pop-up: the run header fields, the measured
 * test steps, the info texts, the global text and, on demand, the test plan the run used. The
 * constructor registers column filters, builds the commands and starts InitRunData at once.
 * InitTestPlanData runs only when SelectedTabIndex becomes 1 while TestPlanDataInited is still
 * false. Both loaders set IsBusy, query through a Query bound to the shared cancellation token,
 * wrap each record in a small row view model and log exceptions instead of throwing them. The Stop
 * command cancels that token, and the export commands open a modal window over the DataGrid passed
 * as the command parameter.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Logging;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using CodingSeb.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    /// <summary>
    /// Each property setter stores its value and raises PropertyChanged so that WPF bindings
    /// refresh. The loaders assign through these setters rather than the fields, so the view sees
    /// every change.
    /// </summary>
    public class EvaRunPopUpViewModel : DataObjects.ViewModelBase
    {
        public string IdType
        {
            get => _idType;
            set
            {
                _idType = value;
                OnPropertyChanged(nameof(IdType));
            }
        }
        public string RunDate
        {
            get => _runDate;
            set
            {
                _runDate = value;
                OnPropertyChanged(nameof(RunDate));
            }
        }
        public UnitResult Result
        {
            get => _result;
            set
            {
                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }
        public string Material
        {
            get => _material;
            set
            {
                _material = value;
                OnPropertyChanged(nameof(Material));
            }
        }
        public string TestPlan
        {
            get => _testPlan;
            set
            {
                _testPlan = value;
                OnPropertyChanged(nameof(TestPlan));
            }
        }
        public string TestPlanVersion
        {
            get => _testPlanVersion;
            set
            {
                _testPlanVersion = value;
                OnPropertyChanged(nameof(TestPlanVersion));
            }
        }
        public string Station
        {
            get => _station;
            set
            {
                _station = value;
                OnPropertyChanged(nameof(Station));
            }
        }
        /// <summary>
        /// Read-only view of GlobalTextRaw that depends on FormatGlobalText. It has no field of its
        /// own, so the setters of GlobalTextRaw and FormatGlobalText raise its change notice. With
        /// formatting on, "A &lt;br&gt; B&lt;BR/&gt;" becomes "A", a line break, then "B". A
        /// "&lt;br&gt;" without the surrounding spaces is left as it is, and a null raw text stays
        /// null.
        /// </summary>
        public string GlobalText
        {
            get
            {
                if (FormatGlobalText is false)
                {
                    return GlobalTextRaw;
                }

                return GlobalTextRaw?
                    .Replace(" <br> ", Environment.NewLine)
                    .Replace("<BR/>", "");
            }
        }
        public string GlobalTextRaw
        {
            get => _globalText;
            set
            {
                _globalText = value;

                OnPropertyChanged(nameof(GlobalTextRaw));
                OnPropertyChanged(nameof(GlobalText));
            }
        }
        public string Order
        {
            get => _order;
            set
            {
                _order = value;
                OnPropertyChanged(nameof(Order));
            }
        }
        public bool OrderIsTerminated
        {
            get => _orderIsTerminated;
            set
            {
                _orderIsTerminated = value;
                OnPropertyChanged(nameof(OrderIsTerminated));
            }
        }
        public bool OrderIsLocked
        {
            get => _orderIsLocked;
            set
            {
                _orderIsLocked = value;
                OnPropertyChanged(nameof(OrderIsLocked));
            }
        }
        public string Tsw
        {
            get => _tsw;
            set
            {
                _tsw = value;
                OnPropertyChanged(nameof(Tsw));
            }
        }
        public string TswVersion
        {
            get => _tswVersion;
            set
            {
                _tswVersion = value;
                OnPropertyChanged(nameof(TswVersion));
            }
        }
        public string TswType
        {
            get => _tswType;
            set
            {
                _tswType = value;
                OnPropertyChanged(nameof(TswType));
            }
        }

        public List<EvaTestInfoViewModel> TestRunData
        {
            get => _testRunData;
            set
            {
                _testRunData = value;
                OnPropertyChanged(nameof(TestRunData));
            }
        }
        /// <summary>
        /// Filter sets are get-only and created once. The keys registered in the constructor
        /// therefore stay with them for the whole pop-up, while the row lists under them get
        /// replaced.
        /// </summary>
        public DataGridFilterSet<EvaTestInfoViewModel> TestRunDataGridFilterSet { get; } = new DataGridFilterSet<EvaTestInfoViewModel>();
        public List<EvaTestInfoTextViewModel> TestInfoText
        {
            get => _testInfoText;
            set
            {
                _testInfoText = value;
                OnPropertyChanged(nameof(TestInfoText));
            }
        }
        public DataGridFilterSet<EvaTestInfoTextViewModel> TestInfoTextDataGridFilterSet { get; } = new DataGridFilterSet<EvaTestInfoTextViewModel>();
        public string Release
        {
            get => _release;
            set
            {
                _release = value;
                OnPropertyChanged(nameof(Release));
            }
        }
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public string Group
        {
            get => _group;
            set
            {
                _group = value;
                OnPropertyChanged(nameof(Group));
            }
        }
        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }
        public string Access
        {
            get => _access;
            set
            {
                _access = value;
                OnPropertyChanged(nameof(Access));
            }
        }
        public List<EvaTestPlanStepViewModel> TestPlanSteps
        {
            get => _testPlanSteps;
            set
            {
                _testPlanSteps = value;
                OnPropertyChanged(nameof(TestPlanSteps));
            }
        }
        public DataGridFilterSet<EvaTestPlanStepViewModel> TestPlanStepDataGridFilterSet { get; } = new DataGridFilterSet<EvaTestPlanStepViewModel>();
        public List<EvaTestPlanParameterViewModel> TestPlanParameters
        {
            get => _testPlanParameters;
            set
            {
                _testPlanParameters = value;
                OnPropertyChanged(nameof(TestPlanParameters));
            }
        }
        public List<EvaTestPlanAttributeViewModel> TestPlanAttributes
        {
            get => _testPlanAttributes;
            set
            {
                _testPlanAttributes = value;
                OnPropertyChanged(nameof(TestPlanAttributes));
            }
        }
        public DataGridFilterSet<EvaTestPlanAttributeViewModel> TestPlanAttributeDataGridFilterSet { get; } = new DataGridFilterSet<EvaTestPlanAttributeViewModel>();
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public bool FormatGlobalText
        {
            get => _formatGlobalText;
            set
            {
                _formatGlobalText = value;

                OnPropertyChanged(nameof(GlobalText));
                OnPropertyChanged(nameof(FormatGlobalText));
            }
        }
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Set to true when a test plan load ends, whether it succeeded, failed or was cancelled.
        /// The tab handler in the constructor checks it, so later tab switches do not start another
        /// load once one has finished.
        /// </summary>
        public bool TestPlanDataInited { get; set; }

        public ICommand OrderInfoButtonCommand { get; }
        public ICommand StopSearchButtonCommand { get; }
        public ICommand ExportTestStepsButtonCommand { get; }
        public ICommand ExportTestInfoTextButtonCommand { get; }
        public ICommand ExportTestPlanButtonCommand { get; }
        public ICommand ExportTestPlanAttributesButtonCommand { get; }

        private string _idType;
        private string _runDate;
        private UnitResult _result;
        private string _material;
        private string _testPlan;
        private string _testPlanVersion;
        private string _station;
        private string _globalText;
        private string _order;
        private bool _orderIsTerminated;
        private bool _orderIsLocked;
        private string _tsw;
        private string _tswVersion;
        private string _tswType;

        private string _release;
        private string _description;
        private string _name;
        private string _group;
        private string _version;
        private string _access;
        private List<EvaTestInfoViewModel> _testRunData;
        private List<EvaTestInfoTextViewModel> _testInfoText;
        private List<EvaTestPlanStepViewModel> _testPlanSteps;
        private List<EvaTestPlanParameterViewModel> _testPlanParameters;
        private List<EvaTestPlanAttributeViewModel> _testPlanAttributes;
        private bool _isBusy;
        /// <summary>
        /// Window settings shared by every export: 900 by 600 at first, and no smaller than 600 by
        /// 600. Each export command writes its own Content into this one object before opening the
        /// window, so the object holds the most recent export's content.
        /// </summary>
        private InternalPopUpArgs _externalArgs = new InternalPopUpArgs
        {
            VerticalContentAlignment = VerticalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            ExternalModeEnabled = true,
            IsExternal = true,
            ExternalWindowButtons = PopUpExternalWindowButtons.All,
            ExternalWindowHeight = 600,
            ExternalWindowWidth = 900,
            MinHeight = 600,
            MinWidth = 600
        };
        /// <summary>
        /// Starts true, so GlobalText shows the formatted text until the user turns formatting off.
        /// </summary>
        private bool _formatGlobalText = true;
        private int _selectedTabIndex;
        /// <summary>
        /// Replaced on each load, and set to null by the Stop command.
        /// </summary>
        private Query _query;
        /// <summary>
        /// Cancelled by the Stop command and by each new InitRunData call.
        /// </summary>
        private System.Threading.CancellationTokenSource _cts;

        public EvaRunPopUpViewModel(EvaInfo eva)
        {
            // Each key is paired with the row property its text filter reads. The same key can map
            // to different properties in different grids: TEST_STEP reads TestId for run rows but
            // Name for plan steps, and MIN_VALUE reads MinValue here but LowerLimit for plan
            // steps.
            TestRunDataGridFilterSet.RegisterText("TEST_STEP", x => x.TestId);
            TestRunDataGridFilterSet.RegisterText("DESCRIPTION", x => x.Description);
            TestRunDataGridFilterSet.RegisterText("VALUE", x => x.Value);
            TestRunDataGridFilterSet.RegisterText("MIN_VALUE", x => x.MinValue);
            TestRunDataGridFilterSet.RegisterText("MAX_VALUE", x => x.MaxValue);
            TestRunDataGridFilterSet.RegisterText("UNIT", x => x.ValueType);
            TestRunDataGridFilterSet.RegisterText("ATTRIBUTE", x => x.Attribute);

            TestInfoTextDataGridFilterSet.RegisterText("TEST_STEP", x => x.TestId);
            TestInfoTextDataGridFilterSet.RegisterText("DESCRIPTION", x => x.Description);
            TestInfoTextDataGridFilterSet.RegisterText("COMMENT", x => x.Comment);

            TestPlanStepDataGridFilterSet.RegisterText("TEST_STEP", x => x.Name);
            TestPlanStepDataGridFilterSet.RegisterText("DESCRIPTION", x => x.Description);
            TestPlanStepDataGridFilterSet.RegisterText("DATA_TYPE", x => x.DataType);
            TestPlanStepDataGridFilterSet.RegisterText("MIN_VALUE", x => x.LowerLimit);
            TestPlanStepDataGridFilterSet.RegisterText("MAX_VALUE", x => x.UpperLimit);
            TestPlanStepDataGridFilterSet.RegisterText("UNIT", x => x.Unit);

            TestPlanAttributeDataGridFilterSet.RegisterText("DESCRIPTION", x => x.Description);
            TestPlanAttributeDataGridFilterSet.RegisterText("FLOW_RESULT", x => x.FlowResult);
            TestPlanAttributeDataGridFilterSet.RegisterText("NAME", x => x.Name);
            TestPlanAttributeDataGridFilterSet.RegisterText("GROUP_DESCRIPTION", x => x.GroupDescription);

            // Opens the order's info page, passing the order as SrcTag with PageIndex 1, and then
            // closes the pop-up. When no order is loaded it does nothing.
            OrderInfoButtonCommand = new RelayCommand(_ =>
            {
                if (string.IsNullOrEmpty(Order))
                {
                    return;
                }

                PagesHost.GoToPage(this, typeof(OrderSearchPage.OrderInfoPage), new OrderSearchPage.OrderPageArgContext() { PageIndex = 1, SrcTag = Order });
                PopUpHelper.ClosePopUp();
            });

            // Clears IsBusy right away instead of waiting for the loaders' finally blocks, so the
            // busy state ends as soon as Stop is pressed.
            StopSearchButtonCommand = new RelayCommand(_ =>
            {
                _cts?.Cancel();
                _query = null;
                IsBusy = false;
            });

            // Test plan data is loaded lazily. Only a change of SelectedTabIndex to 1 while
            // TestPlanDataInited is false starts InitTestPlanData, which uses the EvaInfo captured
            // from the constructor argument.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SelectedTabIndex) && SelectedTabIndex is 1 && TestPlanDataInited is false)
                {
                    InitTestPlanData(eva);
                }
            };

            // Each export command takes the DataGrid as its command parameter and does nothing for
            // any other value. The column options at indexes 0 and 1 get localized headers, and
            // Loc.Tr returns the given default text when the key has no translation.
            ExportTestStepsButtonCommand = new RelayCommand(dg =>
            {
                if (dg is not DataGrid ctrl)
                {
                    return;
                }
                var exportColumns = new ExportColumnOption[]
                {
                    new(0, Loc.Tr("Pages.UnitSearch.PopUps.EvaRunsPopUp.TestRunGrid.Sequence", "Sorrend"), null, true),
                    new(1, Loc.Tr("Pages.UnitSearch.PopUps.EvaRunsPopUp.TestRunGrid.SubSequence", "Alsorrend"), null, true),
                };
                // ShowDialog blocks until the export window closes, so the shared _externalArgs is
                // not reassigned while that window is open.
                _externalArgs.Content = new DataGridExportPopUp("EVA_TEST_STEPS", ctrl, exportColumns);
                new ExternalWindow(_externalArgs).ShowDialog();
            });

            ExportTestInfoTextButtonCommand = new RelayCommand(dg =>
            {
                if (dg is not DataGrid ctrl)
                {
                    return;
                }
                // The info text export passes no extra column options.
                _externalArgs.Content = new DataGridExportPopUp("EVA_TEST_INFO_TEXT", ctrl, null);
                new ExternalWindow(_externalArgs).ShowDialog();
            });

            ExportTestPlanButtonCommand = new RelayCommand(dg =>
            {
                if (dg is not DataGrid ctrl)
                {
                    return;
                }
                var exportColumns = new ExportColumnOption[]
                {
                    new(0, Loc.Tr("Pages.UnitSearch.PopUps.EvaRunsPopUp.TestPlanGrid.Sequence", "Sorrend"), null, true),
                    new(1, Loc.Tr("Pages.UnitSearch.PopUps.EvaRunsPopUp.TestPlanGrid.SubSequence", "Alsorrend"), null, true),
                };
                _externalArgs.Content = new DataGridExportPopUp("EVA_TEST_PLAN_STEPS", ctrl, exportColumns);
                new ExternalWindow(_externalArgs).ShowDialog();
            });

            ExportTestPlanAttributesButtonCommand = new RelayCommand(dg =>
            {
                if (dg is not DataGrid ctrl)
                {
                    return;
                }
                // The attributes export adds only the index 0 option and reuses the test plan
                // grid's localization key.
                var exportColumns = new ExportColumnOption[]
                {
                    new(0, Loc.Tr("Pages.UnitSearch.PopUps.EvaRunsPopUp.TestPlanGrid.Sequence", "Sorrend"), null, true)
                };
                _externalArgs.Content = new DataGridExportPopUp("EVA_TEST_PLAN_ATTRIBUTES", ctrl, exportColumns);
                new ExternalWindow(_externalArgs).ShowDialog();
            });

            // Started last, after the filters and commands exist. Because the method is async
            // void, the constructor returns before the data arrives, and IsBusy tells the view
            // that loading is under way.
            InitRunData(eva);
        }

        /// <summary>
        /// Runs the three run queries one after another and assigns properties only after all of
        /// them have returned. A failure in any query therefore leaves every data property at its
        /// previous value, and only a log entry records it.
        /// </summary>
        public async void InitRunData(EvaInfo evaInfo)
        {
            IsBusy = true;

            // Any running load is cancelled and a new token source is made. Run and test plan
            // loads share _cts, so the Stop button cancels both.
            _cts?.Cancel();
            _cts = new();
            // The Query is handed the fresh token, which both the Stop command and a later
            // InitRunData call cancel.
            _query = new Query(_cts.Token);

            try
            {
                var testRunInfo = await _query.GetEvaTestRunInfo(evaInfo.UnitId, evaInfo.RunKey, evaInfo.RunSeq);
                var globalText = await _query.GetEvaGlobalTextInfo(evaInfo.UnitId, evaInfo.RunKey, evaInfo.RunSeq);
                var testInfoText = await _query.GetEvaTestInfoText(evaInfo.UnitId, evaInfo.RunKey, evaInfo.RunSeq);

                IdType = evaInfo.UnitIdType;
                // Formatted as year-month-day with 24-hour time; a missing run date stays null.
                RunDate = evaInfo.RunDate?.ToString("yyyy-MM-dd HH:mm:ss");
                Result = evaInfo.Result;
                Material = evaInfo.Material;
                TestPlan = evaInfo.TestPlan;
                TestPlanVersion = evaInfo.TestPlanVersion;
                Station = evaInfo.Station;
                // Assigned through GlobalTextRaw so that both the raw and the formatted text
                // notify the view.
                GlobalTextRaw = globalText.Value;
                Order = evaInfo.Order;
                Tsw = evaInfo.TestSoftware;
                TswVersion = evaInfo.TestSoftwareVersion;
                TswType = evaInfo.TestSoftwareType;
                // New lists replace the old ones, and their setters raise PropertyChanged so that
                // the grids rebind.
                TestRunData = testRunInfo.Values.Select(ti => new EvaTestInfoViewModel(ti)).ToList();
                TestInfoText = testInfoText.Values.Select(x => new EvaTestInfoTextViewModel(x)).ToList();
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the App logger and not rethrown. In an async void
                // method they would otherwise escape to the synchronization context.
                LogManager.For("App").Error("EvaRun", ex.Message, ex);
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the busy indicator is
                // cleared whenever a load ends.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the header, parameters, steps and attributes of the run's test plan by RunKey and
        /// RunSeq alone; the UnitId that the run queries use is not needed here. As with the run
        /// data, the properties are set only after all four queries return.
        /// </summary>
        public async void InitTestPlanData(EvaInfo evaInfo)
        {
            IsBusy = true;

            // A run load still running keeps going on the same token; a stopped token is replaced.
            if (_cts is null || _cts.IsCancellationRequested) _cts = new();
            _query = new Query(_cts.Token);

            try
            {
                var testPlanHeader = await _query.GetTestPlanHeader(evaInfo.RunKey, evaInfo.RunSeq);
                var tpp = await _query.GetTestPlanParameters(evaInfo.RunKey, evaInfo.RunSeq);
                var tps = await _query.GetTestPlanTestSteps(evaInfo.RunKey, evaInfo.RunSeq);
                var tpa = await _query.GetTestPlanAttributes(evaInfo.RunKey, evaInfo.RunSeq);

                Release = testPlanHeader.Release;
                Description = testPlanHeader.Description;
                Name = testPlanHeader.Name;
                Group = testPlanHeader.Group;
                Version = testPlanHeader.Version;
                Access = testPlanHeader.AccessGroup;
                TestPlanSteps = tps.Values.Select(x => new EvaTestPlanStepViewModel(x)).ToList();
                TestPlanParameters = tpp.Values.Select(x => new EvaTestPlanParameterViewModel(x)).ToList();
                TestPlanAttributes = tpa.Values.Select(x => new EvaTestPlanAttributeViewModel(x)).ToList();
            }
            catch (Exception ex)
            {
                LogManager.For("App").Error("EvaRun", ex.Message, ex);
            }
            finally
            {
                IsBusy = false;
                // Set even after a failure, so switching back to the tab does not retry the load.
                TestPlanDataInited = true;
            }
        }
    }

    /// <summary>
    /// One row of the measured test steps grid. Numbers are turned into display strings once, here,
    /// so the grid and its text filters work on strings.
    /// </summary>
    public class EvaTestInfoViewModel
    {
        /// <summary>
        /// Leaves TestInfo null. RowHeaderBrush reads TestInfo.Result, so a row made this way needs
        /// TestInfo set before the brush is read.
        /// </summary>
        public EvaTestInfoViewModel()
        {
        }
        public EvaTestInfoViewModel(EvaTestRunInfo testInfo)
        {
            TestId = testInfo.Id;
            TestCount = testInfo.Sequence;
            SubCount = testInfo.SubSequence;
            Attribute = testInfo.Attribute;
            Description = testInfo.Description;
            // For an enum, format "G" gives the member's name, for example Fail.
            Result = testInfo.Result.ToString("G");
            // The custom format keeps up to 13 decimals and drops trailing zeros: 2.50 gives "2.5"
            // and 3.0 gives "3". A null value gives a null string, which the grid shows as an
            // empty cell.
            Value = testInfo.Value?.ToString("0.#############");
            ValueType = testInfo.ValueType;
            MinValue = testInfo.MinValue?.ToString("0.#############");
            MaxValue = testInfo.MaxValue?.ToString("0.#############");

            TestInfo = testInfo;
        }

        public string TestCount { get; set; }
        public string SubCount { get; set; }
        public string TestId { get; set; }
        public string Description { get; set; }
        public string Result { get; set; }
        public string Value { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string ValueType { get; set; }
        public string Attribute { get; set; }
        public EvaTestRunInfo TestInfo { get; set; }

        /// <summary>
        /// Marks failed steps with a red row header and leaves all others transparent. A new brush
        /// is created on each read.
        /// </summary>
        public Brush RowHeaderBrush => TestInfo.Result is not UnitResult.Fail ? new SolidColorBrush(Colors.Transparent) :
            new SolidColorBrush(Colors.Red);
    }

    /// <summary>
    /// One row of the info text grid. TextInfo becomes Comment, the property the COMMENT filter
    /// reads.
    /// </summary>
    public class EvaTestInfoTextViewModel
    {
        public EvaTestInfoTextViewModel(EvaTestInfoText testInfoText)
        {
            TestId = testInfoText.Id;
            Description = testInfoText.Description;
            Comment = testInfoText.TextInfo;
        }

        public string TestId { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// One row of the test plan steps grid. Order and SubOrder come from the step's Sequence and
    /// SubSequence.
    /// </summary>
    public class EvaTestPlanStepViewModel
    {
        /// <summary>
        /// A limit the test plan leaves empty is read as NaN and shown as an empty cell.
        /// </summary>
        public EvaTestPlanStepViewModel(TestPlanTestStep testStep)
        {
            Order = testStep.Sequence;
            SubOrder = testStep.SubSequence;
            Id = testStep.Id;
            Name = testStep.StepName;
            Description = testStep.Description;
            DataType = testStep.DataType;
            Format = testStep.Format;
            Unit = testStep.Unit;
            // Uses the same 13-decimal format as the run rows, so plan limits and measured limits
            // are written alike.
            LowerLimit = float.IsNaN(testStep.MinValue) ? null : testStep.MinValue.ToString("0.#############");
            UpperLimit = float.IsNaN(testStep.MaxValue) ? null : testStep.MaxValue.ToString("0.#############");
        }

        public string Order { get; set; }
        public string SubOrder { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DataType { get; set; }
        public string Format { get; set; }
        public string Unit { get; set; }
        public string LowerLimit { get; set; }
        public string UpperLimit { get; set; }
    }

    /// <summary>
    /// One row of the test plan parameters list. Unlike the run data, info text, step and attribute
    /// grids, it has no filter set registered. Nr becomes Order and Parameter becomes Description.
    /// </summary>
    public class EvaTestPlanParameterViewModel
    {
        public EvaTestPlanParameterViewModel(TestPlanParameter testParameter)
        {
            Order = testParameter.Nr;
            Description = testParameter.Parameter;
            Value = testParameter.Value;
            Format = testParameter.Format;
        }

        public string Order { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
        public string Format { get; set; }
    }
}
