// Embeds the chosen Power BI report or dashboard in the Ida dashboard.
import { powerbi, models } from '../../../PowerBI.Client/powerbi.js';

export function IdaEmbedPowerBI(type, embedToken, embedUrl, id, containerId) {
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
