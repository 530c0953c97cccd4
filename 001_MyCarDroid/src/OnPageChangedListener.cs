/*
 * Callback reporting a PagedDragDropGrid's new page number.
 */
namespace MyCar.Droid {
public interface OnPageChangedListener{
    void onPageChanged(PagedDragDropGrid sender, int newPageNumber);
}
}
