/*
 * Code-behind for the main window. The constructor lets ApplicationHelper hide or show the window,
 * creates the view model as DataContext and starts its asynchronous startup. Key releases are
 * forwarded to KeyBindingHelper when a binding exists for that key.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AnalyseTool.Controls;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Logging;
using AnalyseTool.DataObjects;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using CodingSeb.Localization;
using AnalyseTool.Languages;
using Newtonsoft.Json.Linq;

namespace AnalyseTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            // A true argument hides the window and false shows it again. This lets code with no
            // window reference, such as the update flow, hide the main window around a modal
            // dialog.
            ApplicationHelper.MainWindowHideStateInvoke += (_, arg) =>
            {
                if (arg) Hide();
                else Show();

            };
            SizeChanged += Window_SizeChanged;

            // DataContext has to be set before Init is called, because ViewModel is a cast of
            // DataContext and would be null otherwise.
            DataContext = new MainWindowViewModel();
            ViewModel.Init();
        }

        private MainWindowViewModel ViewModel => DataContext as MainWindowViewModel;

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void MainWindow_OnStateChanged(object sender, EventArgs e)
        {
        }

        private async void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {

        }

        private void MainWindow_OnKeyUp(object sender, KeyEventArgs e)
        {
            // The lookup matches only the key. When no binding uses this key, Find returns null
            // and the event is ignored. The modifiers are passed on to RunKeyBinding unfiltered.
            if (KeyBindingHelper.KeyBindings.Find(x => x.Key == e.Key) is not {})
                return;

            var mods = e.KeyboardDevice.Modifiers;
            KeyBindingHelper.RunKeyBinding(e.Key, mods);
        }
    }
}
