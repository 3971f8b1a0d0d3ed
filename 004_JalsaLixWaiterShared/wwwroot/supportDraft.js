// For SupportDrafts: keeps a support request still being written in IndexedDB on this device,
// keyed by account and draft key, with the photos, voice notes and videos it carries (their
// blobs are taken from, and restored into, supportMedia.js by handle).
import { put, get } from './supportMedia.js';

const DB = 'jalsalix-support-drafts', STORE = 'drafts';
let db = null;

function openDb() {
  return db ??= new Promise((resolve, reject) => {
    const req = indexedDB.open(DB, 1);
    req.onupgradeneeded = () => req.result.createObjectStore(STORE, { keyPath: 'id' });
    req.onsuccess = () => resolve(req.result);
    req.onerror = () => { db = null; reject(req.error); };
  });
}

async function run(mode, work) {
  const tx = (await openDb()).transaction(STORE, mode);
  const result = work(tx.objectStore(STORE));
  return new Promise((resolve, reject) => {
    tx.oncomplete = () => resolve(result.result);
    tx.onerror = tx.onabort = () => reject(tx.error);
  });
}

const idOf = (account, key) => `${account}\n${key}`;
const isBlob = b => b instanceof Blob;

export async function available() {
  try { await openDb(); return true; } catch { return false; }
}

/** Saves the draft. Answers 1, or 2 when the words were kept but the video found no room. */
export async function save(account, key, content) {
  const record = {
    id: idOf(account, key), account, key, savedUtc: Date.now(),
    siteId: content.siteId ?? '', text: content.text ?? '',
    photos: (content.photos ?? []).map(p => ({ p, it: get(p.handle) })).filter(x => x.it).map(({ p, it }) =>
      ({ blob: it.blob, thumb: it.thumb ?? null, width: p.width, height: p.height, originalWidth: p.originalWidth, originalHeight: p.originalHeight, name: p.name ?? null })),
    voice: (content.voice ?? []).map(v => ({ v, it: get(v.handle) })).filter(x => x.it).map(({ v, it }) =>
      ({ blob: it.blob, type: v.type || it.type, seconds: v.seconds })),
    video: (content.video ?? []).map(v => get(v.handle)).filter(Boolean).map(it =>
      ({ blob: it.blob, type: it.type, seconds: it.seconds, poster: it.poster ?? null, frames: it.frames ?? [], frameTimes: it.frameTimes ?? [], sound: it.sound ?? null, soundType: it.soundType ?? null, name: it.name ?? null })),
  };
  try {
    await run('readwrite', s => s.put(record));
    return 1;
  } catch (e) {
    if (!record.video.length || e?.name !== 'QuotaExceededError') throw e;
    record.video = [];
    await run('readwrite', s => s.put(record));
    return 2;
  }
}

const read = (account, key) => run('readonly', s => s.get(idOf(account, key)));

/** What the draft under this key is, for offering it back (DraftInfo), or null. */
export async function peek(account, key) {
  const r = await read(account, key);
  if (!r) return null;
  return { key: r.key, savedUtc: r.savedUtc, siteId: r.siteId, text: r.text, photos: r.photos.length, voice: r.voice.length, video: r.video?.length ?? 0 };
}

/** Brings the draft back (RestoredDraft): its media are put back in the store under new handles. */
export async function restore(account, key, maxPhotos, maxVoice, maxVideos) {
  const r = await read(account, key);
  if (!r) return null;
  let broken = 0;
  const photos = [], voice = [], video = [];
  for (const p of r.photos.slice(0, Math.max(0, maxPhotos))) {
    if (!isBlob(p.blob)) { broken++; continue; }
    const it = { kind: 'photo', blob: p.blob, thumb: isBlob(p.thumb) ? p.thumb : null, width: p.width, height: p.height, originalWidth: p.originalWidth, originalHeight: p.originalHeight, name: p.name ?? 'photo' };
    const handle = put(it);
    photos.push({ handle, url: it.url, width: it.width, height: it.height, bytes: it.blob.size, originalWidth: it.originalWidth, originalHeight: it.originalHeight, name: it.name, error: null });
  }
  for (const v of r.voice.slice(0, Math.max(0, maxVoice))) {
    if (!isBlob(v.blob)) { broken++; continue; }
    const it = { kind: 'voice', blob: v.blob, type: v.type, seconds: v.seconds };
    const handle = put(it);
    voice.push({ handle, url: it.url, type: it.type, seconds: it.seconds, bytes: it.blob.size, reason: null, error: null });
  }
  for (const v of (r.video ?? []).slice(0, Math.max(0, maxVideos))) {
    if (!isBlob(v.blob)) { broken++; continue; }
    const frames = (v.frames ?? []).filter(isBlob);
    const it = { kind: 'video', blob: v.blob, type: v.type, seconds: v.seconds, poster: isBlob(v.poster) ? v.poster : null, frames, frameTimes: (v.frameTimes ?? []).slice(0, frames.length), sound: isBlob(v.sound) ? v.sound : null, soundType: isBlob(v.sound) ? v.soundType : null, name: v.name ?? null };
    const handle = put(it);
    video.push({ handle, url: it.url, poster: it.posterUrl ?? null, type: it.type, seconds: it.seconds, bytes: it.blob.size, frameTimes: it.frameTimes, soundType: it.soundType, reason: null, name: it.name, error: null });
  }
  return { key: r.key, savedUtc: r.savedUtc, siteId: r.siteId, text: r.text, photos, voice, broken, video };
}

export async function discard(account, key) {
  await run('readwrite', s => s.delete(idOf(account, key)));
}

/** Deletes every draft that is not this account's (all of them when account is null). */
export async function keepOnly(account) {
  await run('readwrite', s => {
    const req = s.openCursor();
    req.onsuccess = () => {
      const c = req.result;
      if (!c) return;
      if (account == null || c.value.account !== account) c.delete();
      c.continue();
    };
    return req;
  });
}
