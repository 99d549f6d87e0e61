// Window functions that the components call through IJSRuntime by plain name.
(function () {
    const byId = id => (id ? document.getElementById(id) : null);
    const rect = el => {
        const r = el ? el.getBoundingClientRect() : new DOMRect();
        return {
            x: r.x, y: r.y, left: r.left, top: r.top, right: r.right, bottom: r.bottom, width: r.width, height: r.height,
            windowWidth: window.innerWidth, windowHeight: window.innerHeight, scrollX: window.scrollX, scrollY: window.scrollY
        };
    };
    const atBottom = el => el.scrollHeight - el.scrollTop - el.clientHeight <= 1;

    Object.assign(window, {
        GetElementById: id => byId(id),
        GetBoundingRect: el => rect(el),
        GetBoundingRectById: id => rect(byId(id)),
        GetProperty: (el, name) => (el ? el[name] : null),
        SetProperty: (el, name, value) => { if (el) el[name] = value; },
        GetPropertyById: (id, name) => { const el = byId(id); return el ? el[name] : false; },
        SetPropertyById: (id, name, value) => { const el = byId(id); if (el) el[name] = value; },
        GetTopOfElementById: id => { const el = byId(id); return el ? Math.round(el.getBoundingClientRect().top) : 0; },
        GetBottomOfElementById: id => { const el = byId(id); return el ? Math.round(el.getBoundingClientRect().bottom) : 0; },
        GetElementHeight: id => { const el = byId(id); return el ? Math.round(el.getBoundingClientRect().height) : 0; },
        GetElementWidth: id => { const el = byId(id); return el ? Math.round(el.getBoundingClientRect().width) : 0; },
        GetElementWidthByReference: el => (el && el.getBoundingClientRect ? Math.round(el.getBoundingClientRect().width) : 0),
        HasElementByParentIdAndName: (parentId, name) => !!byId(parentId)?.querySelector(name),
        QueryElementByParentIdAndName: (parentId, name) => byId(parentId)?.querySelector(name) ?? null,
        RemoveAttributeFromElement: (id, name) => byId(id)?.removeAttribute(name),
        SetFocusForElement: (id, focus) => {
            const el = byId(id);
            if (!el) return;
            const target = el.matches('input,textarea,select,button,[tabindex]') ? el : el.querySelector('input,textarea,select,button,[tabindex]') ?? el;
            focus ? target.focus() : target.blur();
        },
        ScrollElementIntoView: (id, behavior) => byId(id)?.scrollIntoView({ behavior: behavior || 'auto', block: 'nearest' }),
        ScrollElement: (id, left) => byId(id)?.scrollBy({ left: left, behavior: 'smooth' }),
        IsScrolledToBottom: id => { const el = byId(id); return el ? atBottom(el) : true; },
        HasVerticalScrollbar: id => { const el = byId(id); return el ? el.scrollHeight > el.clientHeight : false; },
        IsElementAtScrollLimit: id => {
            const el = byId(id);
            if (!el) return { left: true, right: true };
            return { left: el.scrollLeft <= 0, right: Math.ceil(el.scrollLeft + el.clientWidth) >= el.scrollWidth };
        },
        IsDivViewable: id => {
            const el = byId(id);
            if (!el) return false;
            const r = el.getBoundingClientRect();
            return r.width > 0 && r.height > 0 && r.bottom > 0 && r.right > 0 && r.top < window.innerHeight && r.left < window.innerWidth;
        }
    });
})();
