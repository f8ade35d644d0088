/*
 * Shows one version's markdown in a popup. The constructor starts LoadMdFile without awaiting it,
 * so the popup opens at once behind a busy overlay. Meanwhile the text is fetched through the
 * session for the given version id and the application id, and on success it goes to the markdown
 * viewer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AnalyseTool.Controls;
using AnalyseTool.Services;

namespace AnalyseTool.CommonPopUps.VersionMdViewPopUp;

public partial class VersionMdVIewPopUp
{
    public VersionMdVIewPopUp(int versionId)
    {
        InitializeComponent();
        LoadMdFile(versionId);
    }

    private async void LoadMdFile(int id)
    {
        Dispatcher.Invoke(() => { BusyBorder.Visibility = Visibility.Visible; });
        try
        {
            try
            {
                var markdown = await SessionHelper.GetSession.GetVersionMarkdownAsync(id, ApplicationHelper.AppId);
                    
                Dispatcher.Invoke(() => { MarkdownViewer.Markdown = markdown; });
            }
            catch (Exception ex)
            {
                new MsgBox(new MsgBoxArgs
                {
                    Caption = "Hiba",
                    Message = ex.Message,
                    Buttons = MsgBoxButtons.Ok,
                    Type = MsgBoxType.Error
                }, Application.Current.MainWindow).ShowDialog();
                // The popup closes only after the modal error box is dismissed, and the finally
                // block still hides the overlay.
                PopUpHelper.ClosePopUp();
            }
        }
        finally
        {
            Dispatcher.Invoke(() => { BusyBorder.Visibility = Visibility.Hidden; });
        }
    }

    private void ClosePopUpButton_OnClick(object sender, RoutedEventArgs e)
    {
        PopUpHelper.ClosePopUp();
    }
}
