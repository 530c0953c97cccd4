/*
 * Supplies a paged drag-and-drop grid with pages, item views and grid size, and receives the
 * user's drag edits: swaps within a page, moves to a neighbouring page, and deletion through a
 * drop zone.
 */
using System;
using Android.Views;
using MyCar.Droid.CustomViews;

namespace MyCar.Droid {
public interface PagedDragDropGridAdapter{
    int pageCount();
    int itemCountInPage(int page);
    View view(int page, int index);
    int rowCount();
    int columnCount();
    void printLayout();
    /// <summary>
    /// Item positions are given as a page index plus an index within that page.
    /// </summary>
    void swapItems(int pageIndex, int itemIndexA, int itemIndexB);
    void moveItemToPreviousPage(int pageIndex, int itemIndex);
    void moveItemToNextPage(int pageIndex, int itemIndex);
    void deleteItem(int pageIndex, int itemIndex);
    int deleteDropZoneLocation();
    bool showRemoveDropZone();
    int getPageWidth(int page);
    Java.Lang.Object getItemAt(int page, int index);
    bool disableZoomAnimationsOnChangePage();
}
}
