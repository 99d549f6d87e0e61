// Embeds the chosen Power BI report or dashboard on the Analytics page.
import { powerbi, models } from '../../PowerBI.Client/powerbi.js';

export function EmbedPowerBI(type, embedToken, embedUrl, id, containerId) {
    const container = document.getElementById(containerId);
    if (!container) return;
    powerbi.reset(container);
    powerbi.embed(container, {
        type, id, embedUrl, accessToken: embedToken,
        tokenType: models.TokenType.Embed,
        permissions: models.Permissions.Read,
        settings: { panes: { filters: { visible: false } }, background: 1 }
    });
}
