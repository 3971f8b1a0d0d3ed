// For CustomerEditDialog and the dashboard sheets (AddToTabSheet, NewTabSheet, AddReportSheet):
// an Escape watcher that hands Escape to the topmost edit dialog (so it can ask before closing),
// and whether this device is a phone (the dialog then goes full screen).

/** Watches Escape for the dialog holding `head`; calls dotnetRef[method]() instead of letting the
 *  dialog close by itself. Answers a handle with dispose(). */
export function watchEscape(head, dotnetRef, method) {
  const handler = e => {
    if (e.key !== 'Escape' || e.defaultPrevented) return;
    const mine = head?.closest?.('.mud-dialog-container');
    const all = document.querySelectorAll('.mud-dialog-container');
    if (!mine || all[all.length - 1] !== mine) return; // another dialog is on top
    if (document.querySelector('.mud-popover-open:not(.mud-tooltip)')) return; // a list closes first
    e.preventDefault();
    e.stopPropagation();
    dotnetRef.invokeMethodAsync(method).catch(() => { });
  };
  window.addEventListener('keydown', handler, true);
  return { dispose: () => window.removeEventListener('keydown', handler, true) };
}

/** A phone: a touch screen whose short side is phone-sized. */
export function isPhone() {
  return matchMedia('(pointer: coarse)').matches && Math.min(screen.width, screen.height) < 600;
}
