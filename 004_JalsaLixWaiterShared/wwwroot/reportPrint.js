// For PrintReportButton: composes the report around the button (its .rp-page, else the main
// content) into a hidden print frame with the print sheet (reportPrint.css), a title and a stamp,
// then prints that frame, so the browser puts it on paper or saves it as a PDF.

let frame = null, veil = null;

const esc = s => String(s ?? '').replace(/[&<>"]/g, c => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' }[c]));
const settle = (el, event, ms) => new Promise(r => { const t = setTimeout(r, ms); el.addEventListener(event, () => { clearTimeout(t); r(); }, { once: true }); });

/** Covers the page with a short "Preparing the print…" while the tables switch to print mode. */
export function prepare(el, message) {
  restore();
  veil = document.createElement('div');
  veil.setAttribute('role', 'status');
  veil.textContent = message ?? '';
  veil.style.cssText = 'position:fixed;inset:0;z-index:3000;display:flex;align-items:center;justify-content:center;'
    + 'background:rgba(255,255,255,.7);color:#222;font:500 1rem/1.4 sans-serif;';
  document.body.appendChild(veil);
}

export function restore() {
  veil?.remove();
  veil = null;
}

/** Copies the report into the print frame. False when there is nothing on it to print. */
export async function compose(el, opts) {
  await new Promise(r => requestAnimationFrame(() => r()));
  const report = el?.closest?.('.rp-page') ?? el?.closest?.('.mud-main-content') ?? document.querySelector('.rp-page, .mud-main-content') ?? document.body;
  const copy = report.cloneNode(true);
  // Canvases (charts) and form values don't survive a clone: carry them over by position.
  const srcCanvas = report.querySelectorAll('canvas'), copyCanvas = copy.querySelectorAll('canvas');
  srcCanvas.forEach((c, i) => {
    try { const img = document.createElement('img'); img.src = c.toDataURL(); img.style.cssText = c.style.cssText; img.width = c.clientWidth || c.width; copyCanvas[i].replaceWith(img); }
    catch { copyCanvas[i].remove(); }
  });
  const srcInputs = report.querySelectorAll('input, textarea, select'), copyInputs = copy.querySelectorAll('input, textarea, select');
  srcInputs.forEach((x, i) => {
    const y = copyInputs[i];
    if (x instanceof HTMLSelectElement) [...y.options].forEach((o, j) => o.toggleAttribute('selected', x.options[j]?.selected));
    else if (x.type === 'checkbox' || x.type === 'radio') y.toggleAttribute('checked', x.checked);
    else if (x instanceof HTMLTextAreaElement) y.textContent = x.value;
    else y.setAttribute('value', x.value);
  });
  copy.querySelectorAll('.rp-noprint, script, .mud-overlay, .mud-snackbar-provider').forEach(n => n.remove());
  if (!copy.textContent.trim() && !copy.querySelector('img, svg')) return false;

  const sheets = [...document.querySelectorAll('link[rel="stylesheet"], style')]
    .map(n => n instanceof HTMLLinkElement ? `<link rel="stylesheet" href="${esc(n.href)}">` : n.outerHTML).join('');
  const sheet = opts?.css ? `<link rel="stylesheet" href="${esc(new URL(opts.css, document.baseURI).href)}">` : '';
  const html = `<!doctype html><html><head><meta charset="utf-8"><base href="${esc(document.baseURI)}">`
    + `<title>${esc(opts?.title)}</title>${sheets}${sheet}</head><body class="rp-print">`
    + `<header class="rp-print-head"><h1>${esc(opts?.title)}</h1><div class="rp-print-stamp">${esc(opts?.stamp)}</div></header>`
    + `<main class="rp-print-body">${copy.outerHTML}</main></body></html>`;

  frame?.remove();
  frame = document.createElement('iframe');
  frame.setAttribute('aria-hidden', 'true');
  frame.tabIndex = -1;
  frame.style.cssText = 'position:fixed;right:0;bottom:0;width:0;height:0;border:0;visibility:hidden;';
  frame.dataset.title = opts?.title ?? '';
  const loaded = settle(frame, 'load', 10000);
  frame.srcdoc = html;
  document.body.appendChild(frame);
  await loaded;
  // The stylesheets and pictures must be in before the print dialog lays the page out.
  const doc = frame.contentDocument;
  const waits = [...doc.querySelectorAll('link[rel="stylesheet"]')].filter(l => !l.sheet).map(l => settle(l, 'load', 5000));
  waits.push(...[...doc.images].filter(i => !i.complete).map(i => settle(i, 'load', 5000)));
  await Promise.all(waits);
  return true;
}

/** Opens the print dialog on the composed frame. The page title names the saved PDF meanwhile. */
export function print() {
  const f = frame;
  if (!f?.contentWindow) return;
  const title = document.title;
  document.title = f.dataset.title || title;
  let done = false;
  const finish = () => { if (done) return; done = true; document.title = title; if (frame === f) { f.remove(); frame = null; } };
  f.contentWindow.addEventListener('afterprint', () => setTimeout(finish, 0), { once: true });
  setTimeout(() => {
    try { f.contentWindow.focus(); f.contentWindow.print(); } catch { finish(); }
    setTimeout(finish, 60000); // a browser that never says afterprint
  }, 0);
}
