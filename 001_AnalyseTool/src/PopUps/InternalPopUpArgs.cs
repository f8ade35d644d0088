/*
 * Holds the settings and content for one pop-up as a bindable object, and every property setter
 * raises OnPropertyChanged so bound views update. A pop-up's body can be given directly as Content
 * or built on demand by ContentFactory, either through EnsureContent or when a copy is made. The
 * copy constructor carries every setting from an existing instance. CreateExternalArgs uses it to
 * make an independent instance marked external, with content newly produced by the factory instead
 * of the original's content object.
 */
using System;
using System.Windows;

namespace AnalyseTool.PopUps {
    /// <summary>Which caption buttons a pop-up's external window offers.</summary>
    public enum PopUpExternalWindowButtons { None, CloseOnly, CloseAndMinimize, All }

    /// <summary>
    /// All fields start with usable defaults, so a parameterless instance gives a closable,
    /// centered pop-up with a backdrop and external mode allowed.
    /// </summary>
    public sealed class InternalPopUpArgs : DataObjects.ViewModelBase {
        private bool _backDropEnabled = true;
        private bool _closeOnBackDropClick = true;
        private bool _isClosable = true;
        private VerticalAlignment _verticalContentAlignment = VerticalAlignment.Center;
        private HorizontalAlignment _horizontalContentAlignment = HorizontalAlignment.Center;
        private Thickness _popUpContentPadding = new Thickness( 1 );
        private Thickness _externalWindowPadding = new Thickness( 3, 35, 3, 5 );
        private object? _customContent;
        private object? _content;
        private Func<object>? _contentFactory;
        private object? _contentTag;
        private string _title = string.Empty;
        private double _minWidth;
        private double _minHeight;
        /// <summary>
        /// Infinite maxima mean no upper size limit unless a caller sets one; the minima default to
        /// 0.
        /// </summary>
        private double _maxWidth = double.PositiveInfinity;
        private double _maxHeight = double.PositiveInfinity;
        private bool _externalModeEnabled = true;
        private bool _isExternal;
        private PopUpExternalWindowButtons _externalWindowButtons = PopUpExternalWindowButtons.All;
        private double _externalWindowWidth = 600;
        private double _externalWindowHeight = 400;

        public InternalPopUpArgs() { }

        /// <summary>
        /// Copies settings from source, and createFreshContent chooses whether Content is rebuilt
        /// from the factory or taken over from source.
        /// </summary>
        public InternalPopUpArgs( InternalPopUpArgs? source, bool createFreshContent ) {
            // A null source leaves the new instance with the field defaults above, the same as the
            // parameterless constructor.
            if (source == null)
                return;

            BackDropEnabled = source.BackDropEnabled;
            CloseOnBackDropClick = source.CloseOnBackDropClick;
            IsClosable = source.IsClosable;
            VerticalContentAlignment = source.VerticalContentAlignment;
            HorizontalContentAlignment = source.HorizontalContentAlignment;
            PopUpContentPadding = source.PopUpContentPadding;
            ExternalWindowPadding = source.ExternalWindowPadding;
            // CustomContent and ContentTag are reference assignments, so for reference types the
            // copy and the source point to the same objects.
            CustomContent = source.CustomContent;
            ContentTag = source.ContentTag;
            Title = source.Title;
            MinWidth = source.MinWidth;
            MinHeight = source.MinHeight;
            MaxWidth = source.MaxWidth;
            MaxHeight = source.MaxHeight;
            ExternalModeEnabled = source.ExternalModeEnabled;
            IsExternal = source.IsExternal;
            ExternalWindowButtons = source.ExternalWindowButtons;
            ExternalWindowWidth = source.ExternalWindowWidth;
            ExternalWindowHeight = source.ExternalWindowHeight;
            // ContentFactory must be assigned before Content, because the next line reads this
            // instance's ContentFactory when createFreshContent is true.
            ContentFactory = source.ContentFactory;
            // With createFreshContent true and a factory set, the copy gets whatever the factory
            // returns now; with no factory it gets null even if source.Content was set. With
            // false, source.Content is shared as is.
            Content = createFreshContent ? ContentFactory?.Invoke() : source.Content;
        }

        public bool BackDropEnabled {
            get => _backDropEnabled;
            set {
                _backDropEnabled = value;
                OnPropertyChanged( nameof( BackDropEnabled ) );
            }
        }

        public bool CloseOnBackDropClick {
            get => _closeOnBackDropClick;
            set {
                _closeOnBackDropClick = value;
                OnPropertyChanged( nameof( CloseOnBackDropClick ) );
            }
        }

