// For SupportVideoPicker: records a video with the camera (MediaRecorder, with a separate sound
// track) or reads one picked from the gallery, takes still frames and a poster from it, keeps it
// in supportMedia.js and PUTs video, sound and frames to their reserved URLs, reporting the
// clock (OnVideoTick), a recording that ended by itself (OnVideoStopped) and upload progress
// (OnUploadProgress).
import { put, get, drop, putBlob, mediaError, recorderType, encode } from './supportMedia.js';

const VIDEO_TYPES = ['video/webm;codecs=vp9,opus', 'video/webm;codecs=vp8,opus', 'video/webm', 'video/mp4'];
const SOUND_TYPES = ['audio/webm;codecs=opus', 'audio/ogg;codecs=opus', 'audio/mp4', 'audio/webm'];
const POSTER_PX = 480;
let live = null;

export async function canRecord() {
  if (!window.MediaRecorder || !navigator.mediaDevices?.getUserMedia) return false;
  try { return (await navigator.mediaDevices.enumerateDevices()).some(d => d.kind === 'videoinput'); }
  catch { return false; }
}

const wait = (target, event, ms) => new Promise(resolve => {
  const t = setTimeout(() => resolve(false), ms);
  target.addEventListener(event, () => { clearTimeout(t); resolve(true); }, { once: true });
});

/** Opens a video blob off-screen; null when this browser cannot decode it. */
async function open(blob) {
  const v = document.createElement('video');
  v.muted = true; v.playsInline = true; v.preload = 'auto';
  v.src = URL.createObjectURL(blob);
  const ok = await Promise.race([wait(v, 'loadedmetadata', 15000), new Promise(r => v.onerror = () => r(false))]);
  if (!ok || !v.videoWidth) { URL.revokeObjectURL(v.src); return null; }
  if (!isFinite(v.duration)) { // a recorder's WebM has no duration until it has been read through
    v.currentTime = 1e9;
    await wait(v, 'durationchange', 5000);
  }
  return v;
}

/** Still frames spread over the video, and a poster from the first of them. */
async function stills(blob, knownSeconds, maxFrames, maxPx, maxBytes) {
  const out = { frames: [], frameTimes: [], poster: null, duration: knownSeconds || 0 };
  const v = await open(blob);
  if (!v) return out;
  try {
    const duration = isFinite(v.duration) && v.duration > 0 ? v.duration : knownSeconds;
    out.duration = duration || 0;
    const n = duration > 0 ? Math.min(Math.max(0, maxFrames), Math.max(1, Math.ceil(duration))) : 0;
    for (let i = 0; i < n; i++) {
      const at = (i + 0.5) * duration / n;
      v.currentTime = at;
      if (!await wait(v, 'seeked', 5000)) break;
      const still = await encode(v, v.videoWidth, v.videoHeight, maxPx, maxBytes, false);
      if (!still) continue;
      if (!out.poster) out.poster = (await encode(v, v.videoWidth, v.videoHeight, POSTER_PX, maxBytes, false))?.blob ?? null;
      out.frames.push(still.blob);
      out.frameTimes.push(Math.round(at * 1000));
    }
  } finally { URL.revokeObjectURL(v.src); v.removeAttribute('src'); v.load(); }
  return out;
}

/** Keeps a video and answers the PickedVideo C# deserializes. */
function keep(blob, type, seconds, shots, sound, reason, name) {
  const item = { kind: 'video', blob, type, seconds, poster: shots.poster, frames: shots.frames, frameTimes: shots.frameTimes, sound: sound ?? null, soundType: sound ? sound.type : null, name: name ?? null };
  const handle = put(item);
  return videoOf(handle, item, reason);
}

function videoOf(handle, it, reason) {
  return { handle, url: it.url, poster: it.posterUrl ?? null, type: it.type, seconds: it.seconds, bytes: it.blob.size, frameTimes: it.frameTimes, soundType: it.soundType, reason: reason ?? null, name: it.name, error: null };
}

const refused = (error, seconds, bytes, name) => ({ handle: null, url: null, poster: null, type: '', seconds, bytes, frameTimes: null, soundType: null, reason: null, name: name ?? null, error });

/** Starts the camera into the preview element and records. Resolves StartAnswer { ok, error }. */
export async function start(dotnetRef, preview, maxSeconds, maxBytes, maxFrames, maxPhotoPx, maxPhotoBytes) {
  if (live) return { ok: false, error: 'busy-device' };
  if (!window.MediaRecorder || !navigator.mediaDevices?.getUserMedia) return { ok: false, error: 'unsupported' };
  const video = { facingMode: { ideal: 'environment' }, width: { ideal: 1280 }, height: { ideal: 720 } };
  let stream;
  try { stream = await navigator.mediaDevices.getUserMedia({ video, audio: true }); }
  catch (e) {
    // No microphone: film without sound rather than not at all.
    if (e?.name !== 'NotFoundError') return { ok: false, error: mediaError(e) };
    try { stream = await navigator.mediaDevices.getUserMedia({ video }); }
    catch (e2) { return { ok: false, error: mediaError(e2) }; }
  }
  let rec, soundRec = null;
  try {
    const type = recorderType(VIDEO_TYPES);
    rec = new MediaRecorder(stream, type ? { mimeType: type } : undefined);
    const audio = stream.getAudioTracks();
    if (audio.length) {
      const st = recorderType(SOUND_TYPES);
      try { soundRec = new MediaRecorder(new MediaStream(audio), st ? { mimeType: st } : undefined); } catch { soundRec = null; }
    }
  } catch { stream.getTracks().forEach(t => t.stop()); return { ok: false, error: 'format' }; }

  try { if (preview) { preview.srcObject = stream; preview.muted = true; await preview.play().catch(() => { }); } } catch { }

  const s = live = { rec, soundRec, stream, preview, chunks: [], sound: [], bytes: 0, started: Date.now(), reason: null, ref: dotnetRef, maxBytes, maxFrames, maxPhotoPx, maxPhotoBytes };
  const soundDone = soundRec ? new Promise(r => soundRec.onstop = r) : Promise.resolve();
  s.done = new Promise(resolve => { rec.onstop = () => soundDone.then(() => finish(s)).then(resolve, () => resolve(refused('unreadable', 0, 0))); });
  rec.ondataavailable = e => {
    if (!e.data?.size) return;
    s.chunks.push(e.data); s.bytes += e.data.size;
    if (s.bytes >= maxBytes * 0.95) end(s, 'size');
  };
  if (soundRec) soundRec.ondataavailable = e => e.data?.size && s.sound.push(e.data);
  rec.onerror = () => end(s, 'ended');
  stream.getVideoTracks().forEach(t => t.onended = () => end(s, 'ended'));
  s.timer = setInterval(() => {
    const secs = Math.floor((Date.now() - s.started) / 1000);
    dotnetRef.invokeMethodAsync('OnVideoTick', secs).catch(() => { });
    if (secs >= maxSeconds) end(s, 'limit');
  }, 1000);
  rec.start(1000);
  soundRec?.start(1000);
  return { ok: true, error: null };
}

