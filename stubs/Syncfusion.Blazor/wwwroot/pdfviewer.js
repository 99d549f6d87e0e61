// Stand-in for the Syncfusion.Blazor package: fetches a PDF into a blob URL for the browser's viewer and counts its pages.
export async function load(path) {
    const response = await fetch(path);
    if (!response.ok) {
        throw new Error(`${response.status} ${response.statusText}`);
    }
    const bytes = new Uint8Array(await response.arrayBuffer());
    const text = new TextDecoder('latin1').decode(bytes);
    let pageCount = (text.match(/\/Type\s*\/Page(?![A-Za-z])/g) || []).length;
    if (pageCount === 0) {
        for (const match of text.matchAll(/\/Count\s+(\d+)/g)) {
            pageCount = Math.max(pageCount, Number(match[1]));
        }
    }
    const url = URL.createObjectURL(new Blob([bytes], { type: 'application/pdf' }));
    return { url, pageCount };
}

export function unload(url) {
    URL.revokeObjectURL(url);
}
