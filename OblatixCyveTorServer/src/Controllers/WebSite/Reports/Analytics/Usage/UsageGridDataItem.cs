/*
 * Holds one group's usage totals and the figures derived from them: percentage active and per-day
 * averages of active time, away time and interruptions. The parameterised constructor computes the
 * derived values once, and they are exposed through read-only properties. Later changes to the
 * settable totals therefore do not update them.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Usage
{
    public class UsageGridDataItem
    {
        private readonly int? _averageActiveTime;
        private readonly int? _averageAwayTime;
        private readonly double? _avgNoOfInterruptions;
        private readonly double? _percentActive;

        public string GroupId { get; set; }
        public string GroupName { get; set; }

        public int? TotalActiveTime { get; set; }
        public int? TotalAwayTime { get; set; }

        public int? TotalInterruptions { get; set; }

        public double? AvgInterruptions => _avgNoOfInterruptions;

        public double? PercentActive => _percentActive;

        public int? AverageActiveTime => _averageActiveTime;

        public int? AverageAwayTime => _averageAwayTime;

        /// <summary>
        /// Leaves all four derived values null, because only the other constructor sets them.
        /// </summary>
        public UsageGridDataItem()
        {
        }

        public UsageGridDataItem(string groupId, string groupName, int? totalActiveTime, int? totalAwayTime, int? totalInterruptions, int activeDayCount)
        {
            GroupId = groupId;
            GroupName = groupName;
            TotalActiveTime = totalActiveTime;
            TotalAwayTime = totalAwayTime;
            TotalInterruptions = totalInterruptions;
            // The totals are assigned first because CalculatePercentActive reads the properties,
            // not the constructor parameters.
            _percentActive = CalculatePercentActive();
            _averageActiveTime = CalculateAverageTime(TotalActiveTime, activeDayCount);
            _averageAwayTime = CalculateAverageTime(TotalAwayTime, activeDayCount);
            _avgNoOfInterruptions = CalculateAvgNoOfInterruptions(TotalInterruptions, activeDayCount);
        }

        /// <summary>
        /// Returns null when the total is null or activeDayCount is 0. Otherwise it returns a
        /// fractional mean; for example, 5 interruptions over 2 days give 2.5.
        /// </summary>
        private double? CalculateAvgNoOfInterruptions(int? totalInterruptions, int activeDayCount)
        {
            if (totalInterruptions == null)
            {
                return null;
            }

            if (activeDayCount != 0)
            {
                double? num = (double?)totalInterruptions;
                int denominator = activeDayCount;

                return num / (double?)denominator;
            }

            return null;
        }

        /// <summary>
        /// Integer division truncates, so 7000 over 3 days gives 2333. The result is null when time
        /// is null or activeDayCount is 0.
        /// </summary>
        private int? CalculateAverageTime(int? time, int activeDayCount)
        {
            if (time == null)
            {
                return null;
            }

            if (activeDayCount != 0)
            {
                int? leftHand = time;
                int rightHand = activeDayCount;

                return leftHand / rightHand;
            }

            return null;
        }

        /// <summary>
        /// Returns null if either total is null. Otherwise it uses double division, so active 300
        /// and away 100 give 300 / 400 * 100 = 75.
        /// </summary>
        private double? CalculatePercentActive()
        {
            if (TotalAwayTime == null || TotalActiveTime == null)
            {
                return null;
            }

            int? totalTimeNumber;
            totalTimeNumber = TotalActiveTime + TotalAwayTime;

            double? percentagNumber;
            percentagNumber = (double?)TotalActiveTime / totalTimeNumber;

            double multiplier = 100;
            return (percentagNumber) * multiplier;
        }
    }
}
