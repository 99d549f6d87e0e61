// Runs an identity provider's sign-in or sign-out page in a pop-up window until it returns to the end address.
export function open(startUrl, endUrl) {
    const popup = window.open(startUrl, "oidc", "width=520,height=680");
    if (!popup) {
        return Promise.resolve(null);
    }
    return new Promise((resolve) => {
        const timer = setInterval(() => {
            if (popup.closed) {
                clearInterval(timer);
                resolve(null);
                return;
            }
            let href = "";
            try {
                href = popup.location.href;
            } catch {
                return;
            }
            if (href.startsWith(endUrl)) {
                clearInterval(timer);
                // The end address is the app itself: stop its loading before the window closes.
                popup.stop();
                popup.close();
                resolve(href);
            }
        }, 20);
    });
}