function halt(s) {
  if (s.rec.state !== 'inactive') s.rec.stop();
  if (s.soundRec && s.soundRec.state !== 'inactive') s.soundRec.stop();
}

/** A recording that stops by itself reports its video through OnVideoStopped. */
function end(s, reason) {
  if (s.reason || s.rec.state === 'inactive') return;
  s.reason = reason;
  halt(s);
  s.done.then(v => s.cancelled || s.ref.invokeMethodAsync('OnVideoStopped', v).catch(() => { }));
}

async function finish(s) {
  clearInterval(s.timer);
  s.stream.getTracks().forEach(t => t.stop());
  try { if (s.preview) s.preview.srcObject = null; } catch { }
  if (live === s) live = null;
  const seconds = Math.max(1, Math.round((Date.now() - s.started) / 1000));
  const type = (s.rec.mimeType || s.chunks[0]?.type || 'video/webm').split(';')[0];
  const blob = new Blob(s.chunks, { type });
  if (s.cancelled) return refused('cancelled', seconds, blob.size);
  if (!blob.size) return refused('empty', seconds, 0);
  if (blob.size > s.maxBytes) return refused('too-large', seconds, blob.size);
  const sound = s.sound.length ? new Blob(s.sound, { type: (s.soundRec.mimeType || s.sound[0].type).split(';')[0] }) : null;
  const shots = await stills(blob, seconds, s.maxFrames, s.maxPhotoPx, s.maxPhotoBytes);
  return keep(blob, type, seconds, shots, sound, s.reason);
}

/** Stops the recording (the Stop button) and resolves its PickedVideo. */
export async function stop() {
  const s = live;
  if (!s) return null;
  halt(s);
  return s.done;
}

/** Turns the camera off and drops what was being recorded. */
export async function cancel() {
  const s = live;
  if (!s) return;
  s.cancelled = true;
  halt(s);
  await s.done;
}

/** Reads the videos a file input holds (only the videos, when it is shared with the photo picker). */
export async function pick(input, maxSeconds, maxBytes, maxFrames, maxPhotoPx, maxPhotoBytes, room, mixed) {
  const out = [];
  try {
    for (const f of [...(input?.files ?? [])]) {
      const video = f.type.startsWith('video/') || /\.(mp4|mov|m4v|webm)$/i.test(f.name);
      if (!video) { if (!mixed) out.push(refused('format', 0, f.size, f.name)); continue; }
      if (room <= 0) { out.push(refused('skipped', 0, f.size, f.name)); continue; }
      if (f.size > maxBytes) { out.push(refused('too-large', 0, f.size, f.name)); continue; }
      const shots = await stills(f, 0, maxFrames, maxPhotoPx, maxPhotoBytes);
      const seconds = Math.round(shots.duration);
      if (seconds > maxSeconds) { out.push(refused('too-long', seconds, f.size, f.name)); continue; }
      const type = f.type || (/\.mov$/i.test(f.name) ? 'video/quicktime' : /\.webm$/i.test(f.name) ? 'video/webm' : 'video/mp4');
      out.push(keep(f, type, seconds, shots, null, null, f.name));
      room--;
    }
  } finally { if (!mixed && input) input.value = ''; }
  return out;
}

/** PUTs the video (with progress), its sound track and its frames. Resolves VideoPut { ok, status, sound, frames }. */
export async function upload(dotnetRef, handle, target) {
  const it = get(handle);
  if (!it || !target?.url) return { ok: false, status: 0, sound: false, frames: 0 };
  let last = -1;
  const main = await putBlob(target.url, it.blob, p => {
    if (p === last) return;
    last = p;
    dotnetRef.invokeMethodAsync('OnUploadProgress', p).catch(() => { });
  });
  if (!main.ok) return { ok: false, status: main.status, sound: false, frames: 0 };
  let sound = false, frames = 0;
  if (target.soundUrl && it.sound) sound = (await putBlob(target.soundUrl, it.sound)).ok;
  const urls = target.frames ?? [];
  for (let i = 0; i < Math.min(urls.length, it.frames.length); i++)
    if ((await putBlob(urls[i].url, it.frames[i])).ok) frames++;
  return { ok: true, status: main.status, sound, frames };
}

export function remove(handle) { drop(handle); }

export function clear(...handles) { drop(handles); }
