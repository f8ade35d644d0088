/*
 * Turns a CarrierInfo record into display strings for a carrier view. The constructor copies the
 * fields, formats dates as yyyy-MM-dd HH:mm:ss, and derives the capacity text and a shortened
 * position. WipLockInfoViewModel is a separate plain holder with a formatted creation time.
 */
using AnalyseTool.DataBase.Query.Objects;
using System;
using System.Windows;

namespace AnalyseTool.ViewModels
{
    public class CarrierInfoViewModel
    {
        public string CarrierId { get;set; }
        public string CarrierIdType { get; set; }
        public string CarrierType { get; set; }
        public CarrierInfo CarrierInfo { get; set; }
        public string DeletedDate { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Dims deleted carriers to half opacity; the value is computed from IsDeleted on each
        /// read.
        /// </summary>
        public double ViewOpacity
        {
            get
            {
                if(IsDeleted)
                    return 0.5;
                else
                    return 1.0;
            }
        }
        public string CreatedDate { get; set; }
        public string Capacity { get; set; }
        public string UseCount { get; set; }
        public string Status { get; set; }
        public string DescriptionShort { get; set; }
        public string DescriptionLong { get; set; }
        public string Position { get; set; }
        public bool IsTemporary { get; set; }


        public CarrierInfoViewModel() { }
        /// <summary>
        /// carrierInfo must not be null; unset dates become null strings.
        /// </summary>
        public CarrierInfoViewModel(CarrierInfo carrierInfo)
        {
            CarrierInfo = carrierInfo;
            CarrierId = carrierInfo.CarrierId;
            CarrierIdType = carrierInfo.CarrierIdType;
            CarrierType = carrierInfo.CarrierType;
            DeletedDate = carrierInfo.Deleted.HasValue ? carrierInfo.Deleted.Value.ToString("yyyy-MM-dd HH:mm:ss") : null;
            CreatedDate = carrierInfo.Created.HasValue ? carrierInfo.Created.Value.ToString("yyyy-MM-dd HH:mm:ss") : null;
            IsDeleted = carrierInfo.HasDeleted;
            IsTemporary = carrierInfo.IsTemporary;
            // Capacity shows whichever of max and actual is set. When both are set, the last
            // assignment gives "max/actual", so 10 and 4 give "10/4"; with neither set, Capacity
            // stays null.
            if (carrierInfo.MaxCapacity.HasValue)
                Capacity = carrierInfo.MaxCapacity.ToString();
            if (carrierInfo.ActualCapacity.HasValue)
                Capacity = carrierInfo.ActualCapacity.ToString();
            if (carrierInfo.MaxCapacity.HasValue && carrierInfo.ActualCapacity.HasValue)
                Capacity = $"{carrierInfo.MaxCapacity}/{carrierInfo.ActualCapacity}";

            UseCount = carrierInfo.UseCount.ToString();
            Status = carrierInfo.Status;
            DescriptionShort = carrierInfo.ShortDescription;
            DescriptionLong = carrierInfo.LongDescription;
            // A position longer than four characters is cut to its first four plus "...", so
            // "A1B2C3" becomes "A1B2..."; Position must not be null here.
            Position = carrierInfo.Position.Length > 4 ? carrierInfo.Position.Substring(0, 4) + "..." : carrierInfo.Position;

        }
    }

    public class WipLockInfoViewModel
    {
        public string Comment { get;set; }
        public string Operator { get;set; }
        public DateTime? Created { get;set; }
        /// <summary>
        /// Null when Created is null.
        /// </summary>
        public string CreatedString => Created?.ToString("yyyy-MM-dd HH:mm:ss");
        public string StepId { get;set;}
        public WipLockInfoViewModel() { }

    }
}
