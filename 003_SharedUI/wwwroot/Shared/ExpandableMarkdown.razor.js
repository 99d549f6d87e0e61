// Clamps rendered markdown and switches it between more and less, as ExpandableText does for plain text.
export {
    initializeExpandableText as initializeExpandableMarkdown,
    configureExpandableText as configureExpandableMarkdown,
    toggleExpandableText as toggleExpandableMarkdown
} from './ExpandableText.razor.js';
