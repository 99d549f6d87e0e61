// Clamps a text to a few lines and switches it between more and less.
const isClamped = el => el.scrollHeight > el.clientHeight + 1;

function setText(el, value) {
    const walker = document.createTreeWalker(el, NodeFilter.SHOW_TEXT);
    const node = walker.nextNode();
    if (node) node.nodeValue = value ?? '';
    else el.textContent = value ?? '';
}

export function initializeExpandableText(textId, buttonId, moreText, clampClass) {
    const text = document.getElementById(textId);
    const button = document.getElementById(buttonId);
    if (text && clampClass) text.classList.add(clampClass);
    if (button) setText(button, moreText);
}

export function configureExpandableText(textId, buttonId) {
    const text = document.getElementById(textId);
    const button = document.getElementById(buttonId);
    if (!text) return false;
    const show = isClamped(text);
    if (button) button.style.display = show ? '' : 'none';
    return show;
}

export function toggleExpandableText(textId, buttonId, moreText, lessText, clampClass) {
    const text = document.getElementById(textId);
    const button = document.getElementById(buttonId);
    if (!text) return;
    const expand = text.classList.contains(clampClass);
    text.classList.toggle(clampClass, !expand);
    if (button) setText(button, expand ? lessText : moreText);
}
