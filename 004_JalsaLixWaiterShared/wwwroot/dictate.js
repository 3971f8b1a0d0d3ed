// For DictateButton: speech to text with the browser's own recogniser. Each finished phrase is
// handed to OnDictated; OnDictationEnded says the recogniser stopped (by itself or by stop()).
const Recognition = window.SpeechRecognition || window.webkitSpeechRecognition;
let live = null; // { rec, ref }

export const isSupported = () => !!Recognition;

/** Starts listening in the page's language. Resolves false when it can't start. */
export function start(dotnetRef, lang) {
  if (live || !Recognition) return false;
  const rec = new Recognition();
  rec.lang = lang || navigator.language || 'en';
  rec.continuous = true;
  rec.interimResults = false;
  const s = live = { rec, ref: dotnetRef };
  rec.onresult = e => {
    for (let i = e.resultIndex; i < e.results.length; i++) {
      const r = e.results[i];
      if (r.isFinal && r[0]?.transcript?.trim()) s.ref.invokeMethodAsync('OnDictated', r[0].transcript.trim()).catch(() => { });
    }
  };
  rec.onerror = e => { s.error = e.error; };
  rec.onend = () => {
    if (live === s) live = null;
    s.ref.invokeMethodAsync('OnDictationEnded', s.error || null).catch(() => { });
  };
  try { rec.start(); } catch { live = null; return false; }
  return true;
}

/** Stops listening; what was heard so far still arrives. */
export function stop() {
  if (live) { try { live.rec.stop(); } catch { } }
}
