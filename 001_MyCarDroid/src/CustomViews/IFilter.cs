/*
 * Describes a list filter with display data, a running match Count and an active flag, plus a
 * typed MatchFilter test that ListAdapterTacho calls per item.
 */
namespace MyCar.Droid.CustomViews
{
    public interface IFilter
    {
        int ActiveImageResourceId { get; }
        string Text { get; }
        int Count { get; set; }
        bool IsActive { get; set; }
    }

    public interface IFilter<T>: IFilter
    {
        bool MatchFilter(T item);
    }
}
