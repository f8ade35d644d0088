/*
 * Base for column filters that delegate their state to an editor view model. IsActive reads the
 * editor, and any editor property change raises IsActive on this filter. Apply and Clear forward
 * to the editor, then raise IsActive again even if the editor raised nothing. Subclasses supply
 * only IsMatch.
 */
#nullable enable
using AnalyseTool.DataObjects;
using System;
using System.ComponentModel;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Core;

public abstract class GridFilterBase<TEditor> : ViewModelBase, IGridFilter
    where TEditor : class, IFilterEditor
{
    protected GridFilterBase(TEditor editor)
    {
        // A null editor fails at construction, so EditorVm is never null afterwards.
        EditorVm = editor ?? throw new ArgumentNullException(nameof(editor));

        // Keep the filter indicator reactive when the editor changes
        EditorVm.PropertyChanged += (_, _) => OnPropertyChanged(nameof(IsActive));
    }

    public TEditor EditorVm { get; }

    public bool IsActive => EditorVm.IsActive;

    /// <summary>
    /// WPF binding target for the filter editor.
    /// </summary>
    public object Editor => EditorVm;

    public abstract bool IsMatch(object item);

    public virtual void Apply()
    {
        EditorVm.Apply();
        OnPropertyChanged(nameof(IsActive));
    }

    public virtual void Clear()
    {
        EditorVm.Clear();
        OnPropertyChanged(nameof(IsActive));
    }
}
