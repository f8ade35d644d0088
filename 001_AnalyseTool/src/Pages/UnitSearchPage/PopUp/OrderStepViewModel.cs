/*
 * Read-only display wrapper around one OrderStep. Each property reads StepBase on every access and
 * turns its value into a string or bool for binding. When StepBase is null, properties fall back
 * to defaults instead of throwing. The class raises no change notifications, so a view is not told
 * when StepBase is replaced.
 */
using AnalyseTool.DataBase.Query.Objects;
using System.Runtime.CompilerServices;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class OrderStepViewModel
    {
        public OrderStepViewModel(OrderStep stepBase)
        {
            StepBase = stepBase;
        }
        
        public string            Name            => StepBase?.StepName   ?? "";
        public string            WorkCenter      => StepBase?.Equipment  ?? "";
        public string            StepId          => StepBase?.StepId     ?? "";
        /// <summary>
        /// The "0" fallback applies when StepBase is null, because the null-conditional chain then
        /// yields null before ?? runs.
        /// </summary>
        public string            YieldTotal      => StepBase?.QtyYieldTotal.ToString()   ?? "0";
        public string            QtyYield        => StepBase?.QtyYield.ToString()        ?? "0";
        public string            QtyFail         => StepBase?.QtyFail.ToString()         ?? "0";
        public string            QtyCheckIn      => StepBase?.QtyCheckIn.ToString()      ?? "0";
        public string            QtyProcessStart => StepBase?.QtyProcessStart.ToString() ?? "0";
        public string            QtyProcessEnd   => StepBase?.QtyProcessEnd.ToString()   ?? "0";
        public string            QtyLoss         => StepBase?.QtyLoss.ToString()         ?? "0";
        public string            QtyStartTotal   => StepBase?.QtyStartTotal.ToString()   ?? "0";
        
        /// <summary>
        /// Created is read through ?., so a null step or a null timestamp both give "". Otherwise
        /// the value is formatted year first with a 24-hour clock.
        /// </summary>
        public string            Created         => StepBase?.Created?.ToString("yyyy.MM.dd HH:mm:ss")   ?? "";
        public string            Updated         => StepBase?.Updated?.ToString("yyyy.MM.dd HH:mm:ss")   ?? "";
        /// <summary>
        /// Without a step, the step counts as not optional.
        /// </summary>
        public bool              IsVirtual       => StepBase?.IsOptionalStep                             ?? false;
        
        /// <summary>
        /// May be null, and every property above handles that case.
        /// </summary>
        public OrderStep StepBase { get; set; }
        /// <summary>
        /// Falls back to "" rather than "0", unlike the quantity properties.
        /// </summary>
        public string    StepIndex { get => StepBase?.StepIndex.ToString()   ?? ""; }
    }
}
