// For SupportPhotoPicker (and SupportNew's device context): reads picked or pasted pictures,
// resizes them in the browser, keeps them in supportMedia.js as blobs and PUTs them (with a
// thumbnail) to the reserved upload URLs.
import { put, get, drop, putBlob, encode } from './supportMedia.js';

const THUMB_PX = 320;
const pastes = new Map(); // id -> { region, handler, files }
let nextPaste = 0;

export const coarsePointer = () => matchMedia('(pointer: coarse)').matches;

/** Reads one picture file into a PickedPhoto. */
async function read(file, maxPx, maxBytes) {
  const fail = error => ({ handle: null, url: null, width: 0, height: 0, bytes: file.size, originalWidth: 0, originalHeight: 0, name: file.name || 'photo', error });
  let bmp;
  try { bmp = await createImageBitmap(file); } catch { return fail('unreadable'); }
  try {
    const png = file.type === 'image/png';
    const big = await encode(bmp, bmp.width, bmp.height, maxPx, maxBytes, png);
    if (!big) return fail('too-large');
    const thumb = await encode(bmp, bmp.width, bmp.height, THUMB_PX, maxBytes, false);
    const item = { kind: 'photo', blob: big.blob, thumb: thumb?.blob ?? null, width: big.width, height: big.height, originalWidth: bmp.width, originalHeight: bmp.height, name: file.name || 'photo' };
    const handle = put(item);
    return photoOf(handle, item);
  } catch { return fail('unreadable'); }
  finally { bmp.close?.(); }
}

/** The PickedPhoto shape C# deserializes. */
function photoOf(handle, it) {
  return { handle, url: it.url, width: it.width, height: it.height, bytes: it.blob.size, originalWidth: it.originalWidth, originalHeight: it.originalHeight, name: it.name, error: null };
}

async function readAll(files, maxPx, maxBytes, room, mixed) {
  const out = [];
  for (const f of files) {
    const image = f.type.startsWith('image/');
    if (!image && mixed) continue; // the video picker takes it
    if (!image) out.push({ handle: null, url: null, width: 0, height: 0, bytes: f.size, originalWidth: 0, originalHeight: 0, name: f.name, error: 'format' });
    else if (room <= 0) out.push({ handle: null, url: null, width: 0, height: 0, bytes: f.size, originalWidth: 0, originalHeight: 0, name: f.name, error: 'skipped' });
    else { const p = await read(f, maxPx, maxBytes); if (!p.error) room--; out.push(p); }
  }
  return out;
}

/** Reads what a file input holds. A mixed input is shared with the video picker, so its own
 *  caller clears it afterwards; otherwise it is cleared here so the same file can be picked again. */
export async function pick(input, maxPx, maxBytes, room, mixed) {
  const files = [...(input?.files ?? [])];
  try { return await readAll(files, maxPx, maxBytes, room, mixed); }
  finally { if (!mixed && input) input.value = ''; }
}

/** Listens for pictures pasted into the element with this id; tells .NET through PastedAsync. */
export function listenPaste(regionId, dotnetRef) {
  const id = ++nextPaste;
  const entry = { files: [] };
  entry.handler = e => {
    if (!(e.target instanceof Element) || !e.target.closest('#' + CSS.escape(regionId))) return;
    const files = [...(e.clipboardData?.files ?? [])].filter(f => f.type.startsWith('image/'));
    if (!files.length) return;
    // A picture alone would paste nothing useful into the text; text with it still pastes.
    if (!e.clipboardData.getData('text/plain')) e.preventDefault();
    entry.files.push(...files);
    dotnetRef.invokeMethodAsync('PastedAsync').catch(() => { });
  };
  document.addEventListener('paste', entry.handler, true);
  pastes.set(id, entry);
  return id;
}

export function unlistenPaste(id) {
  const entry = pastes.get(id);
  if (entry) document.removeEventListener('paste', entry.handler, true);
  pastes.delete(id);
}

/** Reads the pictures pasted since the last call. */
export async function pickPasted(id, maxPx, maxBytes, room) {
  const entry = pastes.get(id);
  if (!entry) return [];
  const files = entry.files.splice(0);
  return readAll(files, maxPx, maxBytes, room, false);
}

export function clearInput(input) { if (input) input.value = ''; }

export function remove(handle) { drop(handle); }

export function clear(...handles) { drop(handles); }

/** PUTs the photo to its URL and its thumbnail to thumbUrl. Resolves PhotoPut { ok, status }. */
export async function upload(handle, url, thumbUrl) {
  const it = get(handle);
  if (!it) return { ok: false, status: 0 };
  const main = await putBlob(url, it.blob);
  if (!main.ok || !thumbUrl || !it.thumb) return main;
  return putBlob(thumbUrl, it.thumb);
}

/** What the request records about this device (SupportNew.BrowserContext). */
export function context() {
  const ua = navigator.userAgent;
  const mobile = navigator.userAgentData?.mobile ?? /Mobi|Android|iPhone|iPad/i.test(ua);
  const tablet = /iPad|Tablet/i.test(ua) || (/Android/i.test(ua) && !/Mobile/i.test(ua));
  const browser = /Edg\//.test(ua) ? 'Edge' : /OPR\//.test(ua) ? 'Opera' : /SamsungBrowser/.test(ua) ? 'Samsung Internet'
    : /Firefox\//.test(ua) ? 'Firefox' : /Chrome\//.test(ua) ? 'Chrome' : /Safari\//.test(ua) ? 'Safari' : null;
  return {
    userAgent: ua,
    screen: `${screen.width}x${screen.height} @${devicePixelRatio}x`,
    language: navigator.language ?? null,
    timeZone: Intl.DateTimeFormat().resolvedOptions().timeZone ?? null,
    device: tablet ? 'Tablet' : mobile ? 'Phone' : 'Computer',
    browser,
  };
}
