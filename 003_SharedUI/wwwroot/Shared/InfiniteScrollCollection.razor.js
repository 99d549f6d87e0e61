// Asks .NET for more items when the end-of-list marker scrolls into view.
function scrollParent(el) {
    for (let p = el.parentElement; p; p = p.parentElement) {
        const style = getComputedStyle(p);
        if (/(auto|scroll)/.test(style.overflowY) && p.scrollHeight > p.clientHeight) return p;
    }
    return document.scrollingElement ?? document.documentElement;
}

export function initialize(lastItemIndicator, dotNetRef) {
    let observer = null;
    return {
        connectObserver() {
            if (observer) observer.disconnect();
            const root = scrollParent(lastItemIndicator);
            observer = new IntersectionObserver(entries => {
                if (entries.some(e => e.isIntersecting)) {
                    observer.disconnect();
                    observer = null;
                    dotNetRef.invokeMethodAsync('LoadMoreItems');
                }
            }, { root: root === document.scrollingElement || root === document.documentElement ? null : root });
            observer.observe(lastItemIndicator);
        },
        disconnectObserver() {
            observer?.disconnect();
            observer = null;
        },
        getCurrentScrollTop() {
            return Math.round(scrollParent(lastItemIndicator).scrollTop);
        },
        setScrollTop(top) {
            scrollParent(lastItemIndicator).scrollTop = top;
        }
    };
}
