/*
 * Copies one test plan attribute into a flat view model of settable string properties, renaming
 * some fields on the way.
 */
using AnalyseTool.DataBase.Query.Objects;


namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class EvaTestPlanAttributeViewModel
    {
        /// <summary>
        /// Values are read once here, so later changes to the source attribute don't show;
        /// GroupName becomes Name and Result becomes FlowResult.
        /// </summary>
        public EvaTestPlanAttributeViewModel(TestPlanAttribute testAttribute)
        {
            Order = testAttribute.Sequence;
            Description = testAttribute.Description;
            FlowResult = testAttribute.Result;
            Name = testAttribute.GroupName;
            GroupDescription = testAttribute.GroupDescription;
        }

        public string Order { get; set; }
        public string Description { get; set; }
        public string FlowResult { get; set; }
        public string Name { get; set; }
        public string GroupDescription { get; set; }
    }
}
