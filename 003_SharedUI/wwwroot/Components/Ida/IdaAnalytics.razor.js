// Embeds the chosen Power BI report or dashboard in the Ida dashboard, as the Analytics page does.
export { EmbedPowerBI as IdaEmbedPowerBI } from '../../Pages/Analytics.razor.js';
