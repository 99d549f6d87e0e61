/*
 * Collects meeting scheduling input as separate dates and times of day and combines them into
 * start and end timestamps. The date setters drop any time-of-day part, and the time setters clamp
 * values to between midnight and 23:55. Clone, Equals and GetHashCode all cover the same eight
 * stored fields, so a copy compares equal to its source.
 */
using Selrodex.UnifiedClient.Services.Models.Meetings;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class MeetingParametersDM
    {
        public string Topic { get; set; } = string.Empty;
        public bool AllowGuests { get; set; } = false;
        public bool Private { get; set; } = false;

        private DateTime? fromDate;
        public DateTime? FromDate
        {
            get => fromDate;
            // Only the calendar day is kept; for example, a value at 14:30 is stored as midnight
            // of the same day.
            set => fromDate = value == null ? null : value.Value.Date;
        }

        private DateTime? toDate;
        public DateTime? ToDate
        {
            get => toDate;
            set => toDate = value == null ? null : value.Value.Date;
        }

        public static readonly TimeSpan MinTime = TimeSpan.FromHours(0);
        /// <summary>
        /// One day minus five minutes, so the latest allowed time is 23:55.
        /// </summary>
        public static readonly TimeSpan MaxTime = TimeSpan.FromDays(1) - TimeSpan.FromMinutes(5);

        private TimeSpan? fromTime;
        public TimeSpan? FromTime
        {
            get => fromTime;
            set => fromTime = ClampTime(value);
        }

        private TimeSpan? toTime;
        public TimeSpan? ToTime
        {
            get => toTime;
            set => toTime = ClampTime(value);
        }

        public string? Message { get; set; }

        public DateTime? StartTime
        {
            get
            {
                try
                {
                    // If either part is null the lifted addition yields null. With the time
                    // clamped to at most 23:55, the add can overflow only when the date is
                    // DateTime.MaxValue's day, and then the bare date is returned.
                    return FromDate + FromTime;
                }
                catch (ArgumentOutOfRangeException)
                {
                    return FromDate;
                }
            }
        }

        public DateTime? EndTime
        {
            get
            {
                try
                {
                    // Same rule as StartTime: null if either part is missing, the bare date on
                    // overflow.
                    return ToDate + ToTime;
                }
                catch (ArgumentOutOfRangeException)
                {
                    return ToDate;
                }
            }
        }

        /// <summary>
        /// Null passes through unchanged because comparisons with null are false. For example,
        /// 25:00 becomes 23:55 and minus one hour becomes 0:00.
        /// </summary>
        private static TimeSpan? ClampTime(TimeSpan? time)
        {
            if (time > MaxTime)
                return MaxTime;
            if (time < MinTime)
                return MinTime;
            return time;
        }

        public MeetingParametersDM Clone()
        {
            // Copying through the setters reapplies truncation and clamping, which leaves already
            // normalized values unchanged.
            return new MeetingParametersDM
            {
                Topic = Topic,
                AllowGuests = AllowGuests,
                Private = Private,
                FromDate = FromDate,
                ToDate = ToDate,
                FromTime = FromTime,
                ToTime = ToTime,
                Message = Message,
            };
        }

        public override bool Equals(object? obj)
        {
            // Only stored fields are compared; StartTime and EndTime follow from them, so they
            // need no separate check.
            if (obj is MeetingParametersDM parameters)
            {
                return Topic == parameters.Topic
                    && AllowGuests == parameters.AllowGuests
                    && Private == parameters.Private
                    && FromDate == parameters.FromDate
                    && ToDate == parameters.ToDate
                    && FromTime == parameters.FromTime
                    && ToTime == parameters.ToTime
                    && Message == parameters.Message;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var combiner = new HashCode();
            combiner.Add(Topic);
            combiner.Add(AllowGuests);
            combiner.Add(Private);
            combiner.Add(FromDate);
            combiner.Add(ToDate);
            combiner.Add(FromTime);
            combiner.Add(ToTime);
            combiner.Add(Message);
            return combiner.ToHashCode();
        }
    }
}
