/*
 * Holds the bindable settings for opening content in a separate window: title, content, padding,
 * size limits and which title-bar buttons appear. Every setter stores its value and raises
 * OnPropertyChanged with the property name, so a bound window updates right away. Setting
 * ExternalWindowButtons also recomputes the three read-only Use…Button flags. The constructor that
 * takes InternalPopUpArgs copies an in-window popup's settings across, so the same content can be
 * shown externally.
 */
using System.Windows;
using System.Windows.Controls;
using AnalyseTool.PopUps;
using AnalyseTool.Services;

namespace AnalyseTool
{
    public class ExternalWindowArgs : DataObjects.ViewModelBase
    {
        private string _title;
        public string Title { get => _title;
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private object _content;
        public object Content
        {
            get => _content;
            set
            {
                _content = value;
                OnPropertyChanged("Content");
            }
        }

        /// <summary>
        /// WPF Thickness takes left, top, right, bottom, so the content gets 35 on top and 5 on the
        /// other sides unless a caller overrides it.
        /// </summary>
        private Thickness _contentPadding = new Thickness(5, 35, 5, 5);
        public Thickness ContentPadding
        {
            get => _contentPadding;
            set
            {
                _contentPadding = value;
                OnPropertyChanged("ContentPadding");
            }
        }

        /// <summary>
        /// Defaults to All, which matches the three Use…Button fields all starting true, so the
        /// flags agree with the enum even before the setter runs.
        /// </summary>
        private PopUpExternalWindowButtons _externalWindowButtons = PopUpExternalWindowButtons.All;
        public PopUpExternalWindowButtons ExternalWindowButtons
        {
            get => _externalWindowButtons;
            set
            {
                _externalWindowButtons = value;
                OnPropertyChanged("ExternalWindowButtons");
                // Runs after the change notification, so bindings see the enum change first and
                // then each flag change.
                ButtonStateChanged();
            }
        }


        private double _windowWidth = 600;
        public double WindowWidth
        {
            get => _windowWidth;
            set
            {
                _windowWidth = value;
                OnPropertyChanged("WindowWidth");
            }
        }

        private double _windowHeight = 400;
        public double WindowHeight
        {
            get => _windowHeight;
            set
            {
                _windowHeight = value;
                OnPropertyChanged("WindowHeight");
            }
        }


        private bool _isFullscreen;
        public bool IsFullscreen
        {
            get => _isFullscreen;
            set
            {
                _isFullscreen = value;
                OnPropertyChanged("IsFullscreen");
            }
        }

        private double _windowMaxWidth = -1;
        public double WindowMaxWidth
        {
            get => _windowMaxWidth;
            set
            {
                _windowMaxWidth = value;
                OnPropertyChanged("WindowMaxWidth");
            }
        }

        private double _windowMaxHeight = -1;
        public double WindowMaxHeight
        {
            get => _windowMaxHeight;
            set
            {
                _windowMaxHeight = value;
                OnPropertyChanged("WindowMaxHeight");
            }
        }

        private double _windowMinWidth;
        public double WindowMinWidth
        {
            get => _windowMinWidth;
            set
            {
                _windowMinWidth = value;
                OnPropertyChanged("WindowMinWidth");
            }
        }

        private double _windowMinHeight;
        public double WindowMinHeight
        {
            get => _windowMinHeight;
            set
            {
                _windowMinHeight = value;
                OnPropertyChanged("WindowMinHeight");
            }
        }


        /// <summary>
        /// The three Use…Button setters are private, so ButtonStateChanged is the only way to
        /// change them. Callers pick a PopUpExternalWindowButtons value instead of setting flags
        /// one by one.
        /// </summary>
        private bool _useCloseButton = true;
        public bool UseCloseButton
        {
            get => _useCloseButton;
            private set
            {
                _useCloseButton = value;
                OnPropertyChanged("UseCloseButton");
            }
        }

        private bool _useMinimizeButton = true;
        public bool UseMinimizeButton
        {
            get => _useMinimizeButton;
            private set
            {
                _useMinimizeButton = value;
                OnPropertyChanged("UseMinimizeButton");
            }
        }

        private bool _useMaximizeRestoreButton = true;
        public bool UseMaximizeRestoreButton
        {
            get => _useMaximizeRestoreButton;
            private set
            {
                _useMaximizeRestoreButton = value;
                OnPropertyChanged("UseMaximizeRestoreButton");
            }
        }

        /// <summary>
        /// Maps the enum to the three flags; for example, CloseAndMinimize gives close and minimize
        /// true and maximize/restore false. A value outside the four cases leaves all flags as they
        /// were.
        /// </summary>
        private void ButtonStateChanged()
        {
            switch (ExternalWindowButtons)
            {
                case PopUpExternalWindowButtons.None:
                    UseCloseButton = false;
                    UseMinimizeButton = false;
                    UseMaximizeRestoreButton = false;
                    break;
                case PopUpExternalWindowButtons.CloseOnly:
                    UseCloseButton = true;
                    UseMinimizeButton = false;
                    UseMaximizeRestoreButton = false;
                    break;
                case PopUpExternalWindowButtons.CloseAndMinimize:
                    UseCloseButton = true;
                    UseMinimizeButton = true;
                    UseMaximizeRestoreButton = false;
                    break;
                case PopUpExternalWindowButtons.All:
                    UseCloseButton = true;
                    UseMinimizeButton = true;
                    UseMaximizeRestoreButton = true;
                    break;
            }
        }

        public ExternalWindowArgs()
        {
        }

        public ExternalWindowArgs(string title, object content)
        {
            Title = title;
            Content = content;
        }

        /// <summary>
        /// Goes through the property setters, so each copied value raises its change notification
        /// and ExternalWindowButtons also updates the button flags. IsFullscreen is not copied and
        /// keeps its default of false.
        /// </summary>
        public ExternalWindowArgs(InternalPopUpArgs args)
        {
            Title = args.Title;
            Content = args.Content;
            ExternalWindowButtons = args.ExternalWindowButtons;
            // The external size comes from the ExternalWindow… fields, while the min and max
            // limits come from the popup's general MinWidth/MaxWidth and MinHeight/MaxHeight.
            WindowHeight = args.ExternalWindowHeight;
            WindowWidth = args.ExternalWindowWidth;
            WindowMaxHeight = args.MaxHeight;
            WindowMaxWidth = args.MaxWidth;
            WindowMinWidth = args.MinWidth;
            WindowMinHeight = args.MinHeight;
            ContentPadding = args.ExternalWindowPadding;
        }
    }
}
