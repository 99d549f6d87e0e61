// Clamps rendered markdown and switches it between more and less.
const isClamped = el => el.scrollHeight > el.clientHeight + 1;

function setText(el, value) {
    const walker = document.createTreeWalker(el, NodeFilter.SHOW_TEXT);
    const node = walker.nextNode();
    if (node) node.nodeValue = value ?? '';
    else el.textContent = value ?? '';
}

export function initializeExpandableMarkdown(divId, buttonId, moreText, clampClass) {
    const div = document.getElementById(divId);
    const button = document.getElementById(buttonId);
    if (div && clampClass) div.classList.add(clampClass);
    if (button) setText(button, moreText);
}

export function configureExpandableMarkdown(divId, buttonId) {
    const div = document.getElementById(divId);
    const button = document.getElementById(buttonId);
    if (!div) return false;
    const show = isClamped(div);
    if (button) button.style.display = show ? '' : 'none';
    return show;
}

export function toggleExpandableMarkdown(divId, buttonId, moreText, lessText, clampClass) {
    const div = document.getElementById(divId);
    const button = document.getElementById(buttonId);
    if (!div) return;
    const expand = div.classList.contains(clampClass);
    div.classList.toggle(clampClass, !expand);
    if (button) setText(button, expand ? lessText : moreText);
}
