// For SupportPhotoViewer (and the photo tiles that open it): keyboard and swipe gestures of the
// full-screen viewer (Step / Close back to .NET), recentring an actual-size photo on the tapped
// spot, preloading the neighbours, and keeping plain clicks on a tile from following its link.

const viewers = new Map();
let nextId = 0, guarded = false;

/** Wires a viewer's root element; answers the id the other calls take. */
export function open(root, dotnetRef) {
  const id = ++nextId;
  const v = { root, ref: dotnetRef, tap: null, down: null, back: document.activeElement };
  const call = (name, ...args) => dotnetRef.invokeMethodAsync(name, ...args).catch(() => { });
  const top = () => [...viewers.keys()].pop() === id;
  v.key = e => {
    if (!top() || e.altKey || e.ctrlKey || e.metaKey) return;
    const by = { ArrowLeft: -1, ArrowRight: 1 }[e.key];
    if (by) { e.preventDefault(); call('Step', by); }
    else if (e.key === 'Escape') { e.preventDefault(); e.stopPropagation(); call('Close'); }
  };
  v.pointerDown = e => {
    v.down = { x: e.clientX, y: e.clientY, t: Date.now() };
    const img = e.target instanceof Element && e.target.closest('.support-viewer__img');
    if (img) {
      const r = img.getBoundingClientRect();
      v.tap = r.width && r.height ? { fx: (e.clientX - r.left) / r.width, fy: (e.clientY - r.top) / r.height } : null;
    }
  };
  v.pointerUp = e => {
    const d = v.down; v.down = null;
    if (!d || e.pointerType === 'mouse' || Date.now() - d.t > 800) return;
    if (root.querySelector('.support-viewer__stage--actual')) return; // panning a big photo, not swiping
    const dx = e.clientX - d.x, dy = e.clientY - d.y;
    if (Math.abs(dx) > 50 && Math.abs(dy) < Math.abs(dx) * 0.6) call('Step', dx < 0 ? 1 : -1);
    else if (dy > 90 && Math.abs(dx) < dy * 0.6) call('Close');
  };
  document.addEventListener('keydown', v.key, true);
  root.addEventListener('pointerdown', v.pointerDown);
  root.addEventListener('pointerup', v.pointerUp);
  viewers.set(id, v);
  root.focus?.({ preventScroll: true });
  return id;
}

export function close(id) {
  const v = viewers.get(id);
  if (!v) return;
  document.removeEventListener('keydown', v.key, true);
  v.root.removeEventListener('pointerdown', v.pointerDown);
  v.root.removeEventListener('pointerup', v.pointerUp);
  viewers.delete(id);
  if (v.back?.isConnected) v.back.focus?.({ preventScroll: true });
}

/** After switching to actual size: scrolls the stage so the tapped spot is in the middle. */
export function centreOnTap(id) {
  const v = viewers.get(id);
  if (!v) return;
  const tap = v.tap ?? { fx: 0.5, fy: 0.5 };
  requestAnimationFrame(() => {
    const stage = v.root.querySelector('.support-viewer__stage'), img = stage?.querySelector('.support-viewer__img');
    if (!img) return;
    const s = stage.getBoundingClientRect(), r = img.getBoundingClientRect();
    stage.scrollLeft += r.left - s.left + tap.fx * r.width - stage.clientWidth / 2;
    stage.scrollTop += r.top - s.top + tap.fy * r.height - stage.clientHeight / 2;
  });
}

/** Starts loading the neighbouring photos so a step shows them at once. */
export function preload(urls) {
  for (const u of urls ?? []) { const i = new Image(); i.decoding = 'async'; i.src = u; }
}

/** Plain left clicks on a photo tile (a[data-photo-viewer]) open the viewer instead of the link;
 *  any other click keeps the link's own new-tab behaviour. Installed once. */
export function guardTiles() {
  if (guarded) return;
  guarded = true;
  document.addEventListener('click', e => {
    if (e.button !== 0 || e.ctrlKey || e.metaKey || e.shiftKey || e.altKey) return;
    if (e.target instanceof Element && e.target.closest('a[data-photo-viewer]')) e.preventDefault();
  }, true);
}
