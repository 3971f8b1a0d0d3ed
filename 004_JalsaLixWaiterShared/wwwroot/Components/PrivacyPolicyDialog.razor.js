// For PrivacyPolicyDialog: watches the embedded policy page. The page posts the "loaded word" to
// its parent once it has loaded (FrameLoaded); no word within waitMs means it can't be shown
// (FrameFailed). A word arriving later still reports the load.

export function watch(dotnetRef, frame, loadedWord, waitMs) {
  const call = name => dotnetRef.invokeMethodAsync(name).catch(() => { });
  const onMessage = e => {
    if (e.source !== frame?.contentWindow) return;
    const word = typeof e.data === 'string' ? e.data : e.data?.type;
    if (word !== loadedWord) return;
    clearTimeout(timer);
    call('FrameLoaded');
  };
  const timer = setTimeout(() => call('FrameFailed'), waitMs);
  window.addEventListener('message', onMessage);
  return {
    dispose: () => { clearTimeout(timer); window.removeEventListener('message', onMessage); },
  };
}
