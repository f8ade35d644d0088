/*
 * Shows one popup at a time through the shared PopUpHostServiceInstance, either inside the main
 * window or in a separate ExternalWindow. ShowPopUp clears the old content first. When the
 * Application.ExtendWindow setting is true and the args allow external mode, it opens the window
 * and closes the in-app host. Otherwise it wraps the args in a PopUpBaseLayer, wires that layer's
 * close and open-external requests to ClosePopUp, and raises ShowPopUpEvent.
 */
using System;
using System.Runtime;
using AnalyseTool.PopUps;

namespace AnalyseTool.Services;

public static class PopUpHelper
{
    public static PopUpHostService PopUpHostServiceInstance { get; } = new PopUpHostService();
    
    public static event EventHandler<InternalPopUpArgs> ShowPopUpEvent;
    public static event EventHandler ClosePopUpEvent;

    public static void ShowPopUp(InternalPopUpArgs args)
    {
        args.EnsureContent();
        
        PopUpHostServiceInstance.Content = null;

        if (Settings.Get["Application"]?["ExtendWindow"]?.ToObject<bool>() == true && args.ExternalModeEnabled)
        {
            void ShowExternalWindow()
            {
                new ExternalWindow(args.CreateExternalArgs()).Show();
                ClosePopUp();
            }
            
            ShowExternalWindow();
            return;
        }
        
        PopUpHostServiceInstance.IsHitTestVisible = true;
        
        var popUpBase = new PopUpBaseLayer(args);
        popUpBase.PopUpCloseInvoke += (_, _) => ClosePopUp();
        popUpBase.PopUpOpenExternalInvoke += (_, _) =>
        {
            new ExternalWindow(args.CreateExternalArgs()).Show();
            ClosePopUp();
        };
        PopUpHostServiceInstance.Content = popUpBase;
        
        ShowPopUpEvent?.Invoke(sender: null, args);
    }
    
    public static void ClosePopUp()
    {
        PopUpHostServiceInstance.Content = null;
        PopUpHostServiceInstance.IsHitTestVisible = false;
        ClosePopUpEvent?.Invoke(sender: null, e: null);
        
        // Forces a full collection, asks for the large object heap to be compacted on the next
        // one, then collects again so that compaction takes place.
        GC.Collect();
        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
        GC.Collect();
    }
}
