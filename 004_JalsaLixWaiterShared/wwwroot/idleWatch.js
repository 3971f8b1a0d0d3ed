// For PosIdleWatch (PosRestaurant's idle auto-logout): counts down `seconds` of no activity,
// then asks .NET (OnIdleAsync). A true answer ends the watch; false starts a fresh countdown.
// Pointer, key and wheel input on the page count as activity, as does touch() from .NET.

const EVENTS = ['pointerdown', 'keydown', 'wheel', 'touchstart'];

export function start(dotnetRef, method, seconds) {
  let timer = 0, stopped = false, asking = false;
  const arm = () => {
    clearTimeout(timer);
    if (!stopped && !asking) timer = setTimeout(idle, seconds * 1000);
  };
  const idle = async () => {
    asking = true;
    let done = true;
    try { done = await dotnetRef.invokeMethodAsync(method); } catch { done = true; }
    asking = false;
    if (done) dispose(); else arm();
  };
  const dispose = () => {
    stopped = true;
    clearTimeout(timer);
    EVENTS.forEach(ev => document.removeEventListener(ev, arm, true));
  };
  EVENTS.forEach(ev => document.addEventListener(ev, arm, { capture: true, passive: true }));
  arm();
  return { touch: arm, dispose };
}
