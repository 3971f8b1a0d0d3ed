// The page-wide helpers 004 calls on window: the till's keys (TillKeys, TillWindowKeys), the
// keyboard relay into a type box (PosTypeTarget), closing an open popover on Back
// (HardwareBackHost), PWA updates (AppUpdateNotifier), the edit dialog's backdrop guard
// (ArticleEditDialog) and isPhone.
(() => {
  'use strict';

  const handles = new Map();
  let nextId = 0;
  const keep = off => { handles.set(++nextId, off); return nextId; };
  const release = id => { handles.get(id)?.(); handles.delete(id); };
  const call = (ref, name, ...args) => ref.invokeMethodAsync(name, ...args).catch(() => { });
  const editable = el => el instanceof HTMLElement && (el.isContentEditable || /^(INPUT|TEXTAREA|SELECT)$/.test(el.tagName));
  const topDialog = () => [...document.querySelectorAll('.mud-dialog-container')].pop() ?? null;

  // Last user input, for pwaUpdate.idleMs.
  let lastInput = Date.now();
  for (const ev of ['pointerdown', 'keydown', 'wheel', 'touchstart'])
    document.addEventListener(ev, () => { lastInput = Date.now(); }, { capture: true, passive: true });

  // ---- Till keys: F1-F12 (and the arrows when asked) go to OnTillKey(key, ctrl); F11 toggles
  // full screen through TillWindowKeys when a window listener is attached.
  const windowRefs = new Set();
  window.idealTill = {
    keys: {
      attach(ref, arrows) {
        const onKey = e => {
          const fn = /^F([1-9]|1[0-2])$/.test(e.key) && !(e.key === 'F11' && windowRefs.size);
          const arrow = arrows && e.key.startsWith('Arrow') && !editable(e.target);
          if ((!fn && !arrow) || e.altKey || e.metaKey || topDialog()) return;
          e.preventDefault();
          call(ref, 'OnTillKey', e.key, e.ctrlKey);
        };
        document.addEventListener('keydown', onKey, true);
        return keep(() => document.removeEventListener('keydown', onKey, true));
      },
      detach: release,
    },
    window: {
      attach(ref) {
        const onKey = e => {
          if (e.key !== 'F11' || e.altKey || e.ctrlKey || e.metaKey) return;
          e.preventDefault();
          if (!e.repeat) call(ref, 'Toggle');
        };
        windowRefs.add(ref);
        document.addEventListener('keydown', onKey, true);
        return keep(() => { windowRefs.delete(ref); document.removeEventListener('keydown', onKey, true); });
      },
      detach: release,
    },
  };

  // ---- Type target: keys typed while nothing editable has focus are relayed into the last
  // attached (and shown) type box; Enter reports its text (OnTypeEnter) and empties it, and a
  // scanner-fast burst reports OnTypeReveal once.
  const targets = new Map(); // id -> { ref, selector }
  let burst = { last: 0, count: 0, told: false };
  const field = selector => document.querySelector(selector);
  const write = (el, value) => {
    el.value = value;
    el.dispatchEvent(new Event('input', { bubbles: true }));
  };
  document.addEventListener('keydown', e => {
    if (!targets.size || e.ctrlKey || e.altKey || e.metaKey || e.defaultPrevented || editable(e.target)) return;
    // Space and Enter on a focused button still press it.
    if (e.target instanceof Element && e.target.closest('button, a[href], [role="button"], [role="menuitem"], [role="tab"]')) return;
    const dialog = topDialog();
    let hit = null;
    for (const t of [...targets.values()].reverse()) {
      const el = field(t.selector);
      if (el && el.getClientRects().length && (!dialog || dialog.contains(el))) { hit = { t, el }; break; }
    }
    if (!hit) return;
    const { t, el } = hit;
    if (e.key === 'Enter') {
      if (!el.value) return;
      e.preventDefault();
      const text = el.value;
      write(el, '');
      call(t.ref, 'OnTypeEnter', text);
    } else if (e.key === 'Backspace') {
      if (!el.value) return;
      e.preventDefault();
      write(el, el.value.slice(0, -1));
    } else if (e.key.length === 1) {
      e.preventDefault();
      write(el, el.value + e.key);
      const now = performance.now();
      burst = now - burst.last < 50 ? { last: now, count: burst.count + 1, told: burst.told } : { last: now, count: 1, told: false };
      if (burst.count >= 4 && !burst.told) { burst.told = true; call(t.ref, 'OnTypeReveal'); }
    }
  }, true);

  // ---- Popovers: Back closes an open list or menu first.
  const openPopover = () => document.querySelector('.mud-popover-open:not(.mud-tooltip)');

  window.jalsaLix = {
    typeTarget: {
      attach(ref, selector) { const id = ++nextId; targets.set(id, { ref, selector }); return id; },
      detach(id) { targets.delete(id); },
      set(selector, text, onlyIfEmpty) {
        const el = field(selector);
        if (!el || (onlyIfEmpty && el.value)) return false;
        write(el, text ?? '');
        return true;
      },
      edit(selector, op, text) {
        const el = field(selector);
        if (!el) return null;
        const v = el.value ?? '';
        const next = { clear: '', append: v + (text ?? ''), backspace: v.slice(0, -1), set: text ?? '' }[op];
        if (next === undefined) return null;
        write(el, next);
        return next;
      },
    },
    closePopover() {
      if (!openPopover()) return false;
      // A list or menu closes through its own overlay's click; anything else through Escape.
      const overlay = [...document.querySelectorAll('.mud-overlay')].filter(o => !o.closest('.mud-dialog-container') && !o.matches('.mud-overlay-dialog, .mud-overlay-drawer')).pop();
      if (overlay) overlay.click();
      else (document.activeElement ?? document.body).dispatchEvent(new KeyboardEvent('keydown', { key: 'Escape', code: 'Escape', bubbles: true }));
      return true;
    },
  };

  window.isPhone = () => matchMedia('(pointer: coarse)').matches && Math.min(screen.width, screen.height) < 600;

  // ---- PWA update: a waiting service worker is reported to OnUpdateAvailable; applying it
  // activates the waiting worker and reloads. Without a service worker (the app's web view)
  // nothing is reported and applying simply reloads.
  window.pwaUpdate = {
    async init(ref) {
      const reg = await navigator.serviceWorker?.getRegistration();
      if (!reg) return;
      const tell = () => call(ref, 'OnUpdateAvailable');
      if (reg.waiting && navigator.serviceWorker.controller) tell();
      reg.addEventListener('updatefound', () => {
        const w = reg.installing;
        w?.addEventListener('statechange', () => { if (w.state === 'installed' && navigator.serviceWorker.controller) tell(); });
      });
    },
    idleMs: () => Date.now() - lastInput,
    async applyUpdate() {
      const reg = await navigator.serviceWorker?.getRegistration();
      if (!reg?.waiting) { location.reload(); return; }
      navigator.serviceWorker.addEventListener('controllerchange', () => location.reload(), { once: true });
      reg.waiting.postMessage({ type: 'SKIP_WAITING' });
    },
  };

  // ---- Modal backdrop guard: while an edit dialog captures it, the tail of a tap on the
  // backdrop (the click a touch screen sends after it) must not land on the list behind.
  let capturing = false, lastBackdrop = 0, guardOn = false;
  const onDialogBits = t => t instanceof Element && t.closest('.mud-dialog, .mud-overlay-dialog');
  const guard = e => {
    if (e.type === 'pointerdown') {
      if (capturing && e.target instanceof Element && e.target.closest('.mud-overlay-dialog')) lastBackdrop = Date.now();
      return;
    }
    if (Date.now() - lastBackdrop > 600 || onDialogBits(e.target)) return;
    e.preventDefault();
    e.stopPropagation();
  };
  window.waiterModal = {
    captureBackdrop(capture) {
      capturing = !!capture;
      if (capturing && !guardOn) {
        guardOn = true;
        for (const ev of ['pointerdown', 'pointerup', 'mousedown', 'mouseup', 'touchend', 'click'])
          document.addEventListener(ev, guard, true);
      }
    },
  };
})();
