/*
 * Node model for one order step in the graph. It holds the step's names, ids, count strings and
 * underlying OrderStep, plus flags for hover, selection, position in the flow and integrations.
 * Selected is the only property that raises PropertyChanged, and only when its value changes;
 * bindings will not see changes to the other auto-properties. AutoLineIcon maps the free-text
 * StepName to a Material Design icon through ordered, case-insensitive keyword checks. It returns
 * the first match, or RobotIndustrial when nothing matches, and does not store the result in
 * LineIcon.
 */
using System;
using System.Linq;
using GraphX.Common.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using MaterialDesignThemes.Wpf;
using AnalyseTool.Workers;
namespace AnalyseTool.DataObjects
{
    public class DataVertex : VertexBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string StepName { get; set; }
        public string WorkCenter { get; set; }
        public string StepId { get; set; }
        /// <summary>
        /// Counts are kept as strings, so no numeric formatting or arithmetic happens here.
        /// </summary>
        public string StartedCount
        {
            get; set;
        }
        public string FinishedCount
        {
            get; set;
        }
        public int StepIndex {get ; set; } // Position in order 0,1,2.......

        /// <summary>
        /// The underlying step record for this vertex; nothing in this class reads it.
        /// </summary>
        public AnalyseTool.DataBase.Query.Objects.OrderStep StepBase { get; set; }
        /// <summary>
        /// Default icon, the same fallback AutoLineIcon returns; it is not recomputed when StepName
        /// changes.
        /// </summary>
        public PackIconKind LineIcon { get; set; } = PackIconKind.RobotIndustrial;

        /// <summary>
        /// Leaves StepName null, and AutoLineIcon would then throw NullReferenceException on its
        /// first Contains call.
        /// </summary>
        public DataVertex() { }
        public DataVertex(string stepName) { StepName = stepName; }
               
        public bool MouseHover { get; set; } // after mouse hover
       
        private bool _selected; // after mouse click -> current selected step
        public bool Selected
        {
            get
            {                
                return _selected;
            }
            set
            {
                // The early return skips the notification when the value is unchanged, so setting
                // the same selection again raises no event.
                if (_selected == value)
                    return;
                _selected = value;
                OnPropertyChanged("Selected");
            }
        }

