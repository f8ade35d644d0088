/*
 * Row view model for one carrier sub-unit, filled once from a CarrierSubUnitInfo, with no change
 * notification. Each date is kept twice: as formatted text for display and as a nullable DateTime
 * for the grid's date filters. A non-null deletion time marks the row deleted and turns its header
 * brush red.
 */
using System;
using System.Windows.Media;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class CarrierSubUnitViewModel
    {
        public string Position { get; set; }

        public string UnitId { get; set; }

        public string UnitIdType { get; set; }

        public string Created { get; set; }

        public DateTime? CreatedDate { get; set; }

        public bool Deleted { get; set; }
        public string DeletedOn { get; set; }
        
        public DateTime? DeletedOnDate { get; set; }

        public bool IsTemporary { get; set; }

        public Brush RowHeaderBrush
        {
            get
            {
                if (Deleted)
                    return new SolidColorBrush(Colors.Red);
                else
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }
        }
        
        public CarrierSubUnitViewModel()
        {
        }

        public CarrierSubUnitViewModel(CarrierSubUnitInfo subUnitInfo)
        {
            Position = subUnitInfo.Position;
            UnitId = subUnitInfo.UnitId;
            UnitIdType = subUnitInfo.UnitIdType;
            // Deleted depends only on whether a deletion time exists.
            Deleted = subUnitInfo.Deleted != null;
            // Both dates use the yyyy.MM.dd HH:mm:ss pattern with a 24-hour clock; a missing date
            // stays null rather than becoming empty text.
            DeletedOn = subUnitInfo.Deleted != null ? subUnitInfo.Deleted.Value.ToString("yyyy.MM.dd HH:mm:ss") : null; 
            Created = subUnitInfo.Created != null ? subUnitInfo.Created.Value.ToString("yyyy.MM.dd HH:mm:ss") : null;
            CreatedDate = subUnitInfo.Created;
            DeletedOnDate = subUnitInfo.Deleted;
        }
    }
}
