/*
 * Plain holder for one carrier entry: an ID, a position and two deletion flags, with no change
 * notification.
 */
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.Pages.UnitSearchPage;

public class UnitSearchCarrierModel
{
    public string Id { get; set; }

    public string Position { get; set; }

    public bool IsDeleted { get; set; }

    public bool ContainDeletedUnit { get; set; }
}
