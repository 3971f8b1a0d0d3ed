// Shared by supportPhotos.js, supportVoice.js, supportVideo.js and supportDraft.js (the support
// pickers, the voice recorder and SupportDrafts): the browser-side store of picked/recorded media.
// The bytes never cross to .NET; C# holds only a handle. One module instance serves all of them,
// because every importer resolves the same URL.

const items = new Map();
let next = 0;

/** Keeps an item ({ blob, ...meta }) and gives it a handle and an object URL. */
export function put(item) {
  const handle = `m${++next}-${Math.random().toString(36).slice(2, 8)}`;
  item.url = URL.createObjectURL(item.blob);
  if (item.poster) item.posterUrl = URL.createObjectURL(item.poster);
  items.set(handle, item);
  return handle;
}

export const get = handle => items.get(handle);

/** Lets go of items; accepts handles spread or as arrays (C# passes both shapes). */
export function drop(...handles) {
  for (const h of handles.flat(2)) {
    const it = items.get(h);
    if (!it) continue;
    URL.revokeObjectURL(it.url);
    if (it.posterUrl) URL.revokeObjectURL(it.posterUrl);
    items.delete(h);
  }
}

/** PUTs a blob to a reserved URL; onProgress(percent) while it goes. Resolves { ok, status }. */
export function putBlob(url, blob, onProgress) {
  return new Promise(resolve => {
    const x = new XMLHttpRequest();
    x.open('PUT', url);
    if (blob.type) x.setRequestHeader('Content-Type', blob.type);
    if (onProgress) x.upload.onprogress = e => e.lengthComputable && onProgress(Math.floor(e.loaded * 100 / e.total));
    x.onload = () => resolve({ ok: x.status >= 200 && x.status < 300, status: x.status });
    x.onerror = x.ontimeout = x.onabort = () => resolve({ ok: false, status: 0 });
    x.send(blob);
  });
}

/** The getUserMedia failure as the components name it. */
export function mediaError(e) {
  switch (e?.name) {
    case 'NotAllowedError': case 'SecurityError': return 'not-allowed';
    case 'NotFoundError': case 'OverconstrainedError': return 'no-device';
    case 'NotReadableError': case 'AbortError': return 'busy-device';
    default: return 'unsupported';
  }
}

/** The first MediaRecorder type this browser can write, or '' to let it choose. */
export function recorderType(types) {
  return types.find(t => MediaRecorder.isTypeSupported?.(t)) ?? '';
}

/** Draws a source (bitmap, video, canvas) into an encoded image no longer than maxPx on its long
 *  edge and no bigger than maxBytes. Resolves { blob, width, height } or null. */
export async function encode(src, w, h, maxPx, maxBytes, png) {
  let scale = Math.min(1, maxPx / Math.max(w, h));
  for (let round = 0; round < 6; round++, scale *= 0.8) {
    const cw = Math.max(1, Math.round(w * scale)), ch = Math.max(1, Math.round(h * scale));
    const c = document.createElement('canvas');
    c.width = cw; c.height = ch;
    const g = c.getContext('2d');
    g.fillStyle = '#fff'; g.fillRect(0, 0, cw, ch); // JPEG has no transparency
    g.drawImage(src, 0, 0, cw, ch);
    const tries = png ? ['png', 0.9, 0.75, 0.6] : [0.9, 0.8, 0.7, 0.6];
    for (const q of tries) {
      const blob = await new Promise(r => q === 'png' ? c.toBlob(r, 'image/png') : c.toBlob(r, 'image/jpeg', q));
      if (blob && blob.size <= maxBytes) return { blob, width: cw, height: ch };
    }
  }
  return null;
}
