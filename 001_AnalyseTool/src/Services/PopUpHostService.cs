/*
 * Bindable state for the popup host, holding the current popup content and whether the host takes
 * input; each setter raises a change notice on every assignment, even when the value is unchanged.
 */
using AnalyseTool.DataObjects;

namespace AnalyseTool.Services;

public sealed class PopUpHostService : ViewModelBase
{
    private object _content;
    public object Content
    {
        get => _content;
        set
        {
            _content = value;
            OnPropertyChanged(nameof(Content));
        }
    }
    
    private bool _isHitTestVisible;
    public bool IsHitTestVisible
    {
        get => _isHitTestVisible;
        set
        {
            _isHitTestVisible = value;
            OnPropertyChanged(nameof(IsHitTestVisible));
        }
    }
}