        public bool IsVirtual { get; set; } = false; //step is create virtual to represent low and higher part
        /// <summary>
        /// These flags are plain settable values; nothing in this class keeps IsFirstStep,
        /// IsLastStep and StepIndex consistent with each other.
        /// </summary>
        public bool IsFirstStep { get; set; } = false;
        public bool IsLastStep { get; set; } = false;
        public bool WipIntegrations { get; set; } = false;
        public bool BomIntegrations { get; set; } = false;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is passed; Selected
        /// passes its name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public PackIconKind AutoLineIcon()
        {
            // Checks run top to bottom and the first match wins, so their order decides names that
            // overlap: a name containing both Repair and Assembly gets Tools, not ProgressWrench.
            if (StepName.Contains("Analyse", StringComparison.OrdinalIgnoreCase) 
                || StepName.Contains("Analysis", StringComparison.OrdinalIgnoreCase) 
                || StepName.Contains("Analyzis", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Analisys", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Repair", StringComparison.OrdinalIgnoreCase))
                {
                return PackIconKind.Tools;
            }
            if (StepName.Contains("Packing", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Packaking", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.PackageVariant;
            }
            // Both spellings are listed because Contains does not ignore spaces, so "Back flush"
            // does not contain "Backflush".
            if (StepName.Contains("Backflush", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Back flush", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.DatabaseSync;
            }
            // Most tests are substring matches, so short keys also hit inside longer words:
            // "Groups" contains UPS and gets DesktopClassic. AFT, RF and NONRF use Equals instead,
            // so they match only when the whole name is that text, ignoring case.
            if (StepName.Contains("EOL", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("TLC", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Endtest", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("HFT", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Run In", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("RunIn", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("UPS", StringComparison.OrdinalIgnoreCase)
                || StepName.Equals("AFT", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("FCT", StringComparison.OrdinalIgnoreCase)
                || StepName.Equals("RF", StringComparison.OrdinalIgnoreCase)
                || StepName.Equals("NONRF", StringComparison.OrdinalIgnoreCase)
                )
            {
                return PackIconKind.DesktopClassic;
            }
            if (StepName.Contains("Assembly", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.ProgressWrench;
            }
            // Screw already covers Screwing, so any name containing it gets ScrewMachineFlatTop.
            if (StepName.Contains("Screwing", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Screw", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Scrw", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.ScrewMachineFlatTop;
            }
            if (StepName.Contains("AOI", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("PinCheck", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Pin Check", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Camera", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Camera;
            }
            if (StepName.Contains("Label", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.StickerText;
            }
            if (StepName.Contains("Laser", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Asterisk;
            }
            // Each spelling variant needs its own entry, since matching ignores only letter case.
            if (StepName.Contains("Qgate", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Q-gate", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Vizual check", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("QRelase", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("QRelease", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.EyeCheck;
            }
            // Unloader must be tested before Loader: "Unloader" contains "Loader" and "Unloading"
            // contains "Loading", so swapping the two checks would give unloading steps the Import
            // icon.
            if (StepName.Contains("Unloader", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Unloading", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Export;
            }
            if (StepName.Contains("Loader", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Loading", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Import;
            }
            if (StepName.Contains("Dispensing", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Paste", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Gluing", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Bonding", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Printer3dNozzle;
            }
            if (StepName.Contains("Depaneling", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Separation", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Separate", StringComparison.OrdinalIgnoreCase)
                 || StepName.Contains("Cutting", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.ScissorsCutting;
            }
            // Place also matches inside longer words; for example, "Replace" returns SelectPlace.
            if (StepName.Contains("Place", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.SelectPlace;
            }
            // Flash here returns the Chip icon; the Plasma check further down is the one that
            // returns PackIconKind.Flash.
            if (StepName.Contains("ICT", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Flesh", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Flash", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Chip;
            }
            // Any name containing Packing has already returned at the earlier check, so this
            // branch is reached only through Packaging or Semicheck, both giving PackageVariant.
            if (StepName.Contains("Packing", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Packaging", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Semicheck", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.PackageVariant;
            }
            if (StepName.Contains("Leak", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Dae test", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Submarine;
            }
            // "Heat up" and "Heating" are separate keys, so a name like "Heater" matches none of
            // the three.
            if (StepName.Contains("Oven", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Heat up", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Heating", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Stove;
            }
            if (StepName.Contains("Conveyor", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.ChevronTripleRight;
            }
            if (StepName.Contains("Plasma", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Flash;
            }
            if (StepName.Contains("Milling", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Pickaxe;
            }
            if (StepName.Contains("Cleaning", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Broom;
            }
            if (StepName.Contains("Sorting", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.SortAscending;
            }
            // This is a three-letter substring test: "Frames" contains "mes" and so gets
            // DatabaseArrowUp unless an earlier check matched.
            if (StepName.Contains("MES", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.DatabaseArrowUp;
            }
            if (StepName.Contains("Coating", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Laquering", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.FloorLampTorchiereVariant;
            }
            // "Compressor" contains press and lands here unless an earlier keyword matched first.
            if (StepName.Contains("Press", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.ArrowCollapseVertical;
            }
            if (StepName.Contains("Barcode", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.DataMatrix;
            }
            if (StepName.Contains("Flip", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.CropRotate;
            }
            if (StepName.Contains("UV drying", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.SunWireless;
            }
            if (StepName.Contains("Welding", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Mace;
            }
            if (StepName.Contains("VCleaner", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Vacuum;
            }
            // "Load test" contains neither Loader nor Loading, so it reaches this check; "Leak
            // test" has already returned Submarine.
            if (StepName.Contains("Load test", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Omega;
            }
            if (StepName.Contains("Cold", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Snowflake;
            }
            if (StepName.Contains("Fuse", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.Fuse;
            }
            if (StepName.Contains("Insertion", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Inserting", StringComparison.OrdinalIgnoreCase)
                || StepName.Contains("Mounting", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.TrayArrowDown;
            }
            if (StepName.Contains("Soldering", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.SolderingIron;
            }
            if (StepName.Contains("Buffer", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.LayersTriple;
            }
            if (StepName.Contains("Crimping", StringComparison.OrdinalIgnoreCase))
            {
                return PackIconKind.CropFree;
            }
            // Fallback for any name that no keyword matched, the same as the LineIcon default.
            return PackIconKind.RobotIndustrial;
        }



    }

}
