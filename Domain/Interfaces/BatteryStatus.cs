using RenbeNex.Contracts;

namespace SelmeNex.Domain.Interfaces
{
    class BatteryStatus : IValidServiceMessage, IServiceMessage
    {
        /// <summary>
        /// Every field is nullable, so a report may leave any of them unset.
        /// </summary>
        public BatteryStatus(bool? isCharging, float? level, int? timeLeft)
        {
            IsCharging = isCharging;
            Level = level;
            TimeLeft = timeLeft;
        }

        public bool? IsCharging { get; }
        public float? Level { get; }
        public int? TimeLeft { get; }
    }
}