        public bool IsClosable {
            get => _isClosable;
            set {
                _isClosable = value;
                OnPropertyChanged( nameof( IsClosable ) );
            }
        }

        public VerticalAlignment VerticalContentAlignment {
            get => _verticalContentAlignment;
            set {
                _verticalContentAlignment = value;
                OnPropertyChanged( nameof( VerticalContentAlignment ) );
            }
        }

        public HorizontalAlignment HorizontalContentAlignment {
            get => _horizontalContentAlignment;
            set {
                _horizontalContentAlignment = value;
                OnPropertyChanged( nameof( HorizontalContentAlignment ) );
            }
        }

        public Thickness PopUpContentPadding {
            get => _popUpContentPadding;
            set {
                _popUpContentPadding = value;
                OnPropertyChanged( nameof( PopUpContentPadding ) );
            }
        }

        public Thickness ExternalWindowPadding {
            get => _externalWindowPadding;
            set {
                _externalWindowPadding = value;
                OnPropertyChanged( nameof( ExternalWindowPadding ) );
            }
        }

        public object? CustomContent {
            get => _customContent;
            set {
                _customContent = value;
                OnPropertyChanged( nameof( CustomContent ) );
                // CustomContentSet has no setter of its own, so this extra notification is what
                // makes bindings to it refresh when CustomContent changes.
                OnPropertyChanged( nameof( CustomContentSet ) );
            }
        }

        /// <summary>
        /// Derived purely from the field: true for any non-null CustomContent, false after it is
        /// set back to null.
        /// </summary>
        public bool CustomContentSet => _customContent != null;

        public object? Content {
            get => _content;
            set {
                _content = value;
                OnPropertyChanged( nameof( Content ) );
            }
        }

        public Func<object>? ContentFactory {
            get => _contentFactory;
            set {
                _contentFactory = value;
                OnPropertyChanged( nameof( ContentFactory ) );
            }
        }

        public object? ContentTag {
            get => _contentTag;
            set {
                _contentTag = value;
                OnPropertyChanged( nameof( ContentTag ) );
            }
        }

        public string Title {
            get => _title;
            set {
                _title = value;
                OnPropertyChanged( nameof( Title ) );
            }
        }

        public double MinWidth {
            get => _minWidth;
            set {
                _minWidth = value;
                OnPropertyChanged( nameof( MinWidth ) );
            }
        }

        public double MinHeight {
            get => _minHeight;
            set {
                _minHeight = value;
                OnPropertyChanged( nameof( MinHeight ) );
            }
        }

        public double MaxWidth {
            get => _maxWidth;
            set {
                _maxWidth = value;
                OnPropertyChanged( nameof( MaxWidth ) );
            }
        }

        public double MaxHeight {
            get => _maxHeight;
            set {
                _maxHeight = value;
                OnPropertyChanged( nameof( MaxHeight ) );
            }
        }

        public bool ExternalModeEnabled {
            get => _externalModeEnabled;
            set {
                _externalModeEnabled = value;
                OnPropertyChanged( nameof( ExternalModeEnabled ) );
            }
        }

        public bool IsExternal {
            get => _isExternal;
            set {
                _isExternal = value;
                OnPropertyChanged( nameof( IsExternal ) );
            }
        }

        public PopUpExternalWindowButtons ExternalWindowButtons {
            get => _externalWindowButtons;
            set {
                _externalWindowButtons = value;
                OnPropertyChanged( nameof( ExternalWindowButtons ) );
            }
        }

        public double ExternalWindowWidth {
            get => _externalWindowWidth;
            set {
                _externalWindowWidth = value;
                OnPropertyChanged( nameof( ExternalWindowWidth ) );
            }
        }

        public double ExternalWindowHeight {
            get => _externalWindowHeight;
            set {
                _externalWindowHeight = value;
                OnPropertyChanged( nameof( ExternalWindowHeight ) );
            }
        }

        /// <summary>
        /// Lazily fills Content from the factory. Once Content is non-null, later calls do nothing,
        /// so the factory runs at most once per non-null result. If the factory is null, Content
        /// stays null. If the factory returns null, the next call invokes it again.
        /// </summary>
        public void EnsureContent() {
            if (Content == null) {
                Content = ContentFactory?.Invoke();
            }
        }

        /// <summary>
        /// Builds a copy through the copy constructor with createFreshContent true, so the copy
        /// receives its own content from ContentFactory rather than this instance's Content.
        /// </summary>
        public InternalPopUpArgs CreateExternalArgs() {
            // The object initializer runs after the constructor, so IsExternal ends up true even
            // when the copied value was false.
            return new InternalPopUpArgs( this, true ) {
                IsExternal = true
            };
        }
    }
}
