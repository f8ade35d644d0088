/*
 * Records one past unit search: the unit's identifiers, description and material, and when it was
 * searched.
 */
using System;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class UnitSearchHistoryItem
    {
        public string   UnitId      { get; set; }
        public string   UnitIdType  { get; set; }
        public string   Description { get; set; }
        public string   Material    { get; set; }
        public DateTime SrcDate     { get; set; }
        /// <summary>
        /// Recomputed from SrcDate on each read. A default SrcDate gives "0001.01.01 00:00:00".
        /// </summary>
        public string   SrcDateString     => SrcDate.ToString("yyyy.MM.dd HH:mm:ss");
    }
}
