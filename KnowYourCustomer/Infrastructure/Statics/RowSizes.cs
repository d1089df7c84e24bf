/*
 * Standard row heights, given as doubles and as int views for code that needs whole numbers.
 */
namespace KnowYourCustomer.Infrastructure.Statics
{
    public static class RowSizes
    {
        public static readonly double LargeRowHeightDouble = 60;
        public static readonly double MediumRowHeightDouble = 44;
        public static readonly double SmallRowHeightDouble = 30;

        /// <summary>
        /// The cast truncates, but the values are whole, so 60 gives 60 with no loss.
        /// </summary>
        public static int LargeRowHeightInt { get { return (int)LargeRowHeightDouble; } }
        public static int MediumRowHeightInt { get { return (int)MediumRowHeightDouble; } }
        public static int SmallRowHeightInt { get { return (int)SmallRowHeightDouble; } }
    }
}
