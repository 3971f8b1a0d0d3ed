// For VoiceNoteRecorder: records voice notes with MediaRecorder, reports the clock
// (OnVoiceTick) and a recording that ended by itself (OnVoiceStopped), keeps the clips in
// supportMedia.js and PUTs them to their reserved upload URLs.
import { put, get, drop, putBlob, mediaError, recorderType } from './supportMedia.js';

const TYPES = ['audio/webm;codecs=opus', 'audio/ogg;codecs=opus', 'audio/mp4', 'audio/webm'];
let live = null; // { rec, stream, chunks, bytes, started, timer, reason, done, ref, maxBytes }

export const isSupported = () => !!(window.MediaRecorder && navigator.mediaDevices?.getUserMedia);

/** Asks for the microphone and starts recording. Resolves StartAnswer { ok, error }. */
export async function start(dotnetRef, maxSeconds, maxBytes) {
  if (live) return { ok: false, error: 'busy-device' };
  if (!isSupported()) return { ok: false, error: 'unsupported' };
  let stream;
  try { stream = await navigator.mediaDevices.getUserMedia({ audio: true }); }
  catch (e) { return { ok: false, error: mediaError(e) }; }
  let rec;
  try { const type = recorderType(TYPES); rec = new MediaRecorder(stream, type ? { mimeType: type } : undefined); }
  catch { stream.getTracks().forEach(t => t.stop()); return { ok: false, error: 'format' }; }

  const s = live = { rec, stream, chunks: [], bytes: 0, started: Date.now(), reason: null, ref: dotnetRef, maxBytes };
  s.done = new Promise(resolve => { rec.onstop = () => resolve(finish(s)); });
  rec.ondataavailable = e => {
    if (!e.data?.size) return;
    s.chunks.push(e.data); s.bytes += e.data.size;
    if (s.bytes >= maxBytes * 0.95) end(s, 'size');
  };
  rec.onerror = () => end(s, 'ended');
  stream.getTracks().forEach(t => t.onended = () => end(s, 'ended'));
  s.timer = setInterval(() => {
    const secs = Math.floor((Date.now() - s.started) / 1000);
    dotnetRef.invokeMethodAsync('OnVoiceTick', secs).catch(() => { });
    if (secs >= maxSeconds) end(s, 'limit');
  }, 1000);
  rec.start(1000);
  return { ok: true, error: null };
}

/** A recording that stops by itself reports its clip through OnVoiceStopped. */
function end(s, reason) {
  if (s.reason || s.rec.state === 'inactive') return;
  s.reason = reason;
  s.rec.stop();
  s.done.then(note => s.cancelled || s.ref.invokeMethodAsync('OnVoiceStopped', note).catch(() => { }));
}

function finish(s) {
  clearInterval(s.timer);
  s.stream.getTracks().forEach(t => t.stop());
  if (live === s) live = null;
  const seconds = Math.max(1, Math.round((Date.now() - s.started) / 1000));
  const type = (s.rec.mimeType || s.chunks[0]?.type || 'audio/webm').split(';')[0];
  const blob = new Blob(s.chunks, { type });
  const none = error => ({ handle: null, url: null, type, seconds, bytes: blob.size, reason: s.reason, error });
  if (s.cancelled) return none('cancelled');
  if (!blob.size) return none('empty');
  if (blob.size > s.maxBytes) return none('too-large');
  const item = { kind: 'voice', blob, type, seconds };
  const handle = put(item);
  return { handle, url: item.url, type, seconds, bytes: blob.size, reason: s.reason, error: null };
}

/** Stops the recording (the Stop button) and resolves its VoiceNote. */
export async function stop() {
  const s = live;
  if (!s) return null;
  if (s.rec.state !== 'inactive') s.rec.stop();
  return s.done;
}

/** Drops a recording underway without keeping it. */
export async function cancel() {
  const s = live;
  if (!s) return;
  s.cancelled = true;
  if (s.rec.state !== 'inactive') s.rec.stop();
  await s.done;
}

export function remove(handle) { drop(handle); }

export function clear(...handles) { drop(handles); }

/** PUTs a clip to its upload URL. Resolves PhotoPut { ok, status }. */
export async function upload(handle, url, type) {
  const it = get(handle);
  if (!it) return { ok: false, status: 0 };
  return putBlob(url, it.blob.type ? it.blob : new Blob([it.blob], { type }));
}
