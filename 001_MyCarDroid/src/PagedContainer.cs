/*
 * Paged scroll container: jump or step between pages, query the current page, and switch scrolling
 * on or off.
 */
namespace MyCar.Droid {
public interface PagedContainer{
    void scrollToPage(int page);
    void scrollLeft();
    void scrollRight();
    int currentPage();
    void enableScroll();
    void disableScroll();
    bool canScrollToNextPage();
    bool canScrollToPreviousPage();
}
}
