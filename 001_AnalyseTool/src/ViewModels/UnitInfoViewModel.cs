/*
 * Builds the display model of one production unit from a UnitInfo query result. The constructor
 * copies identity and carrier fields and maps the unit's location and its WIP and EVA results to
 * text labels and status brushes. It also turns every EVA run and product-analysis record into a
 * child row. Failing tests across runs are grouped into a ranked statistics list. The computed
 * properties only read the state the constructor fills, so all derived values are fixed once
 * construction ends.
 */
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Pages.UnitSearchPage.PopUp;
using AnalyseTool.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AnalyseTool.ViewModels
{
  public class UnitInfoViewModel
  {
    public string UnitId { get; set; }
    public string NextId { get; set; }
    public string PrevId { get; set; }
    public string IdType { get; set; }
    public string Material { get; set; }
    public string Description { get; set; }
    public string CarrierId { get; set; }
    public string CarrierPosition { get; set; }
    public string CarrierDeleted { get; set; }
    public bool CarrierContainsScrap { get; set; }
    public string Order { get; set; }
    public bool OrderLock { get; set; }
    public bool OrderTerminated { get; set; }
    /// <summary>
    /// Gives the fixed label only when the order is terminated, and an empty string otherwise.
    /// </summary>
    public string OrderTermString
    {
      get
      {
        if (OrderTerminated)
          return "Igen";
        else
          return "";
      }
    }
    /// <summary>
    /// A terminated and locked order shows red, and a terminated but unlocked order shows
    /// red-orange. An order that is not terminated stays transparent.
    /// </summary>
    public System.Windows.Media.Brush OrderBrush
    {
      get
      {
        if (OrderTerminated)
          return (OrderLock) ? StatusColorHelper.RedStatus : StatusColorHelper.RedOrangeStatus;
        else
          return System.Windows.Media.Brushes.Transparent;
      }
    }
    public string WipMama { get; set; }
    /// <summary>
    /// Starts transparent so that locations the constructor's switch gives no colour keep this
    /// value.
    /// </summary>
    public System.Windows.Media.Brush WipMamaBrush { get; set; } = System.Windows.Media.Brushes.Transparent;

    public WipLockInfoViewModel? LockInfo { get; set; }
    /// <summary>
    /// LockInfo is created only when WIP info and a lock Id exist. Even then, the unit counts as
    /// locked only if the lock's Comment is non-null.
    /// </summary>
    public bool IsLocked => LockInfo != null && LockInfo.Comment != null;
    public System.Windows.Media.Brush LockBrush => IsLocked ? StatusColorHelper.RedOrangeStatus : System.Windows.Media.Brushes.Transparent;
    public string WipStation { get; set; }
    /// <summary>
    /// Replaces the constructor's " &gt;&gt; " separator with a line break, so the earlier station
    /// status shows on its own line. Gives null when WipStation is null.
    /// </summary>
    public string WipStationFormated => WipStation?.Replace(" >> ", Environment.NewLine);
    public string WipDate { get; set; }
    public System.Windows.Media.Brush WipBoxBrush { get; set; } = System.Windows.Media.Brushes.Transparent;
    public string WipPrefixText { get; set; }
    public string EvaStation { get; set; }
    public string EvaDate { get; set; }
    public System.Windows.Media.Brush EvaBoxBrush { get; set; } = System.Windows.Media.Brushes.Transparent;
    public string EvaPrefixText { get; set; }

    public List<EvaInfoViewModel> EvaInfo { get; set; } = new System.Collections.Generic.List<EvaInfoViewModel>();
    public List<ProdAnaInfoViewModel> ProdAnaInfo { get; set; } = new System.Collections.Generic.List<ProdAnaInfoViewModel>();
    /// <summary>
    /// Returns zero when the list is null, so a binding never gets a null count.
    /// </summary>
    public int PaRecordsCount
    {
      get
      {
        return ProdAnaInfo?.Count ?? 0;
      }
    }
    public ProdAnaInfoViewModel? ProdAnaInfoLast
    {
      get
      {
        return ProdAnaInfo?.LastOrDefault();
      }
    }
    public UnitInfo UnitInfo { get; set; }
    public List<EvaTestInfoViewModel>? LastFailRun { get; set; }
    /// <summary>
    /// The first/last fail properties read the first and last entries of LastFailRun. Each is null
    /// when LastFailRun is null or empty.
    /// </summary>
    public string? FirstFailId
    {
      get
      {
        return LastFailRun?.FirstOrDefault()?.Description;
      }
    }
    public string? FirstFailValue
    {
      get
      {
        return LastFailRun?.FirstOrDefault()?.Value;
      }
    }
    public string? LastFailId
    {
      get
      {
        return LastFailRun?.LastOrDefault()?.Description;
      }
    }
    public string? LastFailValue
    {
      get
      {
        return LastFailRun?.LastOrDefault()?.Value;
      }
    }
    /// <summary>
    /// Stays null unless at least one run has failing tests.
    /// </summary>
    public List<EvaInfoStatViewModel>? AllFailRuns { get; set; }
    /// <summary>
    /// The constructor leaves Carriers null and ObjectIndex at 0.
    /// </summary>
    public List<CarrierInfoViewModel> Carriers { get; set; }
    public string WorkingCarrierId { get; set; }
    public int ObjectIndex { get; set; }

    public UnitInfoViewModel(UnitInfo unitInfo)
    {
      UnitId = unitInfo.UnitId;
      PrevId = unitInfo.BeforeUnitId;
      NextId = unitInfo.AfterUnitId;
      IdType = unitInfo.UnitIdType;
      Material = unitInfo.Material;
      Description = unitInfo.Description;
      // A unit without carrier info leaves the carrier fields null and CarrierDeleted empty.
      CarrierId = unitInfo.CarrierUnitInfo?.CarrierId;
      CarrierPosition = unitInfo.CarrierUnitInfo?.Position;
      CarrierDeleted = unitInfo.CarrierUnitInfo?.Deleted != null ? "Törölt" : "";
      // Keeps the carrier ID only while the link is not deleted. A deleted link gives an empty
      // string, and a missing carrier record gives null.
      WorkingCarrierId = unitInfo.CarrierUnitInfo?.Deleted == null ? unitInfo.CarrierUnitInfo?.CarrierId : "";
      Order = unitInfo.Order;

      // Wip, Scrap and None fall to the default arm and keep the transparent initial brush.
      WipMamaBrush = unitInfo.Location switch
      {
        UnitLocation.Mama => StatusColorHelper.BlueStatus,
        UnitLocation.WipHistory => StatusColorHelper.RedOrangeStatus,
        UnitLocation.WipHistoryMama => StatusColorHelper.YellowStatus,
        UnitLocation.WipMama => StatusColorHelper.OrangeStatus,
        _ => WipMamaBrush
      };

      WipMama = unitInfo.Location switch
      {
        UnitLocation.None => "",
        UnitLocation.Wip => "WIP",
        UnitLocation.WipHistory => "WIP History",
        UnitLocation.Mama => "MAMA",
        UnitLocation.WipMama => "WIP + MAMA",
        UnitLocation.Scrap => "SCRAP",
        UnitLocation.WipHistoryMama => "WIP History + MAMA",
        _ => "",
      };

      // WIP fields are filled only when the current WIP record has a UnitId. Otherwise the WIP
      // labels stay null, the WIP box stays transparent, and OrderTerminated and OrderLock stay
      // false.
      if (unitInfo.ActualWipInfo is { UnitId: not null })
      {
        // Example: equipment E1, station S1 and a LatestStatus with station S0 and result R give
        // "E1 - S1  >> (Korábban : S0 R)". Without LatestStatus the text is "E1 - S1 " with a
        // trailing space.
        WipStation = (unitInfo.ActualWipInfo?.Equipment ?? string.Empty)
                      + " - " + (unitInfo.ActualWipInfo?.StationDescription ?? string.Empty)
                      + " " + (unitInfo.ActualWipInfo?.LatestStatus is { } x ? (" >> " + string.Format("(Korábban : {0} {1})", x.StationDescription, x.Result)) : string.Empty);
        // A null Updated value formats to an empty string.
        WipDate = System.String.Format("{0:yyyy-MM-dd HH:mm:ss}", unitInfo.ActualWipInfo?.Updated);

        WipPrefixText = unitInfo.ActualWipInfo?.Result switch
        {
          UnitResult.None => string.Empty,
          UnitResult.Pass => "PASS",
          UnitResult.Fail => "FAIL",
          UnitResult.Scrap => "SCRAP",
          UnitResult.CheckIn => "CHECKIN",
          _ => string.Empty,
        };
        WipBoxBrush = unitInfo.ActualWipInfo?.Result switch
        {
          UnitResult.None => System.Windows.Media.Brushes.Transparent,
          UnitResult.Pass => StatusColorHelper.GreenStatus,
          UnitResult.Fail => StatusColorHelper.RedStatus,
          UnitResult.Scrap => StatusColorHelper.OrangeStatus,
          UnitResult.CheckIn => StatusColorHelper.BlueStatus,
          _ => System.Windows.Media.Brushes.Transparent
        };
        // Any non-null OrderTerminated value marks the order terminated.
        OrderTerminated = unitInfo?.ActualWipInfo?.OrderTerminated != null;
        // A blank lock ID or "0" means no lock. For example, "0" and " " give false, while "12"
        // gives true.
        OrderLock = !String.IsNullOrWhiteSpace(unitInfo?.ActualWipInfo?.OrderLockId) && unitInfo?.ActualWipInfo?.OrderLockId != "0";

        // Lock details are copied only when the short lock record has an Id.
        if (unitInfo?.LockInfoShort is { Id: not null })
        {
          LockInfo = new WipLockInfoViewModel()
          {
            Comment = unitInfo?.LockInfoShort?.Comment,
            Operator = unitInfo?.LockInfoShort?.Operator,
            Created = unitInfo?.LockInfoShort?.Created,
            StepId = unitInfo?.LockInfoShort?.StepId
          };
        }

      }
      // The first EvaInfo entry, in the order the query returned them, supplies the summary
      // station, date, label and brush.
      if (unitInfo.EvaInfo is { Count: > 0 })
      {
        EvaStation = (unitInfo.EvaInfo?[0].TestPlan ?? string.Empty) + " - " + (unitInfo.EvaInfo?[0].Station ?? string.Empty);
        EvaDate = System.String.Format("{0:yyyy-MM-dd HH:mm:ss}", unitInfo.EvaInfo?[0].RunDate);

        EvaPrefixText = unitInfo.EvaInfo?[0].Result switch
        {
          UnitResult.None => string.Empty,
          UnitResult.Pass => "PASS",
          UnitResult.Fail => "FAIL",
          UnitResult.Scrap => "SCRAP",
          UnitResult.CheckIn => "CHECKIN",
          _ => string.Empty,
        };
        EvaBoxBrush = unitInfo.EvaInfo?[0].Result switch
        {
          UnitResult.None => System.Windows.Media.Brushes.Transparent,
          UnitResult.Pass => StatusColorHelper.GreenStatus,
          UnitResult.Fail => StatusColorHelper.RedStatus,
          UnitResult.Scrap => StatusColorHelper.OrangeStatus,
          UnitResult.CheckIn => StatusColorHelper.BlueStatus,
          _ => System.Windows.Media.Brushes.Transparent
        };
        // Every run becomes one row. Result shows the enum name in upper case, so UnitResult.Fail
        // shows as FAIL.
        foreach (var evaInfo in unitInfo.EvaInfo)
        {
          EvaInfo.Add(new EvaInfoViewModel()
          {
            Date = evaInfo.RunDate?.ToString("yyyy-MM-dd HH:mm:ss"),
            Type = evaInfo.UnitIdType,
            Material = evaInfo.Material,
            Result = evaInfo.Result.ToString("G").ToUpper(),
            TestPlan = evaInfo.TestPlan,
            TestPlanVersion = evaInfo.TestPlanVersion,
            Station = evaInfo.Station,
            Key = evaInfo.RunKey,
            Seq = evaInfo.RunSeq,
            EvaInfo = evaInfo,
            FailRuns = evaInfo.FailRuns?.Select(r => new EvaTestInfoViewModel(r)).ToList(),
          });
        }
        // LastFailRun is the fail list of the first run whose FailRuns is non-null, and that list
        // can be empty. The fails list keeps only runs with at least one failing test.
        LastFailRun = EvaInfo?.Where(e => e.FailRuns != null).Select(e => e.FailRuns).FirstOrDefault();
        List<EvaInfoViewModel> fails = EvaInfo?.Where(e => e.FailRuns?.Count > 0).ToList();
        if (fails != null && fails.Count > 0)
        {
          // Counts failing tests per test plan, test ID and description, then sorts by count with
          // ties kept in first-seen order. Example: if test T1 of plan P fails in two runs and T2
          // fails in one, the rows are "2" P T1 and then "1" P T2.
          AllFailRuns = fails.SelectMany(fr => fr.FailRuns.Select(f => new { fr.TestPlan, f.TestId, f.Description }))
                                    .GroupBy(x => new { x.TestPlan, x.TestId, x.Description })
                                    .Select(g => new
                                    {
                                      Count = g.Count(),
                                      g.Key.TestId,
                                      g.Key.TestPlan,
                                      g.Key.Description
                                    })
                                    .OrderByDescending(x => x.Count)
                                    .Select(x => new EvaInfoStatViewModel
                                    {
                                      CountRate = x.Count.ToString(),
                                      TestId = x.TestId,
                                      Testplan = x.TestPlan,
                                      TestDescription = x.Description
                                    })
                                    .ToList();
        }
      }

      {
        // Each product-analysis record becomes one row, with a detection record and an analysis
        // record.
        if (unitInfo.ProductAnalyzeInfo is { Count: > 0 })
        {
          foreach (var item in unitInfo.ProductAnalyzeInfo)
          {
            var recordUser = item.RecordUser;
            var recordDate = item.RecordDate?.ToString("yyyy-MM-dd HH:mm:ss");
            var recordStation = item.RecordStation;
            var recordFault = item.RecordFault;
            var recordStatus = item.RecordStatus;
            var analyzeUser = item.AnalyzeUser;
            var analyzeDate = item.AnalyzeDate?.ToString("yyyy-MM-dd HH:mm:ss");
            var analyzeStatus = item.AnalyzeStatus;
            var analyzeState = item.AnalyzeState;
            var analyzeDesc = item.AnalyzeDescription;
            // The row colour starts orange when the record status is "Analízis". A recognised
            // AnalyzeStatus then overrides it, while any other value, including null, keeps the
            // record-based colour. For example, record status "Analízis" with analyze status
            // "Selejt" ends red.
            var color = item.RecordStatus == "Analízis" ? System.Windows.Media.Colors.Orange : System.Windows.Media.Colors.Transparent;
            color = item.AnalyzeStatus switch
            {
              "Analízis" => System.Windows.Media.Colors.Orange,
              "Selejt" => System.Windows.Media.Colors.Red,
              "Vissza a gyártásba" => System.Windows.Media.Colors.Transparent,
              _ => color,
            };
            ProdAnaInfo.Add(new ProdAnaInfoViewModel()
            {
              Detection = new ProdAnaRecordViewModel()
              {
                UserFullName = recordUser,
                Date = recordDate,
                Station = recordStation,
                Fault = recordFault,
                Status = recordStatus,
              },
              Causer = new ProdAnaRecordViewModel()
              {
                UserFullName = analyzeUser,
                Date = analyzeDate,
                Station = analyzeStatus,
                Status = analyzeStatus,
                AnalyzeState = analyzeState,
              },
              Message = CleanText.Clean(analyzeDesc),
              RowColor = color,
            });
          }
        }
        // Stores the source UnitInfo after all derived fields are built.
        UnitInfo = unitInfo;
      }
    }
    /// <summary>
    /// Only drops the UnitInfo reference. It runs when the garbage collector finalizes the object,
    /// not at any fixed point.
    /// </summary>
    ~UnitInfoViewModel()
    {
      UnitInfo = null;
    }
  }
#pragma warning restore CA1416 // Validate platform compatibility
}
