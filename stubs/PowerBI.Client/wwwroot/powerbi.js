// Stands in for the powerbi-client package: embeds a report or dashboard in an iframe at its embed URL and hands it the embed token.
export const models = {
    TokenType: { Aad: 0, Embed: 1 },
    Permissions: { Read: 0, ReadWrite: 1, Copy: 2, Create: 4, All: 7 },
    ViewMode: { View: 0, Edit: 1 }
};

class Embed {
    constructor(element, config) {
        this.element = element;
        this.config = config;
        this.handlers = new Map();
        this.iframe = document.createElement('iframe');
        this.iframe.style.cssText = 'width:100%;height:100%;border:0';
        this.iframe.allowFullscreen = true;
        this.iframe.title = config.type + ' ' + (config.id ?? '');
        this.iframe.addEventListener('load', () => {
            this.iframe.contentWindow?.postMessage({
                method: 'POST', url: `/${config.type}/load`,
                body: { id: config.id, accessToken: config.accessToken, tokenType: config.tokenType, permissions: config.permissions, settings: config.settings }
            }, new URL(config.embedUrl, location.href).origin);
            this.emit('loaded', {});
        });
        this.iframe.addEventListener('error', () => this.emit('error', { message: 'Embed URL could not be loaded.' }));
        this.iframe.src = config.embedUrl;
        element.replaceChildren(this.iframe);
    }

    on(event, handler) {
        if (!this.handlers.has(event)) this.handlers.set(event, new Set());
        this.handlers.get(event).add(handler);
    }

    off(event, handler) {
        handler ? this.handlers.get(event)?.delete(handler) : this.handlers.delete(event);
    }

    emit(event, detail) {
        this.handlers.get(event)?.forEach(h => h({ type: event, detail }));
    }

    setAccessToken(accessToken) {
        this.config.accessToken = accessToken;
        this.iframe.contentWindow?.postMessage({ method: 'POST', url: '/report/token', body: { accessToken } }, '*');
        return Promise.resolve();
    }
}

const embeds = new WeakMap();

export const powerbi = {
    embed(element, config) {
        if (!config?.embedUrl) throw new Error('embedUrl is required.');
        if (!config.accessToken) throw new Error('accessToken is required.');
        const embed = new Embed(element, { type: 'report', ...config });
        embeds.set(element, embed);
        return embed;
    },
    get(element) {
        const embed = embeds.get(element);
        if (!embed) throw new Error('No Power BI embed in this element.');
        return embed;
    },
    reset(element) {
        embeds.delete(element);
        element.replaceChildren();
    }
};
